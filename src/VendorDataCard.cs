/*
 * Vendor card that builds a Vendor holding its random loot counts, vendor id and stock, with stock
 * cards stored by Name.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UntamedTactics.Overworld.Domain.GameDesign;
using UntamedTactics.Overworld.Domain.GameDesign.Camp;

[CreateAssetMenu(menuName = "Design/Vendor")]
public class VendorDataCard : DataCard
{
    [Tooltip("Stock that always appears on the vendor")]
    public List<LootItemDataCard> StandardStock = new List<LootItemDataCard>();
    [Tooltip("Stock that may appear on the vendor")]
    public List<LootItemDataCard> RandomStock = new List<LootItemDataCard>();

    [Header("Random Loot Count")]
    public int StockCount;
    public int RandomGemCount;
    public int RandomRuneCount;
    public int RandomItemCount;
    public int RandomTomeCount;
    public int ArtefactCount;

    public string VendorId;

    /// <summary>
    /// Stock lists become name lists in the same order, keeping duplicates; every entry must be a
    /// non-null card since Name is read directly. A fresh Vendor with new lists is built on each
    /// read.
    /// </summary>
    protected override DataObject Instance => new Vendor()
    {
        Name = Name,
        DisplayName = DisplayName,
        RandomGemCount = RandomGemCount,
        RandomItemCount = RandomItemCount,
        RandomRuneCount = RandomRuneCount,
        RandomTomeCount = RandomTomeCount,
        ArtefactCount = ArtefactCount,
        StockCount = StockCount,
        RandomStock = RandomStock.Select(i => i.Name).ToList(),
        StandardStock = StandardStock.Select(i => i.Name).ToList(),
        VendorId = VendorId,
    };
}
