using System;
using System.Collections.Generic;
using UntamedTactics.Overworld.Domain.GameDesign.Loot;

namespace UntamedTactics.Overworld.Domain.GameDesign.Battle
{
    /// <summary>
    /// A hero class: the pools that level-up choices are drawn from (runes and abilities, tagged
    /// with the class) and the class reaction.
    /// </summary>
    [Serializable]
    public class HeroClass : DataObject
    {
        public List<Rune> RunePool { get; set; } = new List<Rune>();
        public List<AbilityData> AbilityPool { get; set; } = new List<AbilityData>();
        public AbilityData Reaction { get; set; }
    }
}
