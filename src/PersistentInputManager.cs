/*
 * Keeps one long-lived instance that owns two PlayerInput components, one for keyboard and mouse
 * and one for a controller, plus generated action assets, and switches them between named action
 * maps as the game moves through dialogue, UI, tutorial, battle, camp and world-map states. Static
 * methods reach the live instance through m_instance, so OnEnable must run before them. On each
 * scene load SceneChangeRoutine waits for loading to end, finds the scene's InputControllerManager
 * and applies its default map. lastActionMap records which controller map BackToLastActionMap
 * restores when UI, dialogue or tutorial ends. Update and LateUpdate track which device was used
 * last and toggle the matching EventSystem objects and selection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

/// <summary>
/// This class is used to manage the input of the game.
/// </summary>
public class PersistentInputManager : MonoBehaviour
{
    /// <summary>
    /// Set in OnEnable; static members that don't test it for null throw a NullReferenceException
    /// if called before this component is enabled.
    /// </summary>
    private static PersistentInputManager m_instance;
    /// <summary>
    /// Source of the ControllerSupport mode that decides which devices are used, and of the
    /// tutorial progress flags read in SceneChangeRoutine.
    /// </summary>
    [SerializeField] private SessionController sessionController;
    /// <summary>
    /// When false, LateUpdate and controlsChangedEvent return at once, so device switching and
    /// selection handling stop.
    /// </summary>
    public static bool inputActionsEnabled = true;
    /// <summary>
    /// Set true as soon as OnEnable has run.
    /// </summary>
    public static bool IsDoneLoading = false;
    [Header("Connected Scene Components")]
    public InputSystemUIInputModule ControllerEventSystemInput;
    /// <summary>
    /// Its current action map name is what lastActionMap saves and restores; the keyboard component
    /// is switched alongside it but its map is not remembered.
    /// </summary>
    public PlayerInput ControllerInput;
    public PlayerInput KeyboardMouseInput;
    /// <summary>
    /// EventSystem whose selection SetFirstSelected, ResellectSellected and LateUpdate clear and
    /// set for controller navigation.
    /// </summary>
    public EventSystem ControllerSystem;
    [Space]
    [SerializeField] private SceneLoader sceneLoader;
    [Header("Controller Sprites")]
    public List<ControllerSprites> controllerSprites = new List<ControllerSprites>();
    /// <summary>
    /// Pairs a substring of a device manufacturer name with a sprite set; SetCurrentController and
    /// GetControllerSprites match entries with Contains, and an entry whose manufacturer is exactly
    /// Default is the fallback.
    /// </summary>
    [Serializable]
    public class ControllerSprites
    {
        [Tooltip("Use the Manifacurer name")]

        public string manufacturer;
        public ControllerSpritesScriptable sprites;
    }
    [Header("EventSystem Game Objects")]
    [SerializeField] private GameObject KeyboardEventSystems;

    /// <summary>
    /// Toggled against KeyboardEventSystems so that only one of the two is active; each toggle
    /// first turns both off and then turns on the one matching IsControllerActive.
    /// </summary>
    [SerializeField] private GameObject ControllerEventSystems;
    /// <summary>
    /// Scene-local manager found by FindCurrentSceneInputManager after each load; it is null while
    /// a scene loads, and methods that need it return early in that window.
    /// </summary>
    private InputControllerManager inputControllerManager;

    /// <summary>
    /// Generated action assets created and enabled in OnEnable; GetAction and LoadActionMap use
    /// these, which are separate from the actions held by the PlayerInput components.
    /// </summary>
    public static PlayerInputActionmapAsset controllerInputActionsMap;
    public static Keyboard_Mouse_InputActionmapAsset KeyboardMouseInputActionsMap;

    /// <summary>
    /// True when the controller is the device last used; in the mixed mode CheckInteraction flips
    /// it each frame, otherwise OnEnable fixes it from the support mode.
    /// </summary>
    public static bool IsControllerActive = false;
    /// <summary>
    /// Manufacturer string of the first device that matched a controllerSprites entry;
    /// GetControllerSprites uses it to pick sprites.
    /// </summary>
    private string currentController;

    /// <summary>
    /// Last IsControllerActive value that was broadcast, so controlsChangedEvent runs only when the
    /// device in use changes.
    /// </summary>
    private bool lastGampadActiveState = false;

    /// <summary>
    /// Mouse position from the previous frame; any difference counts as mouse use in
    /// CheckInteraction.
    /// </summary>
    private Vector2 lastMousePos;

    public static OnKeybindingChange onKeybindingChange;
    public static OnControllerChange onControllerChange;
    /// <summary>
    /// Raised when UI closes, when the battle map takes over and when BackToLastActionMap lands the
    /// controller on the world map.
    /// </summary>
    public static OnUIDeactive onUIDeactive;

    public delegate void OnKeybindingChange();
    public delegate void OnControllerChange(bool gampadActive);
    public delegate void OnUIDeactive();

    /// <summary>
    /// Name of the controller map to restore after UI, dialogue or tutorial; BackToLastActionMap
    /// clears it to null once it has been applied.
    /// </summary>
    static string lastActionMap;

    /// <summary>
    /// SwitchCurrentActionMap looks maps up by these strings, and several are also compared with
    /// InputControllerManager.defaultActionMap.ToString(), so those comparisons only match when the
    /// enum member names equal these strings.
    /// </summary>
    private static string GeneralActionMap = "General";
    private static string idleStateMap = "IdleState";
    private static string battleActionMap = "BattleScene";
    private static string uiActionMap = "UI";
    private static string dialogueActionMap = "Dialogue";
    private static string parleyActionMap = "Parley";
    private static string campActionMap = "Camp";
    private static string worldmapActionMap = "WorldMap";
    private static string tutorialActionMap = "TutorialScreen";

    /// <summary>
    /// Handle of the running FindCurrentSceneInputManager, so a new scene change can stop a search
    /// that is still in progress.
    /// </summary>
    private IEnumerator currentFindCurrentSceneInputManager = null;

    /// <summary>
    /// Pending binding coroutines shared across calls; Bindingkeys drains it in the order tasks
    /// were added.
    /// </summary>
    private static Queue<IEnumerator> allBindingTasks = new Queue<IEnumerator>();
    /// <summary>
    /// True while Bindingkeys is draining the queue, so AddToActionMap doesn't start a second
    /// drain.
    /// </summary>
    private bool bindingBusy = false;

    /// <summary>
    /// Returns the current PlayerInput component of the Controller device.
    /// </summary>
    public static PlayerInput s_playerInput
    {
        get
        {
            return m_instance.ControllerInput;
        }
    }
    /// <summary>
    /// Returns the current PlayerInput component of the Keyboard&Mouse device.
    /// </summary>
    public static PlayerInput s_playerInputKeyboard
    {
        get
        {
            return m_instance.KeyboardMouseInput;
        }
    }

    /// <summary>
    /// Returns if there is a connected Gamepad.
    /// </summary>
    public static bool isThereAGamepadConnected
    {
        get
        {
            // Counts every device the Input System knows that is a Gamepad, whatever the support
            // mode.
            return InputSystem.devices.Where(x => x is Gamepad).ToList().Count > 0;
        }
    }

    /// <summary>
    /// Returns if controller support is active.
    /// </summary>
    public static bool controlerSupportActivated
    {
        get
        {
            return m_instance.controllerSupportActive;
        }
    }
    private bool controllerSupportActive
    {
        get
        {
            // True for both modes that allow a controller; KeyboardMouseOnly yields false.
            return sessionController.ControllerSupport == ControllerSupport.ControllerOnly || sessionController.ControllerSupport == ControllerSupport.KeyboardMouseController;
        }
    }
    /// <summary>
    /// m_instance is set first because SceneChange and the static methods read it, and SceneChange
    /// is also called directly so the current scene gets set up without waiting for onSceneLoading.
    /// The action assets are created here so they exist before Start calls LoadActionMap.
    /// </summary>
    private void OnEnable()
    {
        m_instance = this;
        IsDoneLoading = true;
        IsControllerActive = sessionController.ControllerSupport == ControllerSupport.ControllerOnly;
        SceneLoader.onSceneLoading += SceneChange;
        SceneChange();
        SceneLoader.onSceneLoadingDone += DoneLoadingScene;

        if (sessionController.ControllerSupport == ControllerSupport.KeyboardMouseController)
        {
            // Hot-plug tracking only matters when either device may be used, so the handler is
            // attached only in the mixed mode.
            InputSystem.onDeviceChange += InputDeviceChanged;
        }

        KeyboardMouseInputActionsMap = new Keyboard_Mouse_InputActionmapAsset();
        KeyboardMouseInputActionsMap.Enable();

        controllerInputActionsMap = new PlayerInputActionmapAsset();
        controllerInputActionsMap.Enable();
        // In ControllerOnly mode the keyboard PlayerInput is disabled, which is why many switches
        // below first test KeyboardMouseInput.enabled.
        KeyboardMouseInput.enabled = !(sessionController.ControllerSupport == ControllerSupport.ControllerOnly);
        IsControllerActive = sessionController.ControllerSupport == ControllerSupport.ControllerOnly;
        // On each load OnExit also runs, removing every listener from both PlayerInput components.
        SceneLoader.onSceneLoading += OnExit;
    }

    private void Start()
    {
        if (controlerSupportActivated && IsControllerActive)
        {
            // In ControllerOnly mode neither a device change nor CheckInteraction ever calls
            // SetCurrentController, so the sprite lookup is done here.
            SetCurrentController();
        }

        LoadActionMap();

        // Both objects are switched off before one is switched on, the same pattern used in
        // controlsChangedEvent and DoneLoadingScene.
        ControllerEventSystems.SetActive(false);
        KeyboardEventSystems.SetActive(false);
        ControllerEventSystems.SetActive(sessionController.ControllerSupport == ControllerSupport.ControllerOnly);
        KeyboardEventSystems.SetActive(!(sessionController.ControllerSupport == ControllerSupport.ControllerOnly));
    }

    /// <summary>
    /// Static funtion to load actionmaps  from json string.
    /// </summary>
    public static void LoadActionMap()
    {
        // Saved overrides are applied both to the generated asset and to the PlayerInput's own
        // actions, because these are separate action sets and each needs the same rebinds.
        if (PlayerPrefs.GetString("ActionMapKeyboardJson") != null)
        {
            string serializedBindings = PlayerPrefs.GetString("ActionMapKeyboardJson");
            KeyboardMouseInputActionsMap.LoadBindingOverridesFromJson(serializedBindings);
            s_playerInputKeyboard.actions.LoadBindingOverridesFromJson(serializedBindings);
        }

        if (PlayerPrefs.GetString("ActionMapControllerJson") != null)
        {
            string serializedBindings = PlayerPrefs.GetString("ActionMapControllerJson");
            controllerInputActionsMap.LoadBindingOverridesFromJson(serializedBindings);
            s_playerInput.actions.LoadBindingOverridesFromJson(serializedBindings);
        }

        // Listeners are notified only after both override sets are loaded.
        if (onKeybindingChange != null)
        {
            onKeybindingChange();
        }
    }

    /// <summary>
    /// Every frame check if controller or keyboard is active.
    /// </summary>
    private void Update()
    {
        // Skipped while a scene loads and in KeyboardMouseOnly mode, where there is no second
        // device to switch to.
        if (controllerSupportActive && !sceneLoader.isLoadingScene)
        {
            CheckInteraction();
        }
    }


    /// <summary>
    /// Decides each frame which device was used last. A key press, mouse click or mouse movement
    /// sets IsControllerActive false; any gamepad button pressed this frame then sets it true, so a
    /// gamepad press wins when both happen in the same frame. Only a change from the last broadcast
    /// value calls controlsChangedEvent.
    /// </summary>
    private void CheckInteraction()
    {
        if (sessionController.ControllerSupport == ControllerSupport.KeyboardMouseController)
        {
            // With no current gamepad the method returns before reading keyboard or mouse, so
            // IsControllerActive and lastMousePos stay unchanged.
            if (Gamepad.current == null) return;

            if ((Keyboard.current != null && Keyboard.current.anyKey.wasPressedThisFrame)
                || (Mouse.current != null && (Mouse.current.leftButton.wasPressedThisFrame || lastMousePos != Mouse.current.position.value)))
            {
                IsControllerActive = false;
            }

            if (Mouse.current != null)
            {
                // Stored after the comparison so the next frame compares against this one; on the
                // first frame lastMousePos is (0,0), so a cursor anywhere else counts as movement.
                lastMousePos = Mouse.current.position.value;
            }

            for (int i = 0; i < Gamepad.current.allControls.Count; i++)
            {
                InputControl control = Gamepad.current.allControls[i];
                // Any control of the current gamepad that is a ButtonControl and was pressed this
                // frame counts as controller use.
                if (control is ButtonControl && ((ButtonControl)control).wasPressedThisFrame)
                {
                    IsControllerActive = true;
                }
            }

            if (lastGampadActiveState != IsControllerActive)
            {
                lastGampadActiveState = IsControllerActive;

                controlsChangedEvent();
            }
        }
    }

    /// <summary>
    /// Runs on each scene load: removes all listeners from every action event of both PlayerInput
    /// components, then clears the controller selection.
    /// </summary>
    private void OnExit()
    {
        foreach (var action in KeyboardMouseInput.actionEvents)
        {
            action.RemoveAllListeners();
        }

        foreach (var action  in ControllerInput.actionEvents)
        {
            action.RemoveAllListeners();
        }

        SetFirstSelected(null);
    }

 /// <summary>
 /// Adds input to the queue and ensures they are processed properly
 /// </summary>
 /// <param name="AddKeyboardBindings"> IEnumerator that carries task for Keyboard&Mouse bindings</param>
 /// <param name="AddControllerBindings">IEnumerator that carries task for controller bindings</param>
    public static void AddToActionMap(IEnumerator AddKeyboardBindings, IEnumerator AddControllerBindings = null)
    {
        // Only the tasks for devices the mode uses are queued: in KeyboardMouseOnly the controller
        // task is dropped, in ControllerOnly the keyboard task is dropped, and null tasks are
        // never queued.
        switch (m_instance.sessionController.ControllerSupport)
        {
            case ControllerSupport.KeyboardMouseOnly:
                if (AddKeyboardBindings != null)
                {
                    allBindingTasks.Enqueue(AddKeyboardBindings);
                }
                break;
            case ControllerSupport.KeyboardMouseController:
                if (AddKeyboardBindings != null)
                {
                    allBindingTasks.Enqueue(AddKeyboardBindings);
                }
                if (AddControllerBindings != null)
                {
                    allBindingTasks.Enqueue(AddControllerBindings);
                }
                break;
            case ControllerSupport.ControllerOnly:
                if (AddControllerBindings != null)
                {
                    allBindingTasks.Enqueue(AddControllerBindings);
                }
                break;
        }
       
       // A drain that is already running loops until the queue is empty and so picks up the new
       // tasks; a new drain starts only when none is active.
       if (! m_instance.bindingBusy)
       {
           m_instance.StartCoroutine(m_instance.Bindingkeys());
       }
       

    }

    /// <summary>
    /// Runs each queued task as a nested coroutine and waits for it to finish before dequeuing the
    /// next, so binding changes apply one at a time in the order they were added.
    /// </summary>
    private IEnumerator Bindingkeys()
    {
        while (m_instance == null && controllerInputActionsMap == null && KeyboardMouseInputActionsMap == null)
        {
            if (sceneLoader.isLoadingScene)
            {
                yield return new WaitForEndOfFrame();
                continue;
            }
            
            break;

        }

        while (allBindingTasks.Count > 0)
        {
            bindingBusy = true;
            IEnumerator nextInLine = allBindingTasks.Dequeue();
            // Yielding the started coroutine suspends this loop until the task has completed.
            yield return StartCoroutine(nextInLine);
        }

        bindingBusy = false;
    }

 /// <summary>
 /// Remove inputs from the stack
 /// </summary>
 /// <param name="RemoveKeyboardBindings">IEnumerator that carries tasks to remove bindings for keyboard&Mouse</param>
 /// <param name="RemoveControllerBindings">IEnumerator that carries tasks to remove bindigs for controller</param>
    public static void RemoveFromActionMap(IEnumerator RemoveKeyboardBindings, IEnumerator RemoveControllerBindings)
    {
        // Unlike AddToActionMap, removal tasks start at once and are not queued, so they can run
        // alongside queued additions. With m_instance null the switch value is null, no case
        // matches and nothing runs.
        switch (m_instance?.sessionController.ControllerSupport)
        {
            case ControllerSupport.KeyboardMouseOnly:
                if (RemoveKeyboardBindings != null && m_instance != null)
                {
                    m_instance?.StartCoroutine(RemoveKeyboardBindings);
                }
                break;
            case ControllerSupport.KeyboardMouseController:
                if (RemoveKeyboardBindings != null && m_instance != null)
                {
                    m_instance?.StartCoroutine(RemoveKeyboardBindings);
                }
                if (RemoveControllerBindings != null && m_instance != null)
                {
                    m_instance?.StartCoroutine(RemoveControllerBindings);
                }
                break;
            case ControllerSupport.ControllerOnly:
                if (RemoveControllerBindings != null && m_instance != null)
                {
                    m_instance?.StartCoroutine(RemoveControllerBindings);
                }
                break;
        }
    }

 /// <summary>
 /// Get controller or keyboard action based on actionname
 /// </summary>
 /// <param name="actionName">name of the action</param>
 /// <param name="keyboardMouse">if keyboard toggled then true</param>
    public static InputAction GetAction(string actionName, bool keyboardMouse = false)
    {
        // Searches the generated assets, not the PlayerInput actions; FindAction returns null for
        // an unknown name.
        if (m_instance == null) return null;
        if (keyboardMouse)
        {
            return KeyboardMouseInputActionsMap.FindAction(actionName);
        }
        else
        {
            return controllerInputActionsMap.FindAction(actionName);
        }
    }

    /// <summary>
    /// Returns the current Controller symbol assets.
    /// </summary>
    /// <returns>Returns the current Controller symbol assets from the last connected Device.</returns>
  
    public static ControllerSpritesScriptable GetControllerSprites()
    {
        // Every entry whose manufacturer occurs in currentController is visited and the last one
        // wins, so if two entries match, the later one in the list is returned. With no match, or
        // no controller recorded, the entry named Default is used.
        if (m_instance == null)
            return null;
        ControllerSprites currentControllerSprite = null;

        if (m_instance.currentController != null && m_instance.currentController != "")
        {
            foreach (var item in m_instance.controllerSprites)
            {
                if (m_instance.currentController.Contains(item.manufacturer))
                {
                    currentControllerSprite = item;
                }
            }

        }

        if (currentControllerSprite == null)
        {
            currentControllerSprite = m_instance.controllerSprites.FirstOrDefault(x => x.manufacturer == "Default");
        }

        return currentControllerSprite.sprites;
    }

   /// <summary>
   /// Gets the path name of a gamepad binding
   /// </summary>
   /// <param name="action">To check bindings of</param>
   /// <returns>returns a strign of the binding path</returns>
    public static string GetRawBindingGamepadString(InputAction action)
    {
        // Returns the long display name of the first binding whose path contains Gamepad, or an
        // empty string if none does; the group-masked lookup runs only when the action has no
        // bindings at all.
        string pathString = string.Empty;

        if (action.bindings.Count > 0)
        {
            foreach (var binding in action.bindings)
            {
                if (binding.path.Contains("Gamepad"))
                {
                    pathString = binding.ToDisplayString(InputBinding.DisplayStringOptions.DontUseShortDisplayNames);
                    break;
                }
            }
        }
        else
        {
            pathString = action.GetBindingDisplayString(InputBinding.MaskByGroup("Gamepad"), InputBinding.DisplayStringOptions.IgnoreBindingOverrides);
        }

        return pathString;
    }

    /// <summary>
    /// Everytime UI is pushed to stack this gets called.
    /// </summary>
    public static void ChangeActionMapToUI()
    {
        // Called when UI state changes. If any registered UI component is active it saves the
        // controller's current map and switches the inputs to UI; otherwise the keyboard goes to
        // General and BackToLastActionMap picks the controller map.
        if (m_instance == null) return;
        if (m_instance.inputControllerManager == null) return;

        if (InputControllerManager.allUIActiveComponents.Where(x => x.isActive).ToList().Count() > 0)
        {
            // Saved before switching so BackToLastActionMap can return to it once the UI closes.
            lastActionMap = m_instance.ControllerInput.currentActionMap.name.ToString();

            if (m_instance.KeyboardMouseInput.enabled)
            { 
                m_instance.KeyboardMouseInput.SwitchCurrentActionMap(uiActionMap);
            }

            if (m_instance.controllerSupportActive)
            {
                if (IsControllerActive)
                {
                    SetFirstSelected(null);
                }
                m_instance.ControllerInput.SwitchCurrentActionMap(uiActionMap);
                // Marks the scene as UI-only, which LateUpdate checks before driving the
                // controller selection.
                m_instance.inputControllerManager.UI_onlyScene = true;
            }

            m_instance.ResetUIEventystem();
        }
        else
        {
            if (m_instance.controllerSupportActive)
            {
                // With no UI active, the scene's own UI-only setting is put back.
                m_instance.inputControllerManager.UI_onlyScene = m_instance.inputControllerManager.UI_onlySceneCurrentStatus;
            }


            if (m_instance.KeyboardMouseInput.enabled)
            {
                m_instance.KeyboardMouseInput.SwitchCurrentActionMap(GeneralActionMap);
            }
            BackToLastActionMap();

            if (onUIDeactive != null)
            {
                onUIDeactive();
            }
            m_instance.ResetUIEventystem();
        }

    }

    /// <summary>
    /// Returns to the last primary Actionmap status.
    /// </summary>
    public static void BackToLastActionMap(bool BackToMainScene = false)
    {

        // Picks the map by priority: an unfinished dialogue, then open UI, then an incomplete
        // tutorial each hand off to their own method and return. Otherwise the keyboard goes to
        // General and, with controller support, the controller goes to lastActionMap if that
        // differs from the current map, else to the battle map when the scene default is
        // IdleState, else to the scene default.
        if (m_instance.inputControllerManager == null) return;

        bool actionMapIsSet = false;
        if (m_instance.inputControllerManager.dialogueController != null && !m_instance.inputControllerManager.dialogueController.dialogueEnded)
        {
            ChangeActionMapToDialogue();
            actionMapIsSet = true;
            return;
        }

        if (InputControllerManager.AnyUIopen())
        {
            ChangeActionMapToUI();
            return;
        }

        if (!InputControllerManager.TutorialCompleted())
        {
            ChangeActionMapToTutorial();
            return;
        }

        if (m_instance.KeyboardMouseInput.enabled)
        {
            m_instance.KeyboardMouseInput.SwitchCurrentActionMap(GeneralActionMap);
        }
        if (SceneLoader.Instance.IsCurrentLevel(Level.WorldMap) && InputControllerManager.AnyUIopen() && !InputControllerManager.TutorialCompleted())
        {
            ChangeActionMapToUI();
            return;
        }




        if (!controlerSupportActivated) return;

        // Returning to the main scene drops a saved parley, dialogue or tutorial map, so the scene
        // default is used instead.
        if (BackToMainScene)
        {
            if (lastActionMap == parleyActionMap || lastActionMap == dialogueActionMap || lastActionMap == tutorialActionMap)
            {
                lastActionMap = null;
            }
        }

        SetFirstSelected(null);
        if (m_instance.ControllerInput != null && m_instance.ControllerInput.enabled)
        {

            // Example: with lastActionMap Camp while the current map is UI, the controller
            // switches to Camp; if lastActionMap is null or already current, the else branch
            // chooses.
            if (lastActionMap != null && lastActionMap != m_instance.ControllerInput.currentActionMap.name.ToString())
            {
                m_instance.ControllerInput.SwitchCurrentActionMap(lastActionMap);
                actionMapIsSet = true;
            }
            else
            {
                if (m_instance.inputControllerManager.dialogueController != null && !m_instance.inputControllerManager.dialogueController.dialogueEnded)
                {
                    ChangeActionMapToDialogue();
                    actionMapIsSet = true;
                }
                else if (m_instance.inputControllerManager.defaultActionMap.ToString() == "IdleState")
                {
                    m_instance.ControllerInput.SwitchCurrentActionMap(battleActionMap);
                    actionMapIsSet = true;
                }
            }

            if (!actionMapIsSet)
            {
                m_instance.ControllerInput.SwitchCurrentActionMap(m_instance.inputControllerManager.defaultActionMap.ToString());
            }

            // Landing on the world map also raises onUIDeactive.
            if (m_instance.ControllerInput.currentActionMap.name.ToString() == worldmapActionMap)
            {
                if (onUIDeactive != null)
                {
                    onUIDeactive();
                }
            }

        }


        // Cleared so that a later call with no new save falls through to the scene default.
        lastActionMap = null;
        
        if (!InputControllerManager.AnyUIopen())
        {
            // Once no UI is open, the scene's own UI-only flag is restored.
            m_instance.inputControllerManager.UI_onlyScene = m_instance.inputControllerManager.UI_onlySceneCurrentStatus;
        }
    }

    /// <summary>
    /// Switch Actionmap to Dialouge Actionmap.
    /// </summary>
    public static void ChangeActionMapToDialogue()
    {
        // Closes all UI first, then the keyboard goes to the UI map while the controller, when
        // supported, gets the Dialogue map.
        if (m_instance == null || m_instance.inputControllerManager == null) return;

        m_instance.inputControllerManager.ForceAllUIToClose();
        SetFirstSelected(null);
        m_instance.KeyboardMouseInput.SwitchCurrentActionMap(uiActionMap);
        if (m_instance.controllerSupportActive) m_instance.ControllerInput.SwitchCurrentActionMap(dialogueActionMap);
    }

    /// <summary>
    /// Switch Actionmap to Battle Actionmap.
    /// </summary>
  
    public static void ChangeActionMapToBattleMap()
    {
        // Does nothing while the tutorial map is saved or a dialogue is running. lastActionMap is
        // set to battle before the open-UI check, so with UI open the switch is deferred and
        // BackToLastActionMap applies it when the UI closes.
        if (lastActionMap == tutorialActionMap) return;
        if (m_instance == null || (m_instance.inputControllerManager != null && m_instance.inputControllerManager.dialogueController != null && !m_instance.inputControllerManager.dialogueController.dialogueEnded)) return;
        lastActionMap = battleActionMap;

        if (InputControllerManager.AnyUIopen()) return;

        if (m_instance.KeyboardMouseInput.enabled)
        {
            m_instance.KeyboardMouseInput.SwitchCurrentActionMap(GeneralActionMap);
        }

        if (m_instance.controllerSupportActive)
        {
            SetFirstSelected(null);
            m_instance.ControllerInput.SwitchCurrentActionMap(battleActionMap);
        }
        if (onUIDeactive != null)
        {
            onUIDeactive();
        }

    }

    /// <summary>
    /// Switch Actionmap to Camp Actionmap.
    /// </summary>
    public static void ChangeActionMapToCamp()
    {
        // Closes any UI and switches without checking tutorial, dialogue or UI state;
        // lastActionMap records Camp for later restores.
        if (m_instance.inputControllerManager != null)
        {
            m_instance.inputControllerManager.ForceAllUIToClose();
        }

        m_instance.KeyboardMouseInput.SwitchCurrentActionMap(GeneralActionMap);


        if (m_instance.controllerSupportActive)
        {
            SetFirstSelected(null);
            m_instance.ControllerInput.SwitchCurrentActionMap(campActionMap);
        }


        lastActionMap = campActionMap;
    }

    /// <summary>
    /// Switch Actionmap to Worldmap Actionmap.
    /// </summary>
    public static void ChangeActionMapToWorldmap()
    {
        // The keyboard goes to the UI map here. While a tutorial or dialogue map is saved, UI is
        // open or the tutorial isn't completed, the controller map and lastActionMap are left as
        // they are.
        if (m_instance.inputControllerManager != null)
        {
            m_instance.inputControllerManager.ForceAllUIToClose();
        }
        if (m_instance.KeyboardMouseInput.enabled)
        {
            m_instance.KeyboardMouseInput.SwitchCurrentActionMap(uiActionMap);
        }

        if ((lastActionMap == tutorialActionMap || lastActionMap == dialogueActionMap || InputControllerManager.AnyUIopen() || !InputControllerManager.TutorialCompleted()))
        {
            return;
        }

        if (m_instance.controllerSupportActive)
        {
            SetFirstSelected(null);
            m_instance.ControllerInput.SwitchCurrentActionMap(worldmapActionMap);
        }

        lastActionMap = worldmapActionMap;
    }

    /// <summary>
    /// Switch Actionmap to Tutorial Actionmap.
    /// </summary>
    public static void ChangeActionMapToTutorial()
    {
        if (m_instance.KeyboardMouseInput.enabled)
        {
            m_instance.KeyboardMouseInput.SwitchCurrentActionMap(uiActionMap);
        }

        // Saving Tutorial makes ChangeActionMapToBattleMap and ChangeActionMapToWorldmap hold off
        // while it stays set.
        lastActionMap = tutorialActionMap;

        if (m_instance != null && m_instance.inputControllerManager != null)
        {
            m_instance.inputControllerManager.ForceAllUIToClose();
        }


        if (m_instance.controllerSupportActive)
        {
            SetFirstSelected(null);
            m_instance.ControllerInput.SwitchCurrentActionMap(tutorialActionMap);
        }
    }

    /// <summary>
    /// Same switch as ChangeActionMapToTutorial but leaves any open UI in place.
    /// </summary>
    public static void ChangeActionMapToTutorialNoClose()
    {
        if (m_instance.KeyboardMouseInput.enabled)
        {
            m_instance.KeyboardMouseInput.SwitchCurrentActionMap(uiActionMap);
        }

        lastActionMap = tutorialActionMap;
        if (m_instance.controllerSupportActive)
        {
            SetFirstSelected(null);
            m_instance.ControllerInput.SwitchCurrentActionMap(tutorialActionMap);
        }
    }

    /// <summary>
    /// Switches both inputs to IdleState without touching lastActionMap, so a later
    /// BackToLastActionMap returns to the map saved before.
    /// </summary>
    public static void ChangeToIdleState()
    {
        m_instance.KeyboardMouseInput.SwitchCurrentActionMap(idleStateMap);

        if (m_instance.controllerSupportActive)
        {
            SetFirstSelected(null);
            m_instance.ControllerInput.SwitchCurrentActionMap(idleStateMap);
        }


    }

    /// <summary>
    /// Turns the controller UI input module off and on again; done only with controller support and
    /// when the module is assigned.
    /// </summary>
    private void ResetUIEventystem()
    {
        if (m_instance.controllerSupportActive)
        {
            if (ControllerEventSystemInput != null)
            {
                ControllerEventSystemInput.enabled = false;
                ControllerEventSystemInput.enabled = true;
            }
        }
    }

    private void LateUpdate()
    {

        // Runs after every Update, so it sees UI opened earlier in the same frame. In a UI-only
        // scene with the controller in use, it switches to the UI map when UI is open outside
        // dialogue and raises onControllerChange while nothing is selected; with the keyboard in
        // use it keeps the selection cleared.
        if (!m_instance.controllerSupportActive || sceneLoader.isLoadingScene || m_instance.inputControllerManager == null || !inputActionsEnabled) return;

        if (m_instance.inputControllerManager.UI_onlyScene && IsControllerActive)
        {
            if (InputControllerManager.AnyUIopen() && m_instance.ControllerInput.currentActionMap.name.ToString() != uiActionMap && (m_instance.inputControllerManager.dialogueController == null || m_instance.inputControllerManager.dialogueController.dialogueEnded))
            {
                ChangeActionMapToUI();
            }

            if (ControllerSystem.currentSelectedGameObject == null && onControllerChange != null)
            {
                onControllerChange(IsControllerActive);
            }
        }
        else if (m_instance.inputControllerManager.UI_onlyScene && controlerSupportActivated)
        {
            ControllerSystem.SetSelectedGameObject(null);
        }
    }

    public void controlsChangedEvent()
    {
        // Broadcasts a device switch: clears the selection when moving to keyboard, refreshes
        // currentController, notifies listeners with the new state and shows the EventSystem
        // object for that device.
        if (m_instance == null) return;

        if (!m_instance.controllerSupportActive || !inputActionsEnabled || m_instance.ControllerInput == null) return;

        if (!IsControllerActive)
        {
            SetFirstSelected(null);

        }

        SetCurrentController();

        if (onControllerChange != null)
        {
            onControllerChange(IsControllerActive);
        }

        ControllerEventSystems.SetActive(false);
        KeyboardEventSystems.SetActive(false);
        ControllerEventSystems.SetActive(IsControllerActive);
        KeyboardEventSystems.SetActive(!IsControllerActive);
    }

    public void SetCurrentController()
    {

        // Walks controllerSprites in list order and stores the manufacturer of the first device
        // whose description contains that entry's name, so list order sets priority when several
        // match. onControllerChange(true) is raised only when no entry matches, and
        // currentController then keeps its previous value.
        foreach (var item in controllerSprites)
        {
            if (InputSystem.devices.FirstOrDefault(x => x.description.manufacturer != null && x.description.manufacturer.Contains(item.manufacturer)) != null)
            {
                currentController = InputSystem.devices.FirstOrDefault(x => x.description.manufacturer != null && x.description.manufacturer.Contains(item.manufacturer)).description.manufacturer;
                return;
            }
        }


        if (onControllerChange != null)
        {
            onControllerChange(true);
        }
    }
    /// <summary>
    /// Registered only in the mixed mode; added and disconnected devices re-run the lookup, and
    /// other kinds of change are ignored.
    /// </summary>
    void InputDeviceChanged(InputDevice device, InputDeviceChange change)
    {
        switch (change)
        {
            case InputDeviceChange.Added:
                SetCurrentController();
                Debug.Log("[control] added " + currentController);
                break;
            case InputDeviceChange.Disconnected:
                Debug.Log("[control] disconnected");
                SetCurrentController();
                break;
        }
    }

    /// <summary>
    /// Runs at enable and on each onSceneLoading; the work is a coroutine because the scene's
    /// manager is only found after loading finishes.
    /// </summary>
    private void SceneChange()
    {
        StartCoroutine(SceneChangeRoutine());
    }

    private IEnumerator SceneChangeRoutine()
    {
        // Nulled at once so methods that need the manager return early until the new one is found;
        // both EventSystem objects stay off until DoneLoadingScene.
        inputControllerManager = null;
        ControllerEventSystems.SetActive(false);
        KeyboardEventSystems.SetActive(false);


        if (currentFindCurrentSceneInputManager != null)
        {
            StopCoroutine(currentFindCurrentSceneInputManager);
        }
        // Assigning and then yielding the iterator makes this coroutine wait for the search to
        // finish and keeps a handle the next scene change can stop.
        yield return currentFindCurrentSceneInputManager = FindCurrentSceneInputManager();

        // The scene's default map becomes the restore target for BackToLastActionMap.
        lastActionMap = inputControllerManager.defaultActionMap.ToString();

        // Camera.main is looked up again because the loaded scene supplies the main camera.
        ControllerInput.camera = Camera.main;
        KeyboardMouseInput.camera = Camera.main;

        if (m_instance.KeyboardMouseInput.enabled)
        {
            if (inputControllerManager.defaultActionMap == DefaultActionMap.UI)
            {
               m_instance.KeyboardMouseInput.SwitchCurrentActionMap(uiActionMap);
            }
            else
            {
                m_instance.KeyboardMouseInput.SwitchCurrentActionMap(GeneralActionMap);
            }
           
        }
       


        if (controlerSupportActivated)
        {
            SetFirstSelected(null);
            // The && binds tighter than ||, so this reads as (world map and world map tutorial
            // not done) or (camp and camp tutorial not done); in that case the controller map is left
            // unchanged and only lastActionMap is set to the tutorial map.
            if (inputControllerManager.defaultActionMap.ToString() == worldmapActionMap && !sessionController.Account.Progression.CompletedTutorialMap || inputControllerManager.defaultActionMap.ToString() == campActionMap && !sessionController.Account.Progression.CompletedTutorialCamp)
            {
                lastActionMap = tutorialActionMap;

            }
            else
            {
                // The controller switches to the scene's default map, looked up by the enum
                // member's name.
                m_instance.ControllerInput.SwitchCurrentActionMap(inputControllerManager.defaultActionMap.ToString());
                lastActionMap = inputControllerManager.defaultActionMap.ToString();
			}
        }
    }

    private IEnumerator FindCurrentSceneInputManager()
    {
        // Waits in 0.1 s steps until SceneLoader stops loading, then polls every 0.01 s until an
        // InputControllerManager exists; if the scene has none, it keeps polling until stopped.
        yield return new WaitForSeconds(0.1f);
        while (SceneLoader.Instance.isLoadingScene)
        {
            yield return new WaitForSeconds(0.1f);
        }

        while (inputControllerManager == null)
        {
            inputControllerManager = FindObjectOfType<InputControllerManager>();
            yield return new WaitForSeconds(0.01f);
        }

        // Cleared so SceneChangeRoutine won't try to stop a search that has already ended.
        currentFindCurrentSceneInputManager = null;
    }

    /// <summary>
    /// After loading, shows only the EventSystem object for the device currently in use.
    /// </summary>
    private void DoneLoadingScene()
    {
        ControllerEventSystems.SetActive(false);
        KeyboardEventSystems.SetActive(false);
        ControllerEventSystems.SetActive(IsControllerActive);
        KeyboardEventSystems.SetActive(!IsControllerActive);
    }

    public static bool IsDialogueActionMapActive()
    {
        // Checks the controller PlayerInput's current map name whatever the support mode.
        return m_instance.ControllerInput.currentActionMap.name.ToString() == dialogueActionMap;
    }

    public static bool SomethingSellectedActive()
    {
        // True only for a selection that exists and is active in the hierarchy.
        var currentGameObject = m_instance.ControllerSystem.currentSelectedGameObject;
        if (currentGameObject == null)
        {
            return false;
        }

        if (!currentGameObject.activeInHierarchy)
        {
            return false;
        }

        return true;
    }

    public static void SetFirstSelected(GameObject selectable)
    {
        // With null it only clears the controller selection. With an object it selects it only
        // while the controller is in use and the scene manager exists; clearing first means the
        // object gets fresh deselect and select events even if it was already selected.
        if (!controlerSupportActivated) return;

        if (selectable == null)
        {
            m_instance.ControllerSystem.SetSelectedGameObject(selectable);
        }

        if (selectable == null || m_instance.inputControllerManager == null) return;


        if (IsControllerActive)
        {
            m_instance.ControllerSystem.SetSelectedGameObject(null);
            m_instance.ControllerSystem.SetSelectedGameObject(selectable);
            // Selecting in the scene while no UI is open restores the scene's own UI-only flag.
            if (!InputControllerManager.AnyUIopen())
            {
                m_instance.inputControllerManager.UI_onlyScene = m_instance.inputControllerManager.UI_onlySceneCurrentStatus;
            }

            Selectable item = selectable.GetComponent<Selectable>();
            if (item != null)
            {
                item.Select();
            }
        }
    }

    public static void ResellectSellected()
    {
        // Clears and re-sets the current selection so its select handling runs again; nothing
        // happens in keyboard mode or when nothing is selected.
        if (!controlerSupportActivated) return;

        if (!IsControllerActive)
        {
            return;
        }

        var currentGameObject = m_instance.ControllerSystem.currentSelectedGameObject;
        if (currentGameObject == null)
        {
            return;
        }

        m_instance.ControllerSystem.SetSelectedGameObject(null);
        m_instance.ControllerSystem.SetSelectedGameObject(currentGameObject);
    }

}
