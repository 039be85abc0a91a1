/*
 * Forwards a speaker-image switch to DialogueController for the left or right side.
 */
using UnityEngine;

public class Speaker : MonoBehaviour
{
    public DialogueController DialogueController;
    public string Side;

    public void SwitchSpeakerImage()
    {
        // The match is exact and case-sensitive; any other value, null included, picks the right
        // side.
        if (Side == "Left")
        {
            DialogueController.SwitchSpeakerLeftImage();
        }
        else
        {
            DialogueController.SwitchSpeakerRightImage();
        }          
    }
}
