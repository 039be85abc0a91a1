using System;

namespace UntamedTactics.Overworld.Domain.GameDesign.Loot
{
    /// <summary>
    /// An amount of gold for the party.
    /// </summary>
    [Serializable]
    public class GoldLoot : LootItem
    {
        public int Amount { get; set; }
    }
}
