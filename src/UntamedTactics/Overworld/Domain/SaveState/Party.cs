using System;
using System.Collections.Generic;
using UntamedTactics.Overworld.Domain.GameDesign;
using UntamedTactics.Overworld.Domain.GameDesign.Battle;

namespace UntamedTactics.Overworld.Domain.SaveState
{
    /// <summary>
    /// The heroes of a run, their shared currencies and experience, and where they are.
    /// </summary>
    [Serializable]
    public class Party : DataObject
    {
        public List<Hero> Heroes { get; set; } = new List<Hero>();

        public int Gold { get; set; }

        /// <summary>
        /// Artefacts, spent at the camp forge.
        /// </summary>
        public int Artefacts { get; set; }

        /// <summary>
        /// Experience towards the next level.
        /// </summary>
        public int Experience { get; set; }

        /// <summary>
        /// Experience needed for the next level.
        /// </summary>
        public int MaxExperience { get; set; } = 100;

        public int Level { get; set; }

        /// <summary>
        /// Order, 0-100.
        /// </summary>
        public int Stealth { get; set; }

        /// <summary>
        /// Chaos, 0-100.
        /// </summary>
        public int Threat { get; set; }

        public PartyLocation Location { get; set; }

        /// <summary>
        /// Name of the region being visited, or "" outside a region.
        /// </summary>
        public string RegionName { get; set; } = "";

        /// <summary>
        /// Name of the region node the party stands on.
        /// </summary>
        public string RegionLocation { get; set; } = "";

        public bool HasLootedTribute { get; set; }

        /// <summary>
        /// A camp visit is due (set when a region is finished, used up by the visit).
        /// </summary>
        public bool CampVisitPending { get; set; }

        /// <summary>
        /// Encounter-reward rerolls spent this run.
        /// </summary>
        public int RewardRerollsUsed { get; set; }

        public Party()
        {
        }
    }
}
