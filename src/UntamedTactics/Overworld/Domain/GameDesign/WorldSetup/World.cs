using System;
using System.Collections.Generic;

namespace UntamedTactics.Overworld.Domain.GameDesign.WorldSetup
{
    using UntamedTactics.Overworld.Domain.GameDesign.Region;

    /// <summary>
    /// The world of a run: its regions, the names of the generated assets already used (so they
    /// are not repeated), the last boss encounter and how many travellers were met.
    /// </summary>
    [Serializable]
    public class World : DataObject
    {
        public List<Region> Regions { get; set; } = new List<Region>();
        public List<string> UsedPGAssets { get; set; } = new List<string>();
        public Encounter LastBossEncounter { get; set; }
        public int TravelersEncountered { get; set; }
    }
}
