/*
 * Shows narrator text in a panel and hides it after a delay; showing and closing each stop the
 * pending hide coroutine, so only the latest timer closes the panel.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class NarratorDialogue : MonoBehaviour
{
    public GameObject DialogueObject;
    public TextMeshProUGUI Text;
    Coroutine DialogueRoutine;

    public void ShowVoiceDialogue(string dialogue, float duration)
    {
        Text.text = dialogue;

        DialogueObject.SetActive(true);
        if (DialogueRoutine != null)
        {
            StopCoroutine(DialogueRoutine);
        }
        DialogueRoutine = StartCoroutine(CloseDialogueSequence(duration));
    }

    public void CloseDialogue()
    {
        if (DialogueRoutine != null)
        {
            StopCoroutine(DialogueRoutine);
        }
        // Closing still goes through the coroutine, so the panel hides after the zero-second wait
        // yields, not within this call.
        DialogueRoutine = StartCoroutine(CloseDialogueSequence(0f));
    }

    public IEnumerator CloseDialogueSequence(float closeTime)
    {
        yield return new WaitForSeconds(closeTime);
        DialogueObject.SetActive(false);
    }
}
