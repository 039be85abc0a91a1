using System.Collections.Generic;
using UntamedTactics.Overworld.Domain.GameDesign.Loot;

namespace UntamedTactics.Overworld
{
    /// <summary>
    /// The content the account has unlocked (by card name) and the pools built from it.
    /// </summary>
    public interface IContentController
    {
        List<string> UnlockedContent { get; }

        List<string> UnlockedUpgrades { get; }

        List<string> LockedHeroes { get; }

        List<string> UnlockedHeroes { get; }

        List<LootItem> UnlockedCraftingRecipes { get; }

        /// <summary>
        /// Rebuilds every pool from the design lists, then applies the unlocked names.
        /// </summary>
        void Initialize(List<string> unlockedContent = null);

        void LoadContent(string id);

        void LoadContent(List<string> ids);

        /// <summary>
        /// The unlocked loot: currencies (ResourcePool), gems, runes, items and tomes.
        /// </summary>
        List<LootItem> LootItemPool { get; }

        /// <summary>
        /// The currency cards' loot (gold, artefacts, upgrades).
        /// </summary>
        List<LootItem> ResourcePool { get; }

        Artefact GenerateArtefact(Rarity minRarity = Rarity.Common, Rarity maxRarity = Rarity.Mythic);

        UpgradeLoot GenerateUpgrade(Rarity minRarity = Rarity.Common, Rarity maxRarity = Rarity.Mythic);
    }
}
