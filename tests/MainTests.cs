/*
 * Runs Main in the order the engine uses and checks what reaches the roster, the skeleton bones,
 * the agents' health and morale, the console and the log. Start writes or deletes config.xml in a
 * temporary game folder, resets the engine statics, builds the hero's party, then calls
 * OnSubModuleLoad and OnMissionBehaviourInitialize. Tick and Hit then drive every behaviour the
 * mission holds. Start leaves Agent.Main null, so each test decides when the player becomes the
 * main agent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;
using Xunit;

// The engine's statics and LogHelper's path are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MagicWeapon.Tests
{
    /// <summary>
    /// Drives Main as the engine does: OnSubModuleLoad, OnMissionBehaviourInitialize, then the
    /// mission's behaviours ticked and hit.
    /// </summary>
    public class MainTests {
        /// <summary>
        /// Small bone indices take the place of the game's. Main finds them through
        /// Game.Current.HumanMonster, which Start sets.
        /// </summary>
        private const int HandBone = 1, ThoraxBone = 2;
        // LogHelper keeps the first log folder it is given, so the whole run shares one game folder.
        private static readonly string GameFolder = Path.Combine(Path.GetTempPath(), "mw-tests-" + Guid.NewGuid()) + "/";

        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets new items, agents with 60
        /// of 100 health and zero morale, and its own console writer.
        /// </summary>
        private readonly ItemObject _sword = new ItemObject("Kaneshige"), _falchion = new ItemObject("Falchion");
        private readonly Agent _player = NewAgent(true), _enemy = NewAgent(true);
        private readonly StringWriter _console = new StringWriter();
        private Main _main;
        private Mission _mission;

        private static Agent NewAgent(bool human)
        {
            return new Agent { IsHuman = human, Health = 60f, HealthLimit = 100f, AgentVisuals = new MBAgentVisuals(new Skeleton()) };
        }

        /// <summary>
        /// A null config deletes config.xml so the fallback values are used. The party callback
        /// runs before OnSubModuleLoad, so any roster or slot setup is already in place when Main
        /// looks for the weapon. Console output is captured so that DisplayMessage text can be
        /// asserted.
        /// </summary>
        private void Start(string config, float timeOfDay = 12f, Action<Hero> party = null)
        {
            BasePath.Name = GameFolder;
            Directory.CreateDirectory(GameFolder + "Modules/MagicWeapon");
            string path = GameFolder + "Modules/MagicWeapon/config.xml";
            if (config == null) {
                File.Delete(path);
            } else {
                File.WriteAllText(path, "<ConfigParam>" + config + "</ConfigParam>");
            }
            Console.SetOut(_console);
            Game.Current = new Game { HumanMonster = new Monster { MainHandItemBoneIndex = HandBone, ThoraxLookDirectionBoneIndex = ThoraxBone } };
            ItemObject.All = new List<ItemObject> { _falchion, _sword };
            Hero.MainHero = new Hero { PartyBelongedTo = new MobileParty() };
            party?.Invoke(Hero.MainHero);
            // Agent.Main is static, so a main agent left from an earlier test would otherwise
            // carry over.
            Agent.Main = null;
            _main = new Main();
            _main.OnSubModuleLoad();
            _mission = Mission.Current = new Mission { Scene = new Scene { TimeOfDay = timeOfDay } };
            _main.OnMissionBehaviourInitialize(_mission);
        }

        private void Tick()
        {
            _mission.MissionBehaviours.ForEach(b => b.OnMissionTick(0.1f));
        }

        private void Hit(Agent target, Agent by)
        {
            _mission.MissionBehaviours.ForEach(b => b.OnScoreHit(target, by, 0, false, 40f, 1f, 1f, AgentAttackType.Standard, 0f, 0));
        }

        private static IReadOnlyList<GameEntityComponent> Bone(Agent agent, int bone)
        {
            return agent.AgentVisuals.GetSkeleton().GetBoneComponents(bone);
        }

        private int AmountOfSwordInRoster()
        {
            // Sums Amount over every roster entry holding the sword, so a second AddToCounts for
            // the same item would show as 2.
            return Hero.MainHero.PartyBelongedTo.ItemRoster.Where(e => e.EquipmentElement.Item == _sword).Sum(e => e.Amount);
        }

        [Fact]
        public void ConfigXmlIsRead()
        {
            Start("<Ratio>0.1</Ratio><DebugOutput>false</DebugOutput><Weapon>Falchion</Weapon><Effect>false</Effect>");
            Assert.Equal(0.1, _main.config.Ratio);
            Assert.False(_main.config.DebugOutput);
            Assert.Equal("Falchion", _main.config.Weapon);
            Assert.False(_main.config.Effect);
        }

        [Fact]
        public void MissingConfigGivesTheFallbackAndLogsTheError()
        {
            Start(null);
            // These are the fallback values Main uses when config.xml cannot be opened.
            Assert.Equal(0.005, _main.config.Ratio);
            Assert.True(_main.config.DebugOutput);
            Assert.Equal("Kaneshige", _main.config.Weapon);
            Assert.True(_main.config.Effect);
            string log = File.ReadAllText(GameFolder + $"Modules/MagicWeapon/Log/MW_{DateTime.Now:yyyy-MM-dd}.log");
            Assert.Contains("General opening error", log);
        }

        [Fact]
        public void MissingWeaponIsAddedOnceToTheRoster()
        {
            Start(null);
            Assert.Equal(1, AmountOfSwordInRoster());
            Assert.Contains("Weapon added : Kaneshige", _console.ToString());
        }

        [Fact]
        public void WeaponInTheRosterOrABattleSlotIsNotAdded()
        {
            // The second Start replaces Hero.MainHero, so the roster starts empty again. A sword
            // in battle slot Weapon4 counts as owned, and the roster stays at 0.
            Start(null, party: hero => hero.PartyBelongedTo.ItemRoster.AddToCounts(_sword, 1, false));
            Assert.Equal(1, AmountOfSwordInRoster());
            Start(null, party: hero => hero.BattleEquipment[EquipmentIndex.Weapon4] = new EquipmentElement(_sword));
            Assert.Equal(0, AmountOfSwordInRoster());
            Assert.DoesNotContain("Weapon added", _console.ToString());
        }

        [Theory]
        [InlineData(12f, 25f)]
        [InlineData(22f, 5f)]
        public void LightIsOnTheSwordHandFromTheFirstTickWithAMainAgent(float timeOfDay, float intensity)
        {
            Start(null, timeOfDay);
            _player.WieldWeapon(new MissionWeapon(_sword));
            Tick();
            // The sword is wielded, but without a main agent the tick adds nothing.
            Assert.Empty(Bone(_player, HandBone));
            Agent.Main = _player;
            Tick();
            Assert.Equal(intensity, Assert.IsType<Light>(Assert.Single(Bone(_player, HandBone))).Intensity);
        }

        [Fact]
        public void AnEmptyHandOrAnotherWeaponRemovesTheLightAndStopsTheHitEffects()
        {
            Start(null);
            Agent.Main = _player;
            Tick();
            _player.WieldWeapon(new MissionWeapon(_sword));
            Assert.Single(Bone(_player, HandBone));
            // The default MissionWeapon is empty. It removes the light, and the following hit
            // changes neither health nor morale.
            _player.WieldWeapon(default(MissionWeapon));
            Assert.Empty(Bone(_player, HandBone));
            Hit(_enemy, _player);
            Assert.Equal(60f, _player.Health);
            Assert.Equal(0f, _enemy.GetMorale());
            _player.WieldWeapon(new MissionWeapon(_sword));
            _player.WieldWeapon(new MissionWeapon(_falchion));
            Assert.Empty(Bone(_player, HandBone));
        }

        [Fact]
        public void HitByThePlayerWithTheSwordOnAHumanHealsLowersMoraleAndBurns()
        {
            Start(null);
            Agent.Main = _player;
            // Starts at 99.7. A hit before the sword is wielded, a hit by another agent and a hit
            // on a non-human must each change nothing.
            _player.Health = 99.7f;
            Tick();
            Agent mount = NewAgent(false);
            Hit(_enemy, _player);
            _player.WieldWeapon(new MissionWeapon(_sword));
            Hit(_enemy, NewAgent(true));
            Hit(mount, _player);
            Assert.Equal(99.7f, _player.Health);
            Assert.Equal(0f, _enemy.GetMorale());
            Assert.Equal(0f, mount.GetMorale());
            Assert.Empty(Bone(_enemy, ThoraxBone));
            Assert.Empty(Bone(mount, ThoraxBone));

            Hit(_enemy, _player);
            // 99.7 + 0.005 × 40 = 99.9. The next hit would give 100.1, but health is capped at
            // HealthLimit 100.
            Assert.Equal(99.9f, _player.Health, 3);
            Assert.Equal(-1f, _enemy.GetMorale(), 3);
            Assert.Equal("psys_game_burning_agent", Assert.IsType<ParticleSystem>(Assert.Single(Bone(_enemy, ThoraxBone))).Name);
            Hit(_enemy, _player);
            Assert.Equal(100f, _player.Health);
        }

        [Fact]
        public void WithEffectOffHealAndMoraleStillHappenWithoutVisuals()
        {
            Start("<Ratio>0.005</Ratio><DebugOutput>true</DebugOutput><Weapon>Kaneshige</Weapon><Effect>false</Effect>");
            Agent.Main = _player;
            Tick();
            _player.WieldWeapon(new MissionWeapon(_sword));
            Hit(_enemy, _player);
            Assert.Empty(Bone(_player, HandBone));
            Assert.Empty(Bone(_enemy, ThoraxBone));
            // Without visuals the heal still applies: 60 + 0.005 × 40 = 60.2.
            Assert.Equal(60.2f, _player.Health, 3);
            Assert.Equal(-1f, _enemy.GetMorale(), 3);
        }
    }
}
