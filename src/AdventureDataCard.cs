/*
 * Holds an adventure's regions, paths and required region count for the editor; Instance returns
 * null, so it builds no data object itself.
 */
using System.Collections.Generic;
using UnityEngine;
using UntamedTactics.Overworld.Domain.GameDesign;

[CreateAssetMenu(menuName = "Design/Campaign/Adventure")]
public class AdventureDataCard : DataCard
{
    public List<RegionDataCard> Regions = new List<RegionDataCard>();
    public List<PathDataCard> Paths = new List<PathDataCard>();
    public int RequiredRegions = 3;

    protected override DataObject Instance => null;
}
