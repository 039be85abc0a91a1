/*
 * Drives the in-game settings menu. It shows and hides a settings panel, a menu panel and an
 * options panel, wires the keyboard and controller toggle and back inputs through
 * PersistentInputManager, and sends menu buttons to scene loads, battle results, saving and
 * quitting. Start loads the options, hides the panels and registers the input bindings, and
 * ExitScene removes those bindings when a scene starts loading. OpenSettings raises
 * onMenuActive(true); Close, SoftClose and the closing branch of Back raise onMenuActive(false)
 * half a second later. With a controller, the tab buttons record the last one clicked so that Back
 * can return focus there before leaving a page.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Nest.Core.Domain.Messages;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

public class MenuSettings:MonoBehaviour
{
    [Header("Connected Scripts")]
    public SessionController SessionController;
    public OptionsData Options;
    public UTVisualizer UTVisualizer;
    /// <summary>
    /// OpenSettings calls SetCurrenltySellected on this component, when it is set, to choose where
    /// focus starts.
    /// </summary>
    public FirstSelectedUIComponent firstSellected;
    /// <summary>
    /// Awake disables every component in this list, and nothing in this class enables them again.
    /// </summary>
    public List<FirstSelectedUIComponent> TabPannels = new List<FirstSelectedUIComponent>();

    [Header("UI Components")]
    public GameObject SettingsPanel;
    public GameObject MenuPanel;
    public GameObject OptionsPanel;
    public GameObject DebugPanel;
    public GameObject TutorialVisualPanel;
    public GameObject CTAButtons;
    
    [Header("UI Buttons")]
    [SerializeField] Button[] miniMenuButtons;
    [Header("UI Buttons")]
    public Button videoButton;
    public Button audioButton;
    public Button gameplayButton;
    public Button controlsButton;
    public Button languageButton;
    public Button accountButton;
    /// <summary>
    /// Starts true and is cleared at the end of Start, then set again by ExitScene and ExitGame, so
    /// OpenSettings ignores requests before setup and while the scene or the application is going
    /// away.
    /// </summary>
    private bool openSettingsPrevention=true;
    [Space]public GameObject backButtonPreview;
    private static MenuSettings m_instance;
    /// <summary>
    /// The tab button that a controller Back press returns focus to before it leaves the page;
    /// LastClickedButton sets it and OneSettingClickBackwards clears it.
    /// </summary>
    public Selectable currentBackButton { get; private set; }
    public List<OptionsTab> Tabs;

    public TMP_Text BattleRestartText;

    [Header("Lists")]
    public List<GameObject> InRunOnlyActions;
    public List<GameObject> InBattleOnlyActions;

    [Header("Audio Files")]
    public AudioClip ButtonPressSound;
    public AudioClip HoverTabSound;
    /// <summary>
    /// Invoked with true by OpenSettings, and with false by SetMenuStateDeleageFalse half a second
    /// after a close.
    /// </summary>
    public delegate void OnKeybindingChange(bool menuActive);
    public static OnKeybindingChange onMenuActive;
    /// <summary>
    /// Reads the instance stored in Awake; true while any of the five objects checked by
    /// AllPanelsInactive is active in the hierarchy, including CTAButtons.
    /// </summary>
    public static bool settingsOpend => !m_instance.AllPanelsInactive();


    void Awake()
    {
        m_instance = this;
        TabPannels.ForEach((x) => { x.enabled = false; });
    }


    void Start()
    {
        // Options are loaded first so that the saves made later by Back and Close write out loaded
        // values.
        Options.Load();

        if (OptionsPanel != null)
        {
            OptionsPanel.SetActive(false);
        }

        // The call-to-action buttons are visible just when the session is not the full version.
        CTAButtons.SetActive(!SessionController.IsFullVersion);
        SettingsPanel.SetActive(false);
        var currentScene = SceneManager.GetActiveScene().name;

        // Compares the scene name with the enum name, so battle-only actions show when the active
        // scene is named "Battle".
        InBattleOnlyActions.ForEach((a) => { a.SetActive(currentScene == Level.Battle.ToString()); });

        if (SessionController.UsesController)
        {
            // The iterators are not run here; PersistentInputManager decides when to enumerate
            // them, and controller bindings are passed only when the session uses a controller.
            PersistentInputManager.AddToActionMap(BindKeyboardKeys(), BindControllerKeys());
        }
        else
        {
            PersistentInputManager.AddToActionMap(BindKeyboardKeys(), null);
        }


        // ExitScene undoes these bindings before the next scene, so handlers are not left on the
        // persistent input maps.
        SceneLoader.onSceneLoading += ExitScene;
        
        if(SessionController.UsesController){
            // The back-focus tracking is used only by the controller Back handler, so the
            // listeners are added only in that case.
            AddListeners();
        }

        // Cleared last so that a toggle arriving during setup cannot open a half-configured menu.
        openSettingsPrevention=false;
    }

    /// <summary>
    /// Each Bind iterator subscribes its handlers only when enumerated and then yields once; its
    /// Remove counterpart below must unsubscribe exactly the same handlers, or they stay attached
    /// after the scene changes.
    /// </summary>
    public IEnumerator BindKeyboardKeys()
    {
        PersistentInputManager.KeyboardMouseInputActionsMap.General.MenuToggle.performed += OnMenuToggleInput;
        yield return null;
    }

    public IEnumerator BindControllerKeys()
    {
        PersistentInputManager.controllerInputActionsMap.UI.MenuToggle_UI.performed += OnMenuToggleInput;
        PersistentInputManager.s_playerInput.actions["Back"].performed += OneSettingClickBackwards;
        PersistentInputManager.onControllerChange += ShowBackButton;
        yield return null;
    }

    public IEnumerator RemoveKeyboardKeys()
    {
        PersistentInputManager.KeyboardMouseInputActionsMap.General.MenuToggle.performed -= OnMenuToggleInput;
        yield return null;
    }

    public IEnumerator RemoveControllerKeys()
    {
        PersistentInputManager.controllerInputActionsMap.UI.MenuToggle_UI.performed -= OnMenuToggleInput;
        PersistentInputManager.s_playerInput.actions["Back"].performed -= OneSettingClickBackwards;
        PersistentInputManager.onControllerChange -= ShowBackButton;
        yield return null;
    }

    void ExitScene()
    {
        // Unsubscribes itself so that later scene loads do not call into this instance again.
        SceneLoader.onSceneLoading -= ExitScene;

        if (SessionController.UsesController)
        {
            PersistentInputManager.RemoveFromActionMap(RemoveKeyboardKeys(), RemoveControllerKeys());
        }
        else
        {
            PersistentInputManager.RemoveFromActionMap(RemoveKeyboardKeys(), null);
        }

        openSettingsPrevention=true;
    }

    /// <summary>
    /// WaitForSeconds counts scaled game time, so the false notification comes 0.5 s of game time
    /// after the panels close.
    /// </summary>
    IEnumerator SetMenuStateDeleageFalse(){
        yield return new WaitForSeconds(0.5f);
        if(onMenuActive != null) onMenuActive(false);
    }
    
    #region Controller Specific

    /// <summary>
    /// The argument is not read; the preview shows only while a controller is the active device and
    /// the options panel is visible.
    /// </summary>
    public void ShowBackButton(bool controllerActive = true)
    {
        if (backButtonPreview != null)
            backButtonPreview.SetActive(PersistentInputManager.IsControllerActive && OptionsPanel.activeInHierarchy);
    }

    /// <summary>
    /// Builds a vertical ring with explicit navigation: for [A, B, C], A goes up to C and down to
    /// B, and C goes down to A. A single button points to itself, and an empty array changes
    /// nothing.
    /// </summary>
    void SetupNavigation(Button[] activeButtons)
    {
        for (int i = 0; i < activeButtons.Length; i++)
        {
            Navigation objectNavigation = new Navigation();
            objectNavigation.mode = Navigation.Mode.Explicit;

            if (i > 0)
            {
                objectNavigation.selectOnUp = activeButtons[i - 1];
            }
            else
            {
                objectNavigation.selectOnUp = activeButtons[activeButtons.Count() - 1];
            }

            if (i < activeButtons.Count() - 1)
            {
                objectNavigation.selectOnDown = activeButtons[i + 1];
            }
            else
            {
                objectNavigation.selectOnDown = activeButtons[0];
            }

            activeButtons[i].navigation = objectNavigation;
        }
    }


    /// <summary>
    /// In controller-only mode the controls tab is hidden, so OpenOptions calls this before it
    /// builds the tab navigation.
    /// </summary>
    void ControllerOnlyMenuVersion()
    {
        controlsButton.gameObject.SetActive(false);
    }
    void AddListeners()
    {
        videoButton.onClick.AddListener(() => LastClickedButton(videoButton));
        audioButton.onClick.AddListener(() => LastClickedButton(audioButton));
        gameplayButton.onClick.AddListener(() => LastClickedButton(gameplayButton));
        controlsButton.onClick.AddListener(() => LastClickedButton(controlsButton));
        languageButton.onClick.AddListener(() => LastClickedButton(languageButton));
        accountButton.onClick.AddListener(() => LastClickedButton(accountButton));
    }

    public void LastClickedButton(Selectable button)
    {
        currentBackButton = button;
    }

    /// <summary>
    /// A two-step back for controllers: nothing happens while no panel is open, and with no
    /// remembered tab the page is left at once. Otherwise the first press moves focus to the
    /// remembered tab, and a second press while that tab is selected clears it and leaves.
    /// </summary>
    private void OneSettingClickBackwards(InputAction.CallbackContext context)
    {
        if (AllPanelsInactive()) {
            return;
        }

        if (currentBackButton == null) {
            Back();
        }
        else
        {
            if (EventSystem.current.currentSelectedGameObject == currentBackButton.gameObject)
            {
                currentBackButton = null;
                Back();
            }
            else
            {
                PersistentInputManager.SetFirstSelected(currentBackButton.gameObject);
            }
        }
    }

    #endregion

    public void OpenSettings()
    {
        // Ignored before Start finishes, after ExitScene or ExitGame, and while a scene is
        // loading.
        if(openSettingsPrevention||SceneLoader.Instance.isLoadingScene)
            return;
        
        if(onMenuActive != null) onMenuActive(true);
        
        if(firstSellected!=null)
            firstSellected.SetCurrenltySellected();

        if(UTVisualizer != null)
            UTVisualizer.ToggleCameraMovement(false);

        if(SoundController.Instance!=null)
            SoundController.Instance.PlayEffect(ButtonPressSound);

        if(SettingsPanel!=null)
            SettingsPanel.SetActive(true);

        if(MenuPanel!=null)
            MenuPanel.SetActive(true);

        if(TutorialVisualPanel!=null)
            TutorialVisualPanel.SetActive(false);

        if(OptionsPanel !=null)
            OptionsPanel.SetActive(false);

        

        // The debug panel is shown only in debug builds.
        if(DebugPanel!=null)
            DebugPanel.SetActive(Debug.isDebugBuild);

        // On the title screen the mini menu is skipped and the options page opens directly.
        if(SceneLoader.Instance.IsCurrentLevel(Level.TitleScreen)){
            if(MenuPanel !=null)
                MenuPanel.SetActive(false);
            if(OptionsPanel != null)
                OpenOptions();
            
        }

        if (SessionController.UsesController)
        {
            // Hidden mini-menu buttons are left out so that the wrap-around skips them.
            SetupNavigation(miniMenuButtons.Where(x => x.gameObject.activeInHierarchy).ToArray());
        }
    }

    public void RestartBattle()
    {
        // Each scene-changing action calls Close first, which saves the options and hides the
        // panels before the load starts.
        Close();
        SoundController.Instance.PlayEffect(ButtonPressSound);
		SceneLoader.Instance.ReloadScene();
    }

    public void VisitTitleScreen()
    {
        Close();
        SceneLoader.Instance.LoadLevel(Level.TitleScreen);
    }

    public void VisitRunScreen()
    {
        Close();
        SceneLoader.Instance.LoadLevel(Level.Run);
    }

    public void VisitBattleScreen()
    {
        Close();
        SceneLoader.Instance.LoadBattle();
    }

    public void VisitCampScreen()
    {
        Close();
        SceneLoader.Instance.LoadCamp();
    }

    public void VisitMapScreen()
    {
        Close();
        SceneLoader.Instance.LoadWorldMap();
    }

    public void WinBattle()
    {
        Close();
        SoundController.Instance.PlayEffect(ButtonPressSound);
        UTVisualizer.GameHost.GameAPI.WinBattle();
    }

    public void LoseBattle()
    {
        Close();
        SoundController.Instance.PlayEffect(ButtonPressSound);
        // A loss is reported as a BattleEnd event with false as its only parameter, while a win
        // goes straight to the game API.
        Events.Instance.Trigger<NestVisualizer.OnGameEvent>(new TriggerData { TriggerType = "BattleEnd", Parameters = new object[] { false } });
    }

    public void ReturnToMenu()
    {
        Close();
        // The session is saved before the title screen loads.
        SessionController.SaveSession();
        SoundController.Instance.PlayEffect(ButtonPressSound);
        SceneLoader.Instance.LoadLevel(Level.TitleScreen);
    }

    public void QuitRun()
    {
        Close();
        SoundController.Instance.PlayEffect(ButtonPressSound);
        SceneLoader.Instance.LoadLevel(Level.Run);
    }

    public void ExitGame()
    {
        Close();
        SessionController.SaveSession();
        // Blocks reopening the menu while the application quits.
        openSettingsPrevention=true;
        SoundController.Instance.PlayEffect(ButtonPressSound);
       Application.Quit();
    }

    /// <summary>
    /// Opens a fixed feedback form through the platform's URL handler.
    /// </summary>
    public void ProvideFeedback(){
        Application.OpenURL("https://forms.example/feedback");
    }

    public void OpenOptions()
    {
        if(UTVisualizer != null)
            UTVisualizer.ToggleCameraMovement(false);

        if(SettingsPanel!=null)
            SettingsPanel.SetActive(true);
        if(TutorialVisualPanel!=null)
            TutorialVisualPanel.SetActive(false);
        if(MenuPanel!=null)
            MenuPanel.SetActive(false);
        if(OptionsPanel !=null)
            OptionsPanel.SetActive(true);

        // With keyboard and mouse the first tab opens at once, so Tabs must hold at least one
        // entry, since First throws on an empty list; with a controller no tab is opened here.
        if (!PersistentInputManager.IsControllerActive) Tabs.First().Open();

        if (SessionController.UsesController)
        {
            // The video tab is preset as the back target, so the first controller Back press
            // returns focus to it.
            LastClickedButton(videoButton);
        }

        ShowBackButton();

        if (SessionController.UsesController)
        {
            if (SessionController.ControllerSupport == ControllerSupport.ControllerOnly)
                ControllerOnlyMenuVersion();

            // Builds two separate rings, one over the enabled tab buttons and one over the visible
            // mini-menu buttons.
            SetupNavigation(Tabs.ToList().Where((x) => x.isActiveAndEnabled).Select((x) => x.button).ToArray());
            SetupNavigation(miniMenuButtons.Where(x => x.gameObject.activeInHierarchy).ToArray());
        }
    }
    
    private void OnMenuToggleInput(InputAction.CallbackContext c)
    {
        if (c.performed)
        {
            ToggleSettings();
        }
    }

    public void ToggleSettings()
    {
        // When SettingsPanel is unassigned or hidden, this opens the menu.
        if (SettingsPanel && SettingsPanel.activeInHierarchy)
            Close();
        else
            OpenSettings();
    }

    public void Back()
    {
        Debug.Log("[input] back triggered");
        SoundController.Instance.PlayEffect(ButtonPressSound);

        // Off the title screen, Back steps from the options page back to the menu panel. In every
        // other case it closes the whole menu, restores the camera, returns input to the previous
        // action map and reports the menu closed after the delay.
        if (OptionsPanel != null && OptionsPanel.activeInHierarchy && !SceneLoader.Instance.IsCurrentLevel(Level.TitleScreen))
        {

            if(OptionsPanel!=null)
                OptionsPanel.SetActive(false);
            if(MenuPanel!=null)
                MenuPanel.SetActive(true);
            // Options are saved when stepping back from the options page to the menu panel.
            // The branch that closes everything saves as well.
            Options.Save();
        }
        else
        {
            if (Options) Options.Save();
            if(MenuPanel!=null)
                MenuPanel.SetActive(false);
            if(SettingsPanel != null)
                SettingsPanel.SetActive(false);

            if(UTVisualizer != null)
                UTVisualizer.ToggleCameraMovement(true);
        
            // Only this closing path restores the previous action map; Close clears the selection
            // instead.
            PersistentInputManager.BackToLastActionMap();

            StartCoroutine(SetMenuStateDeleageFalse());
        }
    }

    public void Close()
    {
        if(SoundController.Instance!=null)
            SoundController.Instance.PlayEffect(ButtonPressSound);

        // Skipped when Options is missing, so closing still works without it.
        if (Options) Options.Save();

        if(MenuPanel!=null)
            MenuPanel.SetActive(false);
        if(TutorialVisualPanel!=null)
            TutorialVisualPanel.SetActive(false);
        if(OptionsPanel !=null)
            OptionsPanel.SetActive(false);
        if(SettingsPanel!=null)
            SettingsPanel.SetActive(false);

        if(UTVisualizer != null)
            UTVisualizer.ToggleCameraMovement(true);

        PersistentInputManager.SetFirstSelected(null);

        StartCoroutine(SetMenuStateDeleageFalse());
    }

    /// <summary>
    /// Hides the three panels without sound, saving, camera or focus changes, and leaves the
    /// tutorial and debug panels as they are, but still sends the delayed false notification.
    /// </summary>
    public void SoftClose()
    {
        if(MenuPanel!=null)
            MenuPanel.SetActive(false);
        if(OptionsPanel !=null)
            OptionsPanel.SetActive(false);
        if(SettingsPanel!=null)
            SettingsPanel.SetActive(false);

        StartCoroutine(SetMenuStateDeleageFalse());
    }

    /// <summary>
    /// Counts the debug panel and the call-to-action buttons as open panels too, so either of them
    /// being active makes this return false.
    /// </summary>
    public bool AllPanelsInactive()
    {
        if (SettingsPanel != null && SettingsPanel.activeInHierarchy) return false;
        if (MenuPanel != null && MenuPanel.activeInHierarchy) return false;
        if (OptionsPanel != null && OptionsPanel.activeInHierarchy ) return false;
        if (DebugPanel != null && DebugPanel.activeInHierarchy) return false;
        if (CTAButtons != null && CTAButtons.activeInHierarchy) return false;

        return true;
    }

    #region Settings Page Functions
    /// <summary>
    /// Clears the local account data and loads the title screen without calling Close first.
    /// </summary>
    public void ResetAccount()
    {
        LocalDataController.ResetAccount();
        SceneLoader.Instance.LoadLevel(Level.TitleScreen);
    }

    /// <summary>
    /// Sound hooks for UI events; they assume SoundController.Instance exists.
    /// </summary>
    public void PlayButtonClick()
    {
        SoundController.Instance.PlayEffect(ButtonPressSound);
    }
    
    public void PlayTabHover()
    {
        SoundController.Instance.PlayEffect(HoverTabSound);
    }

    #endregion
}
