/*
 * Extends the event encounter card with a hero and builds a new CharacterEventEncounter on each
 * read of Encounter.
 */
using UnityEngine;
using UntamedTactics.Overworld.Domain.GameDesign;
using UntamedTactics.Overworld.Domain.GameDesign.Battle;
using UntamedTactics.Overworld.Domain.GameDesign.WorldSetup;

[CreateAssetMenu(menuName = "Design/Encounters/Character Event")]
public class CharacterEventEncounterDataCard : EventEncounterDataCard
{
    // Battle Data
    [Header("Character Data")]
    public HeroDataCard Hero;
    /// <summary>
    /// Type is set explicitly to CharacterEvent. Hero becomes null when it is unassigned or when
    /// its data object is not a Hero.
    /// </summary>
    public override Encounter Encounter => new CharacterEventEncounter() {
        Name = Name,
        DisplayName = DisplayName,
        Type = Encounter.EncounterType.CharacterEvent,
        QuestObjective = QuestObjective,
        ExperienceValue = ExperienceValue,
        Hero = Hero?.DataObject as Hero
    };
}
