/*
 * Starts dialogues in the run hub. In debug builds with TestingEvents set, Start can open a test
 * event at once. ShowMorningDialogueSequence waits half a second, then shows the first-time
 * tutorial dialogue if the account has not completed the tutorial, and otherwise a random morning
 * dialogue from the list. An empty list shows nothing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Dorrador.DialogueSystem.DataContainers;

public class RunCycleEnvironment : MonoBehaviour
{
    public SessionController SessionController;
    public DialogueController DialogueController;
    public GameObject DialogueCanvas;
    public List<DialogueContainer> ChildrenMorningDialogue = new List<DialogueContainer>();

    public DialogueContainer TutorialFirstTimeDialogue;

    public MenuSettings menuSettings;

    [Header("Test")]
    public bool TestingEvents;
    public EventEncounterDataCard TestEvent;

    void Start()
    {
        // Outside debug builds the test flag is forced off, so the test event cannot open.
        if (Debug.isDebugBuild == false)
        {
            TestingEvents = false;
        }

        if (TestingEvents && TestEvent != null)
        {
            DialogueCanvas.SetActive(true);
            DialogueController.SetupDialogue(TestEvent);
        }
    }

    public void ShowMorningDialogueSequence()
    {
        StartCoroutine(StartMorningDialogue());
    }

    IEnumerator StartMorningDialogue()
    {
        yield return new WaitForSeconds(0.5f);

        // When the tutorial is incomplete but no tutorial dialogue is assigned, this falls through
        // to a random morning dialogue.
        if (CheckTutorial() == true && TutorialFirstTimeDialogue != null)
        {
            DialogueCanvas.SetActive(true);
            DialogueController.SetupDialogue(TutorialFirstTimeDialogue);
        }
        else if (ChildrenMorningDialogue.Count > 0)
        {
            DialogueCanvas.SetActive(true);
            // The integer overload of Random.Range excludes its maximum, so any index from 0 to
            // Count - 1 can be picked.
            var dialogue = ChildrenMorningDialogue[Random.Range(0, ChildrenMorningDialogue.Count)];
            DialogueController.SetupDialogue(dialogue);
        }
    }

    bool CheckTutorial()
    {
        return SessionController.Account.Progression.CompletedTutorial == false;
    }
}
