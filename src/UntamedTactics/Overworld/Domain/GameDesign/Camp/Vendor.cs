using System;
using System.Collections.Generic;
using UntamedTactics.Overworld.Domain.GameDesign.Loot;
using UntamedTactics.Overworld.Domain.GameDesign.Region;

namespace UntamedTactics.Overworld.Domain.GameDesign.Camp
{
    /// <summary>
    /// A vendor: the stock it always and may carry (loot card names), how many random goods of
    /// each kind it adds, and its current stock (Items, loot card names).
    /// </summary>
    [Serializable]
    public class Vendor : DataObject
    {
        public string VendorId { get; set; }
        public int StockCount { get; set; }
        public int RandomGemCount { get; set; }
        public int RandomRuneCount { get; set; }
        public int RandomItemCount { get; set; }
        public int RandomTomeCount { get; set; }
        public int ArtefactCount { get; set; }
        public List<string> StandardStock { get; set; } = new List<string>();
        public List<string> RandomStock { get; set; } = new List<string>();

        /// <summary>
        /// The goods on sale now (loot card names).
        /// </summary>
        public List<string> Items { get; set; } = new List<string>();

        /// <summary>
        /// Rebuilds Items: the standard stock, picks from the random stock, and random gems,
        /// runes, items, tomes and artefacts from the loot controller (the card's counts plus the
        /// extra counts given).
        /// </summary>
        public void RefreshStock(ILootController lootController, int extraGems, int extraRunes, int extraItems, int extraTomes, int extraArtefacts)
        {
            var items = new List<string>(StandardStock ?? new List<string>());

            var randomStock = new List<string>(RandomStock ?? new List<string>());
            for (var i = 0; i < StockCount && randomStock.Count > 0; i++)
            {
                var index = Nest.Core.Util.RNG.Range(0, randomStock.Count);
                items.Add(randomStock[index]);
                randomStock.RemoveAt(index);
            }

            void AddRandom(EncounterReward.EncounterRewardType kind, int count)
            {
                for (var i = 0; i < count; i++)
                {
                    items.Add(lootController.GenerateEncounterReward(kind, Rarity.Mythic).RewardId);
                }
            }

            AddRandom(EncounterReward.EncounterRewardType.Gem, RandomGemCount + extraGems);
            AddRandom(EncounterReward.EncounterRewardType.Rune, RandomRuneCount + extraRunes);
            AddRandom(EncounterReward.EncounterRewardType.Item, RandomItemCount + extraItems);
            AddRandom(EncounterReward.EncounterRewardType.Tome, RandomTomeCount + extraTomes);
            AddRandom(EncounterReward.EncounterRewardType.Artefacts, ArtefactCount + extraArtefacts);

            Items = items;
        }
    }
}
