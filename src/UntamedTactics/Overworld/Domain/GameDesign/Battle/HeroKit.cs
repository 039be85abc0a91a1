using System;
using System.Collections.Generic;
using UntamedTactics.Overworld.Domain.GameDesign.Loot;

namespace UntamedTactics.Overworld.Domain.GameDesign.Battle
{
    /// <summary>
    /// A starting loadout of a hero: its abilities, its rune and its reaction. Hero.ApplyKit copies
    /// them onto the hero.
    /// </summary>
    [Serializable]
    public class HeroKit : DataObject
    {
        public List<AbilityData> Abilities { get; set; } = new List<AbilityData>();
        public Rune Rune { get; set; }
        public AbilityData Reaction { get; set; }
    }
}
