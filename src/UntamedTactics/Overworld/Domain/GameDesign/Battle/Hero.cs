using System;
using System.Collections.Generic;
using System.Linq;
using UntamedTactics.Overworld.Domain.GameDesign.Loot;

namespace UntamedTactics.Overworld.Domain.GameDesign.Battle
{
    /// <summary>
    /// A party hero: built by its hero card (stats as attributes keyed by UnitAttr names), saved
    /// with the run. HeroKit holds the name of the kit applied last.
    /// </summary>
    [Serializable]
    public class Hero : Unit
    {
        public string Class { get; set; }
        public int Level { get; set; }
        public string HeroKit { get; set; }
        public List<HeroKit> Kits { get; set; } = new List<HeroKit>();
        public List<HeroClass> Classes { get; set; } = new List<HeroClass>();
        public List<Item> Items { get; set; } = new List<Item>();
        public List<Rune> Runes { get; set; } = new List<Rune>();
        public List<AbilityData> Abilities { get; set; } = new List<AbilityData>();
        public AbilityData ReactAbility { get; set; }
        public LevelUp AttributeGainsOnLevelup { get; set; }

        /// <summary>
        /// Applies the kit of that name from Kits: the hero takes the kit's abilities, its rune
        /// (as the only rune) and its reaction, and remembers the kit's name.
        /// </summary>
        public void ApplyKit(string kitName)
        {
            var kit = Kits?.FirstOrDefault(k => k != null && k.Name == kitName);
            if (kit == null)
                throw new ArgumentException($"Hero {Name} has no kit named {kitName}", nameof(kitName));

            HeroKit = kit.Name;
            Abilities = kit.Abilities?.Where(a => a != null).ToList() ?? new List<AbilityData>();
            Runes = kit.Rune != null ? new List<Rune> { kit.Rune } : new List<Rune>();
            ReactAbility = kit.Reaction;
        }
    }
}
