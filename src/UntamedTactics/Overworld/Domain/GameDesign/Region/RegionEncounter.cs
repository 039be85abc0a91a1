using System;
using System.Collections.Generic;

namespace UntamedTactics.Overworld.Domain.GameDesign.Region
{
    using UntamedTactics.Overworld.Domain.GameDesign.WorldSetup;

    /// <summary>
    /// One node of a region's path: where it is (Name, DisplayName and Location are the path
    /// node's location; "Start" and "End" are reserved), what kind of encounter it holds, the
    /// encounter once generated, and its reward.
    /// </summary>
    [Serializable]
    public class RegionEncounter : DataObject
    {
        public string Location { get; set; }

        /// <summary>
        /// Locations of the nodes that follow this one.
        /// </summary>
        public List<string> FollowupEncounters { get; set; } = new List<string>();

        public bool IsHidden { get; set; }
        public bool IsQuest { get; set; }
        public bool IsRewarded { get; set; }
        public bool IsComplete { get; set; }
        public Encounter.EncounterType EncounterType { get; set; }
        public WinCondition WinCondition { get; set; }

        /// <summary>
        /// The encounter played here; null until generated.
        /// </summary>
        public Encounter Encounter { get; set; }

        public EncounterReward Reward { get; set; }
    }
}
