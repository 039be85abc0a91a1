/*
 * Pairs sound clips with dialogue lines by index and keeps a localised copy of the lines.
 * LocalizeDialogues fills that copy, and the clip getters fetch text through GetDialogueText,
 * which falls back to raw text until localisation has run.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UntamedTactics.Overworld.Domain.GameDesign;
using UntamedTactics.Overworld.Domain.Sound;

[CreateAssetMenu(menuName = "Sound/VoiceOver")]
public class VoiceOverDataCard : DataCard
{
    public VoiceOverCategory Category;
    public List<AudioClip> DialogueSounds = new List<AudioClip>();
    public List<string> DialogueText = new List<string>();
    private List<string> LocalisedDialogueText = new List<string>();

    protected override DataObject Instance => new VoiceOver()
    {
        Category = Category,
        DialogueText = DialogueText
    };

    public void LocalizeDialogues()
    {
        // Replacing the list means repeated calls leave one localised line per DialogueText entry,
        // looked up by asset name and index.
        LocalisedDialogueText = new List<string>();

        for (int i = 0; i < DialogueText.Count; i++)
        {
            LocalisedDialogueText.Add(LocalizationHandler.Instance.GetVoiceoverDialogueText(name, i, DialogueText[i]));
        }
    }

    public VoiceClip GetRandomVoiceClip()
    {
        // Unity's integer Range excludes the upper bound, so roll is a valid sound index when
        // DialogueSounds is non-empty; the same index picks the text.
        int roll = UnityEngine.Random.Range(0, DialogueSounds.Count);

        return new VoiceClip(DialogueSounds[roll], GetDialogueText(roll));
    }

    public VoiceClip GetVoiceClip(int id)
    {
        if (id >= DialogueSounds.Count)
        {
            return new VoiceClip();
        }

        return new VoiceClip(DialogueSounds[id], GetDialogueText(id));
    }

    public string GetDialogueText(int id)
    {
        string clipToUse = "";

        // With three lines, id 3 gives the placeholder; id 2 gives the localised line, or the raw
        // line with a warning before localisation.
        if (id >= DialogueText.Count || id < 0)
        {
            Debug.LogWarning($"Voiceover dialogue text missing {DisplayName} : {id}");
            return "Dialoge text missing";
        }

        if (id >= LocalisedDialogueText.Count)
        {
            clipToUse = DialogueText[id];
            Debug.LogWarning($"Voiceover localisation missing {DisplayName} : {id}");
        }
        else
        {
            clipToUse = LocalisedDialogueText[id];
        }

        return clipToUse;
    }
}
