/*
 * Encounter card for a traveller, holding traveller, vendor, dialogue and bark references
 * alongside quest data.
 */
using UnityEngine;
using UntamedTactics.Overworld.Domain.GameDesign;
using UntamedTactics.Overworld.Domain.GameDesign.WorldSetup;
using Dorrador.DialogueSystem.DataContainers;

[CreateAssetMenu(menuName = "Design/Encounters/Traveller")]
public class TravellerEncounterDataCard : EncounterDataCard
{
    [Header("Traveller Data")]
    public Traveller Traveller;
    public VendorDataCard Vendor;
    public DialogueContainer Dialogue;
    public AudioClip Bark;


    [Header("Quest Data")]
    public string QuestObjective;
    public string Goal;
    public int ExperienceValue;

    /// <summary>
    /// Each read builds a new TravellerEncounter from the name, display name, quest objective and
    /// experience value.
    /// </summary>
    public override Encounter Encounter => new TravellerEncounter()
    {
        Name = Name,
        DisplayName = DisplayName,
        QuestObjective = QuestObjective,
        ExperienceValue = ExperienceValue,
    };
}
