using System;
using System.Linq;
using Nest.Core.Util;
using UntamedTactics.Overworld.Domain.GameDesign.Loot;
using UntamedTactics.Overworld.Domain.GameDesign.Region;

namespace UntamedTactics.Overworld.Domain
{
    /// <summary>
    /// The loot controller of the overworld, drawing on the unlocked content pools.
    /// </summary>
    public class LootController : ILootController
    {
        private readonly IContentController contentController;

        public LootController(IContentController contentController)
        {
            this.contentController = contentController;
        }

        /// <summary>
        /// Turns a request into a concrete reward. None (the exit node of a region) gives no reward
        /// (null): the exit pays the region's completion reward instead; CharacterPick (a battle node) one gem, rune, item or tome of
        /// at most maxRarity for a hero to take; Random any unlocked loot of at most maxRarity,
        /// currencies included; RegionCompletionReward the upgrades of an upgrades card;
        /// ArtefactReward the artefacts of an artefact card. Every reward carries its loot card's
        /// name as RewardId and, for currencies, their amount.
        /// </summary>
        public EncounterReward GenerateEncounterReward(EncounterReward.EncounterRewardType type, Rarity maxRarity = Rarity.Common)
        {
            switch (type)
            {
                case EncounterReward.EncounterRewardType.None:
                    return null;
                case EncounterReward.EncounterRewardType.CharacterPick:
                    return FromLoot(Pick(contentController.LootItemPool
                        .Where(l => l != null && !contentController.ResourcePool.Contains(l) && l.Rarity <= maxRarity).ToList(), type, maxRarity));
                case EncounterReward.EncounterRewardType.Random:
                    return FromLoot(Pick(contentController.LootItemPool.Where(l => l != null && l.Rarity <= maxRarity).ToList(), type, maxRarity));
                case EncounterReward.EncounterRewardType.RegionCompletionReward:
                    return FromLoot(contentController.GenerateUpgrade());
                case EncounterReward.EncounterRewardType.ArtefactReward:
                    return FromLoot(contentController.GenerateArtefact());
                default:
                    // A concrete kind asked for directly: a piece of unlocked loot of that kind.
                    return FromLoot(Pick(contentController.LootItemPool
                        .Where(l => l != null && l.Rarity <= maxRarity && KindOf(l) == type).ToList(), type, maxRarity));
            }
        }

        private static LootItem Pick(System.Collections.Generic.List<LootItem> candidates, EncounterReward.EncounterRewardType type, Rarity maxRarity)
        {
            if (candidates.Count == 0)
            {
                throw new InvalidOperationException($"No unlocked loot for a {type} reward of at most {maxRarity}");
            }

            return candidates[RNG.Range(0, candidates.Count)];
        }

        private static EncounterReward FromLoot(LootItem loot)
        {
            return new EncounterReward
            {
                Type = KindOf(loot),
                RewardAmount = AmountOf(loot),
                RewardId = loot.Name,
            };
        }

        private static EncounterReward.EncounterRewardType KindOf(LootItem loot)
        {
            switch (loot)
            {
                case GoldLoot _: return EncounterReward.EncounterRewardType.Gold;
                case Artefact _: return EncounterReward.EncounterRewardType.Artefacts;
                case UpgradeLoot _: return EncounterReward.EncounterRewardType.Upgrades;
                case Gem _: return EncounterReward.EncounterRewardType.Gem;
                case Rune _: return EncounterReward.EncounterRewardType.Rune;
                case Item _: return EncounterReward.EncounterRewardType.Item;
                case Tome _: return EncounterReward.EncounterRewardType.Tome;
                default: throw new ArgumentException($"{loot?.GetType().Name ?? "null"} is not a reward kind", nameof(loot));
            }
        }

        private static int AmountOf(LootItem loot)
        {
            switch (loot)
            {
                case GoldLoot gold: return gold.Amount;
                case Artefact artefact: return artefact.Amount;
                case UpgradeLoot upgrades: return upgrades.Amount;
                default: return 1;
            }
        }
    }
}
