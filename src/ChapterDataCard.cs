/*
 * Defines a chapter design asset and converts it into a Chapter. Quest cards become Quest objects
 * and the intro encounter card becomes an Encounter. Region, reward and path cards are reduced to
 * their names.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UntamedTactics.Overworld.Domain.GameDesign;
using UntamedTactics.Overworld.Domain.GameDesign.Quests;
using UntamedTactics.Overworld.Domain.GameDesign.WorldSetup;

[CreateAssetMenu(menuName = "Design/Campaign/Chapter")]
public class ChapterDataCard : DataCard
{
    /// <summary>
    /// The explicit == null test uses Unity's overloaded equality, which also treats a destroyed or
    /// missing asset reference as null; the ?. operator would not do this. When no intro card is
    /// set, IntroEncounter on the Chapter is null.
    /// </summary>
    protected override DataObject Instance => new Chapter() {
        Name = Name,
        DisplayName = DisplayName,

        Quests = Quests.Select(q => q.DataObject as Quest).ToList(),
        IntroEncounter = (IntroEncounter == null) ? null : IntroEncounter.DataObject as Encounter,
        AvailableRegions = AvailableRegions.Select(r => r.Name).ToList(),
        Rewards = Rewards.Select(r => r.Name).ToList(),
        RegionsRequired = RequiredRegions,
        AvailablePaths = AvailablePaths.Select(p => p.Name).ToList(),
        DefaultPartyLocation = DefaultPartyLocation,
        DisableCampVisit = DisableCampVisit,
        ChapterNumber = ChapterNumber
    };

    public List<QuestDataCard> Quests = new List<QuestDataCard>();
    public List<PathDataCard> AvailablePaths = new List<PathDataCard>();
    public List<RegionDataCard> AvailableRegions = new List<RegionDataCard>();
    public int RequiredRegions = 2;
    public List<DataCard> Rewards = new List<DataCard>();
    public EncounterDataCard IntroEncounter;
    public PartyLocation DefaultPartyLocation = PartyLocation.Wander;

    public bool DisableCampVisit = false;

    /// <summary>
    /// CinematicIntro and CinematicOutro are not copied into the Chapter built above.
    /// </summary>
    public GameObject CinematicIntro;
    public GameObject CinematicOutro;

    public int ChapterNumber;
}
