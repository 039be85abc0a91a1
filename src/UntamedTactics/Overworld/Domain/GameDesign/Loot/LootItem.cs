using System;

namespace UntamedTactics.Overworld.Domain.GameDesign.Loot
{
    /// <summary>
    /// Base of everything that can be looted, bought or sold: runes, gems, items (potions), tomes,
    /// orbs and the currencies (gold, artefacts, upgrades). Built by the loot cards, which set the
    /// rarity, the flavour text and a sell price of a quarter of the rolled buy price.
    /// </summary>
    [Serializable]
    public class LootItem : DataObject
    {
        public Rarity Rarity { get; set; }
        public string FlavorText { get; set; }

        /// <summary>
        /// What a vendor asks for the item.
        /// </summary>
        private Cost? buyPrice;

        /// <summary>
        /// The price to buy it. A loot card sets only the sell price (a quarter of the price it
        /// rolled), so unless a price was given the buy price is four times the sell price.
        /// </summary>
        public Cost BuyPrice
        {
            get { return buyPrice ?? new Cost { Amount = SellPrice.Amount * 4, CostCurrency = SellPrice.CostCurrency }; }
            set { buyPrice = value; }
        }

        /// <summary>
        /// What salvaging the item pays.
        /// </summary>
        public Cost SellPrice { get; set; }

        /// <summary>
        /// The lowest and highest buy price of each rarity, in gold; a rarity above Legendary
        /// (Mythic, Elite) uses the last band.
        /// </summary>
        private static readonly int[,] PriceBands =
        {
            { 20, 30 },   // Common
            { 35, 50 },   // Uncommon
            { 60, 80 },   // Rare
            { 90, 120 },  // Epic
            { 140, 180 }, // Legendary
            { 200, 250 }, // Mythic and above
        };

        /// <summary>
        /// Rolls a buy price for this item within the band of its rarity (inclusive) and makes it
        /// the item's BuyPrice; the card keeps the result as its RolledBuyPrice. Paid in gold.
        /// </summary>
        public virtual Cost EvaluateItemPrice()
        {
            var band = Math.Max(0, Math.Min((int)Rarity, PriceBands.GetLength(0) - 1));
            var cost = new Cost
            {
                Amount = Nest.Core.Util.RNG.Range(PriceBands[band, 0], PriceBands[band, 1] + 1),
                CostCurrency = Currency.Depth,
            };
            BuyPrice = cost;
            return cost;
        }
    }
}
