/*
 * Region card that picks a random map environment for outdoor or interior maps and builds a Region
 * object that starts with an empty encounter list.
 */
using System.Collections.Generic;
using System.Linq;
using Nest.Core.Util;
using UnityEngine;
using UntamedTactics.Overworld.Domain.GameDesign;
using UntamedTactics.Overworld.Domain.GameDesign.Region;

[CreateAssetMenu(menuName = "Design/World/Region")]
public class RegionDataCard : DataCard
{
    [System.Serializable]
    public class MapEnvironmentSetup
    {
        public MapEnvironmentDataCard Environment;
    }

    public List<MapEnvironmentSetup> MapEnvironments;
    public List<MapEnvironmentSetup> MapEnvironmentsInterior;

    /// <summary>
    /// An interior request uses the interior list only when it has entries, otherwise it falls back
    /// to MapEnvironments, which must be non-empty for First to find an entry.
    /// </summary>
    public MapEnvironmentDataCard GetRegionMapEnvironment(bool isInterior = false)
    {
        if(isInterior && MapEnvironmentsInterior.Count > 0)
        {
            return MapEnvironmentsInterior.Randomize().First().Environment;
        }
        return MapEnvironments.Randomize().First().Environment;
    }

    protected override DataObject Instance => new Region()
    {
        Name = Name,
        DisplayName = DisplayName,
        RegionEncounters = new List<RegionEncounter>()
    };
}
