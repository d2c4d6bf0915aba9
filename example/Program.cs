// Does the engine's part: loads the module, runs one mission, ticks its behaviours and scores hits.
// Usage: dotnet run --project example -- [game folder] [time of day]
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using MagicWeapon;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;

// GetFullPath gives an absolute path, and trimming then appending '/' leaves exactly one trailing
// slash, so "." becomes the current folder with one '/'. The module reads
// Modules/MagicWeapon/config.xml below this folder, the same path the tests write.
BasePath.Name = Path.GetFullPath(args.Length > 0 ? args[0] : ".").TrimEnd('/') + "/";
// Parsed with the invariant culture, so "21.5" works whatever the system locale is. In the tests,
// 12 gives a hand light of intensity 25 and 22 gives 5.
float timeOfDay = args.Length > 1 ? float.Parse(args[1], CultureInfo.InvariantCulture) : 12f;

Main module = new Main();
module.OnSubModuleLoad();
Console.WriteLine($"Module loaded from {BasePath.Name}: weapon {module.config.Weapon}, ratio {module.config.Ratio}, effect {module.config.Effect}");

// Main reads these bone indices through Game.Current.HumanMonster, and Show looks at the same
// bones to report the light and the burn effect.
Monster human = new Monster { MainHandItemBoneIndex = 27, ThoraxLookDirectionBoneIndex = 14 };
Game.Current = new Game { HumanMonster = human };
ItemObject.All.AddRange(new[] { "Falchion", "Kaneshige", "Northern Spear", "Wooden Shield" }.Select(name => new ItemObject(name)));
// FirstOrDefault gives null when the configured name is none of the four items, and then the
// checks below never match it.
ItemObject weapon = ItemObject.All.FirstOrDefault(item => item.Name == module.config.Weapon);
// With the fallback weapon Kaneshige this is Falchion, the first item in the list with a different
// name.
ItemObject other = ItemObject.All.First(item => item.Name != module.config.Weapon);
Hero.MainHero = new Hero { PartyBelongedTo = new MobileParty() };
Hero.MainHero.PartyBelongedTo.ItemRoster.AddToCounts(other, 1, false);
Hero.MainHero.BattleEquipment[EquipmentIndex.Weapon0] = new EquipmentElement(other);

Agent player = new Agent { Name = "Player", IsHuman = true, Health = 60f, HealthLimit = 100f, AgentVisuals = new MBAgentVisuals(new Skeleton()) };
Agent enemy = new Agent { Name = "Enemy", IsHuman = true, Health = 100f, HealthLimit = 100f, AgentVisuals = new MBAgentVisuals(new Skeleton()) };
enemy.ChangeMorale(50f);

void Show(string step)
{
    // Reports a Light with its intensity and casts any other component to ParticleSystem;
    // DefaultIfEmpty turns an empty bone into "nothing".
    string Held(Agent agent, int bone) => string.Join(", ", agent.AgentVisuals.GetSkeleton().GetBoneComponents(bone)
        .Select(c => c is Light light ? $"light (intensity {light.Intensity})" : ((ParticleSystem)c).Name).DefaultIfEmpty("nothing"));
    bool inRoster = Hero.MainHero.PartyBelongedTo.ItemRoster.Any(e => e.EquipmentElement.Item == weapon);
    Console.WriteLine($"[{step}] roster holds {module.config.Weapon}: {inRoster}; sword hand: {Held(player, human.MainHandItemBoneIndex)}; "
        + $"health: {player.Health}; enemy morale: {enemy.GetMorale()}; enemy thorax: {Held(enemy, human.ThoraxLookDirectionBoneIndex)}");
}

Mission mission = new Mission { Scene = new Scene { TimeOfDay = timeOfDay } };
Mission.Current = mission;
module.OnMissionBehaviourInitialize(mission);
Show("mission start");
// Agent.Main is still null here, and the tests show that no light is added until a tick runs with
// a main agent.
mission.MissionBehaviours.ForEach(b => b.OnMissionTick(0.016f));
Show("tick, no main agent yet");
player.WieldWeapon(new MissionWeapon(other));
Agent.Main = player;
mission.MissionBehaviours.ForEach(b => b.OnMissionTick(0.016f));
Show($"tick, main agent wields {other.Name}");
// WieldWeapon raises OnMainAgentWieldedItemChange, and the tests show the hand light appearing
// when the configured weapon is wielded after a tick with the main agent.
player.WieldWeapon(new MissionWeapon(weapon));
Show($"wields {module.config.Weapon}");
for (int hit = 1; hit <= 2; hit++) {
    // With the fallback ratio 0.005, each 40-damage hit heals the player by 0.2 (60 to 60.2, then
    // 60.4) and lowers the enemy's morale by 1 (50 to 49, then 48), and a burning particle system
    // goes on the enemy's thorax bone.
    mission.MissionBehaviours.ForEach(b => b.OnScoreHit(enemy, player, 0, false, 40f, 1f, 1.5f, AgentAttackType.Standard, 0f, 0));
    Show($"hit {hit}, damage 40");
}
// Switching to another weapon removes the light from the sword hand.
player.WieldWeapon(new MissionWeapon(other));
Show($"wields {other.Name}");
// The log file is named by today's date, so a run that crosses midnight may have logged to the
// previous day's file.
Console.WriteLine($"Log file: {BasePath.Name}Modules/MagicWeapon/Log/MW_{DateTime.Now:yyyy-MM-dd}.log");
