/*
 * Drives the title menu. Start initializes the session, shows Continue only for a session that has
 * started and is unfinished, and takes the language from the Steam or GOG client, falling back to
 * English. It then fills the version text, edition panels and credits and runs StartSequence,
 * which reveals the menu after 1.5 seconds, wires controller navigation and shows the
 * call-to-action panel a second later for non-full versions. The button handlers play a sound and
 * load a scene, and Continue picks the scene from where the party was left. While the credits are
 * open, a Back input binding closes them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class TitleScreen : MonoBehaviour
{
    public SessionController SessionController;
    public OptionsData optionsData;
    public LanguageTab LanguageTab;
    public GameObject PrototypScreenObject;
    public GameObject SettingsPanel;
    public TextMeshProUGUI VersionText;
    public TextMeshProUGUI GameVersionPopupText;
    public GameObject MenuObject;
    public GameObject PresskeyObject;
    public GameObject ContinueButton;    
    public GameObject CreditsScreen;
    public TextMeshProUGUI CreditsText;
    public LocalisationDataCard CreditsCore;
    public LocalisationDataCard CreditsHumblewood;
    public GameObject DemoObject;
    public GameObject TesterPanelObject;
    public GameObject CTAObject;
    public AudioClip IntroMusic;
    public AudioClip SelectSound;
    public AudioClip StartGameSound;
    public Button[] menuButtons;
    public FirstSelectedUIComponent firstSelected;

    public Image LogoImage;
    public Sprite LogoEnglish;
    public Sprite LogoChineseTraditional;
    public Sprite LogoChineseSimplified;

    void Start()
    {
        SessionController.Initialize(true, false);

        // Continue is shown only when a session exists that has started and is not complete.
        ContinueButton.SetActive(SessionController.HasSession()&&!SessionController.API.ActiveSession.IsComplete&&SessionController.API.ActiveSession.HasStarted);

        MenuObject.SetActive(false);
        PrototypScreenObject.SetActive(false);

        SoundController.Instance.PlayMusic(IntroMusic, 1.5f);

        // Steam is asked only in non-debug Steam builds where SteamAPI.Init succeeds; otherwise a
        // GOG build asks Galaxy, and any other case falls through to English.
        if(SessionController.SteamBuild && !Debug.isDebugBuild && SteamAPI.Init()) {
            string language = SteamApps.GetCurrentGameLanguage();

            // Null or empty codes land here. An empty code also meets the next test and gets
            // English a second time, so every code other than the two Chinese values ends as
            // English.
            if (language == null || language == "")
            {
                optionsData.Language = "English";
                if (LanguageTab.isActiveAndEnabled)
                {
                    LanguageTab.SetLanguage("English");
                }
                print("No language found. Set to english");
            }            
            // Example: "german" is not null and matches neither Chinese code, so it takes this
            // branch and sets English.
            if (language != null && language != "schinese" && language != "tchinese")
            {
                optionsData.Language = "English";
                if (LanguageTab.isActiveAndEnabled)
                {
                    LanguageTab.SetLanguage("English");
                }
                print("Set to English");
            }
            else if (language == "schinese")
            {
                optionsData.Language = "Simplified Chinese";
                if (LanguageTab.isActiveAndEnabled)
                {
                    LanguageTab.SetLanguage("Simplified Chinese");
                }
                print("Set to Simplified Chinese");
            }
            else if (language == "tchinese")
            {
                optionsData.Language = "Traditional Chinese";
                if (LanguageTab.isActiveAndEnabled)
                {
                    LanguageTab.SetLanguage("Traditional Chinese");
                }
                print("Set to Traditional Chinese");
            }            
        }
        else if (SessionController.GOGBuild)
        {
            string language = Galaxy.Api.GalaxyInstance.Apps().GetCurrentGameLanguage();

            if (language == null || language == "")
            {
                optionsData.Language = "English";
                if (LanguageTab.isActiveAndEnabled)
                {
                    LanguageTab.SetLanguage("English");
                }
                print("No language found. Set to english");
            }
            // Same rule as the Steam branch, matched against the GOG names for the two Chinese
            // variants.
            if (language != null && language != "chinese (simplified)" && language != "chinese (traditional)")
            {
                optionsData.Language = "English";
                if (LanguageTab.isActiveAndEnabled)
                {
                    LanguageTab.SetLanguage("English");
                }
                print("Set to English");
            }
            else if (language == "chinese (simplified)")
            {
                optionsData.Language = "Simplified Chinese";
                if (LanguageTab.isActiveAndEnabled)
                {
                    LanguageTab.SetLanguage("Simplified Chinese");
                }
                print("Set to Simplified Chinese");
            }
            else if (language == "chinese (traditional)")
            {
                optionsData.Language = "Traditional Chinese";
                if (LanguageTab.isActiveAndEnabled)
                {
                    LanguageTab.SetLanguage("Traditional Chinese");
                }
                print("Set to Traditional Chinese");
            }
        }
        else
        {
            optionsData.Language = "English";

            if (LanguageTab.isActiveAndEnabled)
            {
                LanguageTab.SetLanguage("English");
            }

            print("Set to English");
        }

        // Placed after the language choice so the logo reflects whatever language is current at
        // that point.
        RefreshLogo();

        string version = LocalizationHandler.Localize("Version");
        VersionText.text = version + ": " + Application.version;
        // All three panels start hidden, and only the edition branches below turn some back on;
        // CTAObject is revealed later by StartSequence.
        TesterPanelObject.SetActive(false);
        DemoObject.SetActive(false);
        CTAObject.SetActive(false);
        // StreamerVersion and Prologue both prefix the version line with the localized "The
        // Beginning" and show the demo panel. Only StreamerVersion and Demo also show the tester
        // panel.
        if (SessionController.GameVersion == GameVersion.StreamerVersion)
        {
            GameVersionPopupText.text = LocalizationHandler.Localize("The Beginning")??"";
            VersionText.text = LocalizationHandler.Localize("The Beginning") + " - " + version + ": " + Application.version;
            TesterPanelObject.SetActive(true);
            DemoObject.SetActive(true);
        }
        else if (SessionController.GameVersion == GameVersion.Demo)
        {
            GameVersionPopupText.text = LocalizationHandler.Localize("Demo") ?? "";
            TesterPanelObject.SetActive(true);
            DemoObject.SetActive(true);
        }
        else if (SessionController.GameVersion == GameVersion.Prologue)
        {
            GameVersionPopupText.text = LocalizationHandler.Localize("The Beginning") ?? "";
            VersionText.text = LocalizationHandler.Localize("The Beginning") + " - " + version + ": " + Application.version;
            TesterPanelObject.SetActive(false);
            DemoObject.SetActive(true);
        }

        // The Humblewood credits are appended on a new line only while that DLC is active.
        CreditsText.text = CreditsCore.LocalizedDescription;

        if (SessionController.DlcHumblewoodIsActive)
        {
            CreditsText.text += "\n" + CreditsHumblewood.LocalizedDescription;
        }

        StartCoroutine(StartSequence());
    }

    public void RefreshLogo()
    {
        // Matches both I2 language names and codes: "zh-TW" or "Traditional Chinese" gives the
        // traditional logo, and anything not listed gets the English logo.
        switch (LocalizationManager.CurrentLanguage)
        {
            case "Chinese1":
            case "zh-CN":
            case "Simplified Chinese":
                LogoImage.sprite = LogoChineseSimplified;
                break;

            case "Chinese2":
            case "zh-TW":
            case "Traditional Chinese":
                LogoImage.sprite = LogoChineseTraditional;
                break;

            default:
                LogoImage.sprite = LogoEnglish;
                break;
        }
    }

    public void ResetDataOnVersionChange()
    {
        Debug.Log("[Debug] Checking version difference " + this.SessionController.Account.GameSettings.Version + " VS " + this.SessionController.MinimumVersion + "..");
        // Account data is wiped only when the stored version compares less than MinimumVersion;
        // the session is then rebuilt and Continue hidden, since no save remains.
        if (UntamedTactics.Overworld.Domain.Util.VersionCompare(this.SessionController.Account.GameSettings.Version, this.SessionController.MinimumVersion) < 0)
        {
            Debug.LogWarning("[Debug] Version different, deleting account data.");
            LocalDataController.ResetAccount();
            this.SessionController.Initialize(true);
            ContinueButton.SetActive(false);
        }
    }

    public IEnumerator StartSequence()
    {
        yield return new WaitForSeconds(1.5f);
        // MenuObject was hidden in Start, so the menu appears only after this delay.
        MenuObject.SetActive(true);

        if (SessionController.UsesController)
        {
            // Navigation is built after the menu is activated because SetupMenuNavigation keeps
            // only buttons that are active in the hierarchy.
            SetupMenuNavigation();

            firstSelected.enabled = true;
            firstSelected.SetCurrenltySellected();
        }
        
        yield return new WaitForSeconds(1f);

        // Shown only for non-full versions, one second after the menu appears.
        CTAObject.SetActive(!SessionController.IsFullVersion);
    }

    /// <summary>
    /// Returns true on any key, a left click or any gamepad button pressed this frame; with no
    /// gamepad connected, only keyboard and mouse count.
    /// </summary>
    private bool CheckInteraction()
    {
        if (Keyboard.current.anyKey.wasPressedThisFrame || Mouse.current.leftButton.wasPressedThisFrame)
        {
            return true;
        }

        if (Gamepad.current == null)
        {
            return false;
        }

        for (int i = 0; i < Gamepad.current.allControls.Count; i++)
        {
            var button = Gamepad.current.allControls[i];
            if (button is ButtonControl b && b.wasPressedThisFrame)
            {
                return true;
            }
        }

        return false;
    }
    

    public void Continue()
    {
        SoundController.Instance.PlayEffect(StartGameSound);
        // With no current session the Continue button is hidden and nothing loads, though the
        // start sound has already played.
        if (SessionController.CurrentSession == null)
        {
            ContinueButton.SetActive(false);
            return;
        }

        switch (SessionController.CurrentSession.Party.Location)
        {
            case UntamedTactics.Overworld.Domain.GameDesign.PartyLocation.Camp:
                SceneLoader.Instance.LoadLevel(Level.Camp);
                break;
            case UntamedTactics.Overworld.Domain.GameDesign.PartyLocation.Worldmap:
                SceneLoader.Instance.LoadLevel(Level.WorldMap);
                break;
            case UntamedTactics.Overworld.Domain.GameDesign.PartyLocation.Battle:
                SceneLoader.Instance.LoadLevel(Level.Battle);
                break;
            // Any other party location loads the Run level, the same scene Play loads.
            default:
                SceneLoader.Instance.LoadLevel(Level.Run);
                break;
        }
    }

    private void SetupMenuNavigation()
    {
        // Only buttons active at this moment take part, so a hidden Continue button is left out of
        // the loop.
        var buttons = menuButtons.Where(x => x.gameObject.activeInHierarchy).ToList();

        for (int i = 0; i < buttons.Count; i++)
        {
            var nav = new Navigation();
            nav.mode = Navigation.Mode.Explicit;

            // Wraps around: with buttons A, B and C, up from A goes to C and down from C goes to
            // A.
            if (i > 0)
            {
                nav.selectOnUp = buttons[i - 1];
            }
            else
            {
                nav.selectOnUp = buttons[buttons.Count() - 1];
            }

            if (i < buttons.Count() - 1)
            {
                nav.selectOnDown = buttons[i + 1];
            }
            else
            {
                nav.selectOnDown = buttons[0];
            }

            buttons[i].navigation = nav;
        }

        // Marks Continue as the selection to use when it is shown.
        if (ContinueButton.activeInHierarchy)
        {
            firstSelected.SetCurrenltySellected(ContinueButton);
        }

        foreach (var button in buttons)
        {            
            // Each click records the clicked button in firstSelected. The lambda captures the
            // foreach variable, which C# 5 and later make fresh per iteration, so each listener
            // keeps its own button.
            button.onClick.AddListener(() =>
            {
                firstSelected.SetCurrenltySellected(button.gameObject, true);
            });
        }
    }

    /// <summary>
    /// Bound to the Back action while the credits are open, and always asks to hide them.
    /// </summary>
    private void ShowCredits(InputAction.CallbackContext c)
    {
        ShowCredits(false);
    }

    //Show or hide the credits
    public void ShowCredits(bool isTrue)
    {
        //If the go back button is pressed and another screen is open, ignore it (if the setting panel is open)
        if (!isTrue && InputControllerManager.AnyUIopen())
        {
            return;
        }

        CreditsScreen.SetActive(isTrue);

        if (isTrue)
        {
            // Opening adds the Back handler and closing removes it. Each open should be matched by
            // a close, because a second subscription would run ShowCredits twice per press.
            PersistentInputManager.AddToActionMap(null, BindControllerKeys());
        }
        else
        {
            PersistentInputManager.RemoveFromActionMap(null, RemoveControllerKeys());
        }
        // Selection is restored only when closing, with controller support enabled and a
        // controller in use.
        if (!isTrue && (InputControllerType)SessionController.ControllerSupport != InputControllerType.None && PersistentInputManager.IsControllerActive)
        {
            firstSelected.SellectCurrenltySellected();
        }
    }

    public IEnumerator BindControllerKeys()
    {
        // Nothing happens at the call itself; the subscription runs when whoever receives this
        // enumerator first advances it.
        PersistentInputManager.s_playerInput.actions["Back"].performed += ShowCredits;

        yield return null;
    }

    public IEnumerator RemoveControllerKeys()
    {
        PersistentInputManager.s_playerInput.actions["Back"].performed -= ShowCredits;

        yield return null;
    }

    public void Play()
    {
        SoundController.Instance.PlayEffect(StartGameSound);
        // Play always loads the Run level, regardless of any saved session.
        SceneLoader.Instance.LoadLevel(Level.Run);
    }

    public void SelectionSound()
    {
        SoundController.Instance.PlayEffect(SelectSound);
    }

    public void ExitGame()
    {
        SelectionSound();
        // Application.Quit has no effect when running inside the Unity editor.
        Application.Quit();
    }
}
