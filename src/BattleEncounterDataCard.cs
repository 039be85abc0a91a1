/*
 * Defines a battle encounter design asset, created from the Design/Encounters/Battle asset menu,
 * and converts it into a BattleEncounter domain object. Each read of the Encounter property builds
 * a new object from the card's current field values.
 */
using System.Linq;
using Assets.Scripts.Design;
using UnityEngine;
using UntamedTactics.Overworld.Domain.GameDesign;
using UntamedTactics.Overworld.Domain.GameDesign.Quests;
using UntamedTactics.Overworld.Domain.GameDesign.WorldSetup;

[CreateAssetMenu(menuName = "Design/Encounters/Battle")]
public class BattleEncounterDataCard : EncounterDataCard
{
    // Battle Data
    [Header("Battle Data")]
    public BattleMapDataCard Map;
    public Dorrador.DialogueSystem.DataContainers.DialogueContainer StartDialogue;
    public Dorrador.DialogueSystem.DataContainers.DialogueContainer EndDialogue;
    public string Goal;
    public WinCondition WinCondition;
    public bool IsBossFight;
    // Visuals
    [Header("Custom Visuals & Sound")]
    public GameObject Lighting;
    public GameObject Atmosphere;
    public Sprite Background;
    public MapEnvironmentDataCard CustomEnvironment;
    public VoiceOverDataCard VoiceOver;
    public AudioClip Music;
    public AudioClip Ambience;

    // Quest Data
    [Header("Quest Data")]
    public string QuestObjective;
    public int ExperienceValue;
    /// <summary>
    /// Only the battle, goal, quest and region fields are copied; the dialogue, visual and audio
    /// fields stay on the card. Map becomes null when it is unassigned or when its data object is
    /// not a BattleMap, and Regions keeps only the region names.
    /// </summary>
    public override Encounter Encounter => new BattleEncounter() {
        Name = Name,
        DisplayName = DisplayName,
        Map = Map?.DataObject as BattleMap,
        Goal = Goal,
        QuestObjective = QuestObjective,
        ExperienceValue = ExperienceValue,
        WinCondition = WinCondition,
        IsBossFight = IsBossFight,
                Regions = AvailableInRegions.Select(r => r.Name).ToList()
    };
}
