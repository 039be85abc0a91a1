using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// The settings and pause menus: MenuSettings with its menu panel (the exits) and its options panel (the tabs
    /// Video, Audio, Gameplay, Controls, Language and Info, with the keybinding list), the older SettingsMenu and the
    /// Run scene's RunSettingsMenu, wired as their scenes' inspectors wire them.
    /// </summary>
    public static partial class Scenes
    {
        /// <summary>The pause menu a scene holds (MenuSettings): call from a scene builder. The caller assigns
        /// scene-held references such as UTVisualizer, and InputControllerManager.MenuSettings.</summary>
        public static MenuSettings BuildPauseMenu(Transform parent = null) => BuildMenuSettings(parent, null);

        /// <summary>MenuSettings with its panels. On the title, the LanguageTab refreshes the title's logo.</summary>
        static MenuSettings BuildMenuSettings(Transform parent, TitleScreen title)
        {
            var settings = Add<MenuSettings>("MenuSettings", parent);
            settings.SessionController = Session;
            settings.Options = Options;
            settings.Tabs = new List<OptionsTab>();
            settings.TabPannels = new List<FirstSelectedUIComponent>();

            settings.SettingsPanel = Obj("SettingsPanel", settings.transform, false);
            settings.SettingsPanel.AddComponent<UiActiveCheckComponent>();
            Transform panel = settings.SettingsPanel.transform;

            // The menu panel: the pause menu's exits.
            settings.MenuPanel = Obj("MenuPanel", panel);
            settings.firstSellected = settings.MenuPanel.AddComponent<FirstSelectedUIComponent>();
            Transform menu = settings.MenuPanel.transform;
            Button resume = Button("Resume", menu, "Resume", settings.Close);
            Button options = Button("Options", menu, "Settings", settings.OpenOptions);
            Button restart = Button("RestartBattle", menu, "Restart Battle", settings.RestartBattle);
            Button quitRun = Button("QuitRun", menu, "Quit Run", settings.QuitRun);
            Button toTitle = Button("MainMenu", menu, "Main Menu", settings.ReturnToMenu);
            Button exit = Button("ExitGame", menu, "Exit Game", settings.ExitGame);
            Engine.Assign(settings, "miniMenuButtons", new[] { resume, options, restart, quitRun, toTitle, exit });
            settings.firstSellected.firstSelected = resume.gameObject;
            settings.InBattleOnlyActions = new List<GameObject> { restart.gameObject };
            settings.InRunOnlyActions = new List<GameObject> { quitRun.gameObject };
            settings.CTAButtons = Obj("CTAButtons", menu);
            Button("GiveFeedback", settings.CTAButtons.transform, "Give Feedback", settings.ProvideFeedback);
            var cta = settings.CTAButtons.AddComponent<CTA>();
            cta.SessionController = Session;
            Button("MenuWishlist", settings.CTAButtons.transform, "Wishlist", cta.OpenSteamPage);
            Button("MenuDiscord", settings.CTAButtons.transform, "Join Discord", cta.OpenDiscordPage);

            settings.DebugPanel = Obj("DebugPanel", panel, false);
            Button("WinBattle", settings.DebugPanel.transform, "Win Battle", settings.WinBattle);
            Button("LoseBattle", settings.DebugPanel.transform, "Lose Battle", settings.LoseBattle);
            BuildDebugMenu(settings.DebugPanel.transform);

            // The options panel: the tab buttons, their pages, and the way back.
            settings.OptionsPanel = Obj("OptionsPanel", panel, false);
            Transform page = settings.OptionsPanel.transform;
            Transform bar = Obj("TabBar", page).transform;
            Button("SettingsBack", page, "Back", settings.Back);
            Button("SettingsClose", page, "Close", settings.Close);
            var hint = Add<LocalizationLinkTranslation>("SettingsHint", page);
            Engine.Assign(hint, "textObject", hint.gameObject.AddComponent<TextMeshProUGUI>());
            Engine.Assign(hint, "linkLocalisationCard", Content.Get<LocalisationDataCard>("SettingsHint"));
            settings.backButtonPreview = KeyboundVisual("BackPrompt", page, "Back", true);

            VideoTab video = Tab<VideoTab>(settings, bar, page, "Video");
            video.ResolutionDropdown = Dropdown("Resolution", video.TabPanel.transform, video.UpdateResolution, settings);
            video.DisplayModeDropdown = Dropdown("DisplayMode", video.TabPanel.transform, video.UpdateDisplayMode, settings);
            video.BrightnessSlider = Slider("Brightness", video.TabPanel.transform, 0, 1, false, video.UpdateBrightness);
            settings.videoButton = video.button;

            AudioTab audio = Tab<AudioTab>(settings, bar, page, "Audio");
            Transform sound = audio.TabPanel.transform;
            audio.MasterSlider = Volume("MasterVolume", sound, audio.UpdateMasterSlider, out audio.MasterValue);
            audio.MusicSlider = Volume("MusicVolume", sound, audio.UpdateMusicSlider, out audio.MusicValue);
            audio.AmbientSlider = Volume("AmbientVolume", sound, audio.UpdateAmbienceSlider, out audio.AmbientValue);
            audio.VoiceSlider = Volume("VoiceVolume", sound, audio.UpdateVoiceSlider, out audio.VoiceValue);
            audio.EffectsSlider = Volume("EffectsVolume", sound, audio.UpdateEffectsSlider, out audio.EffectsValue);
            audio.AbilitiesSlider = Volume("AbilitiesVolume", sound, audio.UpdateAbilitySlider, out audio.AbilitiesValue);
            Button("ResetAudio", sound, "Reset to default", audio.ResetToDefault);
            audio.TabPanelFirstSellected.firstSelected = audio.MasterSlider.gameObject;
            settings.audioButton = audio.button;

            GameplayTab gameplay = Tab<GameplayTab>(settings, bar, page, "Gameplay");
            Transform play = gameplay.TabPanel.transform;
            gameplay.CameraShake = Toggle("CameraShake", play, gameplay.UpdateCameraShake);
            gameplay.HumblewoodBox = Obj("ExpansionBox", play);
            gameplay.HumblewoodDLCContentActive = Toggle("ExpansionContent", gameplay.HumblewoodBox.transform, gameplay.UpdateHumblewoodContent);
            gameplay.AnimationSpeed = Slider("AnimationSpeed", play, 1, 4, false, gameplay.UpdateAnimationSpeed);
            gameplay.DialogueSpeed = Slider("DialogueSpeed", play, 1, 2, true, gameplay.UpdateDialogueSpeed);
            gameplay.CameraZoomSpeed = Slider("CameraZoomSpeed", play, 1, 8, false, gameplay.UpdateCamearZoomSpeed);
            gameplay.CameraMoveSpeed = Slider("CameraMoveSpeed", play, 4, 8, false, gameplay.UpdateCamearMoveSpeed);
            settings.gameplayButton = gameplay.button;

            ControlsTab controls = Tab<ControlsTab>(settings, bar, page, "Controls");
            Engine.Assign(controls, "controllerSettingsUI", ControllerSettings(settings, controls.TabPanel.transform));
            settings.controlsButton = controls.button;

            LanguageTab language = Tab<LanguageTab>(settings, bar, page, "Language");
            language.LanguageDropdown = Dropdown("LanguageChoice", language.TabPanel.transform, language.UpdateLanguage, settings);
            language.TitleScreen = title;
            settings.languageButton = language.button;

            InfoTab info = Tab<InfoTab>(settings, bar, page, "Info");
            info.AppVersion = Text("AppVersion", info.TabPanel.transform);
            Button("ResetAccount", info.TabPanel.transform, "Reset Account Progress", settings.ResetAccount);
            settings.accountButton = info.button;

            return settings;
        }

        /// <summary>A tab: its button (named NAME + "Tab", opening it) and its hidden page (NAME + "Panel").</summary>
        static T Tab<T>(MenuSettings settings, Transform bar, Transform page, string name) where T : OptionsTab
        {
            Button button = Button(name + "Tab", bar, name, null);
            T tab = button.gameObject.AddComponent<T>();
            tab.SettingsUI = settings;
            tab.Options = Options;
            tab.button = button;
            tab.TabTitleName = button.GetComponent<TextMeshProUGUI>();
            tab.TabPanel = Obj(name + "Panel", page, false);
            tab.TabPanelFirstSellected = tab.TabPanel.AddComponent<FirstSelectedUIComponent>();
            button.onClick.AddListener(tab.Open);
            settings.Tabs.Add(tab);
            settings.TabPannels.Add(tab.TabPanelFirstSellected);
            return tab;
        }

        static Slider Slider(string name, Transform parent, float min, float max, bool whole, UnityAction changed)
        {
            Slider slider = Add<Slider>(name, parent);
            slider.wholeNumbers = whole;
            slider.maxValue = max;
            slider.minValue = min;
            slider.onValueChanged.AddListener(_ => changed());
            return slider;
        }

        /// <summary>A 0-100 volume slider that steps by ten on a pad, and its value label (NAME + "Value").</summary>
        static Slider Volume(string name, Transform parent, UnityAction changed, out TMP_Text value)
        {
            Slider slider = Slider(name, parent, 0, 100, false, changed);
            Engine.Assign(slider.gameObject.AddComponent<SliderNavigation>(), "useBiggerSliderSteps", true);
            value = Text(name + "Value", parent);
            return slider;
        }

        static Toggle Toggle(string name, Transform parent, UnityAction changed)
        {
            Toggle toggle = Add<Toggle>(name, parent);
            toggle.onValueChanged.AddListener(_ => changed());
            return toggle;
        }

        /// <summary>A dropdown whose list items (from its template) are named "Item N: option", each clickable. Its
        /// DropdownControlerBackTrigger (its EventTrigger's click) lets the pad's Back close the open list.</summary>
        static TMP_Dropdown Dropdown(string name, Transform parent, UnityAction changed, MenuSettings menu)
        {
            TMP_Dropdown dropdown = Add<TMP_Dropdown>(name, parent);
            GameObject template = Obj("Template", dropdown.transform, false);
            Toggle item = Add<Toggle>("Item", template.transform);
            item.gameObject.tag = "DropDown Entree";
            Text("ItemLabel", item.transform);
            dropdown.template = (RectTransform)template.transform;
            dropdown.onValueChanged.AddListener(_ => changed());
            dropdown.gameObject.AddComponent<EventTrigger>();
            var back = dropdown.gameObject.AddComponent<DropdownControlerBackTrigger>();
            Engine.Assign(back, "menuSetting", menu);
            Engine.Assign(back, "thisDropdown", dropdown);
            dropdown.gameObject.AddComponent<DropdownClickTrigger>();
            return dropdown;
        }

        /// <summary>A button prompt for an action: the pad sprite (or its name) or the keyboard key.</summary>
        static GameObject KeyboundVisual(string name, Transform parent, string action, bool controllerOnly)
        {
            var visual = Add<KeyboundVisualComponent>(name, parent, false);
            Engine.Assign(visual, "actionName", action);
            Engine.Assign(visual, "ControllerOnly", controllerOnly);
            GameObject pad = Obj("PadPrompt", visual.transform, false);
            Engine.Assign(visual, "ControllerVisual", pad);
            Engine.Assign(visual, "keyImageController", pad.AddComponent<Image>());
            Engine.Assign(visual, "keyTextController", Text("PadKey", pad.transform));
            GameObject keys = Obj("KeyPrompt", visual.transform, false);
            Engine.Assign(visual, "KeyboardVisual", keys);
            Engine.Assign(visual, "keyTextKeyboard", Text("KeyboardKey", keys.transform));
            return visual.gameObject;
        }

        /// <summary>The keybinding list: one SettingsKeybind row (a prefab) per rebindable action, the reset button and
        /// the "press a key" window.</summary>
        static ControllerSettingsUI ControllerSettings(MenuSettings settings, Transform page)
        {
            var ui = page.gameObject.AddComponent<ControllerSettingsUI>();
            var scroll = Add<ScrollRect>("KeybindScroll", page);
            Transform viewport = Obj("KeybindViewport", scroll.transform).transform;
            Transform list = Obj("Keybinds", viewport).transform;
            scroll.content = (RectTransform)list;
            var focus = page.gameObject.AddComponent<FocusOnSelectedScrollrect>();
            Engine.Assign(focus, "scrollRect", scroll);
            Engine.Assign(focus, "viewport", viewport);
            var first = list.gameObject.AddComponent<FirstSelectedUIComponent>();
            GameObject window = Obj("KeyboundWindow", page, false);
            Engine.Assign(ui, "SettingsMenu", settings);
            Engine.Assign(ui, "KeybindParent", list);
            Engine.Assign(ui, "firstSelected", first);
            Engine.Assign(ui, "resetKeybindingsButton", Button("ResetKeybindings", page, "Reset Keybindings", ui.ResetKeyBindings));
            Engine.Assign(ui, "SettingsKeybindPrefab", KeybindPrefab());
            Engine.Assign(ui, "headerPrefab", Engine.NewPrefab("Header").AddComponent<TextMeshProUGUI>());
            Engine.Assign(ui, "KeyboundWindow", window);
            Engine.Assign(ui, "rebindText", Text("RebindText", window.transform));
            return ui;
        }

        static SettingsKeybind KeybindPrefab()
        {
            GameObject row = Engine.NewPrefab("Keybind");
            var keybind = row.AddComponent<SettingsKeybind>();
            keybind.elementButton = row.AddComponent<Button>();
            Button keyboard = Button("KeyboardKey", row.transform, "", null);
            Button pad = Button("PadKey", row.transform, "", null);
            Engine.Assign(keybind, "ActionText", Text("ActionName", row.transform));
            Engine.Assign(keybind, "BindingButtonKeyboard", keyboard);
            Engine.Assign(keybind, "BindingTextKeyboard", keyboard.GetComponent<TextMeshProUGUI>());
            Engine.Assign(keybind, "BindingButtonController", pad);
            Engine.Assign(keybind, "BindingTextController", pad.GetComponent<TextMeshProUGUI>());
            Engine.Assign(keybind, "BindingImageController", Add<Image>("PadIcon", pad.transform));
            var wiring = row.AddComponent<KeybindRowWiring>();
            wiring.row = keybind;
            wiring.keyboard = keyboard;
            wiring.pad = pad;
            return keybind;
        }

        /// <summary>The Run scene's RunSettingsMenu: its menu (sound page, exit) hidden at start. With menuKey, the
        /// keyboard's "Menu Toggle" reaches ToggleMenuCallback through the keyboard PlayerInput's action events, as a
        /// scene wires a PlayerInput event (cleared again on the next scene load).</summary>
        public static RunSettingsMenu BuildRunSettingsMenu(Transform parent = null, bool menuKey = false)
        {
            var run = Add<RunSettingsMenu>("RunSettingsMenu", parent);
            run.MenuObject = Obj("RunMenu", run.transform);
            Transform menu = run.MenuObject.transform;
            Button("RunSound", menu, "Audio", run.ToggleSoundMenu);
            Button("RunExitGame", menu, "Exit Game", run.ExitGame);
            Button("RunClose", menu, "Back", run.ToggleMenu);
            run.SoundMenuObject = Obj("RunSoundMenu", menu, false);
            if (menuKey) WireMenuKey(run.ToggleMenuCallback);
            return run;
        }

        static void WireMenuKey(UnityAction<InputAction.CallbackContext> callback)
        {
            PlayerInput keyboard = Object.FindObjectsOfType<PersistentInputManager>().First().KeyboardMouseInput;
            var ev = new PlayerInput.ActionEvent("General/Menu Toggle");
            ev.AddListener(callback);
            keyboard.actionEvents.Add(ev);
        }
    }

    /// <summary>
    /// Stands in for the keybind row prefab's inspector wiring (persistent listeners, which a clone keeps): the
    /// clone's keyboard button rebinds its key and the pad button its pad button. Once the list has set the row up,
    /// the row and its keyboard button are named after the action ("Keybind Toggle HUD", "Rebind Toggle HUD"), so
    /// that a typed click can reach one row.
    /// </summary>
    public class KeybindRowWiring : MonoBehaviour
    {
        public SettingsKeybind row;
        public Button keyboard;
        public Button pad;

        void Awake()
        {
            keyboard.onClick.AddListener(row.RebindKeyboardKey);
            pad.onClick.AddListener(row.RebindGamepadKey);
            row.elementButton.onClick.AddListener(row.RebindKey);
        }

        void Start()
        {
            if (row.Action == null) return;
            gameObject.name = "Keybind " + row.Action.name;
            keyboard.gameObject.name = "Rebind " + row.Action.name;
            pad.gameObject.name = "RebindPad " + row.Action.name;
        }
    }

    /// <summary>The dropdown's EventTrigger entry as the settings scene wires it: a click on the dropdown (after it has
    /// opened its list) calls DropdownControlerBackTrigger.DropdownClick.</summary>
    public class DropdownClickTrigger : MonoBehaviour, IPointerClickHandler
    {
        public void OnPointerClick(PointerEventData eventData) => GetComponent<DropdownControlerBackTrigger>().DropdownClick();
    }
}
