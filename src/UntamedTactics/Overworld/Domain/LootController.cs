using System;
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

        public EncounterReward GenerateEncounterReward(EncounterReward.EncounterRewardType type, Rarity maxRarity = Rarity.Common)
        {
            throw new NotImplementedException();
        }
    }
}
