using System;

namespace UntamedTactics.Overworld.Domain.GameDesign.Loot
{
    /// <summary>
    /// Orb of advancement: a loot item that carries nothing beyond its name, rarity and flavour
    /// text.
    /// </summary>
    [Serializable]
    public class Orb : LootItem
    {
    }
}
