using System;
using UntamedTactics.Overworld.Domain.GameDesign.Battle;

namespace UntamedTactics.Overworld.Domain.GameDesign.Loot
{
    /// <summary>
    /// A usable item ("potion"): carries the ability the hero gets while the item is equipped.
    /// </summary>
    [Serializable]
    public class Item : LootItem
    {
        public AbilityData AbilityData { get; set; }
    }
}
