/*
 * Base for loot cards. Subclasses supply LootItem, and this class adds pricing and bag generation.
 * A buy price is rolled once and kept on the asset, and each Instance read derives the sell price
 * from it.
 */
using System.Collections.Generic;
using UntamedTactics.Overworld.Domain.GameDesign;
using UntamedTactics.Overworld.Domain.GameDesign.Loot;
using UnityEngine;

public abstract class LootItemDataCard : DataCard
{
    public string FlavorText;
    public Currency CostCurrency;
    public Rarity Rarity;
    [HideInInspector] public Cost RolledBuyPrice;
    
    protected abstract LootItem LootItem { get; }

    public void RollBuyPrice()
    {
        RolledBuyPrice = this.LootItem.EvaluateItemPrice();
    }

    protected override DataObject Instance
    {
        get
        {
            LootItem lootItem = this.LootItem;
            // A stored amount of zero or less counts as not yet rolled, so the first read rolls a
            // price and later reads reuse it.
            if (RolledBuyPrice.Amount <= 0)
                RolledBuyPrice = lootItem.EvaluateItemPrice();

            // The sell price is a quarter of the buy price, truncated and always in Depth: a buy
            // price of 30 gives 7.
            lootItem.SellPrice = new Cost
            {
                Amount = (int)(RolledBuyPrice.Amount*.25f),
                CostCurrency = Currency.Depth,
            };
            FlavorDescription = this.FlavorText;
            return lootItem;
        }
    }

    public List<LootItem> GenerateLootBag()
    {
        return GenerateLootBag(DefaultBagSize);
    }
    public List<LootItem> GenerateLootBag(int amount)
    {
        List<LootItem> bag = new List<LootItem>();
        // Each pass reads LootItem again, so every entry is a separate build and a pool picks anew
        // each time. An amount of zero or less gives an empty bag.
        for (int i = 0; i < amount; i++)
        {
            bag.Add(LootItem);
        }

        return bag;
    }

    public virtual bool HasCollection => false;
    public virtual int DefaultBagSize => 1;
}
