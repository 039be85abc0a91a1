/*
 * Keeps static registries of UI activity checkers and confirmation popups, plus one scene instance
 * set in Awake, so other code can use static calls to ask whether any UI is open or whether the
 * active tutorial is complete. Popups register and unregister themselves through the add and
 * remove calls. The popup list is cleared when a scene starts loading. ForceAllUIToClose hides the
 * registered popups and closes the camp, settings, altar and character screens, but only when the
 * session controller enables gamepad support.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System;

public class InputControllerManager : MonoBehaviour {
    
    #region Instance
    /// <summary>
    /// Set in Awake and cleared in OnDestroy; the static queries treat null as no manager in the
    /// scene.
    /// </summary>
    private static InputControllerManager m_instance;

    #endregion
    #region ActiveDetect
    /// <summary>
    /// Static, so entries outlive scene changes; adding skips duplicates, and nothing here removes
    /// entries.
    /// </summary>
    public static List<UiActiveCheckComponent> allUIActiveComponents = new List<UiActiveCheckComponent>();

    #endregion
    #region ConformationController
    private static List<ConformationPopupControllerComponent> allConformationPopupControllerComponent = new List<ConformationPopupControllerComponent>();

    #endregion
    #region Components

    [SerializeField]
    private SessionController sessionController;

    public CharacterScreen CharacterScreen;

    public CampController CampController;
    public MenuSettings MenuSettings;
    public AltarOfMysteries AltarOfMysteries;

    [Header("Connected Controllers")]
    public DialogueController dialogueController;

    [Header("Scene Specific")]
    public DefaultActionMap defaultActionMap;

    #endregion
    #region Settings


    public bool UI_onlyScene;

    [HideInInspector]
    public bool UI_onlySceneCurrentStatus;

    #endregion
    #region Data

    public TutorialVideoUI activeTutorialComponent;

    #endregion
    #region Events

    #endregion
    #region  Private
    #endregion

    #region Unity Methods

    private void Awake()
    {
        // Starts the runtime flag at the inspector value each time the manager wakes.
        UI_onlySceneCurrentStatus = UI_onlyScene;

        m_instance = this;

        SceneLoader.onSceneLoading += OnExit;
    }

    private void OnExit()
    {
        // Unsubscribes on the first scene load, so one subscription covers exactly one load; the
        // next manager's Awake subscribes again.
        SceneLoader.onSceneLoading -= OnExit;

        // The list is static, so without this clear it would keep references to popups from the
        // scene being unloaded.
        allConformationPopupControllerComponent.Clear();
    }

    private void OnDestroy()
    {
        m_instance = null;
    }
    #endregion
    #region UI Activity                    

    public static void AddUIActiveComponent(UiActiveCheckComponent addThis)
    {
        if (!allUIActiveComponents.Contains(addThis))
            allUIActiveComponents.Add(addThis);
    }

    #endregion
    #region ConformationController

    public static void AddConformationPopupControllerComponent(ConformationPopupControllerComponent addThis)
    {
        if (!allConformationPopupControllerComponent.Contains(addThis))
            allConformationPopupControllerComponent.Add(addThis);
    }

    public static void RemoveConformationPopupControllerComponent(ConformationPopupControllerComponent removeThis)
    {
        if (allConformationPopupControllerComponent.Contains(removeThis))
            allConformationPopupControllerComponent.Remove(removeThis);
    }

    #endregion
    #region Methods
    #region Activity Checks

    public static bool AnyUIopen()
    {
        // With no manager this returns false, even if checkers are registered.
        if (m_instance == null)
            return false;

        // True if at least one registered checker reports isActive; for example, three checkers
        // with one active gives true.
        return allUIActiveComponents.Where(x => x.isActive).ToList().Count > 0;
    }

    public void ForceAllUIToClose()
    {
        // Keyboard-only setups skip the whole block, so no window is closed.
        if (m_instance.sessionController.ControllerSupport == ControllerSupport.GamepadAndKeyboard ||
            m_instance.sessionController.ControllerSupport == ControllerSupport.GamepadOnly)
        {
            // Null entries are skipped, and each popup is only hidden, not removed from the list.
            allConformationPopupControllerComponent.ForEach(x => { if (x != null && gameObject != null) x.gameObject?.SetActive(false); });

            if (CampController != null)
                CampController.CloseAllUIWindows();

            if (MenuSettings != null)
                MenuSettings.SoftClose();

            if (AltarOfMysteries != null)
                AltarOfMysteries.Close();

            if (CharacterScreen != null)
                CharacterScreen.CloseCharacterScreen();
        }
    }

    public static bool TutorialCompleted()
    {
        // With no manager or no tutorial assigned, the tutorial counts as completed.
        if (m_instance == null || m_instance.activeTutorialComponent == null)
            return true;

        return m_instance.activeTutorialComponent.TutorialComplete;
    }
    #endregion
    #region Private
    #endregion 
    #endregion
}
