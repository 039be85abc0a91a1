/*
 * Describes a map path as named nodes linked by location-name strings, with the Start, End and
 * Choke roles read from the Location text. It also lists the regions where the path may appear.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using UntamedTactics.Overworld.Domain.GameDesign;

[System.Serializable]
public class PathNode
{
    public string Location;
    public PGEncounterType EncounterType;

    public List<string> Connections;

    public bool IsQuestNode;
    public bool IsHidden;
    public bool IsChokePoint => Location == "Choke";
    public bool IsExitPoint => Location == "End";
    public bool IsStartPoint => Location == "Start";
    public int Priority;

    public EncounterDataCard SetEncounter;

    public enum PGEncounterType
    {
        Auto,
        Event,
        Battle,
        Traveller,
        None,
        CharacterEvent
    }
}

[System.Serializable]
[CreateAssetMenu(menuName = "Design/Path")]
public class PathDataCard : DataCard
{
    public List<RegionDataCard> AvailableInRegions;
    public List<PathNode> Nodes;

    protected override DataObject Instance => null;

    /// <summary>
    /// Returns null when no node has the Location "Start".
    /// </summary>
    public PathNode Start => Nodes.FirstOrDefault(n => n.IsStartPoint);

    public PathNode Choke => Nodes.FirstOrDefault(n => n.IsChokePoint);

    public int QuestPositions => Nodes.Count(n => n.IsQuestNode && n.EncounterType != PathNode.PGEncounterType.None);
        
    /// <summary>
    /// Resolves each connection name to the first node with that Location. A name with no matching
    /// node makes First throw.
    /// </summary>
    public List<PathNode> Connections(PathNode node) =>
        node.Connections.Select(c => Nodes.First(n => n.Location == c)).ToList();
    
    public bool AvailableInRegion(string region)
    {
        // An empty region list means the path is available in every region.
        var available = AvailableInRegions.Select(r => r.Name).ToList();
        return available == null || !available.Any() || available.Contains(region);
    }

}
