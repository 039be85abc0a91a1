/*
 * Runs a branching dialogue in the UI. ChangeDialogueSet picks a DialogueContainer and starts
 * AdvanceDialogue at the target of that container's first node link. AdvanceDialogue starts
 * TriggerEvent for the node and waits until TriggerEvent sets eventsTriggered. It then builds the
 * colored speaker line and the clickable choice list, adds any event result text, and hands both
 * to the typewriter. ChooseDialogueChoice records the picked choice, writes the line and the
 * choice into the history box, and starts AdvanceDialogue on the chosen target. The coroutines
 * share their progress through the class's fields, and each start stops the previous
 * dialogueRoutine first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Dorrador.DialogueSystem.DataContainers;

/// <summary>
/// Awake publishes the component through the static Instance, and the instance that woke last
/// replaces any earlier one.
/// </summary>
public class DialogueParser : MonoBehaviour
{
    [Header("Dialogue")]
    [SerializeField] private DialogueContainer dialogueSetCurrent;
    /// <summary>
    /// Fallback container, used when the string overload gets null or a name that is not a key of
    /// dialogueSetDictionary.
    /// </summary>
    [SerializeField] private DialogueContainer dialogueSet;
    public Dictionary<string, DialogueContainer> dialogueSetDictionary = new Dictionary<string, DialogueContainer>();
    private Coroutine dialogueRoutine;
    /// <summary>
    /// When true, it releases AdvanceDialogue's wait and makes it quit without showing the node.
    /// Both ChangeDialogueSet overloads reset it to false before starting a new run.
    /// </summary>
    private bool changingDialogueSet = false;
    public static DialogueParser Instance { get; private set; }
    /// <summary>
    /// Plain colored text of each choice that passed its requirement, in display order.
    /// ChooseDialogueChoice indexes it with choiceNumber and checks the number against this list's
    /// Count.
    /// </summary>
    private List<string> currentChoicesList = new List<string>();
    /// <summary>
    /// Links leaving the current node. PrepareChoices rebuilds it and ChooseDialogueChoice clears
    /// it.
    /// </summary>
    public List<NodeLinkData> CurrentChoices = new List<NodeLinkData>();
    private Coroutine TextboxScrollRoutine;

    /// <summary>
    /// Requirement names for which RequirementText returns an empty string, so their choices show
    /// no bracketed requirement tag.
    /// </summary>
    private string[] eventChoices = new string[] { "C01Q03", "C01Q06", "C02Q01", "C02Q02", "C02Q07", "C02Q09", "C03Q04", "C03Q06", "C03Q11", "C04Q11" };
    /// <summary>
    /// Seconds that TriggerEvent pauses after a loot, attribute, gold or special text event. Node
    /// links have no effect on it.
    /// </summary>
    private float eventWaitTime = 0.1f;

    [Header("Textbox")]
    public TextMeshProUGUI dialogueText;
    public TextMeshProUGUI historyText;
    public TextMeshProUGUI SpeakerNameText;
    [SerializeField] private string currentDialogueID;
    [SerializeField] private string currentDialogue;
    [SerializeField] private string currentChoices;

    /// <summary>
    /// Running log of past lines and picked choices. UpdateHistory copies it into historyText after
    /// each addition.
    /// </summary>
    private string history = "";

    /// <summary>
    /// Handshake flag. TriggerEvent sets it true as its last step, and AdvanceDialogue waits on it
    /// and then clears it, so the next node waits again.
    /// </summary>
    private bool eventsTriggered = false;

    public string ContinueDialogueText;

    public DialogueController DialogueController;
    public TypewriterUI TypewriterUI;
    public ScrollRect scrollRect;

    [Header("Controller Support")]
    public GameObject continuePreviewButton;

    /// <summary>
    /// Result lines from the most recent TriggerEvent run, shown under the dialogue line.
    /// TriggerEvent clears it as soon as it starts.
    /// </summary>
    private string eventText;

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Shows one node. It fires the node's events, waits for them to finish, formats the line and
    /// choices, then starts typing. It stops at once for an empty GUID, a missing
    /// DialogueController or an ended dialogue.
    /// </summary>
    private IEnumerator AdvanceDialogue(string narrativeDataGUID)
    {
        if (narrativeDataGUID == "" || DialogueController == null || DialogueController.dialogueEnded)
            yield break;

        // Yields one frame, so the events of a run started by ChangeDialogueSet or
        // ChooseDialogueChoice begin on the following frame.
        yield return null;

        // TriggerEvent runs as its own coroutine and is not stored in dialogueRoutine. Stopping
        // dialogueRoutine therefore does not stop an event run that is already in progress.
        StartCoroutine(TriggerEvent(narrativeDataGUID));

        // The wait lasts as long as the events' pauses. For example, a node with two loot events
        // that both succeed holds here for about 0.2 seconds (2 × eventWaitTime).
        yield return new WaitUntil(() => eventsTriggered || changingDialogueSet);
        eventsTriggered = false;

        if (changingDialogueSet)  // for damage events
            yield break;

        // The order matters here. PrepareDialogueText also sets SpeakerNameText and the speaking
        // state, and PrepareChoices fills currentChoices, which is passed to the typewriter below.
        currentDialogueID = narrativeDataGUID;
        currentDialogue = PrepareDialogueText(currentDialogueID);
        PrepareChoices(currentDialogueID);
        // Set to empty string because the typewriter starts typing the line before the events fire
        dialogueText.text = "";

        string fullText = "";
        // Each event result begins with "\n", so a blank line separates the dialogue from the
        // results. For example, "Hello" with a +50 gold event becomes "Hello", a blank line, then
        // the colored "You have gained 50 Gold." line.
        if (eventText != "")
        {
            fullText = currentDialogue + "\n" + eventText;
        }
        else fullText = currentDialogue != null ? currentDialogue : "";
        
        // The typewriter receives the finished rich text and the choice markup as separate
        // strings.
        TypewriterUI.StartTyping(fullText, currentChoices);
    }

    /// <summary>
    /// Switches to a named set and restarts the dialogue at the target of its first node link.
    /// First() throws if the container has no links. Every path that does not throw returns true.
    /// </summary>
    public bool ChangeDialogueSet(string set)
    {
        if(dialogueRoutine != null)
            StopCoroutine(dialogueRoutine);

        // A null or unknown name selects dialogueSet. For example, "camp" with no such key in the
        // dictionary starts the fallback set.
        dialogueSetCurrent = set != null && dialogueSetDictionary.TryGetValue(set, out DialogueContainer namedSet) ? namedSet : dialogueSet;
        NodeLinkData firstLink = dialogueSetCurrent.NodeLinks.First();
            
        if (dialogueRoutine != null)
            StopCoroutine(dialogueRoutine);

        // Both flags are cleared so the new AdvanceDialogue waits for its own TriggerEvent instead
        // of leftover state.
        changingDialogueSet = false;
        eventsTriggered = false;
        dialogueRoutine = StartCoroutine(AdvanceDialogue(firstLink.TargetNodeGUID));
        return true;
    }

    /// <summary>
    /// Same sequence as the string overload, but it takes the container directly with no fallback.
    /// A null container throws at NodeLinks.
    /// </summary>
    public bool ChangeDialogueSet(DialogueContainer dialogueContainer)
    {
        if (dialogueRoutine != null)
            StopCoroutine(dialogueRoutine);

        dialogueSetCurrent = dialogueContainer;
        NodeLinkData firstLink = dialogueSetCurrent.NodeLinks.First();
        if (dialogueRoutine != null)
            StopCoroutine(dialogueRoutine);

        changingDialogueSet = false;
        eventsTriggered = false;
        dialogueRoutine = StartCoroutine(AdvanceDialogue(firstLink.TargetNodeGUID));
        return true;
    }
    
    /// <summary>
    /// Builds the rich-text line for a node. A speaker line reads
    /// "&lt;color=speaker&gt;Name&lt;/color&gt; - &lt;color=text&gt;line&lt;/color&gt;", and a line
    /// with no speaker is wrapped in the "textDescription" color only. It returns "" for a null or
    /// empty GUID, a missing controller or an ended dialogue.
    /// </summary>
    private string PrepareDialogueText(string narrativeDataGUID)
    {
        if (narrativeDataGUID == "" || narrativeDataGUID == null || DialogueController == null || DialogueController.dialogueEnded)
            return "";

        string response = "";

        // Find returns null for a GUID that is not in DialogueNodeData, and the .Speaker access
        // then throws.
        string speaker = dialogueSetCurrent.DialogueNodeData.Find(x => x.NodeGUID == narrativeDataGUID).Speaker;
        string localizedSpeaker = FindLocalisedSpeaker(speaker);

        string dialogue = LocalizationHandler.GetDialogueText(dialogueSetCurrent.DialogueNodeData.Find(x => x.NodeGUID == narrativeDataGUID), dialogueSetCurrent);

        // ReplacePGText is skipped for an empty line, so an empty localization stays "" rather
        // than being passed to the API.
        dialogue = dialogue == "" ? "" : DialogueController.SessionController.API.ReplacePGText(dialogue);

        dialogue = dialogue == "" ? "" : DialogueController.SessionController.API.ReplacePGText(dialogue);

        string hexText = ColorManager.Instance.GetHexColor("text");

        // The speaker tokens map as follows: "enemy" and "player" become the controller's right
        // and left true names, "PC1" to "PC3" index Heroes, and "E1" to "E3" index Enemies. When
        // the list is too short, the token falls to the last branch as a literal name. For
        // example, "PC2" with one hero is localized and colored as "PC2".
        if (speaker != "")
        {
            if (speaker == "enemy")
            {
                response = "<color=#" + ColorManager.Instance.GetHexColor(DialogueController.SpeakerRightTrueName) + ">" + FindLocalisedSpeaker(DialogueController.SpeakerRightTrueName) + "</color>" + " - " + "<color=#" + ColorManager.Instance.GetHexColor("text") + ">" + dialogue + "</color>";
                SpeakerNameText.text = FindLocalisedSpeaker(DialogueController.SpeakerRightTrueName);
                // speaker is replaced only in the enemy and player branches, so StartSpeaking gets
                // the true name there. In the PC and E branches it still gets the token, such as
                // "E1".
                speaker = DialogueController.SpeakerRightTrueName;
            }
            else if (speaker == "player")
            {
                response = "<color=#" + ColorManager.Instance.GetHexColor(DialogueController.SpeakerLeftTrueName) + ">" + FindLocalisedSpeaker(DialogueController.SpeakerLeftTrueName) + "</color>" + " - " + "<color=#" + ColorManager.Instance.GetHexColor("text") + ">" + dialogue + "</color>";
                SpeakerNameText.text = FindLocalisedSpeaker(DialogueController.SpeakerLeftTrueName);
                speaker = DialogueController.SpeakerLeftTrueName;
            }
            else if (speaker == "PC1" && DialogueController.Heroes.Count > 0)
            {
                // In the hero and enemy branches, the color is looked up by the localized display
                // name rather than by the token.
                var speakerName = DialogueController.Heroes[0].LocalizedDisplayName;
                response = "<color=#" + ColorManager.Instance.GetHexColor(speakerName) + ">" + speakerName + "</color>" + " - " + "<color=#" + hexText + ">" + dialogue + "</color>";
                SpeakerNameText.text = speakerName;
            }
            else if (speaker == "PC2" && DialogueController.Heroes.Count > 1)
            {
                var speakerName = DialogueController.Heroes[1].LocalizedDisplayName;
                response = "<color=#" + ColorManager.Instance.GetHexColor(speakerName) + ">" + speakerName + "</color>" + " - " + "<color=#" + hexText + ">" + dialogue + "</color>";
                SpeakerNameText.text = speakerName;
            }
            else if (speaker == "PC3" && DialogueController.Heroes.Count > 2)
            {
                var speakerName = DialogueController.Heroes[2].LocalizedDisplayName;
                response = "<color=#" + ColorManager.Instance.GetHexColor(speakerName) + ">" + speakerName + "</color>" + " - " + "<color=#" + hexText + ">" + dialogue + "</color>";
                SpeakerNameText.text = speakerName;
            }
            else if (speaker == "E1" && DialogueController.Enemies.Count > 0)
            {
                var speakerName = DialogueController.Enemies[0].LocalizedDisplayName;
                response = "<color=#" + ColorManager.Instance.GetHexColor(speakerName) + ">" + speakerName + "</color>" + " - " + "<color=#" + hexText + ">" + dialogue + "</color>";
                SpeakerNameText.text = speakerName;
            }
            else if (speaker == "E2" && DialogueController.Enemies.Count > 1)
            {
                var speakerName = DialogueController.Enemies[1].LocalizedDisplayName;
                response = "<color=#" + ColorManager.Instance.GetHexColor(speakerName) + ">" + speakerName + "</color>" + " - " + "<color=#" + hexText + ">" + dialogue + "</color>";
                SpeakerNameText.text = speakerName;
            }
            else if (speaker == "E3" && DialogueController.Enemies.Count > 2)
            {
                var speakerName = DialogueController.Enemies[2].LocalizedDisplayName;
                response = "<color=#" + ColorManager.Instance.GetHexColor(speakerName) + ">" + speakerName + "</color>" + " - " + "<color=#" + hexText + ">" + dialogue + "</color>";
                SpeakerNameText.text = speakerName;
            }
            else
            {
                response = "<color=#" + ColorManager.Instance.GetHexColor(speaker) + ">" + localizedSpeaker + "</color>" + " - " + "<color=#" + hexText + ">" + dialogue + "</color>";
                SpeakerNameText.text = localizedSpeaker;
            }

            // The DialogueController check uses Unity's object truth test, so it is also false for
            // a destroyed controller.
            if (DialogueController && speaker != null)
                DialogueController.StartSpeaking(speaker);
        }
        else
        {
            // Narration stops any speaking state before it is shown.
            DialogueController.StopSpeaking();
            response = "<color=#" + ColorManager.Instance.GetHexColor("textDescription") + ">" + dialogue + "</color>";
        }

        return response;
    }

    /// <summary>
    /// Rebuilds every choice structure from the links whose BaseNodeGUID is this node.
    /// currentChoices is the numbered, clickable markup, and currentChoicesList is the plain
    /// colored text of the shown choices.
    /// </summary>
    private void PrepareChoices(string narrativeDataGUID)
    {
        currentChoices = "";
        currentChoicesList.Clear();
        CurrentChoices.Clear();

        var choices = dialogueSetCurrent.NodeLinks.Where(x => x.BaseNodeGUID == narrativeDataGUID);
        CurrentChoices = choices.ToList();

        List<NodeLinkData> removedChoices = new List<NodeLinkData>();
        for (int i = 0; i < CurrentChoices.Count; ++i)
        {
            // Gets the target ID so we can compare for same text map IDs
            string choiceID = CurrentChoices[i].TargetNodeGUID;
            // currentIndex = The index of the link among the links whose port names are not excluded responses
            int currentIndex = dialogueSetCurrent.NodeLinks.Where(x => !LocalizationHandler.responseExclusionString.Any(item => item == x.PortName.Trim())).ToList().IndexOf(CurrentChoices[i]);
            
            // currentIndex is counted over the whole container, not just this node's links. For
            // example, with the links [A excluded, B, C], C gets index 1, and an excluded link
            // gets -1.
            string choiceText = LocalizationHandler.GetDialogueResponse(CurrentChoices[i], dialogueSetCurrent, currentIndex);

            // Specifically checking if the portName is "Choice 1", if so then make it a continue button
            if (CurrentChoices[i].PortName == "Choice 1")
                choiceText = "[" + LocalizationHandler.Localize("continue") + "]";
            
            // Events
            List<DialogueEvent> events = dialogueSetCurrent.DialogueNodeData.Find(x => x.NodeGUID == choiceID).Events;
            // Each Find rescans DialogueNodeData for the target node. A link whose target node is
            // missing throws here.
            string requirement = dialogueSetCurrent.DialogueNodeData.Find(x => x.NodeGUID == choiceID).Requirement;
            int requirementVal = dialogueSetCurrent.DialogueNodeData.Find(x => x.NodeGUID == choiceID).RequirementValue;
            bool checkedReq = DialogueController.HasSatisfiedRequirement(requirement, requirementVal);
            string reqText = RequirementText(requirement, requirementVal);

            string choiceToPrint = "";

            string colorHexValue = "";

            // Only choices whose requirement is satisfied become accessible
            switch (checkedReq)
            {
                // coloredText has no number and no link tag. It is the form stored for history and
                // passed to HasSelectedLinkPreviously and AddSelectedChoice.
                case true:
                    string coloredText = "\n" + "<color=#" + ColorManager.Instance.GetHexColor("text") + ">" + reqText + choiceText + "</color>";

                    // add to linklist here
                    currentChoicesList.Add(coloredText);

                    // A link that was picked before gets the "linkSelectedPreviously" color
                    // instead of "linkActive".
                    colorHexValue = DialogueController.HasSelectedLinkPreviously(choiceID, coloredText) ? ColorManager.Instance.GetHexColor("linkSelectedPreviously") : ColorManager.Instance.GetHexColor("linkActive");
                    // The link tag carries the target GUID, and the number is i + 1 over all
                    // links, including hidden ones. If links 1 and 3 pass but 2 fails, they show
                    // as "1." and "3.".
                    choiceToPrint =
                    $"\n<color=#{colorHexValue}><link=\"{choiceID}\">" +
                    (i + 1) + ". " + reqText + choiceText + "</link></color>";
                    break;
                // An unmet requirement leaves choiceToPrint as "", so the choice adds nothing to
                // currentChoices or currentChoicesList.
                case false:
                    break;
            }

            // Edit the tags (only for a shown choice, or a hidden one's icons end up on the choice before it)
            if (checkedReq && events.Count > 0)
            {
                // The gold icon is added on its own. The loot icons exclude one another: only the
                // first match in the order Rune, Item, Gem, Tome adds its sprite.
                if (events.Exists(x => x.EType == DialogueEventType.ChangeGold.ToString()))
                    choiceToPrint += "[<sprite=12 tint=1>]";
                if (events.Exists(x => x.EType == DialogueEventType.LootRune.ToString()))
                    choiceToPrint += "[<sprite=11 tint=1>]";
                else if (events.Exists(x => x.EType == DialogueEventType.LootItem.ToString()))
                    choiceToPrint += "[<sprite=10 tint=1>]";
                else if (events.Exists(x => x.EType == DialogueEventType.LootGem.ToString()))
                    choiceToPrint += "[<sprite=9 tint=1>]";
                else if (events.Exists(x => x.EType == DialogueEventType.LootTome.ToString()))
                    choiceToPrint += "[<sprite=8 tint=1>]";
            }

            // Only links not listed in removedChoices are appended to currentChoices, and a hidden
            // choice appends an empty string.
            if (!removedChoices.Contains(CurrentChoices[i]))
            {
                currentChoices += choiceToPrint;
                continue;
            }
        }

        CurrentChoices = CurrentChoices.Where(x => !removedChoices.Contains(x)).ToList();
        return;
    }

    /// <summary>
    /// Formats a requirement as "[name value] ", with a trailing space before the choice text. For
    /// example, "Strength" and 3 give "[Strength 3] ". An empty name, or a name in eventChoices,
    /// gives "".
    /// </summary>
    private string RequirementText(string req, int reqVal)
    {
        string text = "";

        if(req != "")
        {
            text = string.Format("[{0} {1}] ", req, reqVal);
            if (eventChoices.Contains(req))
                text = "";
        }
        else
        {
            text = "";
        }

        return text;
    }

    #region Speaker PortName stuff

    /// <summary>
    /// Converts speaker to the localized speaker name
    /// </summary>
    /// <param name="speaker"></param>
    /// <returns></returns>
    public string FindLocalisedSpeaker(string speaker)
    {
        // Returns the input unchanged when it is empty, when there is no current set, or when the
        // set has no SpeakerNames. Otherwise a speaker card whose DisplayName matches gives its
        // LocalizedDisplayName, and any other name goes through LocalizationHandler.Localize.
        // Event values such as SpecialText also pass through this lookup.
        if (speaker == "" || dialogueSetCurrent?.SpeakerNames.Length == 0 || dialogueSetCurrent == null)
            return speaker;

        string truLocSpeak = speaker;
        if (dialogueSetCurrent.SpeakerDataCards.Length > 0)
        {
            if (dialogueSetCurrent.SpeakerDataCards.ToList().Exists(x => x.DisplayName == speaker))
            {
                truLocSpeak = dialogueSetCurrent.SpeakerDataCards.ToList().FirstOrDefault(s => s.DisplayName == speaker).LocalizedDisplayName;
                // The print calls write the path taken and the before and after names to the Unity
                // console on every call.
                print("Name being directly translated");
            }
            else
            {
                truLocSpeak = LocalizationHandler.Localize(speaker);
                print("Name being localized");
            }
        }
        else
        {
            truLocSpeak = LocalizationHandler.Localize(speaker);
            print("Name being localized");
        }
        print(speaker);
        print(truLocSpeak);
        return truLocSpeak;
    }

    /// <summary>
    /// Same lookup as the overload above, but it reads the speaker cards from the given encounter's
    /// Dialogue instead of the current set, and it does not log.
    /// </summary>
    public string FindLocalisedSpeaker(EventEncounterDataCard dialogueEncounter, string speaker)
    {
        if (speaker == "")
            return speaker;

        if (dialogueEncounter.Dialogue.SpeakerNames.Length == 0)
            return speaker;
        
        string truLocSpeak = speaker;
        if(dialogueEncounter.Dialogue.SpeakerDataCards.Length > 0 )
        {
            if(dialogueEncounter.Dialogue.SpeakerDataCards.ToList().Exists(x => x.DisplayName == speaker))
            {
                truLocSpeak = dialogueEncounter.Dialogue.SpeakerDataCards.ToList().FirstOrDefault(s => s.DisplayName == speaker).LocalizedDisplayName;
            }
            else
            {
                truLocSpeak = LocalizationHandler.Localize(speaker);
            }
        }
        else
        {
            truLocSpeak = LocalizationHandler.Localize(speaker);
        }
        return truLocSpeak;
    }
    #endregion

    /// <summary>
    /// Collects every {...} token in a string, in order, with its braces. "a {x} b {y}" gives
    /// ["{x}", "{y}"]. A token with no closing brace, as in "{x", gives nothing.
    /// </summary>
    private static List<string> ConstructReplacements(string desc)
    {
        List<string> replacements = new List<string>();
        for (int j = 0; j < desc.Length; ++j)
        {
            if (desc[j] == '{')
            {
                string s = "";
                j++;
                for (; j < desc.Length; ++j)
                {
                    if (desc[j] == '}')
                    {
                        s = "{" + s + "}";
                        replacements.Add(s);
                        break;
                    }
                    // A second '{' restarts the token but is still appended. So "{a{b}" gives
                    // "{{b}" rather than "{a{b}".
                    if (desc[j] == '{')
                        s = "";
                    s += desc[j];
                }
            }
        }

        return replacements;
    }

    /// <summary>
    /// Handles a player pick. It returns without effect for a negative number, an empty choice
    /// list, a number at or past the list's Count, or an empty GUID.
    /// </summary>
    public void ChooseDialogueChoice(string targetNodeGUID, int choiceNumber)
    {
        if(choiceNumber < 0 || currentChoicesList.Count == 0 || choiceNumber >= currentChoicesList.Count || targetNodeGUID == "")
            return;

        // For controller turn off and deactivate
        continuePreviewButton.SetActive(false);

        // sets the link from the current to target node as selected as to avoid color from being displayed
        // Must be added before the updateHistory call since that is what takes the current node and targetNodeGUID as the new "current node"
        DialogueController.AddSelectedChoice(targetNodeGUID, currentChoicesList[choiceNumber]);   
        // The typing box is cleared before the next node starts, so the old line does not stay
        // visible during the event wait.
        dialogueText.text = "";
        // The current line goes into history first, then the picked choice text, so the log keeps
        // the order in which they happened.
        UpdateHistory(currentDialogue);
        UpdateHistory(currentChoicesList[choiceNumber]);
        CurrentChoices.Clear();

        // Stopping the old run keeps two AdvanceDialogue loops from competing for eventsTriggered.
        if (dialogueRoutine != null)
            StopCoroutine(dialogueRoutine);

        eventsTriggered = false;
        dialogueRoutine = StartCoroutine(AdvanceDialogue(targetNodeGUID));
    }

    /// <summary>
    /// Runs a node's events in list order, triggering each one through the controllers and
    /// collecting the player-facing result lines. Enum.Parse throws if an EType string is not a
    /// DialogueEventType name.
    /// </summary>
    private IEnumerator TriggerEvent(string targetNodeGUID)
    {
        DialogueNodeData node = dialogueSetCurrent.DialogueNodeData.Find(x => x.NodeGUID == targetNodeGUID);
        List<DialogueEvent> events = node.Events;
        string text = "";
        eventText = "";

        for (int i = 0; i < events.Count; ++i)
        {
            string result = "";
            var eType = (DialogueEventType)Enum.Parse(typeof(DialogueEventType), events[i].EType);
            switch (eType)
            {
                case DialogueEventType.UnlockChoice:
                    // The value is "name number". For example, "gate 4" sets BattleToStartID to 4
                    // and calls AddChoice("gate", 4). A value with fewer than two parts is
                    // skipped, and a part that is not a number makes int.Parse throw.
                    string[] values = events[i].Value.Split(' ');
                    if (values.Length < 2)
                        break;
                    int mapIDToLoad = int.Parse(values[1]);

                    DialogueController.BattleToStartID = mapIDToLoad;
                    DialogueController.SessionController.API.Campaign.AddChoice(values[0], mapIDToLoad);
                    DialogueController.DialogueSounds.PlaySound("Occurrence");

                    result = "\n" + "<color=#" + ColorManager.Instance.GetHexColor("gainedItem") + ">" + LocalizationHandler.Localize("Your choice will not be forgotten.") + "</color>";
                    text += result;
                    break;
                case DialogueEventType.LootItem:
                    // A loot line is added only when the trigger succeeds and the data card has
                    // the matching type. A failed cast uses break, which leaves the switch and
                    // skips the pause.
                    if(DialogueController.DialogueEventController.TriggerEvent(eType, events[i].Value))
                    {
                        ItemDataCard itemData = DialogueController.GameDesign.GetDataCard(events[i].Value) as ItemDataCard;
                        if (itemData == null)
                            break;
                        result = "\n" + "<color=#" + ColorManager.Instance.GetHexColor("gainedItem") + ">" + LocalizationHandler.Localize("You have acquired") + " '" + itemData.LocalizedDisplayName + "'." + "</color>";
                        text += result;
                    }

                    yield return new WaitForSeconds(eventWaitTime);

                    break;
                case DialogueEventType.LootRune:
                    if (DialogueController.DialogueEventController.TriggerEvent(eType, events[i].Value))
                    {
                        RuneDataCard itemData = DialogueController.GameDesign.GetDataCard(events[i].Value) as RuneDataCard;
                        if (itemData == null)
                            break;
                        result = "\n" + "<color=#" + ColorManager.Instance.GetHexColor("gainedItem") + ">" + LocalizationHandler.Localize("You have acquired the") + " '" + itemData.LocalizedDisplayName + "' " + LocalizationHandler.Localize("Rune") + "." + "</color>";
                        text += result;
                    }

                    yield return new WaitForSeconds(eventWaitTime);

                    break;
                case DialogueEventType.LootGem:
                    if (DialogueController.DialogueEventController.TriggerEvent(eType, events[i].Value))
                    {
                        GemDataCard itemData = DialogueController.GameDesign.GetDataCard(events[i].Value) as GemDataCard;
                        if (itemData == null)
                            break;
                        result = "\n" + "<color=#" + ColorManager.Instance.GetHexColor("gainedItem") + ">" + LocalizationHandler.Localize("You have acquired the") + " '" + itemData.LocalizedDisplayName + "' " + LocalizationHandler.Localize("Gem") + "." + "</color>";
                        text += result;
                    }

                    yield return new WaitForSeconds(eventWaitTime);

                    break;
                case DialogueEventType.LootTome:
                    if (DialogueController.DialogueEventController.TriggerEvent(eType, events[i].Value))
                    {
                        TomeDataCard itemData = DialogueController.GameDesign.GetDataCard(events[i].Value) as TomeDataCard;
                        if (itemData == null)
                            break;

                        result = "\n" + "<color=#" + ColorManager.Instance.GetHexColor("gainedItem") + ">" + LocalizationHandler.Localize("You have acquired a") + " '" + itemData.LocalizedDisplayName + "' " + LocalizationHandler.Localize("Tome") + "." + "</color>";
                        text += result;
                    }

                    yield return new WaitForSeconds(eventWaitTime);

                    break;
                case DialogueEventType.IncreaseRandomAttribute:
                    // The event value serves both as the argument for the attribute increase and
                    // as the name shown, localized, in the message.
                    string attr = DialogueController.IncreaseRandomHeroAttribute(events[i].Value);
                    result = "\n" + "<color=#" + ColorManager.Instance.GetHexColor("gainedItem") + ">" + FindLocalisedSpeaker(events[i].Value) + " " + LocalizationHandler.Localize("grew stronger through reflection") + ". " + attr + "." + "</color>";
                    text += result;

                    yield return new WaitForSeconds(eventWaitTime);

                    break;
                case DialogueEventType.ChangeGold:
                    if (DialogueController.DialogueEventController.TriggerEvent(eType, events[i].Value))
                    {
                        // A value that does not parse leaves gold at 0, which reads "You have
                        // gained 0 Gold". The value "-25" reads "You have lost 25 Gold.".
                        int gold; int.TryParse(events[i].Value, out gold);

                        if (gold >= 0)
                            result = string.Format("\n<color=#{0}>{1} {2} {3}.</color>", ColorManager.Instance.GetHexColor("gainedItem"), LocalizationHandler.Localize("You have gained"), gold, LocalizationHandler.Localize("Gold"));
                        else
                            result = string.Format("\n<color=#{0}>{1} {2} {3}.</color>", ColorManager.Instance.GetHexColor("gainedItem"), LocalizationHandler.Localize("You have lost"), gold * -1, LocalizationHandler.Localize("Gold"));

                        text += result;
                    }

                    yield return new WaitForSeconds(eventWaitTime);

                    break;
                // PlaySound, EndDialogue, Parley and StartEncounter only forward the value. They
                // add no text and no pause.
                case DialogueEventType.PlaySound:
                    DialogueController.DialogueEventController.TriggerEvent(eType, events[i].Value);
                    break;
                case DialogueEventType.EndDialogue:
                    DialogueController.DialogueEventController.TriggerEvent(eType, events[i].Value);
                    break;
                case DialogueEventType.Parley:
                    // Implements the code in DialogueEventController
                    DialogueController.DialogueEventController.TriggerEvent(eType, events[i].Value);
                    break;
                case DialogueEventType.BattleEffect:
                    // Implements the code in DialogueEventController
                    if (DialogueController.DialogueEventController.TriggerEvent(eType, events[i].Value))
                        result = "\n" + "<color=#" + ColorManager.Instance.GetHexColor("gainedItem") + ">" + LocalizationHandler.Localize("You") + " " + FindLocalisedSpeaker(events[i].Value) + " " + LocalizationHandler.Localize("the enemy!") + " " + AddParleyDescription(events[i].Value) + "</color>";

                    text += result;
                    break;
                case DialogueEventType.StartEncounter:
                    // Implements the code in DialogueEventController
                    DialogueController.DialogueEventController.TriggerEvent(eType, events[i].Value);
                    break;
                case DialogueEventType.LeftSpeakerSwitch:
                    string portrait = events[i].Value;

                    // "Value" or an empty value means the portrait switches to the node's own
                    // speaker.
                    if (portrait == "Value" || portrait == "")
                        portrait = node.Speaker;

                    DialogueController.DialogueEventController.TriggerEvent(eType, portrait);

                    break;
                case DialogueEventType.RightSpeakerSwitch:
                    string portrait2 = events[i].Value;

                    if (portrait2 == "Value" || portrait2 == "")
                        portrait2 = node.Speaker;

                    DialogueController.DialogueEventController.TriggerEvent(eType, portrait2);
                    break;
                case DialogueEventType.SpecialText:
                    result = "\n" + "<color=#" + ColorManager.Instance.GetHexColor("gainedItem") + ">" + FindLocalisedSpeaker(events[i].Value) + "</color>";
                    text += result;
                    yield return new WaitForSeconds(eventWaitTime);
                    break;
                default:
                    // An unhandled type assigns text instead of appending to it, so any results
                    // collected earlier are replaced by the generic line.
                    text = "\n" + "<color=#" + ColorManager.Instance.GetHexColor("gainedItem") + ">" + LocalizationHandler.Localize("Something is different, but you're not sure what exactly..") + "</color>" + "\n";
                    text += result;
                    break;
            }
        }

        // eventText must be set before the flag, because AdvanceDialogue reads eventText as soon
        // as eventsTriggered turns true.
        eventText = text;
        eventsTriggered = true;
    }

    /// <summary>
    /// Returns the localized follow-up sentence for a parley effect, or "" for any other effect.
    /// "Turned" and "Confused" share the same sentence.
    /// </summary>
    private string AddParleyDescription(string parleyEffect)
    {
        string addedWords = "";
        switch (parleyEffect)
        {
            case "Turned":
            case "Confused":
                addedWords = LocalizationHandler.Localize("They joined you in battle.");
                break;
            case "Befriended":
                addedWords = LocalizationHandler.Localize("They moved to your Camp.");
                break;
            case "Chased Off":
                addedWords = LocalizationHandler.Localize("They ran away from battle.");
                break;
            case "Charmed":
                addedWords = LocalizationHandler.Localize("They gave you bonus loot.");
                break;
            case "Insulted":
                addedWords = LocalizationHandler.Localize("They took massive Mental damage.");
                break;
        }
        return addedWords;
    }

    /// <summary>
    /// Appends text to the history followed by a blank line. Empty text, and text containing the
    /// literal "[continue]", add nothing.
    /// </summary>
    private void UpdateHistory(string text)
    {
        if (text == "")
            return;

        string addedWords = "";
        if (text.Contains("[continue]"))
        {
            addedWords = "";
        }
        else
        {
            addedWords += text + "\n" + "\n";
        }
        history += addedWords;
        historyText.text = history;
    }

    /// <summary>
    /// The layout must be recomputed first so the content height includes the newest text.
    /// Otherwise position 0 would point to the bottom of the old, shorter content.
    /// </summary>
    public void ScrollToTextBoxBottom()
    {
        // This uses Unity's destroyed-object comparison, so the call is ignored after the
        // component's object is destroyed.
        if (gameObject == null)
            return;

        // Have to make sure the layouts are up to date
        scrollRect.content.GetComponent<VerticalLayoutGroup>().CalculateLayoutInputVertical();
        scrollRect.content.GetComponent<ContentSizeFitter>().SetLayoutVertical();

        // Scroll down to see the newest message
        if (TextboxScrollRoutine != null)
            StopCoroutine(TextboxScrollRoutine);

        TextboxScrollRoutine = StartCoroutine(ScrollDown());
    }

    /// <summary>
    /// Jumps to the bottom at once, without the 0.25-second animation.
    /// </summary>
    public void ScrollDownDirectly()
    {
        scrollRect.verticalNormalizedPosition = 0;
    }

    /// <summary>
    /// Eases the scroll position from its current value to 0 over 0.25 seconds with SmoothStep. For
    /// example, starting from 1, the position is 0.5 at 0.125 seconds (t = 0.5). Both exit paths
    /// leave it at exactly 0.
    /// </summary>
    private IEnumerator ScrollDown()
    {
        float curr = scrollRect.verticalNormalizedPosition;
        float startTime = Time.time;
        float duration = 0.25f;
        while (Time.time < startTime + duration)
        {
            float t = (Time.time - startTime) / duration;
            scrollRect.verticalNormalizedPosition = Mathf.SmoothStep(curr, 0, t);
            if(scrollRect.verticalNormalizedPosition <= 0)
            {
                scrollRect.verticalNormalizedPosition = 0;
                yield break;
            }
            yield return null;
        }
        scrollRect.verticalNormalizedPosition = 0;
    }

    /// <summary>
    /// Clears the visible texts and the history. The choice lists, event state and coroutines are
    /// left as they are.
    /// </summary>
    public void ResetDialogueBox()
    {
        SpeakerNameText.text = "";
        historyText.text = "";
        history = "";
        dialogueText.text = "";
        currentDialogue = "";
        currentChoices = "";
    }
}
