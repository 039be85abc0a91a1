using System;
using System.Collections;
using System.Collections.Generic;
using Dorrador.DialogueSystem.DataContainers;
using UnityEngine;

/// <summary>
/// Opens and runs a dialogue (an event, a camp talk, a battle's start or end dialogue, a parley)
/// over its DialogueParser, and answers the parser's and the dialogue events' questions: who
/// speaks, which choices are open or were taken, and what a choice gains. dialogueEnded is true
/// while no dialogue is open.
/// </summary>
public class DialogueController : MonoBehaviour
{
    [Header("Setup")]
    public SessionController SessionController;
    public GameDesignDataCard GameDesign;
    public DialogueParser DialogueParser;
    public DialogueSounds DialogueSounds;
    public UTVisualizer UTVisualizer;

    [Header("Speakers")]
    public Animator speakerLeftAnimator;
    public Animator speakerRightAnimator;
    public string SpeakerLeftTrueName;
    public string SpeakerRightTrueName;
    /// <summary>
    /// The party's and the opponents' cards, read by the PC1-PC3 and E1-E3 speaker aliases.
    /// </summary>
    public List<UnitDataCard> Heroes = new List<UnitDataCard>();
    public List<UnitDataCard> Enemies = new List<UnitDataCard>();

    [Header("Sounds")]
    public AudioClip HoverLinkSound;
    public AudioClip ClickLinkSound;

    [Header("State")]
    public bool dialogueEnded = true;
    public bool InBattle;
    /// <summary>
    /// The map id of the last choice unlocked with a battle (an UnlockChoice event).
    /// </summary>
    public int BattleToStartID;
    /// <summary>
    /// The parley value set by the dialogue's Parley event.
    /// </summary>
    public int ParleyUsedValue;
    /// <summary>
    /// Set by a Campaign_StopEncounterCompletion event: finishing this dialogue does not complete
    /// the encounter.
    /// </summary>
    public bool PreventEncounterCompletionOnFinishDialogue;

    /// <summary>
    /// The dialogue events' effects, bound to this controller.
    /// </summary>
    public DialogueEvents DialogueEventController;

    /// <summary>
    /// The choices taken, as (target node, choice text) pairs.
    /// </summary>
    private readonly HashSet<(string, string)> selectedChoices = new HashSet<(string, string)>();

    private void Awake()
    {
        DialogueEventController = new DialogueEvents { DialogueController = this };
        DialogueEventController.Setup();

        if (DialogueParser != null && DialogueParser.DialogueController == null)
        {
            DialogueParser.DialogueController = this;
        }

        if (DialogueSounds != null)
        {
            DialogueSounds.DialogueController = this;
            DialogueSounds.Setup();
        }
    }

    /// <summary>
    /// Opens the dialogue; in battle the battle visualizer is passed along.
    /// </summary>
    public void SetupDialogue(DialogueContainer dialogue, UTVisualizer utVisualizer = null)
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// Opens an event encounter's dialogue.
    /// </summary>
    public void SetupDialogue(EventEncounterDataCard eventEncounter)
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// Opens the parley dialogue between the acting hero and the target unit.
    /// </summary>
    public void SetupParleyDialogue(string userId, string targetId, UTVisualizer utVisualizer)
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// Waits until the open dialogue has ended.
    /// </summary>
    public IEnumerator WaitForDialogueEnd()
    {
        yield return new WaitUntil(() => dialogueEnded);
    }

    public void StartSpeaking(string speaker)
    {
        throw new NotImplementedException();
    }

    public void StopSpeaking()
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// Whether the party meets a choice's requirement (for example enough of an attribute).
    /// </summary>
    public bool HasSatisfiedRequirement(string requirement, int requirementValue)
    {
        throw new NotImplementedException();
    }

    public bool HasSelectedLinkPreviously(string targetNodeGUID, string choiceText)
    {
        return selectedChoices.Contains((targetNodeGUID, choiceText));
    }

    public void AddSelectedChoice(string targetNodeGUID, string choiceText)
    {
        selectedChoices.Add((targetNodeGUID, choiceText));
    }

    /// <summary>
    /// Raises a random attribute of a hero and returns the text describing the gain.
    /// </summary>
    public string IncreaseRandomHeroAttribute(string hero)
    {
        throw new NotImplementedException();
    }

    public void GainItem(string id)
    {
        throw new NotImplementedException();
    }

    public void GainRune(string id)
    {
        throw new NotImplementedException();
    }

    public void GainTome(string id)
    {
        throw new NotImplementedException();
    }

    public void GainGem(string id)
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// Ends the dialogue and starts the encounter it belongs to.
    /// </summary>
    public bool StartEncounter()
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// Ends the dialogue (and, unless prevented, completes its encounter).
    /// </summary>
    public bool CloseDialogue()
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// The left speaker is now the named one; the portrait follows when the switch animation calls
    /// SwitchSpeakerLeftImage.
    /// </summary>
    public void SwitchSpeakerLeft(string newSpeaker)
    {
        SpeakerLeftTrueName = newSpeaker;
    }

    public void SwitchSpeakerRight(string newSpeaker)
    {
        SpeakerRightTrueName = newSpeaker;
    }

    public void SwitchSpeakerLeftImage()
    {
        throw new NotImplementedException();
    }

    public void SwitchSpeakerRightImage()
    {
        throw new NotImplementedException();
    }

    public void PlaySoundHoverLink()
    {
        if (HoverLinkSound != null)
        {
            SoundController.Instance?.PlayEffect(HoverLinkSound, 1f);
        }
    }

    public void PlaySoundClickLink()
    {
        if (ClickLinkSound != null)
        {
            SoundController.Instance?.PlayEffect(ClickLinkSound, 1f);
        }
    }
}
