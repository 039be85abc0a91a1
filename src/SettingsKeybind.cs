/*
 * One row of the keybinding settings page for a single InputAction. ControllerSettingsUI creates
 * the row and calls SetupKeybind. RefreshKeybind fills in the action name, the keyboard key text
 * and a gamepad sprite or text. The row's buttons call back into
 * ControllerSettingsUI.RebindingKey, which runs RefreshKeybind again once the rebind is done.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using UnityEngine.Events;
using TMPro;

public class SettingsKeybind : MonoBehaviour
{   
    ControllerSettingsUI controllerSettings;


    [Header("Components")]
    [SerializeField] private TextMeshProUGUI ActionText;

    [Space] 
    [SerializeField] private TextMeshProUGUI BindingTextKeyboard; 
    [SerializeField] private TextMeshProUGUI BindingTextController; 
    [SerializeField] private Image BindingImageController; 
    
    [Space]
    [SerializeField] private Button BindingButtonKeyboard;
    [SerializeField] private Button BindingButtonController;


    [Space]
    [Tooltip("This is the main button object, when navigating with a controller you navigate using this instead of the 2 specific keyboard/ gamepad buttons (is turned off when using keyboard/mouse)")]
    public Button elementButton;

    [Space] 
    public InputAction Action;

    // Controller sprites and display string names
    ControllerSpritesScriptable controllerSprites;
    public void SetupKeybind(InputAction action, ControllerSettingsUI settingsUi, bool isKeyboardBinding)
    {
        controllerSettings = settingsUi;
        Action = action;
        RefreshKeybind();

        // Only one of the keyboard and controller buttons stays visible, chosen by
        // isKeyboardBinding.
        ShowActiveInputDeviceBindings(isKeyboardBinding);
        
    }

    private void OnDestroy()
    {
    }

    public void RefreshKeybind()
    {
        // Example: "UnitDetails_UI" becomes "UnitDetails UI", then a space goes before each
        // capital that follows a letter and precedes a lowercase one, giving "Unit Details UI"
        // before localization.
        ActionText.text = LocalizationHandler.Localize(System.Text.RegularExpressions.Regex.Replace(Action.name.Replace("_"," "), "(\\B[A-Z](?=[a-z]))", " $1"));
        // The keyboard text shows only the first binding, and it is empty when the action has no
        // bindings.
        string keyboardkeyString = Action.bindings.Count > 0 ? Action.bindings[0].ToDisplayString() : "";

        if (keyboardkeyString != null  || keyboardkeyString != "")
        {
            keyboardkeyString = LocalizationHandler.Localize(keyboardkeyString);
        }
        BindingTextKeyboard.text = keyboardkeyString;

        
        controllerSprites = PersistentInputManager.GetControllerSprites();
        
        var path = PersistentInputManager.GetRawBindingGamepadString(Action);
        // The raw gamepad path selects the sprite; when there is no sprite, the path is shown as
        // text instead.
        var sprite = controllerSprites.GetButtonSprite(path);
        
        // the binding doesn't have a sprite for display, so we instead show the name
        if (sprite == null)
        {
            BindingTextController.enabled = true;
            BindingImageController.enabled = false;
            
            var gamepadkeyString = PersistentInputManager.GetRawBindingGamepadString(Action);
            BindingTextController.text = gamepadkeyString;
        }
        else
        {
            BindingTextController.enabled = false;
            BindingImageController.enabled = true;
        }
        
        // To set unrebindable keybindings, we name them with confirm/back instead of adding all of those conditions to the settings UI 
        BindingButtonKeyboard.interactable = !Action.name.Contains("Confirm") && !Action.name.Contains("Back");
        BindingButtonController.interactable = PersistentInputManager.GetRawBindingGamepadString(Action) != "";


        BindingImageController.sprite = sprite;

    }
    public void RebindKey()
    {
        // Forwards only while a controller is active.
        if (PersistentInputManager.IsControllerActive)
            RebindGamepadKey();
    }
    public void RebindKeyboardKey()
    {
       controllerSettings.RebindingKey(this, true);
    }
    public void RebindGamepadKey()
    {
        controllerSettings.RebindingKey(this, false);
    }
    private void GamePadActive(bool isTrue)
    {
        elementButton.enabled = isTrue;
    }

    public void ShowActiveInputDeviceBindings(bool keyboard)
    {
        BindingButtonKeyboard.gameObject.SetActive(keyboard);
        BindingButtonController.gameObject.SetActive(!keyboard);
    }
}
