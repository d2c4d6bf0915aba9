using System;
using TaleWorlds.DotNet;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;

namespace MagicWeapon
{
    /// <summary>
    /// Overriding MissionLogic to catch event,
    /// OnMissionTick, agent Hit..
    /// </summary>
    class BloodLogic : MissionLogic {
        /// <summary>
        /// Not read by this module.
        /// </summary>
        public static bool DropLock = false;
        public ConfigParam config;

        private bool _initialized = false;
        private float _BloodSwordLightRadius = 0.25f;
        private float _BloodSwordLightIntensity = 5f;

        /// <summary>
        /// Offset 0.1 up from the bone origin, used for the particle attachment point.
        /// </summary>
        private MatrixFrame _matrixFrame = new MatrixFrame(Mat3.Identity, new Vec3(0.0f, 0.0f, 0.0f)).Elevate(0.1f);
        private Light _BloodSwordLight;
        private ParticleSystem _BloodParticle;
        /// <summary>
        /// Colour red; the fourth component is passed as -1.
        /// </summary>
        private Vec3 _BloodSwordLightColor = new Vec3(255f, 0.0f, 0.0f, -1f);
        private bool _BloodSwordEnabled;

        public BloodLogic(ConfigParam skills) {
            config = skills;
        }
        /// <summary>
        /// Inits the mod
        /// </summary>
        public void Initialize()
        {
            // Moment of battle !
            float TimeOfDay = Mission.Current.Scene.TimeOfDay;
            // Between 6 and 20 in scene time counts as day, and the light is raised from 5 to 25
            // so it still shows in daylight.
            if (TimeOfDay > 6 && TimeOfDay < 20) {
                _BloodSwordLightIntensity = 25f;
                _BloodSwordLightRadius = 0.25f;
                if (config.DebugOutput) {
                    LogHelper.WriteToFile("ooo Day fight", "BloodLogic", "*");
                }
            } else {
                if (config.DebugOutput) {
                    LogHelper.WriteToFile("ooo Night fight", "BloodLogic", "*");
                }
            }
            // Subscribed once per mission through the _initialized guard; no unsubscribe is made.
            Agent.Main.OnMainAgentWieldedItemChange += OnMainAgentWieldedItemChange;
            if (config.DebugOutput) {
                LogHelper.WriteToFile("Mission Initialized", "BloodLogic", "*");
            }
        }


        /// <summary>
        /// If the weapon is in inventory we can call Initialize.
        /// We search if the Player have started with the Magic Weapon;
        /// In this case we can move with the magic weapon beginning with 
        /// a Bloodlight
        /// 
        /// Here we can found a crash in VERY RARE Corner case...
        /// where the agent is not yet load.
        /// </summary>
        /// <param name="dt"></param>
        public override void OnMissionTick(float dt)
        {
            // Initialisation waits until the main agent exists, which may be several ticks after
            // mission start.
            try {
                if (!this._initialized && Mission.Current != null && Agent.Main != null) {
                    // Set before Initialize so a throwing Initialize is not retried every tick.
                    _initialized = true;
                    Initialize();
                    // Covers the case where the player spawns already wielding the weapon, since
                    // no wield-change event fires for that.
                    if (!Agent.Main.WieldedWeapon.IsEmpty) {
                        if (Agent.Main.WieldedWeapon.GetModifiedItemName().ToString() == config.Weapon) {
                            if (config.DebugOutput) {
                                LogHelper.WriteToFile(">> SetBloodEnable", "BloodLogic", "*");
                            }
                            SetBloodEnable(true);
                        }
                    }
                }
            } catch (Exception e) {
                LogHelper.WriteToFile(e.Message, "MissionTick", "*");
            }
        }
        public void OnMainAgentWieldedItemChange()
        {

            try {
                if (config.DebugOutput) {
                    LogHelper.WriteToFile("in OnMainAgentWieldedItemChange", "BloodLogic", "*");
                }
                // An empty hand turns the light and effects off, as another weapon does.
                if (!Agent.Main.WieldedWeapon.IsEmpty) {
                    if (Agent.Main.WieldedWeapon.GetModifiedItemName().ToString() == config.Weapon) {
                        SetBloodEnable(true);
                    } else {
                        SetBloodEnable(false);
                    }
                } else {
                    SetBloodEnable(false);
                }

            } catch (Exception e) {
                LogHelper.WriteToFile(e.Message, "MissionTick", "*");
            }

        }
        /// <summary>
        /// Turn on or Turn Off The bloodsword !
        /// we put or add the bloodlight in the current hand...
        /// </summary>
        /// <param name="enable"></param>
        private void SetBloodEnable(bool enable)
        {
            if (config.DebugOutput) {
                LogHelper.WriteToFile("in SetBloodEnable : " + enable.ToString(), "BloodLogic", "*");
            }
            // The flag is set even when Effect is off, so healing and morale still work without
            // visuals.
            this._BloodSwordEnabled = enable;
            try {
                if (Agent.Main != null && config.Effect) {
                    if (enable) {
                        Skeleton skeleton = Agent.Main.AgentVisuals.GetSkeleton();
                        if (skeleton != null) {
                            // A new light is created on each enable; the one held before is
                            // removed first, so enabling twice leaves a single light on the bone.
                            if (this._BloodSwordLight != null) {
                                skeleton.RemoveComponent(this._BloodSwordLight);
                            }
                            this._BloodSwordLight = Light.CreatePointLight(this._BloodSwordLightRadius);
                            this._BloodSwordLight.Intensity = this._BloodSwordLightIntensity;
                            this._BloodSwordLight.LightColor = this._BloodSwordLightColor;
                            skeleton.AddComponentToBone(Game.Current.HumanMonster.MainHandItemBoneIndex, this._BloodSwordLight);
                        }
                    } else {
                        Skeleton skeleton = Agent.Main.AgentVisuals.GetSkeleton();
                        if (skeleton != null && this._BloodSwordLight != null) {
                            skeleton.RemoveComponent(this._BloodSwordLight);
                        }
                    }
                }
            } catch (Exception e) {
                LogHelper.WriteToFile(e.Message, "Blood error", "*");
            }
        }

        /// <summary>
        /// When a agent is hit this fn is called
        /// if the agent is human, we ad a blood effectand health...
        /// </summary>
        /// <param name="affectedAgent"></param>
        /// <param name="affectorAgent"></param>
        /// <param name="affectorWeaponKind"></param>
        /// <param name="isBlocked"></param>
        /// <param name="damage"></param>
        /// <param name="movementSpeedDamageModifier"></param>
        /// <param name="hitDistance"></param>
        /// <param name="attackType"></param>
        /// <param name="shotDifficulty"></param>
        /// <param name="weaponCurrentUsageIndex"></param>
        public override void OnScoreHit(
          Agent affectedAgent,
          Agent affectorAgent,
          int affectorWeaponKind,
          bool isBlocked,
          float damage,
          float movementSpeedDamageModifier,
          float hitDistance,
          AgentAttackType attackType,
          float shotDifficulty,
          int weaponCurrentUsageIndex)
        {
            try {
                // Only hits by the player with the weapon active on a human target count; mounts
                // and others are skipped.
                if (this._BloodSwordEnabled && affectorAgent == Agent.Main && (affectedAgent != null && affectedAgent.IsHuman)) {
                    // BloodEffect visual
                    if (config.Effect) {
                        Skeleton skeleton = affectedAgent.AgentVisuals.GetSkeleton();
                        if (skeleton != null) {
                            // Each hit overwrites _BloodParticle; earlier systems are not kept.
                            this._BloodParticle = ParticleSystem.CreateParticleSystemAttachedToBone("psys_game_burning_agent"
                                , skeleton
                                , Game.Current.HumanMonster.ThoraxLookDirectionBoneIndex
                                , ref this._matrixFrame);
                        }
                    }

                    VampiricHeal(affectorAgent, damage);
                    // Morale Down !!
                    affectedAgent.ChangeMorale(-200f * (float)config.Ratio);
                    if (config.DebugOutput) {
                        LogHelper.WriteToFile("Weapon :" + affectorAgent.WieldedWeapon.GetModifiedItemName()?.ToString() 
                            + " moral:" + affectedAgent.GetMorale().ToString(), "OnAgentHit", "*");
                    }
                }

            } catch (Exception e) {
                LogHelper.WriteToFile(e.Message, "OnScoreIt error", "*");
            }
        }
        /// <summary>
        /// if ratio >0 : we vampyr agent, 
        /// we receive life when hitting agent
        /// </summary>
        /// <param name="agent"></param>
        /// <param name="damage"></param>
        private void VampiricHeal(Agent agent, float damage)
        {
            // HealthLimit is read before the heal so the result can be clamped to it.
            float health = agent.HealthLimit;
            try {

                // With damage 40 and Ratio 0.005 this heals 0.2 health; a negative Ratio would
                // drain the player instead.
                double vampyric = damage * config.Ratio;
                agent.Health = agent.Health + (float)vampyric;
                if (agent.Health > health) {
                    agent.Health = health;
                }
                if (config.DebugOutput) {
                    LogHelper.WriteToFile("Agent : " + agent.Name + " vampyr:" + vampyric.ToString()
                        + " health:" + agent.Health.ToString()
                        , "VampyricHeal", "*");
                }

            } catch (Exception e) {
                LogHelper.WriteToFile(e.Message, "Vampiric Heal error", "*");
            }
        }

    }
}
