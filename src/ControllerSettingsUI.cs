/*
 * Builds the rows of the keybinding settings page and runs interactive rebinding for them.
 * SetupKeybindings fills KeybindParent with one SettingsKeybind row per action, taken from the
 * keyboard or controller action asset of PersistentInputManager, then links the rows and the reset
 * button with explicit up and down navigation. A row click calls RebindingKey, which turns input
 * off and starts a rebinding operation. Completing it mirrors the new binding to paired actions,
 * unbinds a clashing keyboard action, turns input back on, saves the overrides of both assets to
 * PlayerPrefs and notifies listeners. The rebindingOperation field links the start, cancel and
 * finish paths.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem; 
using TMPro;

public class ControllerSettingsUI : MonoBehaviour
{
    [Header("Components")]
    [SerializeField] private MenuSettings SettingsMenu;
    [SerializeField] private Transform KeybindParent;
    [SerializeField] private FirstSelectedUIComponent firstSelected;
    [SerializeField] private Button resetKeybindingsButton;

    [Header("Prefabs")]
    [SerializeField] private SettingsKeybind SettingsKeybindPrefab;
    [SerializeField] private TextMeshProUGUI headerPrefab;

    [Header("Key-bound window")]
    [SerializeField] private GameObject KeyboundWindow;
    [SerializeField] private TextMeshProUGUI rebindText;
    /// <summary>
    /// Set only while a rebind is waiting for input; EnableInput sets it back to null, and
    /// OnDisable cancels it if it is still set.
    /// </summary>
    private InputActionRebindingExtensions.RebindingOperation rebindingOperation;

    /// <summary>
    /// Action names left out of both row lists; ContainsStringInNameCheck matches each entry as a
    /// whole word, so "Move" would hide an action named "Move Camera" but "Mouse" would not hide
    /// "MouseWheel".
    /// </summary>
    private List<string> ignoreKeyList = new List<string>()
    {
        "Move",
        "Look",
        "Menu Toggle",
        "Secondary Main Button",
        "Mouse",
        "Submit",
        "Cancel",
        "Click",
        "Point",
        "Confirm",
        "Next Tutorial",
         "View Selected Tile",
         "Reload Level"
    };
    /// <summary>
    /// Extra names left out of the controller rows only, matched the same whole-word way; as a
    /// public field it is filled from the inspector.
    /// </summary>
    public List<string> ignoreControlerKeyList = new List<string>();

    /// <summary>
    /// Rows in creation order; this order is also the up and down navigation order used by
    /// SetupNavigation.
    /// </summary>
    private List<SettingsKeybind> bindingObjects = new List<SettingsKeybind>();
    private List<GameObject> headers = new List<GameObject>();

    private void OnDisable()
    {
        // Cancelling here fires OnCancel, which turns input back on at once (the page is being switched
        // off, so no coroutine can start on it) so input maps are not left disabled when the page closes.
        rebindingOperation?.Cancel();
    }
    /// <summary>
    /// Starts listening for a new control for the row's action, and does nothing while
    /// PersistentInputManager reports a controller as active. The action and every map are disabled
    /// first, so the press being captured reaches no other action.
    /// </summary>
    public void RebindingKey(SettingsKeybind keybindObject, bool keyboard)
    {
        if (PersistentInputManager.IsControllerActive)
            return;
        
        // Get Action Name
        rebindText.text = "'" + keybindObject.Action.name + "' " + LocalizationHandler.Localize("button") + " \n <color=grey>" + LocalizationHandler.Localize("Press a key") + "</color>";
        KeyboundWindow.SetActive(true);
        keybindObject.Action.Disable();
        PersistentInputManager.controllerInputActionsMap.Disable();
        PersistentInputManager.KeyboardMouseInputActionsMap.Disable();
        PersistentInputManager.s_playerInput.actions.Disable();
        PersistentInputManager.s_playerInputKeyboard.actions.Disable();

        // Flag shared with PersistentInputManager; EnableInput sets it back to true on both the
        // cancel and the completion path.
        PersistentInputManager.inputActionsEnabled = false;

        PersistentInputManager.ChangeToIdleState();
         
        string ControlPath = "Gamepad";

        // Setup to check for input
        rebindingOperation = keybindObject.Action.PerformInteractiveRebinding()
            .WithControlsExcluding("<Mouse>/position") // Exclude the mouse positioning
            .WithControlsExcluding("Mouse")
            .WithControlsExcluding("Gamepad")
            .WithControlsExcluding("<Gamepad>")
            .WithControlsExcluding("<Keyboard>/escape")
            .WithControlsExcluding(ControlPath)
           .OnMatchWaitForAnother(0.1f)
           .OnCancel(Callback =>
            {
                // Cancelling restores input at once; the operation is disposed here because
                // EnableInput has already cleared the field that held it.
                EnableInput(keybindObject);
                Callback.Dispose();  
            })
           .OnComplete(Callback =>
           {
               // Completion hands off to a coroutine because the clash check and the save span
               // frames; the coroutine reads only keybindObject, so disposing the operation right
               // after starting it leaves it unaffected.
               StartCoroutine(RebindCompleted(keybindObject, keyboard));
               Callback.Dispose();
           });

        // Start
        rebindingOperation.Start();
        

    }
    /// <summary>
    /// Runs on completion; steps are ordered so the duplicate check sees the new
    /// binding before inputs are re-enabled and the result is saved.
    /// </summary>
    IEnumerator RebindCompleted(SettingsKeybind keybindObject, bool KeyboardKey)
    {
        if (!KeyboardKey)
        {
            // Controller path: the pairs "Unit Details"/"Unit Details_UI" and "Character Screen
            // Toggle"/"Character Screen Toggle_UI" are kept in step by copying every binding of
            // the rebound action as an override onto its partner from GetAction(name, false).
            if (keybindObject.Action.name == "Unit Details" || keybindObject.Action.name == "Character Screen Toggle")
            {
                foreach (var keybind in keybindObject.Action.bindings)
                {
                    PersistentInputManager.GetAction(keybindObject.Action.name + "_UI",false).ApplyBindingOverride(keybind);
                }
            }

            if (keybindObject.Action.name == "Unit Details_UI" || keybindObject.Action.name == "Character Screen Toggle_UI")
            {
                // Example: "Unit Details_UI" becomes "Unit Details", the partner that receives the
                // bindings.
                var overWorldAction = keybindObject.Action.name.Replace("_UI", "");
                
                foreach (var keybind in keybindObject.Action.bindings) 
                {
                    PersistentInputManager.GetAction(overWorldAction,false) .ApplyBindingOverride(keybind);
                }
            }
        }
     else
        {
            // Keyboard path: the first binding of the rebound action is applied as the override of
            // binding 0 of the same-named action that GetAction returns with true, so only index 0
            // is carried over.
            var action = PersistentInputManager.GetAction(keybindObject.Action.name,true);
            var newBinding = keybindObject.Action.bindings[0];
            action.ApplyBindingOverride(0, newBinding);
        }
        
        // Check if its identical 
        yield return StartCoroutine(CheckForDuplicateInput(keybindObject.Action, KeyboardKey));

        keybindObject.RefreshKeybind();
        EnableInput(keybindObject);

        yield return StartCoroutine(SaveActionMap());
        
        // Listeners are called only when one is subscribed, and only after the overrides are
        // stored.
        if (PersistentInputManager.onKeybindingChange != null)
        {
            PersistentInputManager.onKeybindingChange();
        }

        // The action map goes back to UI 0.1 seconds later, after input was re-enabled above.
        StartCoroutine(TurnUIbackOnWithWait());
    }
    /// <summary>
    /// Turns the action and every map back on after a rebind, finished or cancelled.
    /// </summary>
    void EnableInput(SettingsKeybind keybindObject)
    {
        // Shared by the cancel and completion paths; clearing rebindingOperation here lets
        // OnDisable skip an operation that has already ended.
        keybindObject.Action.Enable();
        KeyboundWindow.SetActive(false);
        rebindingOperation = null;
        PersistentInputManager.controllerInputActionsMap.Enable();
        PersistentInputManager.KeyboardMouseInputActionsMap.Enable();
        PersistentInputManager.s_playerInput.actions.Enable();
        PersistentInputManager.s_playerInputKeyboard.actions.Enable();

        PersistentInputManager.inputActionsEnabled = true;
    }
    IEnumerator TurnUIbackOnWithWait()
    {
        yield return new WaitForSeconds(0.1f);
        PersistentInputManager.ChangeActionMapToUI();
    }
    IEnumerator SaveActionMap()
    {
        // The overrides of both action assets are stored as JSON under two PlayerPrefs keys; the
        // work happens synchronously and the coroutine then waits one frame.
        var jsonController = PersistentInputManager.s_playerInput.actions.SaveBindingOverridesAsJson();
        var jsonKeyboard = PersistentInputManager.s_playerInputKeyboard.actions.SaveBindingOverridesAsJson();
        
        PlayerPrefs.SetString("ActionMapControllerJson", jsonController);
        PlayerPrefs.SetString("ActionMapKeyboardJson", jsonKeyboard);
        
        yield return null;
    }
    public void ResetKeyBindings()
    {
        // The second argument true removes existing overrides of both assets before loading; every
        // row is then refreshed, and the result is saved so it replaces the stored JSON.
        PersistentInputManager.s_playerInput.actions.LoadBindingOverridesFromJson("",true);
        PersistentInputManager.s_playerInputKeyboard.actions.LoadBindingOverridesFromJson("",true);

        foreach (var keyBind in bindingObjects)
            keyBind.RefreshKeybind();
        
        StartCoroutine(SaveActionMap());
    }

    public void SetupKeybindings()
    {
        // Only the first call builds rows: navigationSetupReady is set here, and later calls
        // return without changing anything.
        if (!navigationSetupReady)
        {
            navigationSetupReady = true;
            // When index directs to the Keybind Settings, create a button for each binding
            // Destroy all of the existing bindings to update them all
            bindingObjects.ForEach(x => Destroy(x.gameObject));
            headers.ForEach(x => Destroy(x.gameObject));
            bindingObjects.Clear();
            headers.Clear();

            // Both flags start false, and each case sets the sections it shows.
            bool isControllerShowing = false;
            bool isKeyboardShowing = false;

            // Controller rows appear only in the controller only mode; the mixed mode shows the
            // keyboard rows.
            switch (SettingsMenu.SessionController.ControllerSupport)
            {
                case ControllerSupport.KeyboardMouseOnly:
                    isControllerShowing = false;
                    isKeyboardShowing = true;
                    break;
                case ControllerSupport.KeyboardMouseController:
                    isKeyboardShowing = true;
                    break;
                case ControllerSupport.ControllerOnly:
                    isControllerShowing = true;
                    break;
            }

            if (isKeyboardShowing)
            {
                CreateKeybordbindings();
            }
            if (isKeyboardShowing && isControllerShowing)
            {
                var header = Instantiate(headerPrefab, KeybindParent);
                header.text = LocalizationHandler.Localize("Controller Support");

                headers.Add(header.gameObject);
            }
             if (isControllerShowing)
            {
                CreateControllerbindings();
            }

            // Navigation and first selection need the rows built above; the first row selected is
            // the first one created, a keyboard row whenever keyboard rows are shown.
            SetupNavigation();
            firstSelected.SetCurrenltySellected(bindingObjects[0].gameObject);
            
        }
        
    }

    private void CreateKeybordbindings()
    {
        // Keyboard rows come from the keyboard action asset, skipping ignored names and any action
        // whose name starts with "Shortcut".
        var controllerActions = PersistentInputManager.s_playerInputKeyboard.actions.ToList().Where(x =>
            !ContainsStringInNameCheck(x.name, ignoreKeyList) && !(x.name.StartsWith("Shortcut"))).ToList();
                
        CreateKeybindings(controllerActions, true);
    }
    private void CreateControllerbindings()
    {
        var mouseActions = PersistentInputManager.s_playerInput.actions.ToList().Where(x =>
            !ContainsStringInNameCheck(x.name, ignoreKeyList) && !ContainsStringInNameCheck(x.name, ignoreControlerKeyList));
        
        // Sorting by action map name groups the rows map by map; OrderBy is stable, so actions
        // keep their asset order within each map.
        var orderedActions = mouseActions.OrderBy(x => x.actionMap.name).ToList();
        
        CreateKeybindings(orderedActions.ToList(),false);

    }

    private void CreateKeybindings(List<InputAction> Allactions, bool isKeyboardBinding)
    {
        // Distinct drops repeated references to the same InputAction, so each action gets one row;
        // rows are instantiated under KeybindParent in list order.
        var uniqueActions = Allactions.ToList().Distinct().ToList();
        for (int i = 0; i < uniqueActions.Count; i++)
        {

            var keybind = Instantiate(SettingsKeybindPrefab, KeybindParent);
            keybind.SetupKeybind(uniqueActions[i], this, isKeyboardBinding);
            bindingObjects.Add(keybind);
        }

        
    }

    private bool navigationSetupReady = false;
    /// <summary>
    /// With three rows, row 0 goes up to the reset button and down to row 1, row 2 goes down to the
    /// reset button, and the reset button goes up to row 2 and down to row 0, so vertical movement
    /// wraps through the reset button; the rows and the reset button all go left to the controls
    /// tab button.
    /// </summary>
    private void SetupNavigation()
    {
        //Setup up and down for each keybinding (controller support)

        
        
        for (int i = 0; i < bindingObjects.Count; i++)
        {
            Navigation navUp;
            navUp = new Navigation();
            navUp.mode = Navigation.Mode.Explicit;
            

        
            navUp.selectOnLeft = SettingsMenu.controlsButton;
            if (i > 0)
                navUp.selectOnUp = bindingObjects[i-1].elementButton;
            else
                navUp.selectOnUp = resetKeybindingsButton;
            
            
             if (i < bindingObjects.Count() - 1)
                navUp.selectOnDown = bindingObjects[i+1].elementButton; // selects the next index or the reset button
            else
                navUp.selectOnDown = resetKeybindingsButton; 
            
            
            bindingObjects[i].elementButton.navigation = navUp;
        }
        
        
        // Reset navigation

        Navigation _resetButtonNav = new Navigation();
        _resetButtonNav.mode = Navigation.Mode.Explicit;
        
        _resetButtonNav.selectOnLeft = SettingsMenu.controlsButton;
        _resetButtonNav.selectOnUp = bindingObjects[bindingObjects.Count()-1].elementButton;
        _resetButtonNav.selectOnDown = bindingObjects[0].elementButton;

        resetKeybindingsButton.navigation = _resetButtonNav;
        
        
        //Setup left and right for option menu buttons (General, video, etc...)

        // Controls button => first keybinding
        Navigation _settingsMenuNavigation = SettingsMenu.controlsButton.navigation;
        _settingsMenuNavigation.selectOnRight = bindingObjects[0].elementButton;
        SettingsMenu.controlsButton.navigation = _settingsMenuNavigation;
    }
    
    private IEnumerator CheckForDuplicateInput(InputAction newAction, bool KeyboardKey)
    {
        // Only keyboard rebinds are checked; a controller rebind only yields a frame.
        if (KeyboardKey)
        {
            var dupKeyboardAction = IsKeyboardBindingUsed(newAction);
            
            if (dupKeyboardAction != null)
            {
                Debug.Log("Found Identical KEY " + dupKeyboardAction.name + " in an other action!");

                // An override with an empty path (and no mask) leaves every binding of the action
                // unbound.
                InputBinding unbindAction = new InputBinding { overridePath = "" };
            
                // Existing overrides are removed before the empty override is applied; the same
                // steps are then done to the action that GetAction returns for that name with
                // true, and both actions are enabled again.
                dupKeyboardAction.RemoveAllBindingOverrides();
                dupKeyboardAction.ApplyBindingOverride(unbindAction);
                dupKeyboardAction.Enable();
            
                var dupKeyboardAction2 = PersistentInputManager.GetAction(dupKeyboardAction.name,true);
                dupKeyboardAction2.RemoveAllBindingOverrides();
                dupKeyboardAction2.ApplyBindingOverride(unbindAction);
                dupKeyboardAction2.Enable();
                
                Debug.Log("Identical KEY " + dupKeyboardAction.name + " = " +  dupKeyboardAction.bindings[0].effectivePath);
                Debug.Log("Identical KEY " + dupKeyboardAction2.name + " = " +  dupKeyboardAction2.bindings[0].effectivePath);
            
                // Set visual
                foreach (SettingsKeybind bindingObject in bindingObjects) 
                    bindingObject.RefreshKeybind();
                
                yield return null;
            }
        }
        
        yield return null;
    }
    
    /// <summary>
    /// Returns the first other action in the keyboard asset that shares a binding with newAction,
    /// or null. A pair matches when the effective path and effective interactions are equal, or, in
    /// the second pass, when the raw path and raw interactions are equal, so a clash is found with
    /// or without overrides.
    /// </summary>
    public InputAction IsKeyboardBindingUsed(InputAction newAction)
    {
        var Actions = PersistentInputManager.s_playerInputKeyboard.actions;
        foreach (InputAction action in Actions)
        {
            
            // Only check other buttons
            if (action != newAction)
            {
                // Gets the keyboard buttons
                foreach (InputBinding actionBinding in action.bindings)
                {
                    // New buttons
                    foreach (InputBinding newBinding in newAction.bindings)
                    {
                        if (actionBinding.effectivePath == newBinding.effectivePath && actionBinding.effectiveInteractions == newBinding.effectiveInteractions)
                            return action;
                    }
                }
                
                // Compares the raw paths as well
                foreach (InputBinding actionBinding in action.bindings)
                {
                    // New buttons
                    foreach (InputBinding newBinding in newAction.bindings)
                    {
                        if (actionBinding.path == newBinding.path && actionBinding.interactions == newBinding.interactions)
                            return action;
                    }
                }

                       
            }
        }

        return null;
    }

    bool ContainsStringInNameCheck(string stringToCheck, List<string> listToCheck)
    {
        // Underscores become spaces, and each entry is escaped and wrapped in word boundaries; for
        // example "Menu_Toggle" becomes "Menu Toggle" and matches the entry "Menu Toggle".
        string cleanString = stringToCheck.Trim().Replace("_", " ") ;
        
        foreach (var str in listToCheck)
        {
            if (Regex.IsMatch(cleanString, @"\b" + Regex.Escape(str) + @"\b")) return true;
        }
        
        return false;
    }
}
