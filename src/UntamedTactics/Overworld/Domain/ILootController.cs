using UntamedTactics.Overworld.Domain.GameDesign.Loot;
using UntamedTactics.Overworld.Domain.GameDesign.Region;

namespace UntamedTactics.Overworld.Domain
{
    /// <summary>
    /// Decides the rewards of region encounters and the wares of vendors.
    /// </summary>
    public interface ILootController
    {
        /// <summary>
        /// A reward of a concrete type (currency, experience or loot) for the requested kind, with
        /// its amount and its loot card's name in RewardId; null for None (no reward).
        /// </summary>
        EncounterReward GenerateEncounterReward(EncounterReward.EncounterRewardType type, Rarity maxRarity = Rarity.Common);
    }
}
