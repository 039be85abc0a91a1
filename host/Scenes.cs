/*
 * Sets the two input action asset wrappers from loaded content, registers each named scene builder
 * with Engine, and supplies the object-making helpers that those builders share. Builders run
 * later, when Engine loads their scene, and they look up shared content such as the
 * SessionController and the options on demand. BuildPersistent makes the cross-scene objects: the
 * application controller, the scene loader with its input manager, PlayerInputs and event systems,
 * the sound controller, localization and achievements. Every Content.Get here needs the content
 * folder loaded first, which Runner.Start does before calling RegisterAll.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// The scene builders: one per scene that the game loads, each making that scene's objects with the components
    /// its scripts expect and the references the scene file would hold. Layout and art are left out.
    /// </summary>
    public static partial class Scenes
    {
        public const string First = "TitleScreen";

        public static void RegisterAll()
        {
            // These sources are set before any builder is registered, so a scene that reads the
            // wrappers finds them already filled.
            PlayerInputActionmapAsset.Source = Content.Get<InputActionAsset>("ControllerActions");
            Keyboard_Mouse_InputActionmapAsset.Source = Content.Get<InputActionAsset>("KeyboardMouseActions");
            // Each builder is passed as a delegate and not called here; the name given is the one
            // that Engine.LoadScene and First use.
            Engine.RegisterScene("TitleScreen", BuildTitleScreen);
            Engine.RegisterScene("Run", BuildRunScene);
            Engine.RegisterScene("Battle", BuildBattle);
            Engine.RegisterScene("WorldMap", BuildWorldMap);
            Engine.RegisterScene("Camp", BuildCamp);
            Engine.RegisterScene("LoadingScreen", BuildLoadingScreen);
            RegisterCinematics();
            RegisterDevScenes();
        }

        /// <summary>
        /// These are properties, not cached fields, so each access does a fresh lookup in the
        /// loaded content.
        /// </summary>
        static SessionController Session => Content.Get<SessionController>("SessionController");
        static OptionsData Options => Content.Get<OptionsData>("Options");

        static GameObject Obj(string name, Transform parent = null, bool active = true)
        {
            var go = new GameObject(name);
            // With false, the child keeps its local position, rotation and scale instead of being
            // adjusted to hold its world placement.
            if (parent != null) go.transform.SetParent(parent, false);
            go.SetActive(active);
            return go;
        }

        static T Add<T>(string name, Transform parent = null, bool active = true) where T : Component =>
            Obj(name, parent, active).AddComponent<T>();

        static TextMeshProUGUI Text(string name, Transform parent, string text = "")
        {
            TextMeshProUGUI label = Add<TextMeshProUGUI>(name, parent);
            label.text = text;
            return label;
        }

        /// <summary>A button with its label, its click wired as the scene's inspector would wire it.</summary>
        static Button Button(string name, Transform parent, string label, UnityAction onClick)
        {
            Button button = Add<Button>(name, parent);
            // The label text sits on the button's own object, so a typed command can reach the
            // button by its object name or by its label.
            button.gameObject.AddComponent<TextMeshProUGUI>().text = label;
            // A null action leaves the click unwired, so callers such as CTAButton and Tab can add
            // their own listener afterwards.
            if (onClick != null) button.onClick.AddListener(onClick);
            return button;
        }

        /// <summary>The loading screen between two scenes: its TipsRepository shows one of its tips.</summary>
        static void BuildLoadingScreen()
        {
            var tips = Add<TipsRepository>("LoadingTips");
            tips.Tips = new[]
            {
                "Salvage the loot you have no slot for: it pays in gold.",
                "Fill the parley meter, then talk an animal out of the fight.",
                "A hero with a reaction ready answers the next blow.",
            };
            // The tip text is a child of the repository's object and is made inactive at once, so
            // Show lists no tip until it is activated.
            tips.TipText = Text("LoadingTip", tips.transform);
            tips.TipText.gameObject.SetActive(false);
        }

        /// <summary>A call-to-action button (its CTA hides it in the full version), calling the CTA member that fits; hidden
        /// until the scene's script shows it.</summary>
        static GameObject CTAButton(string name, Transform parent, string label, Func<CTA, UnityAction> member)
        {
            Button button = Button(name, parent, label, null);
            var cta = button.gameObject.AddComponent<CTA>();
            cta.SessionController = Session;
            // The selector receives the CTA added just above, so a selector such as c =>
            // c.OpenSteamPage binds the click to this button's own CTA.
            button.onClick.AddListener(member(cta));
            button.gameObject.SetActive(false);
            return button.gameObject;
        }

        /// <summary>The objects that the first scene holds and that live across scenes: each keeps only its first copy.</summary>
        static void BuildPersistent()
        {
            SessionController session = Session;

            var app = Add<ApplicationController>("ApplicationController");
            app.SessionController = session;
            app.Options = Options;

            GameObject loaderObject = Obj("SceneLoader");
            var inputObject = Obj("PersistentInputManager", loaderObject.transform);
            var input = inputObject.AddComponent<PersistentInputManager>();
            // The input manager is still disabled when this method returns; its references are
            // filled in below.
            input.enabled = false;
            var loader = loaderObject.AddComponent<SceneLoader>();
            loader.SessionController = session;
            loader.GameDesign = session.GameDesignCard;
            loader.persistentInputManager = input;
            // Engine.Assign sets a member by its name, so each string must match the component's
            // member name exactly.
            Engine.Assign(input, "sessionController", session);
            Engine.Assign(input, "sceneLoader", loader);
            // The controller input starts on the UI map and the keyboard and mouse input on
            // General, the map that WireMenuKey's "General/Menu Toggle" event names.
            input.ControllerInput = PlayerInput(inputObject.transform, "ControllerInput", "ControllerActions", "UI");
            input.KeyboardMouseInput = PlayerInput(inputObject.transform, "KeyboardMouseInput", "KeyboardMouseActions", "General");
            input.controllerSprites.Add(new PersistentInputManager.ControllerSprites { manufacturer = "Default", sprites = Content.Get<ControllerSpritesScriptable>("DefaultControllerSprites") });
            GameObject keyboardEvents = Obj("KeyboardEventSystem", inputObject.transform);
            // The keyboard event system gets no input module here, unlike the controller event
            // system below.
            keyboardEvents.AddComponent<EventSystem>();
            GameObject controllerEvents = Obj("ControllerEventSystem", inputObject.transform);
            input.ControllerSystem = controllerEvents.AddComponent<EventSystem>();
            input.ControllerEventSystemInput = controllerEvents.AddComponent<InputSystemUIInputModule>();
            // The controller's UI module reads the same action asset as the controller
            // PlayerInput, so both respond to the same bindings.
            input.ControllerEventSystemInput.actionsAsset = input.ControllerInput.actions;
            Engine.Assign(input, "KeyboardEventSystems", keyboardEvents);
            Engine.Assign(input, "ControllerEventSystems", controllerEvents);

            var sound = Add<SoundController>("SoundController");
            sound.optionsData = Options;
            sound.SessionController = session;
            sound.VoiceOverController = Content.Get<VoiceOverControllerDataCard>("VoiceOvers");
            sound.AudioSourceMusic = Add<AudioSource>("Music", sound.transform);
            sound.AudioSourceMusic.loop = true;
            sound.AudioSourceAmbient = Add<AudioSource>("Ambience", sound.transform);
            sound.AudioSourceAmbient.loop = true;
            // The clips are looked up and stored in this order: map, camp, battle, wind.
            sound.AmbientTracks = new[] { "AmbientMap", "AmbientCamp", "AmbientBattle", "AmbientWind" }.Select(Clip).ToArray();
            sound.NarratorDialogue = Add<NarratorDialogue>("NarratorDialogue", sound.transform);
            sound.NarrationController = Add<NarrationController>("NarrationController", sound.transform);
            sound.NarrationController.GameDesign = session.GameDesignCard;
            sound.NarrationController.SoundController = sound;

            Add<LocalizationHandler>("LocalizationHandler");

            var achievements = Add<AchievementsUI>("AchievementsUI");
            achievements.SessionController = session;
            NarrationAndAchievementParts(sound, achievements);
        }

        static PlayerInput PlayerInput(Transform parent, string name, string actions, string defaultMap)
        {
            var playerInput = Add<PlayerInput>(name, parent);
            playerInput.actions = Content.Get<InputActionAsset>(actions);
            // defaultActionMap names the map that PlayerInput switches to first.
            playerInput.defaultActionMap = defaultMap;
            return playerInput;
        }

        /// <summary>The scene's input manager, which the persistent input manager looks for after each load.</summary>
        static InputControllerManager InputControllerManager(DefaultActionMap map, bool uiOnly)
        {
            var manager = Add<InputControllerManager>("InputControllerManager");
            // The session goes in by member name, like the persistent manager's references above.
            Engine.Assign(manager, "sessionController", Session);
            manager.defaultActionMap = map;
            manager.UI_onlyScene = uiOnly;
            return manager;
        }
    }
}
