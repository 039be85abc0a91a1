using System;
using System.Collections.Generic;

namespace UntamedTactics.Overworld.Domain.GameDesign
{
    using UntamedTactics.Overworld.Domain.GameDesign.Battle;
    using UntamedTactics.Overworld.Domain.GameDesign.Loot;

    /// <summary>
    /// The game's design deck built from the game design card: every ability, unit, item, rune and
    /// loot item as runtime objects.
    /// </summary>
    [Serializable]
    public class GameDesign
    {
        public List<AbilityData> Abilities { get; set; } = new List<AbilityData>();
        public List<Unit> Units { get; set; } = new List<Unit>();
        public List<Item> Items { get; set; } = new List<Item>();
        public List<Rune> Runes { get; set; } = new List<Rune>();
        public List<LootItem> AllLoot { get; set; } = new List<LootItem>();
    }
}
