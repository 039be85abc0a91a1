using System;

namespace UntamedTactics.Overworld.Domain.GameDesign.Loot
{
    /// <summary>
    /// An amount of artefacts, the currency spent at the camp forge.
    /// </summary>
    [Serializable]
    public class Artefact : LootItem
    {
        public int Amount { get; set; }
    }
}
