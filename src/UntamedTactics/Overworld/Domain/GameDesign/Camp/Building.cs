using System;
using System.Collections.Generic;

namespace UntamedTactics.Overworld.Domain.GameDesign.Camp
{
    /// <summary>
    /// A camp building: whether it is open, its price, its vendor if it has one, and the barks
    /// its keeper says.
    /// </summary>
    [Serializable]
    public class Building : DataObject
    {
        public Cost Cost { get; set; }
        public bool Unlocked { get; set; }
        public bool HasVendor { get; set; }
        public Vendor Vendor { get; set; }
        public List<string> Barks { get; set; } = new List<string>();
    }
}
