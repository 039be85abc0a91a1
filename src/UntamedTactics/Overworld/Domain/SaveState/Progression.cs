using System;
using System.Collections.Generic;

namespace UntamedTactics.Overworld.Domain.SaveState
{
    /// <summary>
    /// What the account has achieved and unlocked across runs.
    /// </summary>
    [Serializable]
    public class Progression
    {
        /// <summary>
        /// The upgrade currency (shown as Wisdom), spent on mirror upgrades.
        /// </summary>
        public int Upgrades { get; set; }

        public bool CompletedTutorial { get; set; }

        public bool CompletedTutorialMap { get; set; }

        public bool CompletedTutorialCamp { get; set; }

        /// <summary>
        /// Names of the unlocked design cards.
        /// </summary>
        public List<string> UnlockedContent { get; set; } = new List<string>();

        public int CampaignChaptersUnlocked { get; set; }

        /// <summary>
        /// Name of the region that pays extra artefacts in the current adventure, or "".
        /// </summary>
        public string CurrentBonusRegion { get; set; } = "";

        public string PreviousBonusRegion { get; set; } = "";

        public bool UnlockedAllWisdomUpgrades { get; set; }

        public int AbilitySlotBonus { get; set; }

        public int RuneSlotBonus { get; set; }

        public int GiftTrackLevels { get; set; }

        /// <summary>
        /// Experience towards the next gift track level (0-99).
        /// </summary>
        public int GiftTrackXpProgress { get; set; }

        /// <summary>
        /// The claimed gift track levels (1-based).
        /// </summary>
        public List<int> UnlockedGifts { get; set; } = new List<int>();

        /// <summary>
        /// The chosen difficulty (0-3, see Difficulty).
        /// </summary>
        public int DifficultyMode { get; set; }

        public int AdventureModeCompletions { get; set; }

        public Progression()
        {
        }
    }
}
