/*
 * Card holding dialogue, voice-over and quest fields for an event encounter; it builds a new
 * EventEncounter on every read of Encounter.
 */
using System.Linq;
using Dorrador.DialogueSystem.DataContainers;
using UnityEngine;
using UntamedTactics.Domain.Ability;
using UntamedTactics.Overworld.Domain.GameDesign.WorldSetup;

[CreateAssetMenu(menuName = "Design/Encounters/Event")]
public class EventEncounterDataCard : EncounterDataCard
{
    [Header("Event Data")]
    public DialogueContainer Dialogue;
    public VoiceOverDataCard VoiceOver;
    
    [Header("Quest Data")]
    public string QuestObjective;
    public string Goal;
    public int ExperienceValue;

    /// <summary>
    /// Only name, display name, quest objective, experience value and the Name of each region card
    /// are copied into the encounter; DataCard.DataObject then overwrites Name and DisplayName
    /// again.
    /// </summary>
    public override Encounter Encounter =>
        new EventEncounter()
        {
            Name = Name,
            DisplayName = DisplayName,
            QuestObjective = QuestObjective,
            ExperienceValue = ExperienceValue,
            Regions = AvailableInRegions.Select(r => r.Name).ToList()
        };
}
