/*
 * Builds a Quest domain object from designer-set references, storing the region, building,
 * encounter and required heroes by name rather than as cards. Each read of Instance makes a new
 * Quest.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UntamedTactics.Overworld.Domain.GameDesign;
using UntamedTactics.Overworld.Domain.GameDesign.Quests;

[CreateAssetMenu(menuName = "Design/Campaign/Quest")]
public class QuestDataCard : DataCard
{
    public RegionDataCard Region;
    public BuildingDataCard Building;
    public EncounterDataCard Encounter;
    public List<HeroDataCard> RequiredHeroes = new List<HeroDataCard>();
    public bool FinishesRegion;
    public bool FinishesRun;
    public bool IsLastBoss;
    public string ChoiceUnlock;

    /// <summary>
    /// Region and Building may be unset and then become empty strings, but Encounter must be
    /// assigned because its Name is read directly.
    /// </summary>
    protected override DataObject Instance => new Quest()
    {
        Name = Name,
        DisplayName = DisplayName,
        EncounterName = Encounter.Name,
        RegionName = Region?.Name ?? "",
        BuildingName = Building?.Name ?? "",
        RequiredCharacters = RequiredHeroes.Select(h => h.Name).ToList(),
        FinishesRegion = FinishesRegion,
        FinishesRun = FinishesRun,
        IsLastBoss = IsLastBoss,
        ChoiceUnlock = ChoiceUnlock,
    };
}
