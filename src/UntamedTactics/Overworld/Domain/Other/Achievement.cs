using System;
using UntamedTactics.Overworld.Domain.GameDesign;

namespace UntamedTactics.Overworld.Domain.Other
{
    /// <summary>
    /// A storefront achievement; its Name is the name of its type.
    /// </summary>
    [Serializable]
    public class Achievement : DataObject
    {
        public enum AchievementType
        {
            PGEasy,
            PGNormal,
            PGHard,
            PGExpert,
            MAX_UPGRADES,
            RunesmithLorraine,
            MerchantDorian
        }

        public AchievementType AchievementId { get; set; }

        /// <summary>
        /// The progress at which the achievement is complete (1 for a single-step achievement).
        /// </summary>
        public int MaxProgress { get; set; }

        public bool IsComplete { get; set; }

        public Achievement()
        {
        }
    }
}
