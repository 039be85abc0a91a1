/*
 * Abstract base for unit cards holding visuals, base stats as IntReference values, dialogue
 * assets, level-up gains and starting status effects. Localized prefix and suffix lookups pass
 * this card and a list index to LocalizationHandler.
 */
using System.Collections.Generic;
using UnityEngine;
using UntamedTactics.Overworld.Domain.GameDesign;
using Dorrador.DialogueSystem.DataContainers;

public abstract class UnitDataCard : DataCard
{
    [Header("Visual")]
    public GameObject VisualPrefab;
    public Sprite Portrait;
    public Sprite PortraitCircle;
    public Sprite FullImage;
    public GameObject UIVisualPrefab;

    [Header("Unit Stats")]
    [Range(0, 10)]
    public int Level;
    public IntReference BaseLevel;
    public IntReference Health;
    public IntReference Attack;
    public IntReference Defense;
    [Tooltip("Critical base chance [35 = 35%]")]
    public IntReference CriticalBaseChance;
    [Tooltip("Critical base damage")]
    public IntReference CriticalBaseDamage;
    public IntReference Speed;
    /// <summary>
    /// Initiative is hidden from the inspector, so it keeps whatever value the asset or code gives
    /// it.
    /// </summary>
    [HideInInspector] public IntReference Initiative;
    public IntReference Move;
    public IntReference Dodge;
    public IntReference Reactions;
    

    [Header("Dialogue")]
    public DialogueContainer ParleyDialogue;
    public string[] DialoguePrefixes;
    public string[] DialogueSuffixes;
    public AudioClip[] Grunts;

    [Header("Leveling")]
    public LevelUp AttributeGainsOnLevelup;

    public List<StatusEffectDataCard> StatusEffects = new List<StatusEffectDataCard>();

    public string LocalizedDialoguePrefixes(int listNumber) => LocalizationHandler.GetDialoguePrefix(this, listNumber);
    public string LocalizedDialogueSuffixes(int listNumber) => LocalizationHandler.GetDialogueSufix(this, listNumber);
}
