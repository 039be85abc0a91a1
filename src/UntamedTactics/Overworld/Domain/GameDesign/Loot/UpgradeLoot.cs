using System;

namespace UntamedTactics.Overworld.Domain.GameDesign.Loot
{
    /// <summary>
    /// An amount of upgrades (wisdom), the account currency spent at the mirror.
    /// </summary>
    [Serializable]
    public class UpgradeLoot : LootItem
    {
        public int Amount { get; set; }
    }
}
