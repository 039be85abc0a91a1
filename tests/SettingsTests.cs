/*
 * Drives the title's settings panel and the pause menus through text commands sent to the running
 * game, then reads the results back. The results come from the command output, the Options asset,
 * the screen, the mixer, the input maps and PlayerPrefs. Most tests change a setting, quit as the
 * player does and restart, so they check both that the setting applies at once and that it is
 * restored at start-up. Other tests cover switching between keyboard and pad, rebinding keys and
 * the menu exits.
 */
using Host;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using Xunit;

/// <summary>Settings and input: the title's settings panel and the pause menu, through typed commands.</summary>
public class SettingsTests : Fresh
{
    /// <summary>
    /// Read fresh on each access, so after a restart it reflects whatever the new start loaded.
    /// </summary>
    static OptionsData Options => Content.Get<OptionsData>("Options");

    /// <summary>
    /// Uses activeInHierarchy, so an object under an inactive parent counts as hidden; a missing
    /// object also counts as hidden.
    /// </summary>
    static bool Active(string name) => Find(name) != null && Find(name).activeInHierarchy;

    void StartAndOpen(string tab)
    {
        Runner.Start();
        // The two-second wait lets the title menu appear before its Settings button is clicked.
        Send("wait 2", "click Settings", "click " + tab);
    }

    /// <summary>Closes with the menu key (which saves the options), quits as the player does, and starts again.</summary>
    void CloseQuitRestart()
    {
        Send("key Menu Toggle", "quit");
        Restart();
        Send("wait 2");
    }

    [Fact]
    public void MenusOpenCloseAndGoBackWithButtonsAndTheMenuKeyAndTheirExitsWork()
    {
        Runner.Start();
        Send("wait 2", "click Settings");
        // Opening settings shows the video tab by default and hides the title menu behind it.
        Assert.True(Active("OptionsPanel") && Active("VideoPanel"));
        Assert.False(Active("MenuPanel"));
        Send("key Menu Toggle");
        Assert.False(Active("SettingsPanel"));
        // The key reopens the panel, and Back must close it just as the key does.
        Send("key Menu Toggle", "click SettingsBack");
        Assert.False(Active("SettingsPanel"));

        // In the Run scene the menu key opens the pause menu instead, which has no RestartBattle
        // button there.
        SceneLoader.Instance.LoadLevel(Level.Run);
        Send("wait 2");
        Send("wait 0.5", "key Menu Toggle");
        Assert.True(Active("MenuPanel"));
        Assert.False(Active("RestartBattle"));
        Send("click Options");
        Assert.True(Active("OptionsPanel"));
        Send("click SettingsBack");
        // Back from options in a pause menu returns to that pause menu, not to the title.
        Assert.True(Active("MenuPanel") && !Active("OptionsPanel"));
        Send("click MainMenu", "wait 2");
        Assert.True(SceneLoader.Instance.IsCurrentLevel(Level.TitleScreen));
        Assert.True(Find<TitleScreen>());
    }

    [Fact]
    public void AVolumeSetWithItsSliderIsShownAppliedAndRestoredAfterARestart()
    {
        StartAndOpen("AudioTab");
        // show returns the visible interface as text, so the value label next to the slider is
        // checked as well as the stored option.
        string shown = Send("set MusicVolume 40", "show");
        Assert.Contains("MusicVolumeValue: \"40\"", shown);
        Assert.Equal(40f, Options.MusicVolume);

        CloseQuitRestart();
        Assert.Equal(40f, Options.MusicVolume);
        // Checking the mixer after the restart proves start-up pushes the saved volume into the
        // audio mixer and does not only keep the number.
        Assert.True(Options.MusicMixer.audioMixer.GetFloat("volume-music", out float db));
        Assert.Equal(Options.PercentageToDecibel(40f), db);
        Assert.Contains("MusicVolume: [slider 40]", Send("click Settings", "click AudioTab", "show"));
    }

    [Fact]
    public void AVolumeSetOnTheTitleIsKeptWhenBackClosesTheSettings()
    {
        StartAndOpen("AudioTab");
        // The volume is left through Back, not the menu key, so this path must save the options as
        // well.
        Send("set MusicVolume 40", "click SettingsBack", "quit");
        Restart();
        Send("wait 2");
        Assert.Equal(40f, Options.MusicVolume);
    }

    [Fact]
    public void DisplayModeResolutionAndBrightnessAreAppliedAndRestored()
    {
        StartAndOpen("VideoTab");
        // Each set command picks a dropdown index or a slider value.
        Send("set DisplayMode 2", "set Resolution 0", "set Brightness 0.8");
        Assert.Equal(FullScreenMode.Windowed, Screen.fullScreenMode);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        // Index 0 of the resolution list gives 1280×720 in this setup.
        Assert.Equal((1280, 720), (Screen.width, Screen.height));

        Send("quit");
        // The screen is forced to other values before the restart, so the later checks can only
        // pass if start-up reapplies the saved ones.
        Screen.SetResolution(1920, 1080, FullScreenMode.FullScreenWindow);
        Screen.brightness = 1f;
        Restart();
        Send("wait 2");
        Assert.Equal((1280, 720, FullScreenMode.Windowed), (Screen.width, Screen.height, Screen.fullScreenMode));
        // Brightness is compared to three decimal places.
        Assert.Equal(0.8f, Screen.brightness, 3);
    }

    [Fact]
    public void GameplayTogglesAreKeptAndTheExpansionBoxStaysHiddenWithoutTheExpansion()
    {
        StartAndOpen("GameplayTab");
        Assert.False(Active("ExpansionBox"));
        Send("click CameraShake", "set AnimationSpeed 3");
        // One click leaves shake off, so it starts on.
        Assert.False(Options.ShakeCamera);

        CloseQuitRestart();
        Assert.False(Options.ShakeCamera);
        Assert.Equal(3f, Options.AnimationSpeed);
        Assert.Contains("CameraShake: [toggle off]", Send("click Settings", "click GameplayTab", "show"));
    }

    [Fact]
    public void ChoosingALanguageRetranslatesListeningTextsAndIsRestored()
    {
        StartAndOpen("LanguageTab");
        // The asterisk marks the selected entry of the dropdown.
        Assert.Contains("LanguageChoice: [dropdown *English | German]", Send("show"));
        string shown = Send("click LanguageChoice", "click Item 1: German", "show");
        // The hint is not touched directly; it changes because it listens for the language switch.
        Assert.Contains("SettingsHint: \"Wähle, wie das Spiel aussieht, klingt und sich spielt.\"", shown);
        Assert.Equal("German", I2.Loc.LocalizationManager.CurrentLanguage);

        Send("quit");
        Restart();
        Send("wait 2");
        Assert.Equal("German", I2.Loc.LocalizationManager.CurrentLanguage);
        Assert.Equal("German", Options.Language);
    }

    [Fact]
    public void TheInfoTabShowsTheBuildVersion()
    {
        StartAndOpen("InfoTab");
        Assert.Contains($"AppVersion: \"{Application.version}\"", Send("show"));
    }

    [Fact]
    public void AReboundKeyFiresItsActionIsSavedAndResetRestoresTheDefault()
    {
        StartAndOpen("ControlsTab");
        Assert.Contains("Rebind Toggle HUD: \"H\" [button]", Send("show"));
        // While a rebind waits, its button shows a prompt in place of the key name.
        string waiting = Send("click Rebind Toggle HUD", "show");
        Assert.Contains("Press a key", waiting);
        Send("press <Keyboard>/k", "wait 0.3");
        Assert.Contains("Rebind Toggle HUD: \"K\" [button]", Send("show"));
        int fired = 0;
        // The handler is attached only after the rebind, so the count covers just the two presses
        // that follow: k must fire the action once and the old H must not fire it.
        PersistentInputManager.KeyboardMouseInputActionsMap.General.ToggleHUD.performed += _ => fired++;
        Send("press <Keyboard>/k", "press <Keyboard>/h");
        Assert.Equal(1, fired);

        Send("quit");
        Restart();
        Send("wait 2");
        Assert.Equal("<Keyboard>/k", PersistentInputManager.KeyboardMouseInputActionsMap.General.ToggleHUD.bindings[0].effectivePath);
        Send("click Settings", "click ControlsTab", "click ResetKeybindings");
        Assert.Contains("Rebind Toggle HUD: \"H\" [button]", Send("show"));
        // The reset must also clear the saved binding from the PlayerPrefs entry that holds the
        // keyboard map.
        Assert.DoesNotContain("Keyboard>/k", PlayerPrefs.GetString("ActionMapKeyboardJson"));
    }

    [Fact]
    public void ClosingTheSettingsWhileARebindWaitsLeavesInputOnAndQuittingThenThrowsNothing()
    {
        StartAndOpen("ControlsTab");
        // A rebind is left waiting when the panel closes; the menu key reopening the panel proves
        // input was not left off.
        Send("click Rebind End Turn", "click SettingsClose", "key Menu Toggle");
        Assert.True(Active("SettingsPanel"));
        string thrown = "";
        // Collects the message of every logged exception, so any exception during the second
        // rebind and the quit makes the final check fail.
        Application.logMessageReceived += (message, stack, type) => thrown += type == LogType.Exception ? message : "";
        Send("click ControlsTab", "click Rebind End Turn", "quit");
        Assert.Equal("", thrown);
    }

    [Fact]
    public void APadButtonSwitchesToTheControllerAndGivesThePanelItsFirstSelection()
    {
        Runner.Start();
        Send("wait 2", "press <Gamepad>/buttonSouth", "wait 0.3");
        Assert.True(PersistentInputManager.IsControllerActive);
        Assert.True(Active("ControllerEventSystem"));
        Assert.False(Active("KeyboardEventSystem"));
        // On the switch to the pad the controller's event system selects Play.
        Assert.Equal("Play", Find("ControllerEventSystem").GetComponent<EventSystem>().currentSelectedGameObject?.name);

        // Any keyboard press switches back.
        Send("press <Keyboard>/k", "wait 0.3");
        Assert.False(PersistentInputManager.IsControllerActive);
        Assert.True(Active("KeyboardEventSystem"));

        // The options panel's Back prompt shows the pad's button while the pad is in use.
        Send("click Settings", "wait 0.3");
        // The keyboard prompt is shown at first, and the pad prompt only after a pad button is
        // pressed.
        Assert.False(Active("PadPrompt"));
        Send("press <Gamepad>/buttonSouth", "wait 0.3");
        Assert.True(Active("PadPrompt"));
        Assert.False(Active("KeyPrompt"));
    }

    [Fact]
    public void RebindingOntoAnotherActionsKeyUnbindsThatActionInBothAssetsAndTheSave()
    {
        StartAndOpen("ControlsTab");
        Send("click Rebind Toggle HUD", "press <Keyboard>/c", "wait 0.3");

        // Taking C for Toggle HUD empties Character Screen Toggle's binding in the player input's
        // actions and in the generated map alike.
        Assert.Equal("", PersistentInputManager.s_playerInputKeyboard.actions["Character Screen Toggle"].bindings[0].effectivePath);
        Assert.Equal("", PersistentInputManager.KeyboardMouseInputActionsMap.General.CharacterScreenToggle.bindings[0].effectivePath);
        Assert.Equal("<Keyboard>/c", PersistentInputManager.KeyboardMouseInputActionsMap.General.ToggleHUD.bindings[0].effectivePath);
        Send("quit");
        Restart();
        Send("wait 2");
        // The emptied binding is saved and is still empty after the restart.
        Assert.Equal("", PersistentInputManager.KeyboardMouseInputActionsMap.General.CharacterScreenToggle.bindings[0].effectivePath);
    }

    [Fact]
    public void AVolumeReachesItsMixerAsTheChannelShareOfTheMasterInDecibels()
    {
        StartAndOpen("AudioTab");
        Send("set MusicVolume 75", "set MasterVolume 80", "set VoiceVolume 0.5");
        var mixer = Options.MusicMixer.audioMixer;
        mixer.GetFloat("volume-music", out float music);
        mixer.GetFloat("volume-voices", out float voices);
        mixer.GetFloat("volume-effects", out float effects);
        // Master 80 with music 75 must give this level, to three decimal places.
        Assert.Equal(-21f, music, 3);
        // The voice channel, set to 0.5, must read exactly -80.
        Assert.Equal(-80f, voices);
        // The effects channel is not set here and is checked against its own expected expression.
        Assert.Equal(-60f + 0.65f * 64f, effects, 3);
    }

    /// <summary>The exits not covered above: the map's Quit Run and the Run scene's Exit Game (MenuSettings).</summary>
    [Fact]
    public void QuitRunAndExitGameWorkInEachPauseMenu()
    {
        StartRun();
        // StartRun leaves the game on the map; Quit Run there is expected to land in the Run
        // scene.
        Send("key Menu Toggle", "click QuitRun", "wait 3");
        Assert.True(SceneLoader.Instance.IsCurrentLevel(Level.Run));
        Send("wait 0.5", "key Menu Toggle", "click ExitGame");
        // Exit Game asks the engine to quit.
        Assert.True(Engine.QuitRequested);
    }

    /// <summary>The pad's helpers in the settings: Back closes an open dropdown list, and a volume moved on the pad
    /// steps by ten.</summary>
    [Fact]
    public void OnThePadBackClosesADropdownAndAVolumeStepsByTen()
    {
        StartAndOpen("VideoTab");
        Send("click Resolution");
        Assert.True(Active("Dropdown List"));
        // Back with a dropdown list open closes only the list and leaves the video panel open.
        Send("key Back");
        Assert.False(Active("Dropdown List"));
        Assert.True(Active("VideoPanel"));

        // The master volume starts at 100, so 81 is a move down: a step of ten further down, rounded to 70.
        Send("click AudioTab", "press <Gamepad>/buttonSouth", "wait 0.3", "set MasterVolume 81");
        Assert.Contains("MasterVolume: [slider 70]", Send("show"));
    }
}
