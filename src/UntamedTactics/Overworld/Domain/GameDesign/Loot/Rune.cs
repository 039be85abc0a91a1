using System;
using System.Collections.Generic;
using UntamedTactics.Overworld.Domain.GameDesign.Battle;

namespace UntamedTactics.Overworld.Domain.GameDesign.Loot
{
    /// <summary>
    /// A passive equipped in a hero's rune slot: a list of triggered effects.
    /// </summary>
    [Serializable]
    public class Rune : LootItem
    {
        public RuneCategory Category { get; set; }
        public List<CompositeEffectData> Effects { get; set; } = new List<CompositeEffectData>();

        /// <summary>
        /// The group a rune is sorted and labelled by (the forge orders its recipes by it and shows
        /// the localised name).
        /// </summary>
        public enum RuneCategory
        {
            Offense,
            Defense,
            Utility
        }
    }
}
