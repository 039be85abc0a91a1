using System;
using System.Collections.Generic;

namespace UntamedTactics.Overworld.Domain.GameDesign
{
    /// <summary>
    /// The attribute gains a unit gets on each level up, set on its unit card.
    /// </summary>
    [Serializable]
    public class LevelUp
    {
        /// <summary>
        /// One gain: the attribute's name (a UnitAttr name) and the amount added.
        /// </summary>
        [Serializable]
        public class AttributeGain
        {
            public string Attribute;
            public int Amount;
        }

        public List<AttributeGain> AttributeGains = new List<AttributeGain>();
    }
}
