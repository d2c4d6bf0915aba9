// Plain stand-in for the game engine's assemblies, not the engine.
using System;
using System.Collections.Generic;
using TaleWorlds.Core;
using TaleWorlds.Engine;

namespace TaleWorlds.MountAndBlade
{
    public abstract class MBSubModuleBase {
        protected internal virtual void OnSubModuleLoad()
        {
        }

        public virtual void OnMissionBehaviourInitialize(Mission mission)
        {
        }
    }

    public abstract class MissionBehaviour {
        public virtual void OnMissionTick(float dt)
        {
        }

        public virtual void OnScoreHit(Agent affectedAgent, Agent affectorAgent, int affectorWeaponKind, bool isBlocked, float damage,
            float movementSpeedDamageModifier, float hitDistance, AgentAttackType attackType, float shotDifficulty, int weaponCurrentUsageIndex)
        {
        }
    }

    public abstract class MissionLogic : MissionBehaviour {
    }

    /// <summary>
    /// The stub Mission never ticks its behaviours or reports hits to them. The host must call
    /// OnMissionTick and OnScoreHit itself, while the game's mission does this during play.
    /// </summary>
    public class Mission {
        public static Mission Current { get; set; }
        public Scene Scene { get; set; }
        /// <summary>
        /// The behaviours the host ticks and tells of hits.
        /// </summary>
        public List<MissionBehaviour> MissionBehaviours { get; } = new List<MissionBehaviour>();

        public void AddMissionBehaviour(MissionBehaviour missionBehaviour)
        {
            MissionBehaviours.Add(missionBehaviour);
        }
    }

    /// <summary>
    /// A weapon made from an item; the default one is empty.
    /// </summary>
    public struct MissionWeapon {
        public ItemObject Item { get; }
        public bool IsEmpty { get { return Item == null; } }

        public MissionWeapon(ItemObject item)
        {
            Item = item;
        }

        public string GetModifiedItemName()
        {
            return Item?.Name;
        }
    }

    public class Agent {
        public static Agent Main { get; set; }
        public string Name { get; set; }
        public bool IsHuman { get; set; }
        public float Health { get; set; }
        public float HealthLimit { get; set; }
        public MBAgentVisuals AgentVisuals { get; set; }
        public MissionWeapon WieldedWeapon { get; private set; }
        public event Action OnMainAgentWieldedItemChange;
        private float _morale;

        public void ChangeMorale(float delta)
        {
            _morale += delta;
        }

        public float GetMorale()
        {
            return _morale;
        }

        /// <summary>
        /// Wields the weapon and raises OnMainAgentWieldedItemChange.
        /// </summary>
        public void WieldWeapon(MissionWeapon weapon)
        {
            WieldedWeapon = weapon;
            OnMainAgentWieldedItemChange?.Invoke();
        }
    }
}
