using System;

namespace UntamedTactics.Overworld.Domain.GameDesign.Region
{
    /// <summary>
    /// The reward of a region node: its kind, how much, and for loot the loot card's name.
    /// </summary>
    [Serializable]
    public class EncounterReward
    {
        /// <summary>
        /// The first five values are what is asked of the loot controller; the others are the
        /// concrete rewards it returns. The scripts spell some kinds in several ways; the
        /// spellings of one kind share a value.
        /// </summary>
        public enum EncounterRewardType
        {
            None = 0,
            Random = 1,
            CharacterPick = 2,
            RegionCompletionReward = 3,
            ArtefactReward = 4,

            Upgrades = 5,
            UPGRADE = 5,

            Artefacts = 6,
            ARTEFACT = 6,
            Artefact = 6,

            Gold = 7,
            GOLD = 7,

            Gem = 8,
            GEM = 8,

            Rune = 9,
            RUNE = 9,

            Item = 10,
            REAGENT = 10,

            Tome = 11,
            TOME = 11,

            Experience = 12,
            XP = 12,

            Heroes = 13,
        }

        public EncounterRewardType Type { get; set; }
        public int RewardAmount { get; set; }

        /// <summary>
        /// Name of the loot card for gem, rune, item and tome rewards; otherwise null or "".
        /// </summary>
        public string RewardId { get; set; }
    }
}
