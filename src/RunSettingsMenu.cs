/*
 * Toggles the settings menu and the sound menu objects with an opening sound, and quits the
 * application with a button sound.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class RunSettingsMenu : MonoBehaviour
{

    public GameObject MenuObject;
    public AudioClip OpenMenuSound;
    public AudioClip ButtonPressSound;
    public GameObject SoundMenuObject;

    private void Start()
    {
        // The menu starts hidden, so the first toggle shows it.
        MenuObject.SetActive(false);
    }

    public void ToggleSettingsActive(bool status)
    {
        gameObject.SetActive(status);
    }

    public void ToggleMenuCallback(InputAction.CallbackContext context)
    {
        ToggleMenu();
    }

    public void ToggleMenu()
    {
        // The sound plays even when MenuObject is unassigned.
        SoundController.Instance.PlayEffect(OpenMenuSound, 0.5f);
        if (MenuObject)
        {
            MenuObject.SetActive(!MenuObject.activeSelf);
        }
    }

    public void ToggleSoundMenu()
    {
        SoundController.Instance.PlayEffect(OpenMenuSound, 0.5f);
        if (SoundMenuObject)
        {
            SoundMenuObject.SetActive(!SoundMenuObject.activeSelf);
        }
    }

    public void ExitGame()
    {
        SoundController.Instance.PlayEffect(ButtonPressSound, 1f);
        // Application.Quit has no effect inside the Unity editor.
        Application.Quit();
    }
}
