/*
 * Shows or hides the settings and character-screen buttons depending on whether a gamepad is the
 * active input. It subscribes to the controller-change event in Start and applies the current
 * state at once, then unsubscribes in OnDisable.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class ControlsUI : MonoBehaviour
{
    [Header("Connected Components")]
    public MainUI MainUI;

    [Header("Button Game Objects")]
    public GameObject SettingsButton;
    public GameObject CharacterScreenButton;

    [Header("Settings")]
    public bool hideSettingsButtons = false;

    private void Start()
    {
        PersistentInputManager.onControllerChange += ActivateControls;
        ActivateControls(PersistentInputManager.IsControllerActive);
    }

    private void OnDisable()
    {
        PersistentInputManager.onControllerChange -= ActivateControls;
    }

    /// <summary>
    /// Acts only when hideSettingsButtons is set, in which case both buttons are hidden for a
    /// gamepad and shown otherwise. When the setting is off the buttons are left untouched.
    /// </summary>
    public void ActivateControls(bool isGamepad)
    {
        if(hideSettingsButtons == true)
        {
            //For now you can always go into the settings on PC because there is no other way
            SettingsButton.SetActive(!(isGamepad));
            CharacterScreenButton.SetActive(!(isGamepad));
        }
    }
}
