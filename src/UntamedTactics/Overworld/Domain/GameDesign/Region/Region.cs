using System;
using System.Collections.Generic;
using System.Linq;

namespace UntamedTactics.Overworld.Domain.GameDesign.Region
{
    /// <summary>
    /// A region of the world: the path assigned to it (by name) and its encounter nodes, filled in
    /// when the party first enters it.
    /// </summary>
    [Serializable]
    public class Region : DataObject
    {
        public List<RegionEncounter> RegionEncounters { get; set; } = new List<RegionEncounter>();

        /// <summary>
        /// Name of the path card laid over the region, or null before it is populated.
        /// </summary>
        public string AssignedPath { get; set; }

        public bool IsComplete { get; set; }

        /// <summary>
        /// The nodes reachable from the given one: its follow-up locations, in the order listed,
        /// that exist in this region. Empty for null.
        /// </summary>
        public List<RegionEncounter> GetConnections(RegionEncounter regionEncounter)
        {
            var result = new List<RegionEncounter>();
            if (regionEncounter?.FollowupEncounters == null || RegionEncounters == null)
                return result;

            foreach (var followup in regionEncounter.FollowupEncounters)
            {
                var next = RegionEncounters.FirstOrDefault(e => e != null && e.Location == followup);
                if (next != null && !result.Contains(next))
                    result.Add(next);
            }

            return result;
        }
    }
}
