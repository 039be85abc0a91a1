using System;
using System.Collections.Generic;
using System.Linq;

namespace UntamedTactics.Overworld.Domain.GameDesign.WorldSetup
{
    /// <summary>
    /// Base of the encounters (battle, event, character event, traveller): its kind, the regions
    /// it may appear in (by name), its quest objective and the experience it is worth.
    /// </summary>
    [Serializable]
    public class Encounter : DataObject
    {
        /// <summary>
        /// The kind of an encounter. The scripts spell some kinds in several ways; the spellings
        /// of one kind share a value (character events are also called SPECIAL, travellers
        /// Vendor and MERCHANT).
        /// </summary>
        public enum EncounterType
        {
            None = 0,

            Battle = 1,
            BATTLE = 1,

            Event = 2,
            EVENT = 2,

            CharacterEvent = 3,
            CHARACTEREVENT = 3,
            SPECIAL = 3,

            Traveler = 4,
            Vendor = 4,
            MERCHANT = 4,

            SCROLL = 5,
        }

        public EncounterType Type { get; set; }

        /// <summary>
        /// Names of the regions the encounter may appear in; empty means every region.
        /// </summary>
        public List<string> Regions { get; set; } = new List<string>();

        public bool IsComplete { get; set; }
        public string QuestObjective { get; set; }
        public int ExperienceValue { get; set; }

        /// <summary>
        /// True when the encounter may appear in the region of that name (always, when Regions is
        /// empty).
        /// </summary>
        public bool AvailableInRegion(string region)
        {
            return Regions == null || !Regions.Any() || Regions.Contains(region);
        }
    }
}
