/*
 * Builds a World whose Regions are each region card's DataObject cast to Region, null for any
 * other type.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UntamedTactics.Overworld.Domain.GameDesign;
using UntamedTactics.Overworld.Domain.GameDesign.WorldSetup;

[CreateAssetMenu(menuName = "Design/World")]
public class WorldDataCard : DataCard
{
    public List<RegionDataCard> Regions;

    protected override DataObject Instance => new World
    {
        Name = Name,
        Regions = Regions.Select(r => r.DataObject as UntamedTactics.Overworld.Domain.GameDesign.Region.Region).ToList(),
    };

}
