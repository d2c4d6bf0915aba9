// Plain stand-in for the game engine's assemblies, not the engine.
using TaleWorlds.Core;

namespace TaleWorlds.CampaignSystem
{
    public class Hero {
        public static Hero MainHero { get; set; }
        public MobileParty PartyBelongedTo { get; set; }
        public Equipment BattleEquipment { get; set; } = new Equipment();
    }

    public class MobileParty {
        public ItemRoster ItemRoster { get; } = new ItemRoster();
    }
}
