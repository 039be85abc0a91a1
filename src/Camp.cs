/*
 * Defines building cards that convert into Building objects and a camp card that gathers building
 * cards into a Camp by reading each card's DataObject.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UntamedTactics.Overworld.Domain.GameDesign;
using UntamedTactics.Overworld.Domain.GameDesign.Camp;

[CreateAssetMenu(menuName = "Design/Building")]
public class BuildingDataCard : DataCard
{
    protected override DataObject Instance => new Building() {
        Cost = Cost,
        Unlocked = Unlocked,
        Name = Name,
        DisplayName = DisplayName,
        HasVendor = HasVendor,
        Vendor = Vendor?.DataObject as Vendor,
        Barks = Barks
    };

    public bool Unlocked;
    public Cost Cost;

    // Vendor
    public bool HasVendor;
    public VendorDataCard Vendor;

    public List<string> Barks;
}

[CreateAssetMenuAttribute(menuName = "Design/Camp")]
public class CampDataCard : DataCard
{
    /// <summary>
    /// Null entries in Buildings are skipped before conversion, so an empty inspector slot adds no
    /// null building to the camp.
    /// </summary>
    protected override DataObject Instance => new Camp() {
        Name = Name,
        Buildings = Buildings.Where(b => b != null).Select(b => b.DataObject as Building).ToList()

    };

    public List<BuildingDataCard> Buildings;
}
