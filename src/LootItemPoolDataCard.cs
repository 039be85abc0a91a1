/*
 * Loot card that stands for a random choice among other loot cards. Every LootItem read picks one
 * Pool entry through RNG.Range and returns that card's DataObject.
 */
using System.Collections.Generic;
using UntamedTactics.Overworld.Domain.GameDesign;
using Nest.Core.Util;
using UnityEngine;
using UntamedTactics.Overworld.Domain.GameDesign.Loot;

[CreateAssetMenu(menuName = "Design/Loot/Loot Pool")]
public class LootItemPoolDataCard : LootItemDataCard
{
    public List<LootItemDataCard> Pool;

    [Tooltip("How many items will be generated in a loot Bag")]
    public int BagSize = 3;

    protected override bool AddMetaData => false;

    protected override LootItem LootItem => Pool[RNG.Range(0, Pool.Count)].DataObject as LootItem;

    public override bool HasCollection => true;
    /// <summary>
    /// Bags from this card default to BagSize items, each picked independently.
    /// </summary>
    public override int DefaultBagSize => BagSize;
}
