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
            MerchantDorian,

            // Campaign completion: one a chapter (by its place in the campaign), and the whole
            // campaign.
            CampaignChapter1,
            CampaignChapter2,
            CampaignChapter3,
            CampaignChapter4,
            CampaignComplete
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
