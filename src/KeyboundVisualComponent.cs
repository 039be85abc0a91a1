/*
 * Shows a button prompt for a named input action. It chooses between a gamepad image and a
 * keyboard text label from the input manager's device state, and refreshes whenever the device
 * changes. The keyboard label shows the binding's display string. The gamepad prompt uses the
 * sprite mapped to the raw gamepad binding, or falls back to a default sprite and shows the raw
 * binding as text.
 */
using UnityEngine.UI;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

public class KeyboundVisualComponent : MonoBehaviour {
    #region Settings

    [Header("Settings")]
    [SerializeField]
    private bool ControllerOnly = true;
    [SerializeField]
    private string actionName;

    #endregion
    #region Components
    [Header("Components")]
    [SerializeField]
    private GameObject ControllerVisual;
    [SerializeField]
    private TextMeshProUGUI keyTextController;
    [SerializeField]
    private Image keyImageController;
    [Space]
    [SerializeField]
    private GameObject KeyboardVisual;
    [SerializeField]
    private TextMeshProUGUI keyTextKeyboard;
    #endregion
    #region Data

    /// <summary>
    /// Fetched again on every ShowVisual call, so a new sprite set takes effect at the next
    /// refresh.
    /// </summary>
    private ControllerSpritesScriptable controllerSprites;

    #endregion
    #region Events
    #endregion
    #region private

    #endregion

    #region Unity Methods

    /// <summary>
    /// Both prompts start hidden; ShowVisual then shows the one for the current device state, and
    /// again at each device switch.
    /// </summary>
    private void OnEnable()
    {
        ControllerVisual.SetActive(false);
        KeyboardVisual.SetActive(false);
        PersistentInputManager.onControllerChange += ShowVisual;
        ShowVisual();
    }

    private void OnDisable()
    {
        // Pairs with the subscription in OnEnable, so a disabled prompt stops reacting to device
        // switches.
        PersistentInputManager.onControllerChange -= ShowVisual;
    }

    #endregion

    private void ShowVisual()
    {
        ShowVisual(PersistentInputManager.IsControllerActive);
    }
    #region Methods
    public void ShowVisual(bool controllerConnected)
    {
        // The gamepad prompt also needs controller support switched on, and ControllerOnly
        // suppresses the keyboard prompt, so with ControllerOnly set and no controller neither
        // prompt shows.
        ControllerVisual.SetActive(controllerConnected && PersistentInputManager.controlerSupportActivated);
        KeyboardVisual.SetActive(!controllerConnected && !ControllerOnly);

        var keyAction = PersistentInputManager.GetAction(actionName, true);

        // The keyboard text is updated only when the lookup succeeds; otherwise it keeps its
        // previous value.
        if (keyAction != null)
        {
            keyTextKeyboard.text = keyAction.GetBindingDisplayString();
        }

        controllerSprites = PersistentInputManager.GetControllerSprites();

        if (controllerSprites == null)
        {
            // Without a sprite set both prompts are hidden, overriding the choice made above.
            ControllerVisual.SetActive(false);
            KeyboardVisual.SetActive(false);
            return;
        }

        var sprite = controllerSprites.GetButtonSprite(PersistentInputManager.GetRawBindingGamepadString(PersistentInputManager.GetAction(actionName, false)));

        if (sprite == null)
        {
            // No sprite is mapped to this binding, so the default sprite is used and the raw
            // binding string is shown in the text label.
            sprite = controllerSprites.GetDefaultSprite();
            keyTextController.enabled = true;
            keyTextController.text = PersistentInputManager.GetRawBindingGamepadString(PersistentInputManager.GetAction(actionName, false));
        }
        else
        {
            keyTextController.enabled = false;
        }

        keyImageController.sprite = sprite;
    }





    #endregion

}
