using System;
using System.Collections.Generic;
using Nest.Core.Domain.Data;

namespace UntamedTactics.Overworld.Domain.GameDesign.Loot
{
    /// <summary>
    /// Read once by a hero: its modifiers change the hero's attributes for good.
    /// </summary>
    [Serializable]
    public class Tome : LootItem
    {
        public List<ValueModifier> Effects { get; set; } = new List<ValueModifier>();
    }
}
