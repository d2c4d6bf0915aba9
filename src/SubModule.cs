/*
 * Reads a four-field XML config when the module loads, falling back to fixed defaults on any read
 * error, and hands that config to a BloodLogic behaviour added to each mission. At each mission
 * start it also looks for an item whose display name equals the configured weapon name. It checks
 * the main hero's party item roster first, then the first five battle equipment slots. If neither
 * has it, it scans all item objects and adds one copy to the party roster. LogHelper appends
 * timestamped lines to a daily log file whose directory is set by the first path it receives.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;
using TaleWorlds.CampaignSystem;

namespace MagicWeapon
{
    /// <summary>
    /// Helper class to log in file
    /// </summary>
    public class LogHelper {
        private static string thePath = "*";
        public static void WriteToFile(string errorMessage, string className, string optionalPath = "*") {
            DateTime timestamp = DateTime.Now;
            // The file name is MW_ followed by the year-month-day of the local clock and .log, so
            // each day starts a new file.
            string format = String.Format("{0:yyyy-MM-dd}", timestamp);
            string sFilename = String.Format("MW_{0}.log", format);
            sFilename = sFilename.Replace("/", "-");
            // Only the first caller's path is kept; later optionalPath values are ignored. If the
            // first call passes "*", "*" becomes the directory.
            if (thePath == "*") {
                thePath = optionalPath;
            }
            // The directory and file name are joined with no separator, so thePath must already
            // end with one, as the module's Log path passed at load does.
            String fullPath = String.Format("{0}{1}", thePath, sFilename);
            if (!Directory.Exists(thePath)) {
                Directory.CreateDirectory(thePath);
            }
            if (!System.IO.File.Exists(fullPath)) {
                System.IO.File.Create(fullPath).Close();
            }

            // Write line to the file.
            using (System.IO.StreamWriter file = new System.IO.StreamWriter(fullPath, append: true)) {
                // Each call opens, appends one line and disposes the writer, so every line is
                // flushed to disk before the method returns.
                file.WriteLine(string.Format("[{0} ON {1}] : {2}", DateTime.Now, className, errorMessage));
            }
        }
    }
    /// <summary>
    /// Config.xml type
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "ConfigParam")]
    public class ConfigParam {
        /// <summary>
        /// An element missing from the XML leaves its property at the type default: zero ratio,
        /// false flags and a null weapon name.
        /// </summary>
        [XmlElement(ElementName = "Ratio")]
        public double Ratio { get; set; }
        [XmlElement(ElementName = "DebugOutput")]
        public bool DebugOutput { get; set; }
        [XmlElement(ElementName = "Weapon")]
        public string Weapon { get; set; }
        [XmlElement(ElementName = "Effect")]
        public bool Effect { get; set; }
    }
    /// <summary>
    /// Main startup mod
    /// </summary>

    public class Main : MBSubModuleBase {
        private class InvItemInfo {
            public string name;
            public ItemRosterElement item;

            public InvItemInfo(string name, ItemRosterElement item) {
                this.name = name;
                this.item = item;
            }
        }
        /// <summary>
        /// Keeps the ItemObject next to its name so that, after the search loop breaks, the matched
        /// item can be added to the roster.
        /// </summary>
        private class AllItemInfo {
            public string name;
            public ItemObject item;

            public AllItemInfo(string name, ItemObject item) {
                this.name = name;
                this.item = item;
            }
            public override string ToString() {
                return name;
            }
        }

        public ConfigParam config;
        
        public bool bWpnOk = false;

        /// <summary>
        /// Loading config.xml file
        /// </summary>
        protected override void OnSubModuleLoad()
        {
            try {
                // The first write at load passes the module's Log folder, which fixes LogHelper's
                // directory for every later call that passes "*".
                LogHelper.WriteToFile("Reading Xml params dir:" + BasePath.Name + @"Modules/MagicWeapon/Log/"
                    , "Magic Weapon start", BasePath.Name + @"Modules/MagicWeapon/Log/");
                XmlSerializer serializer = new XmlSerializer(typeof(ConfigParam));
                using (StreamReader reader = new StreamReader(BasePath.Name + @"Modules/MagicWeapon/config.xml")) {
                    config = (ConfigParam)serializer.Deserialize(reader);
                    reader.Close();
                }
                if (config.DebugOutput) {
                    LogHelper.WriteToFile("Vampyric Weapon activé Ratio : " + config.Ratio.ToString()
                    + ",Debug : " + config.DebugOutput.ToString()
                    + " Effect : " + config.Effect.ToString(), "Fin lecture ", "*");
                }
            } catch (Exception e) {
                // Any failure, such as a missing file or malformed XML, lands here, and the
                // defaults below replace all four fields with debug logging turned on.
                LogHelper.WriteToFile(e.Message, "General opening error", "*");
                if (config == null) {
                    config = new ConfigParam();
                }
                // With this ratio, a 100-damage hit in BloodLogic heals the attacker 0.5 health
                // and changes the victim's morale by -200 × 0.005 = -1.
                config.Ratio = 0.005;
                config.DebugOutput = true;
                config.Weapon = "Kaneshige";
                config.Effect = true;
            }

        }
        /// <summary>
        /// Injecting Behaviour in battle mission in missionBehaviour
        /// </summary>
        /// <param name="mission"></param>
        public override void OnMissionBehaviourInitialize(Mission mission)
        {

            // Every mission gets a new BloodLogic, and all of them share this one config object.
            mission.AddMissionBehaviour(new BloodLogic(config));
            // bWpnOk is never set to true by CheckInventory, since it only changes its own copy, so
            // the search runs on every mission start.
            CheckInventory(bWpnOk);
            if (config.DebugOutput) {
                LogHelper.WriteToFile("Enjoy !!", "<< Mission start >>", "*");
            }
        }
        /// <summary>
        /// Finding if the Enchanted Weapon is the inventory
        /// Add the weapon if not fund
        /// </summary>
        /// <param name="bWeaponok"></param>
        private void CheckInventory(bool bWeaponok)
        {
            // After a matching name breaks the loop, this holds the match; otherwise it holds the
            // last item checked and is not used.
            AllItemInfo allItem = null;
            // Player battle inventory
            try {
                if (!bWeaponok) {
                    // If the hero has no party, the exception is caught below and the search goes
                    // on to battle equipment with the flag still false.
                    ItemRoster itemRoster = Hero.MainHero.PartyBelongedTo.ItemRoster;
                    foreach (ItemRosterElement item in itemRoster) {
                        // Matching uses the item's display name text, not an item id, so the
                        // config must hold the name exactly as shown.
                        InvItemInfo iteminfo = new InvItemInfo(item.EquipmentElement.Item.Name.ToString(), item);
                        if (iteminfo.name == config.Weapon) {
                            if (config.DebugOutput) {
                                LogHelper.WriteToFile("Found : " + iteminfo.name, "Player", "*");
                            }
                            bWeaponok = true;
                            break;
                        }
                    }
                }
            } catch (Exception e) {
                LogHelper.WriteToFile(e.Message, "Erreur Player", "*");
            }
            try {
                if (!bWeaponok) {
                    Equipment battleEquipment = Hero.MainHero.BattleEquipment;
                    // Only slots 0 to 4, cast to EquipmentIndex, are searched; higher slots are
                    // never checked.
                    for (int i = 0; i < 5; i++) {
                        EquipmentElement itemObject = battleEquipment.GetEquipmentFromSlot((EquipmentIndex)i);
                        if (!itemObject.IsEmpty && itemObject.Item.Name.ToString() == config.Weapon) {
                            bWeaponok = true;
                            if (config.DebugOutput) {
                                LogHelper.WriteToFile("Found : " + config.Weapon, "Battle equipment", "*");
                            }
                            break;
                        }
                    }
                }

            } catch (Exception e) {
                LogHelper.WriteToFile(e.Message, "Erreur BatteEquipment", "*");
            }
            // no weapon found adding
            try {
                if (!bWeaponok) {
                    // The scan stops at the first item whose name matches, so when several items
                    // share a name, the one earliest in ItemObject.All is added.
                    foreach (ItemObject item in ItemObject.All) {
                        allItem = new AllItemInfo(item.Name.ToString(), item);
                        if (allItem.name == config.Weapon) {
                            bWeaponok = true;
                            break;
                        }
                    }
                    if (bWeaponok) {
                        if (config.DebugOutput) {
                            LogHelper.WriteToFile(">>" + allItem.name, "Add weapon", "*");
                        }

                        // Adds one copy to the party roster. If no item carries the configured
                        // name, nothing is added and no message is shown.
                        Hero.MainHero.PartyBelongedTo.ItemRoster.AddToCounts(allItem.item, 1, true);
                        {
                            InformationManager.DisplayMessage(
                                new InformationMessage(String.Format("Weapon added : " + allItem.name)));
                        }
                    }
                }

            } catch (Exception e) {
                // A failure while adding is only logged, so the mission still starts without the
                // weapon.
                LogHelper.WriteToFile(e.Message, "Erreur inventory", "*");
            }
        }



    }
}
