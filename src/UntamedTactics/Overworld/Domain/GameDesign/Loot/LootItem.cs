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
        public Cost BuyPrice { get; set; }

        /// <summary>
        /// What salvaging the item pays.
        /// </summary>
        public Cost SellPrice { get; set; }

        /// <summary>
        /// Rolls a buy price for this item; the card keeps the result as its RolledBuyPrice.
        /// </summary>
        public virtual Cost EvaluateItemPrice()
        {
            throw new NotImplementedException();
        }
    }
}
