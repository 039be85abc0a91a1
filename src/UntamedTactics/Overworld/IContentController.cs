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
    }
}
