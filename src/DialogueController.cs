using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Dorrador.DialogueSystem.DataContainers;
using UnityEngine;
using UnityEngine.UI;
using UntamedTactics.Overworld.Domain.GameDesign.Loot;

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
    /// The choices taken, as (dialogue, target node, choice text): the dialogues share node ids.
    /// </summary>
    private readonly HashSet<(DialogueContainer, string, string)> selectedChoices = new HashSet<(DialogueContainer, string, string)>();

    /// <summary>
    /// The open dialogue, whose speaker cards give the portraits.
    /// </summary>
    private DialogueContainer currentDialogue;

    /// <summary>
    /// Whether the open dialogue is a parley, whose end is reported to the battle's parley action.
    /// </summary>
    private bool isParley;

    /// <summary>
    /// The attributes a reflection (IncreaseRandomAttribute) may raise, with the amount.
    /// </summary>
    private static readonly (string attribute, int amount)[] reflectionGains =
    {
        ("MaxHealth", 2), ("Attack", 1), ("Defense", 1), ("Speed", 1), ("Dodge", 2), ("CriticalChance", 2),
    };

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
        isParley = false;
        OpenDialogue(dialogue, utVisualizer, PartyCards(), new List<UnitDataCard>());
    }

    /// <summary>
    /// Opens the dialogue box on the container's entry node. The first speaker name is the left
    /// ("player") speaker, the second the right ("enemy") one; a dialogue without names has the
    /// first hero on the left. No dialogue (an encounter without one) ends at once, so a caller
    /// waiting for the end goes on.
    /// </summary>
    private void OpenDialogue(DialogueContainer dialogue, UTVisualizer utVisualizer, List<UnitDataCard> heroes,
        List<UnitDataCard> enemies)
    {
        if (utVisualizer != null)
        {
            UTVisualizer = utVisualizer;
        }
        InBattle = utVisualizer != null;

        if (dialogue == null)
        {
            Debug.LogWarning("[Dialogue] No dialogue to open.");
            dialogueEnded = true;
            return;
        }

        // Wakes the box first (its Awake binds the events and the parser).
        gameObject.SetActive(true);

        currentDialogue = dialogue;
        dialogueEnded = false;
        PreventEncounterCompletionOnFinishDialogue = false;
        ParleyUsedValue = 0;
        Heroes = heroes;
        Enemies = enemies;

        string[] names = dialogue.SpeakerNames ?? new string[0];
        SpeakerLeftTrueName = names.Length > 0 ? names[0] : (heroes.Count > 0 ? heroes[0].DisplayName : "");
        SpeakerRightTrueName = names.Length > 1 ? names[1] : (enemies.Count > 0 ? enemies[0].DisplayName : "");
        SwitchSpeakerLeftImage();
        SwitchSpeakerRightImage();

        DialogueParser.ResetDialogueBox();
        DialogueParser.ChangeDialogueSet(dialogue);
        // The pad's dialogue actions (choice up, down, select) are in the Dialogue map.
        PersistentInputManager.ChangeActionMapToDialogue();
    }

    /// <summary>
    /// The cards of the heroes in the party, in party order.
    /// </summary>
    private List<UnitDataCard> PartyCards()
    {
        var party = SessionController.CurrentSession?.Party;
        if (party?.Heroes == null)
        {
            return new List<UnitDataCard>();
        }

        return party.Heroes.Where(h => h != null)
            .Select(h => GameDesign.GetDataCard(h.Name) as UnitDataCard)
            .Where(c => c != null)
            .ToList();
    }

    /// <summary>
    /// Opens an event encounter's dialogue.
    /// </summary>
    public void SetupDialogue(EventEncounterDataCard eventEncounter)
    {
        SetupDialogue(eventEncounter?.Dialogue);
    }

    /// <summary>
    /// Opens the parley dialogue between the acting hero and the target unit.
    /// </summary>
    public void SetupParleyDialogue(string userId, string targetId, UTVisualizer utVisualizer)
    {
        UnitVisualizer user = FindUnit(utVisualizer, userId);
        UnitVisualizer target = FindUnit(utVisualizer, targetId);

        var heroes = new List<UnitDataCard>();
        if (user?.UnitDataCard != null) heroes.Add(user.UnitDataCard);
        var enemies = new List<UnitDataCard>();
        if (target?.UnitDataCard != null) enemies.Add(target.UnitDataCard);

        isParley = true;
        // The target's card holds the conversation it answers a parley with.
        OpenDialogue(target?.UnitDataCard?.ParleyDialogue, utVisualizer, heroes, enemies);
        if (dialogueEnded)
        {
            // Nothing to say: the parley ends with no effect.
            isParley = false;
            utVisualizer?.ParleyHandler?.ParleyDialogueCallback(ParleyUsedValue);
        }
    }

    private static UnitVisualizer FindUnit(UTVisualizer utVisualizer, string unitId)
    {
        var fromTiles = utVisualizer?.TileHandler?.tiles?.Select(t => t.Character)
            .FirstOrDefault(c => c != null && c.UnitId == unitId);
        return fromTiles ?? FindObjectsOfType<UnitVisualizer>().FirstOrDefault(u => u.UnitId == unitId);
    }

    /// <summary>
    /// Waits until the open dialogue has ended.
    /// </summary>
    public IEnumerator WaitForDialogueEnd()
    {
        yield return new WaitUntil(() => dialogueEnded);
    }

    /// <summary>
    /// The portrait of the speaking side talks, the other one is silent; a speaker on neither side
    /// (a hero or enemy alias) makes both silent.
    /// </summary>
    public void StartSpeaking(string speaker)
    {
        SetSpeaking(speakerLeftAnimator, speaker == SpeakerLeftTrueName);
        SetSpeaking(speakerRightAnimator, speaker == SpeakerRightTrueName && speaker != SpeakerLeftTrueName);
    }

    public void StopSpeaking()
    {
        SetSpeaking(speakerLeftAnimator, false);
        SetSpeaking(speakerRightAnimator, false);
    }

    private static void SetSpeaking(Animator animator, bool speaking)
    {
        if (animator != null)
        {
            animator.SetBool("Speaking", speaking);
        }
    }

    /// <summary>
    /// Whether the party meets a choice's requirement (for example enough of an attribute).
    /// </summary>
    /// <remarks>
    /// No requirement is always met. "Gold" asks for that much gold; an attribute name asks for a
    /// hero of the party with at least that value; any other name is a campaign choice (an
    /// UnlockChoice event) made with that map id.
    /// </remarks>
    public bool HasSatisfiedRequirement(string requirement, int requirementValue)
    {
        if (string.IsNullOrEmpty(requirement))
        {
            return true;
        }

        var api = SessionController.API;
        if (requirement == "Gold")
        {
            return api.GetGold() >= requirementValue;
        }

        var heroes = api.ActiveParty?.Heroes?.Where(h => h != null).ToList() ?? new List<UntamedTactics.Overworld.Domain.GameDesign.Battle.Hero>();
        if (heroes.Any(h => h.HasAttribute(requirement)))
        {
            return heroes.Any(h => h.HasAttribute(requirement) && h.GetValue<int>(requirement) >= requirementValue);
        }

        return api.Campaign != null && api.Campaign.IsChoiceUnlocked(requirement, requirementValue.ToString());
    }

    public bool HasSelectedLinkPreviously(string targetNodeGUID, string choiceText)
    {
        return selectedChoices.Contains((currentDialogue, targetNodeGUID, choiceText));
    }

    public void AddSelectedChoice(string targetNodeGUID, string choiceText)
    {
        selectedChoices.Add((currentDialogue, targetNodeGUID, choiceText));
    }

    /// <summary>
    /// Raises a random attribute of a hero and returns the text describing the gain.
    /// </summary>
    /// <remarks>
    /// The hero is named as a speaker is: PC1-PC3, "player", or its name. An unknown hero gains
    /// nothing and the text is empty.
    /// </remarks>
    public string IncreaseRandomHeroAttribute(string hero)
    {
        var heroes = SessionController.API.ActiveParty?.Heroes?.Where(h => h != null).ToList();
        if (heroes == null || heroes.Count == 0)
        {
            return "";
        }

        string name = hero;
        if (hero == "player") name = SpeakerLeftTrueName;
        else if (hero == "enemy") name = SpeakerRightTrueName;

        UntamedTactics.Overworld.Domain.GameDesign.Battle.Hero target = null;
        if (hero == "PC1" || hero == "PC2" || hero == "PC3")
        {
            int index = hero[2] - '1';
            target = index < heroes.Count ? heroes[index] : null;
        }
        else
        {
            target = heroes.FirstOrDefault(h => h.Name == name || h.DisplayName == name);
        }

        if (target == null)
        {
            return "";
        }

        var gain = reflectionGains[UnityEngine.Random.Range(0, reflectionGains.Length)];
        target.UpdateValue(gain.attribute, target.GetValue<int>(gain.attribute) + gain.amount);
        if (gain.attribute == "MaxHealth")
        {
            target.UpdateValue("Health", target.GetValue<int>("Health") + gain.amount);
        }

        return "+" + gain.amount + " " + LocalizationHandler.Localize(gain.attribute);
    }

    public void GainItem(string id)
    {
        GainLoot<ItemDataCard>(id);
    }

    public void GainRune(string id)
    {
        GainLoot<RuneDataCard>(id);
    }

    public void GainTome(string id)
    {
        GainLoot<TomeDataCard>(id);
    }

    public void GainGem(string id)
    {
        GainLoot<GemDataCard>(id);
    }

    /// <summary>
    /// Hands the loot to the scene's looting screens (CharacterUI.Loot), where the player assigns
    /// it to a hero. A scene without them, or an id that is not such a card, gains nothing.
    /// </summary>
    private void GainLoot<T>(string id) where T : LootItemDataCard
    {
        var card = GameDesign.GetDataCard(id) as T;
        if (card == null)
        {
            Debug.LogWarning("[Dialogue] No " + typeof(T).Name + " named " + id);
            return;
        }

        var characterUI = CharacterUI.Instance;
        if (characterUI == null)
        {
            Debug.LogWarning("[Dialogue] No looting screen in this scene for " + id);
            return;
        }

        characterUI.StartCoroutine(characterUI.Loot(new List<LootItem> { card.DataObject as LootItem }));
    }

    /// <summary>
    /// Ends the dialogue and starts the encounter it belongs to.
    /// </summary>
    public bool StartEncounter()
    {
        EndDialogue();

        // In battle the fight waiting for this dialogue begins; elsewhere the battle scene loads
        // the encounter (the map id of an UnlockChoice is kept in BattleToStartID and the campaign).
        if (!InBattle && SceneLoader.Instance != null)
        {
            SceneLoader.Instance.LoadLevel(Level.Battle);
        }

        return true;
    }

    /// <summary>
    /// Ends the dialogue (and, unless prevented, completes its encounter).
    /// </summary>
    public bool CloseDialogue()
    {
        bool completeEncounter = !PreventEncounterCompletionOnFinishDialogue;
        bool wasParley = isParley;
        EndDialogue();

        if (wasParley)
        {
            UTVisualizer?.ParleyHandler?.ParleyDialogueCallback(ParleyUsedValue);
        }
        else if (completeEncounter)
        {
            // The map and the camp finish the encounter that opened this dialogue.
            EventHandler.Instance.Trigger<EventHandler.OnFinishEncounter>();
        }

        return true;
    }

    /// <summary>
    /// Marks the dialogue ended and hides the box, which also stops the parser's running advance.
    /// </summary>
    private void EndDialogue()
    {
        dialogueEnded = true;
        isParley = false;
        PreventEncounterCompletionOnFinishDialogue = false;
        StopSpeaking();
        gameObject.SetActive(false);
        // Leaves the Dialogue map for the one the scene had before.
        if (FindObjectOfType<PersistentInputManager>() != null && PersistentInputManager.IsDialogueActionMapActive())
        {
            PersistentInputManager.BackToLastActionMap();
        }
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
        SetPortrait(speakerLeftAnimator, SpeakerLeftTrueName);
    }

    public void SwitchSpeakerRightImage()
    {
        SetPortrait(speakerRightAnimator, SpeakerRightTrueName);
    }

    /// <summary>
    /// The portrait is the speaker's card (one of the dialogue's speaker cards, else a design card
    /// of that name): a unit's portrait, else the card's sprite. The portrait is hidden when the
    /// speaker has no card.
    /// </summary>
    private void SetPortrait(Animator animator, string speaker)
    {
        if (animator == null)
        {
            return;
        }

        Image image = animator.GetComponent<Image>();
        if (image == null)
        {
            return;
        }

        DataCard card = null;
        if (!string.IsNullOrEmpty(speaker))
        {
            card = currentDialogue?.SpeakerDataCards?.FirstOrDefault(c => c != null && (c.DisplayName == speaker || c.Name == speaker))
                   ?? (GameDesign != null && GameDesign.HasDataCard(speaker) ? GameDesign.GetDataCard(speaker) : null);
        }

        Sprite portrait = card is UnitDataCard unit && unit.Portrait != null ? unit.Portrait : card?.Sprite;
        image.sprite = portrait;
        image.enabled = portrait != null;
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
