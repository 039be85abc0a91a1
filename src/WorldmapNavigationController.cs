/*
 * Drives gamepad navigation on the world map. Start binds keyboard and controller actions and
 * subscribes to input-change, UI-close and scene-load events. The map is in one of four states:
 * idle, choosing regions, inside a region, or boss. Outside idle, LateUpdate keeps something
 * selected for the gamepad. Left and right move between encounters or regions, and submit presses
 * the selected encounter once the tutorial, dialogue and open-UI checks pass. On scene load,
 * everything Start added is removed again.
 */
using System.Collections;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class WorldmapNavigationController : MonoBehaviour
{
    /// <summary>
    /// Set by the last instance to wake and cleared when that object is destroyed.
    /// </summary>
    public static WorldmapNavigationController s_instance;

    [SerializeField]
    private MapController mapController;//holds everything

    [SerializeField]
    private CharacterScreen characterScreen;
    
    [SerializeField]
    private MenuSettings settingsMenu;

    [Header("Connected Components")]
    [SerializeField]
    private TextMeshProUGUI currentSellectedText;

    public Canvas controllerSuportButtonHolder;

    [Header("Controller Tooltip")]
    [SerializeField]
    private Transform tooltipTransform;

    [SerializeField]
    private TextMeshProUGUI tooltipHeader;

    [SerializeField]
    private TextMeshProUGUI tooltipFlavor;

    /// <summary>
    /// Decides what SetCurrentSellectedObject selects. Idle selects nothing and stops LateUpdate
    /// from reselecting.
    /// </summary>
    public worldmapState currentState = worldmapState.idle;

    /// <summary>
    /// When set, left and right move between encounters and submit presses it. When null, left and
    /// right fall back to region stepping or state-based selection.
    /// </summary>
    public EncounterMapVisual currentySellectedEncounter;

    Button currentlySelectedRegion;

    /// <summary>
    /// Cleared on input change, UI close and return to the map, so LateUpdate picks a new
    /// selection. The boss case is the only one here that sets it.
    /// </summary>
    public GameObject currentSelected;

    public Button currentSelectedRegionButton;

    public enum worldmapState
    {
        idle,
        regions,
        insideRegion,
        boss
    }

    private void Awake()
    {
        s_instance = this;
    }

    private void OnDestroy()
    {
        s_instance = null;
    }

    void Start()
    {
        PersistentInputManager.ChangeActionMapToWorldmap();

        // The binding methods are iterators, so their bodies do not run until the persistent input
        // manager iterates them.
        PersistentInputManager.AddToActionMap(BindKeyboardKeys(), BindControllerKeys());

        // These three subscriptions are undone in ExitScene.
        PersistentInputManager.onUIDeactive += UIDeactivation;

        if (PersistentInputManager.IsControllerActive)
            controllerSuportButtonHolder.enabled = true;
        else controllerSuportButtonHolder.enabled = false;

        currentSellectedText.text = "";

        SceneLoader.onSceneLoading += ExitScene;

        PersistentInputManager.onControllerChange += InputChanged;

        // The first selection is made 0.15 s after Start rather than inside it.
        StartCoroutine(LateStart());
    }

    IEnumerator LateStart()
    {
        yield return new WaitForSeconds(0.15f);

        SetCurrentSellectedObject();
    }

    #region Add/Remove Listeners

    public IEnumerator BindKeyboardKeys()
    {
       
            // The keyboard map only gets the menu toggle, which returns to the map.
            PersistentInputManager.s_playerInputKeyboard.actions["Menu Toggle"].performed += BackToMap;
       

        yield return null;
    }

    public IEnumerator BindControllerKeys()
    {
       
        // Without controller support no gamepad action is bound. The removal method checks the
        // same flag, so adding and removing stay paired.
        if (PersistentInputManager.controlerSupportActivated)
        {
            // The world-map toggle only hides the button-hint canvas, while the UI toggle returns
            // to the map.
            PersistentInputManager.s_playerInput.actions["Menu Toggle_WorldMap"].performed += ToggleSettingMenu;
            PersistentInputManager.s_playerInput.actions["Menu Toggle_UI"].performed += BackToMap;

            PersistentInputManager.s_playerInput.actions["Left option_WorldMap"].performed += SellectLeft;
            PersistentInputManager.s_playerInput.actions["Right option_WorldMap"].performed += SellectRight;
            PersistentInputManager.s_playerInput.actions["Submit_WorldMap"].performed += ClickOnEncounter;

        }

        yield return null;
    }

  
    public IEnumerator RemoveKeyboardKeys()
    {
       
            PersistentInputManager.s_playerInputKeyboard.actions["Menu Toggle"].performed -= BackToMap;
     

        yield return null;
    }

    public IEnumerator RemoveControllerKeys()
    {
       
        if (PersistentInputManager.controlerSupportActivated)
        {
            PersistentInputManager.s_playerInput.actions["Menu Toggle_WorldMap"].performed -= ToggleSettingMenu;
            PersistentInputManager.s_playerInput.actions["Menu Toggle_UI"].performed -= BackToMap;

            PersistentInputManager.s_playerInput.actions["Left option_WorldMap"].performed -= SellectLeft;
            PersistentInputManager.s_playerInput.actions["Right option_WorldMap"].performed -= SellectRight;
            PersistentInputManager.s_playerInput.actions["Submit_WorldMap"].performed -= ClickOnEncounter;

        }

        yield return null;
    }

    #endregion

    /// <summary>
    /// Runs once per scene load because it unsubscribes itself. Idle state stops LateUpdate from
    /// reselecting while the scene changes.
    /// </summary>
    void ExitScene()
    {
        currentState = WorldmapNavigationController.worldmapState.idle;

        SceneLoader.onSceneLoading -= ExitScene;

        PersistentInputManager.onControllerChange -= InputChanged;

        PersistentInputManager.onUIDeactive -= UIDeactivation;

        // As in Start, the removal iterators do nothing until the manager runs them.
        PersistentInputManager.RemoveFromActionMap(RemoveKeyboardKeys(), RemoveControllerKeys());

    }

    public void ShowCurrentSellected(string name)
    {
        currentSellectedText.text = name;
    }

    #region Set Current Sellected Object

    /// <summary>
    /// Switching to a controller shows the button hints and makes a selection. Switching away hides
    /// the tooltip and the hints.
    /// </summary>
    void InputChanged(bool isController)
    {
        currentSelected = null;

        if(isController)
        {
            controllerSuportButtonHolder.enabled = true;

            SetCurrentSellectedObject();
        }
        else
        {
            HideTooltip();

            controllerSuportButtonHolder.enabled = false;
        }

    }

    void LateUpdate()
    {
        // Reselection only happens with a controller in use and after the map controller reports
        // loading ready.
        if (!PersistentInputManager.IsControllerActive || !mapController.loadingReady)
            return;

        if (currentState != WorldmapNavigationController.worldmapState.idle)
        {
            // Restores a selection when the input manager reports nothing selected, or when no
            // object is tracked.
            if (!PersistentInputManager.SomethingSellectedActive() || currentSelected == null)
                SetCurrentSellectedObject();
        }

    }

    public void SetCurrentSellectedObject()
    {
        // Gates run in order: controller in use and supported, tutorial completed, dialogue ended,
        // no other UI open. If any gate fails, the current selection is left alone.
        if (!PersistentInputManager.IsControllerActive || !PersistentInputManager.controlerSupportActivated)//dont sellect anything when not using a controller!!
            return;

        if (!InputControllerManager.TutorialCompleted() || !mapController.DialogueController.dialogueEnded)
            return;
        if (InputControllerManager.AnyUIopen())
            return;

        PersistentInputManager.SetFirstSelected(null);

        // Idle has no case, so in that state only the clearing above happens.
        switch (currentState)
        {
            case WorldmapNavigationController.worldmapState.regions:
                mapController.SetFirstSelectedRegion();

                HideTooltip();

                break;
            case WorldmapNavigationController.worldmapState.insideRegion:
                mapController.currentRegionVisual.SetFirstSellected();

                break;
            case WorldmapNavigationController.worldmapState.boss:
                // For the boss, the event system selection is cleared and the boss button
                // selected. Its object is kept in currentSelected, so LateUpdate only reselects if
                // the selection is lost.
                EventSystem.current.SetSelectedGameObject(null);
                mapController.SelectedBossEncounter.button.Select();
                currentSelected = mapController.SelectedBossEncounter.gameObject;//if you want to select a gameobject instead of a button
                break;

        }
    }

    #endregion

    #region Sellection

    void SellectLeft(InputAction.CallbackContext context)
    {
        if (currentySellectedEncounter != null)
        {
            // Uses the encounter's Selectable navigation. With no neighbour on the left, the same
            // encounter is set as selected again.
            var nextSelectable = currentySellectedEncounter.selectable.FindSelectableOnLeft();

            if (nextSelectable != null)
                nextSelectable.Select();
            else
            {
                PersistentInputManager.SetFirstSelected(null);
                PersistentInputManager.SetFirstSelected(currentySellectedEncounter.gameObject);
            }
        }
        else if(currentState == WorldmapNavigationController.worldmapState.regions)
        {
            // Steps the map to the previous region, then selects currentSelectedRegionButton if
            // one has been assigned.
            mapController.PreviousRegionButton();
            if(currentSelectedRegionButton)
            currentSelectedRegionButton.Select();
        }
        else
        {
            SetCurrentSellectedObject();
        }
    }

    /// <summary>
    /// Mirror of SellectLeft, using the right-hand neighbour and the next region.
    /// </summary>
    void SellectRight(InputAction.CallbackContext context)
    {
        if (currentySellectedEncounter != null)
        {
            var nextSelectable = currentySellectedEncounter.selectable.FindSelectableOnRight();

            if (nextSelectable != null)
                nextSelectable.Select();
            else
            {
                PersistentInputManager.SetFirstSelected(null);
                PersistentInputManager.SetFirstSelected(currentySellectedEncounter.gameObject);
            }
        }
        else if (currentState == WorldmapNavigationController.worldmapState.regions)
        {
            mapController.NextRegionButton();
            if(currentSelectedRegionButton)
                currentSelectedRegionButton.Select();
        }
        else
         {
            SetCurrentSellectedObject();
         }
    }

    void ClickOnEncounter(InputAction.CallbackContext context)
    {
        // The gates are checked only when an encounter is held; with none, submit does nothing.
        if (currentySellectedEncounter != null)
        {
            if (!PersistentInputManager.IsControllerActive || !PersistentInputManager.controlerSupportActivated)//dont sellect anything when not using a controller!!
                return;

            if (!InputControllerManager.TutorialCompleted() || !mapController.DialogueController.dialogueEnded)
                return;
            if (InputControllerManager.AnyUIopen())
                return;

            currentySellectedEncounter.ButtonPressed();
        }
    }

    #endregion

    /// <summary>
    /// After a UI closes, clearing the tracked object lets LateUpdate make a new selection. The
    /// hint canvas is shown again only for controllers.
    /// </summary>
    void UIDeactivation()
    {
        currentSelected = null;

        if(PersistentInputManager.IsControllerActive)
            controllerSuportButtonHolder.enabled = true;
    }

    /// <summary>
    /// Only hides the button-hint canvas; the settings menu field is not touched here.
    /// </summary>
    public void ToggleSettingMenu(InputAction.CallbackContext context)
    {
        controllerSuportButtonHolder.enabled = false;
    }

    /// <summary>
    /// Clears the tracked selection so LateUpdate reselects, shows hints when a controller is
    /// active, and switches back to the world map action map.
    /// </summary>
    public void BackToMap(InputAction.CallbackContext context)
    {
        currentSelected = null;

        if (PersistentInputManager.IsControllerActive)
            controllerSuportButtonHolder.enabled = true;//characterscreen is not modular as these are atm, so one UI has to enable for the other to keep functioning

        PersistentInputManager.ChangeActionMapToWorldmap();

    }

    #region Tooltip

    public void SetupTooltip(Transform currentObject, string header, string flavor)
    {
        tooltipTransform.gameObject.SetActive(true);

        // Header and flavor are trimmed of surrounding whitespace, so neither may be null.
        tooltipHeader.text = header.Trim();
        tooltipFlavor.text = flavor.Trim();


    }

    public void HideTooltip()
    {
        tooltipTransform?.gameObject.SetActive(false);
    }

    #endregion

}
