/*
 * Lets a gamepad step left and right through the camp's NPCs in navigation-priority order,
 * skipping entries that are not interactable and wrapping at the ends, while showing the chosen
 * NPC's localized name. Start records the first interactable entry and passes binding coroutines
 * to PersistentInputManager. The keyboard set gets only the menu-toggle back action; the
 * controller set adds navigate, submit and settings actions plus a controller-change listener.
 * CampNPCSelected, called from elsewhere, stores the NPC that a submit then passes to the camp
 * controller. Unbinding runs on scene loading or on disable and follows the same controller branch
 * as binding.
 */
using System.Collections;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

public class CampNavigationController : MonoBehaviour
{


    [SerializeField] private CampController campController;


    private CampNPC[] allSelectableObjects;
    
    [Header("Connected Components")]
    [SerializeField]
    private TextMeshProUGUI currentSellectedText;

    public GameObject controllerSuportButtonHolder;
    
    private int currentSelectedIndex;

    [SerializeField]  
    private GameObject clickOnTargetPreviewButton;
    
    private int firstSelectedAvalible;
    

    private CampNPC currentSelected;

    private void Awake()
    {
        // The array is sorted once here, so navigationPriority values fix the left and right order
        // for the rest of this component's life.
        allSelectableObjects = campController.NPCs.OrderBy(x => x.navigationPriority).ToArray();
        currentSellectedText.text = "";
    }

    private void Start()
    {
        for (int i=0;i<allSelectableObjects.Length;i++)
        {
            if (allSelectableObjects[i].Interactable)
            {
                firstSelectedAvalible = i;
                // Starting one past the first interactable entry lets a later NavigateLeft call
                // scan backward onto it. With interactable entries at 1 and 3, the index becomes
                // 2, and the first left step selects 1. If no entry is interactable, both fields
                // stay 0.
                currentSelectedIndex = firstSelectedAvalible + 1;
                break;
            }
        }

        // Controller handlers are registered only when the session uses a controller, and
        // ExitScene must take the same branch so the same handlers are removed.
        if (campController.SessionController.UsesController)
        {
            PersistentInputManager.AddToActionMap(BindKeyboardKeys(), BindControllerKeys());
        }
        else
        {
            PersistentInputManager.AddToActionMap(BindKeyboardKeys(), null);
        }

        // ExitScene removes itself from this event, so it runs at most once for each subscription
        // made here.
        SceneLoader.onSceneLoading += ExitScene;
    }

    private void OnDisable()
    {
        // The handler is also removed in OnDestroy and UnbindKeyboardKeys. Removing a handler that
        // is not attached has no effect, so the repeats change nothing.
        PersistentInputManager.s_playerInputKeyboard.actions["Menu Toggle"].performed -= BackToCamp;
        ExitScene();
    }

    private void OnDestroy()
    {
        PersistentInputManager.s_playerInputKeyboard.actions["Menu Toggle"].performed -= BackToCamp;
    }

    private void ExitScene()
    {
        SceneLoader.onSceneLoading -= ExitScene;
        if(campController.SessionController.UsesController)
        {
            PersistentInputManager.RemoveFromActionMap(UnbindKeyboardKeys(), UnbindController());
        }
        else
        {
            PersistentInputManager.RemoveFromActionMap(UnbindKeyboardKeys(), null);
        }
    }

    public IEnumerator BindKeyboardKeys()
    {
        PersistentInputManager.s_playerInputKeyboard.actions["Menu Toggle"].performed += BackToCamp;
        yield return null;
    }
    
    public IEnumerator BindControllerKeys()
    {
        if (PersistentInputManager.IsControllerActive)
        {
            controllerSuportButtonHolder.SetActive(true);
        }
        if (PersistentInputManager.IsControllerActive)
        {
            // With a controller already active, one left step selects the first interactable NPC
            // at once. NavigateLeft ignores its context, so a default one is passed.
            NavigateLeft(default(InputAction.CallbackContext));
        }
        
        PersistentInputManager.onControllerChange += InputChanged;
        PersistentInputManager.s_playerInput.actions["Right option_Camp"].performed += NavigateRight;
        PersistentInputManager.s_playerInput.actions["Left option_Camp"].performed += NavigateLeft;
        PersistentInputManager.s_playerInput.actions["Submit Camp"].performed += CampNPClick;
        
        PersistentInputManager.s_playerInput.actions["Menu Toggle_Camp"].performed += OpenSettings;

        yield return null;
    }
    
    public IEnumerator UnbindKeyboardKeys()
    {
        PersistentInputManager.s_playerInputKeyboard.actions["Menu Toggle"].performed -= BackToCamp;

        yield return null;
    }

    public IEnumerator UnbindController()
    {
        PersistentInputManager.onControllerChange -= InputChanged;
        PersistentInputManager.s_playerInput.actions["Right option_Camp"].performed -= NavigateRight;
        PersistentInputManager.s_playerInput.actions["Left option_Camp"].performed -= NavigateLeft;
        PersistentInputManager.s_playerInput.actions["Submit Camp"].performed -= CampNPClick;
        PersistentInputManager.s_playerInput.actions["Menu Toggle_Camp"].performed -= OpenSettings;
        yield return null;
    }

    private void NavigateRight(InputAction.CallbackContext context)
    {
        // With zero or one NPC there is nothing to move between.
        if (allSelectableObjects.Length <= 1)
        {
            return;
        }

        // Clamped so the deselect stays inside the array; with the index at the last entry the
        // forward scan is skipped and the wrap below runs.
        if (currentSelectedIndex >= allSelectableObjects.Length - 1)
        {
            currentSelectedIndex = allSelectableObjects.Length - 1;
        }
        for (int i = currentSelectedIndex+1; i < allSelectableObjects.Length; i++)
        {
            if (allSelectableObjects.Length > i && allSelectableObjects[i].Interactable)
            {
                currentSellectedText.text = LocalizationHandler.Localize(allSelectableObjects[i].BuildingId);
                allSelectableObjects[currentSelectedIndex].OnDeselect();
                allSelectableObjects[i].OnSelect();
                currentSelectedIndex = i;
                return;
            }
        }
        
        // If no interactable entry follows the current one, selection wraps to the lowest
        // interactable index. With interactable entries 1 and 3 and the index at 3, this selects
        // 1.
        for (int i = 0; i < allSelectableObjects.Length; i++)
        {
            if ( allSelectableObjects[i].Interactable)
            {
                allSelectableObjects[currentSelectedIndex].OnDeselect();
                allSelectableObjects[i].OnSelect();
                currentSelectedIndex = i;
                return;
            }
        }
    }

    private void NavigateLeft(InputAction.CallbackContext context)
    {
        if (allSelectableObjects.Length <= 1)
        {
            return;
        }
        // Clamped so the index is never negative; at index 0 the backward scan is skipped and the wrap below runs.
        if (currentSelectedIndex < 1)
        {
            currentSelectedIndex = 0;
        }
        for (int i = currentSelectedIndex-1; i >= 0; i--)
        {
            if (allSelectableObjects.Length > i && allSelectableObjects[i].Interactable)
            {
                currentSellectedText.text = LocalizationHandler.Localize(allSelectableObjects[i].BuildingId);
                // The index can equal the array length when Start or InputChanged placed it one
                // past a first interactable entry that is the last one, so the deselect is skipped
                // in that case.
                if (currentSelectedIndex < allSelectableObjects.Length)
                {
                    allSelectableObjects[currentSelectedIndex].OnDeselect();
                }
                allSelectableObjects[i].OnSelect();
                currentSelectedIndex = i;
                return;
            }
        }
        
        // The wrap scans from the end down to just above the current index. With interactable
        // entries 1 and 3 and the index at 1, the backward scan finds nothing at 0, so this
        // selects 3.
        for (int i = allSelectableObjects.Length-1; i > currentSelectedIndex; i--)
        {
            if (allSelectableObjects[i].Interactable)
            {
                allSelectableObjects[currentSelectedIndex].OnDeselect();
                allSelectableObjects[i].OnSelect();
                currentSelectedIndex = i;
                return;
            }
        }
    }

    /// <summary>
    /// Receives the NPC to act on, or null to clear it. The preview button shows only while an NPC
    /// is set.
    /// </summary>
    public void CampNPCSelected(CampNPC selected)
    {
        currentSelected = selected;
        if (currentSelected != null)
        {
            clickOnTargetPreviewButton.SetActive(true);
        }
        else
        {
            clickOnTargetPreviewButton.SetActive(false);
        }
    }

    private void CampNPClick(InputAction.CallbackContext context)
    {
        // Acts only in the performed phase, and only after CampNPCSelected has stored an NPC.
        if (context.performed && currentSelected != null)
        {
            campController.SelectBuilding(currentSelected);
        }
    }

    public void BackToCamp(InputAction.CallbackContext context)
    {
        // Returns outside the camp level, or when Unity's overloaded == null reports this
        // component or its object as destroyed.
        if (SceneLoader.Instance.CurrentLevel != Level.Camp || this == null || gameObject == null)
        {
            return;
        }
        if (PersistentInputManager.IsControllerActive)
        {
            controllerSuportButtonHolder.SetActive(true);
        }

        // Closes open camp windows first, then switches input back to the camp action map.
        campController.CloseWindowsNoActionMap();
        PersistentInputManager.ChangeActionMapToCamp();
    }

    void OpenSettings(InputAction.CallbackContext context)
    {
        if (context.performed)
        {
            // Hides the controller button hints when the camp menu-toggle action is performed.
            controllerSuportButtonHolder.SetActive(false);
        }
    }

    private void InputChanged(bool isController)
    {
        // Guards the array reads below when the camp has no NPCs.
        if (allSelectableObjects.Length == 0)
        {
            return;
        }
        if (isController)
        {
            controllerSuportButtonHolder.SetActive(true);
            // Uses the same reset as Start, so the following left step lands on the first
            // interactable NPC.
            currentSelectedIndex = firstSelectedAvalible + 1;
            NavigateLeft(default(InputAction.CallbackContext));
        }
        else
        {
            // Clamps an index left one past the end before deselecting. With 4 NPCs, index 4
            // becomes 3.
            if (currentSelectedIndex > allSelectableObjects.Length - 1)
            {
                currentSelectedIndex = allSelectableObjects.Length - 1;
            }
            
            allSelectableObjects[currentSelectedIndex].OnDeselect();
            currentSellectedText.text = "";
        }
    }
}
