/*
 * Maps dialogue event types to handlers so that dialogue data can set off game effects by enum
 * value; each handler takes one string argument and returns a bool. Setup must run once before
 * TriggerEvent, which looks up the type and calls its handler. A second Setup call throws, because
 * Dictionary.Add rejects duplicate keys. Every handler works through the shared DialogueController
 * field, which must be assigned before any event fires.
 */
using System.Collections.Generic;

public class DialogueEvents {
    public DialogueController DialogueController;
    public delegate bool DialogueEventEffect(string variable);

    /// <summary>
    /// Only FillEventDictionary fills this, so any event type it does not add has no entry.
    /// </summary>
    public Dictionary<DialogueEventType, DialogueEventEffect> EventDict = new();

    public void Setup() {
        FillEventDictionary();
    }

    /// <summary>
    /// Throws KeyNotFoundException if Setup has not run or eventName has no handler. The empty
    /// default argument makes the speaker-switch handlers return false.
    /// </summary>
    public bool TriggerEvent(DialogueEventType eventName, string variable = "") {
        return EventDict[eventName].Invoke(variable);
    }

    private void FillEventDictionary() {
        EventDict.Add(DialogueEventType.LootItem, UnlockItem);
        EventDict.Add(DialogueEventType.LootRune, UnlockRune);
        EventDict.Add(DialogueEventType.LootGem, UnlockGem);
        EventDict.Add(DialogueEventType.LootTome, UnlockTome);
        EventDict.Add(DialogueEventType.ChangeGold, ChangeGold);
        EventDict.Add(DialogueEventType.IncreaseRandomAttribute, IncreaseRandomAttribute);
        EventDict.Add(DialogueEventType.StartEncounter, StartEncounter);
        EventDict.Add(DialogueEventType.PlaySound, PlaySound);
        EventDict.Add(DialogueEventType.EndDialogue, ExitDialogue);
        EventDict.Add(DialogueEventType.BattleEffect, BattleEffect);
        EventDict.Add(DialogueEventType.Parley, ParleyUsed);
        EventDict.Add(DialogueEventType.LeftSpeakerSwitch, SwitchSpeakerLeft);
        EventDict.Add(DialogueEventType.RightSpeakerSwitch, SwitchSpeakerRight);
        EventDict.Add(DialogueEventType.LoadWorldMap, LoadWorldMap);
        EventDict.Add(DialogueEventType.Campaign_LoadThroneRoomCamp, LoadThroneRoomCamp);
        EventDict.Add(DialogueEventType.Campaign_StopEncounterCompletion, StopEncounterCompletion);
    }

    private bool LoadThroneRoomCamp(string id) {
        return true;
    }

    private bool LoadWorldMap(string id) {
        SceneLoader.Instance.LoadWorldMap();
        return true;
    }

    private bool StopEncounterCompletion(string id) {
        // Only sets the controller flag and reports success; it changes nothing else.
        this.DialogueController.PreventEncounterCompletionOnFinishDialogue = true;
        return true;
    }

    private bool SwitchSpeakerLeft(string newSpeaker) {
        // An empty name returns false before the speaker is swapped or the "Switch" animation is
        // triggered.
        if (newSpeaker == "") {
            return false;
        }

        this.DialogueController.SwitchSpeakerLeft(newSpeaker);
        // The trigger fires after the controller has swapped the speaker.
        this.DialogueController.speakerLeftAnimator.SetTrigger("Switch");
        return true;
    }

    private bool SwitchSpeakerRight(string newSpeaker) {
        if (newSpeaker == "") {
            return false;
        }

        this.DialogueController.SwitchSpeakerRight(newSpeaker);
        this.DialogueController.speakerRightAnimator.SetTrigger("Switch");
        return true;
    }

    private bool BattleEffect(string effect) {
        // The loot sound plays before the parley effect is set, and the handler always reports
        // success.
        this.DialogueController.DialogueSounds.PlaySound("GainLoot");
        this.DialogueController.UTVisualizer.ParleyHandler.SetParleyEffect(effect);

        return true;
    }

    private bool UnlockItem(string id) {
        this.DialogueController.DialogueSounds.PlaySound("GainLoot");
        this.DialogueController.GainItem(id);
        return true;
    }

    private bool UnlockRune(string id) {
        this.DialogueController.DialogueSounds.PlaySound("GainLoot");
        this.DialogueController.GainRune(id);
        return true;
    }

    private bool UnlockTome(string id) {
        this.DialogueController.DialogueSounds.PlaySound("GainLoot");
        this.DialogueController.GainTome(id);
        return true;
    }

    private bool UnlockGem(string id) {
        this.DialogueController.DialogueSounds.PlaySound("GainLoot");
        this.DialogueController.GainGem(id);
        return true;
    }

    private bool ChangeGold(string val) {
        this.DialogueController.DialogueSounds.PlaySound("Gold");
        // The "Gold" sound has already played whether or not parsing succeeds. For example, "-50"
        // parses to -50 and is passed to AwardGold, while "abc" fails, awards nothing and returns
        // false.
        bool parsed = int.TryParse(val, out int result);
        if (parsed) {
            this.DialogueController.SessionController.API.AwardGold(result, true);
        }

        return parsed;
    }

    private bool IncreaseRandomAttribute(string hero) {
        return true;
    }

    private bool ParleyUsed(string effect) {
        var parleyIndex = 1;
        // On failure TryParse sets parleyIndex to 0, which replaces the initial 1. So "3" stores 3
        // and "abc" stores 0, and the handler returns false either way.
        int.TryParse(effect, out parleyIndex);
        this.DialogueController.ParleyUsedValue = parleyIndex;
        return false;
    }

    public bool PlaySound(string dialogueTitle) {
        // Passes on the bool returned by DialogueSounds.PlaySound.
        return this.DialogueController.DialogueSounds.PlaySound(dialogueTitle);
    }

    private bool PlayMusic(string dialogueTitle) {
        return this.DialogueController.DialogueSounds.PlayMusic(dialogueTitle);
    }

    private bool PlayVoice(string dialogueTitle) {
        return this.DialogueController.DialogueSounds.PlayVoice(dialogueTitle);
    }

    private bool PlayAmbient(string dialogueTitle) {
        return this.DialogueController.DialogueSounds.PlayAmbient(dialogueTitle);
    }

    private bool StartEncounter(string dialogueSet) {
        this.DialogueController.DialogueSounds.PlaySound("EncounterCompleted");
        // The completion sound plays first, and the controller's StartEncounter result becomes the
        // event's result.
        return this.DialogueController.StartEncounter();
    }

    private bool ExitDialogue(string dialogueSet) {
        this.DialogueController.DialogueSounds.PlaySound("EncounterCompleted");
        // The event returns whatever CloseDialogue reports, after the completion sound has played.
        return this.DialogueController.CloseDialogue();
    }
}
