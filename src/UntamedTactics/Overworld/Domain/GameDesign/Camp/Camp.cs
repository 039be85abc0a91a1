using System;
using System.Collections.Generic;

namespace UntamedTactics.Overworld.Domain.GameDesign.Camp
{
    using UntamedTactics.Overworld.Domain.GameDesign.Loot;

    /// <summary>
    /// The party's camp: its buildings and the loot waiting in the tribute chest.
    /// </summary>
    [Serializable]
    public class Camp : DataObject
    {
        public List<Building> Buildings { get; set; } = new List<Building>();
        public List<LootItem> TributeChest { get; set; } = new List<LootItem>();
    }
}
