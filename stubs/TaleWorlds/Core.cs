// Plain stand-in for the game engine's assemblies, not the engine.
using System;
using System.Collections;
using System.Collections.Generic;

namespace TaleWorlds.Core
{
    public class ItemObject {
        /// <summary>
        /// The item catalogue, filled by the host.
        /// </summary>
        public static List<ItemObject> All { get; set; } = new List<ItemObject>();

        /// <summary>
        /// The display name.
        /// </summary>
        public string Name { get; set; }

        public ItemObject(string name)
        {
            Name = name;
        }
    }

    public struct EquipmentElement {
        public ItemObject Item { get; }
        public bool IsEmpty { get { return Item == null; } }

        public EquipmentElement(ItemObject item)
        {
            Item = item;
        }
    }

    public struct ItemRosterElement {
        public EquipmentElement EquipmentElement { get; }
        public int Amount { get; }

        public ItemRosterElement(ItemObject item, int amount)
        {
            EquipmentElement = new EquipmentElement(item);
            Amount = amount;
        }
    }

    public class ItemRoster : IEnumerable<ItemRosterElement> {
        private readonly List<ItemRosterElement> _elements = new List<ItemRosterElement>();

        /// <summary>
        /// Raises the item's amount, or adds it at the front or the end of the roster.
        /// </summary>
        public void AddToCounts(ItemObject item, int number, bool insertAtFront)
        {
            int index = _elements.FindIndex(e => e.EquipmentElement.Item == item);
            if (index >= 0) {
                _elements[index] = new ItemRosterElement(item, _elements[index].Amount + number);
            } else {
                _elements.Insert(insertAtFront ? 0 : _elements.Count, new ItemRosterElement(item, number));
            }
        }

        public IEnumerator<ItemRosterElement> GetEnumerator()
        {
            return _elements.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// Weapon slots first; the slots after them are not used here.
    /// </summary>
    public enum EquipmentIndex {
        Weapon0, Weapon1, Weapon2, Weapon3, Weapon4, NumEquipmentSetSlots
    }

    public class Equipment {
        private readonly EquipmentElement[] _slots = new EquipmentElement[(int)EquipmentIndex.NumEquipmentSetSlots];

        public EquipmentElement this[EquipmentIndex index] {
            get { return _slots[(int)index]; }
            set { _slots[(int)index] = value; }
        }

        public EquipmentElement GetEquipmentFromSlot(EquipmentIndex index)
        {
            return this[index];
        }
    }

    public class Monster {
        public int MainHandItemBoneIndex { get; set; }
        public int ThoraxLookDirectionBoneIndex { get; set; }
    }

    public class Game {
        public static Game Current { get; set; }
        public Monster HumanMonster { get; set; }
    }

    public class InformationMessage {
        public string Information { get; }

        public InformationMessage(string information)
        {
            Information = information;
        }
    }

    public static class InformationManager {
        /// <summary>
        /// Shows the message; here it is written on the console.
        /// </summary>
        public static void DisplayMessage(InformationMessage message)
        {
            Console.WriteLine(message.Information);
        }
    }

    public enum AgentAttackType {
        Standard
    }
}
