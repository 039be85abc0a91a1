/*
 * Builds the run hub as a tree of Unity objects and wires each button and screen to the
 * RunSelection component that drives it, then builds the party selection canvas. BuildRunScene
 * creates the camera first, then the RunSelection with its environment, hub buttons, chapter and
 * difficulty panels, completion screens, mirror, gift track and rewards. It creates the character
 * selection canvas last and hands it to BuildCharacterSelection. Many click handlers are lambdas
 * that read fields such as run.CharacterSelectionCanvas or the local selection when clicked, not
 * when built, so those fields only have to be set before the first click. Room and AbilityCard are
 * small factories that both builders share.
 */
using System.Collections.Generic;
using Dorrador.DialogueSystem.DataContainers;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// The run hub: the campfire room with its campaign, adventure and difficulty choices, the
        /// start-run confirmation with the chapter buttons, the completion screens, and the
        /// character selection canvas with its portraits and the three party slots.
        /// </summary>
        static void BuildRunScene()
        {
            // Read once and handed to every component below that has a SessionController field;
            // the campaign's chapters and the game design card come from it too.
            SessionController session = Session;
            // The UI action map's input controller gets the pause menu as its settings menu before
            // the hub's own menus are built.
            InputControllerManager(DefaultActionMap.UI, true).MenuSettings = BuildPauseMenu();
            BuildRunSettingsMenu();

            // The camera starts before the hub, which moves it at once.
            var cameraObject = Obj("RunCamera");
            cameraObject.AddComponent<Camera>();
            // The OverworldCamera on this object becomes the run's CameraMover.
            var camera = cameraObject.AddComponent<OverworldCamera>();

            var run = Add<RunSelection>("RunSelection");
            run.SessionController = session;
            run.GameDesign = session.GameDesignCard;
            // The FirstSelectedUIComponent sits on the RunSelection's own object.
            run.firstSelected = run.gameObject.AddComponent<FirstSelectedUIComponent>();
            run.CameraMover = camera;
            Transform root = run.transform;

            // The environment is a child of the RunSelection, so it sits under root with the other
            // hub pieces.
            run.Environment = Add<RunCycleEnvironment>("Environment", root);
            run.Environment.SessionController = session;
            run.Environment.DialogueController = BuildDialogueUI(root);
            run.Environment.DialogueCanvas = run.Environment.DialogueController.gameObject;
            // Dialogues are looked up by name in the content store.
            run.Environment.TutorialFirstTimeDialogue = Content.Get<DialogueContainer>("FirstMorning");
            // The hermit's purse (MorningTalk) is a map dialogue, where the run keeps its gold: the hub's session is replaced at Start.
            run.Environment.ChildrenMorningDialogue = new List<DialogueContainer> { Content.Get<DialogueContainer>("RoadsideTale") };

            run.GreycoatCanvas = Obj("GreycoatCanvas", root);
            // The Greycoat room sits on its own canvas, apart from the hub's rooms.
            run.GreycoatVisual = Room("Greycoat", run.GreycoatCanvas.transform, run);

            // The hub: the rooms a player clicks.
            run.RunCanvas = Obj("RunCanvas", root);
            // Every hub button below is parented here, so showing or hiding RunCanvas shows or
            // hides them together.
            Transform hub = run.RunCanvas.transform;
            Button("Campaign", hub, "Campaign", run.ToggleStartRunConfirmation);
            run.ChangeDificultyButton = Button("ChangeDifficulty", hub, "Difficulty", run.ToggleDifficulty);
            run.DifficultyModeSelectionText = Text("DifficultyModeText", hub);
            run.BackButton = Button("BackToTitle", hub, "Back", run.ReturnToMainMenu);
            run.AdventureModeDisabledText = Text("AdventureLocked", hub, "Adventure mode is not part of this edition").gameObject;
            run.AdventureModeDisabledCampaignText = Text("AdventureNeedsCampaign", hub, "Finish the campaign to unlock adventure mode").gameObject;

            // The start-run confirmation: the highest unlocked chapter, the chapter buttons and the
            // start button, which starts the chapter's run and opens the party selection.
            run.StartRunConfirmation = Obj("StartRunConfirmation", hub, false);
            Transform confirm = run.StartRunConfirmation.transform;
            run.ChapterSummary = Text("ChapterSummary", confirm);
            run.ChapterSelectionObject = Obj("ChapterSelection", confirm, false);
            var chapters = session.CampaignCard.Chapters;
            // At least four chapter buttons are built. With two chapters, buttons three and four
            // get the fallback labels "Chapter 3" and "Chapter 4". With six chapters there are six
            // buttons.
            int chapterSlots = System.Math.Max(4, chapters.Count);
            run.chapterButtons = new List<ButtonSellectionVisual>();
            // Sized to chapterSlots so that the markers and chapterButtons share an index: marker
            // i belongs to button i.
            run.ChapterSelectEnabledObjects = new GameObject[chapterSlots];
            for (int i = 0; i < chapterSlots; i++)
            {
                // A per-iteration copy of i. A C# for loop shares one variable across iterations,
                // so a lambda that captured i itself would load chapter chapterSlots on every
                // button.
                int chapter = i;
                string label = i < chapters.Count ? chapters[i].DisplayName : $"Chapter {i + 1}";
                Button chapterButton = Button($"Chapter{i + 1}", run.ChapterSelectionObject.transform, label, () => run.LoadChapter(chapter));
                var visual = chapterButton.gameObject.AddComponent<ButtonSellectionVisual>();
                // The strings are the field names on ButtonSellectionVisual that Engine.Assign
                // sets; they must match those names exactly.
                Engine.Assign(visual, "button", chapterButton);
                Engine.Assign(visual, "sellectionVisual", Add<Image>("Highlight", chapterButton.transform));
                run.chapterButtons.Add(visual);
                // Each chapter's marker is a child of its button and starts hidden.
                run.ChapterSelectEnabledObjects[i] = Obj($"Chapter{i + 1}Marker", chapterButton.transform, false);
            }
            // The click first runs PressNextCampaignButton and then opens the party selection. The
            // canvas is only created near the end of this method, and the lambda reads the field
            // when clicked.
            run.StartCampaignButton = Button("StartCampaign", confirm, "Start", () =>
            {
                run.PressNextCampaignButton();
                run.CharacterSelectionCanvas.SetActive(true);
            });
            // Adventure mode opens the same party selection after StartGameAdventure.
            run.AdventureModeStartButton = Button("StartAdventure", hub, "Adventure", () =>
            {
                run.StartGameAdventure();
                run.CharacterSelectionCanvas.SetActive(true);
            });

            // The difficulty banner: one button a difficulty, 0 (Beginner) to 3 (Tactician).
            run.DifficultyObject = Obj("DifficultyPanel", root, false);
            run.DifficultyObject.AddComponent<FirstSelectedUIComponent>();
            Transform difficulty = run.DifficultyObject.transform;
            // The array order sets the levels: index 0 is Beginner and index 3 is Tactician, and
            // SelectDifficulty gets that index.
            string[] difficulties = { "Beginner", "Adventurer", "Expert", "Tactician" };
            run.DifficultyButtons = new Image[difficulties.Length];
            for (int i = 0; i < difficulties.Length; i++)
            {
                // A per-iteration copy, for the same reason as the chapter loop.
                int level = i;
                Button button = Button(difficulties[i], difficulty, difficulties[i], () => run.SelectDifficulty(level));
                // DifficultyButtons[level] holds the Image on the button for that level, so the
                // run can mark the chosen one by index.
                run.DifficultyButtons[i] = button.gameObject.AddComponent<Image>();
            }
            run.DifficultyDescription = Text("DifficultyDescription", difficulty);
            run.CurrentDifficultyText = Text("CurrentDifficulty", difficulty);
            run.UIShakeDifficulty = Add<UIShake>("DifficultyShake", difficulty);
            // The banner room the player clicks sits under root, outside RunCanvas.
            run.DifficultyVisual = Room("DifficultyBanner", root, run);

            // One close button at the root, shared by every screen that CloseAllScreens hides.
            run.CloseButtonObject = Button("Close", root, "Close", () => run.CloseAllScreens()).gameObject;
            run.InfoPanel = Obj("InfoPanel", root, false);
            run.InfoTitle = Text("InfoTitle", run.InfoPanel.transform);
            run.InfoDescription = Text("InfoDescription", run.InfoPanel.transform);

            // The completion screens of a finished run.
            run.ChapterCompleteUI = Obj("ChapterCompleteScreen", root, false);
            run.ChapterCompleteText = Text("ChapterCompleteText", run.ChapterCompleteUI.transform);
            run.NextChapterObject = Obj("NextChapter", run.ChapterCompleteUI.transform, false);
            // All four completion screens, including the chapter screen, close through
            // CloseCampaignCompleteUI.
            Button("CloseChapterComplete", run.ChapterCompleteUI.transform, "Continue", run.CloseCampaignCompleteUI);
            run.CampaignCompleteUI = Obj("CampaignCompleteScreen", root, false);
            Text("CampaignCompleteText", run.CampaignCompleteUI.transform, "The campaign is complete!");
            Button("CloseCampaignComplete", run.CampaignCompleteUI.transform, "Continue", run.CloseCampaignCompleteUI);
            run.AdventureCompleteUI = Obj("AdventureCompleteScreen", root, false);
            Text("AdventureCompleteText", run.AdventureCompleteUI.transform, "The adventure is complete!");
            Button("CloseAdventureComplete", run.AdventureCompleteUI.transform, "Continue", run.CloseCampaignCompleteUI);
            run.RunEndCTAScreen = Obj("DemoCompleteScreen", root, false);
            Button("CloseDemoComplete", run.RunEndCTAScreen.transform, "Continue", run.CloseCampaignCompleteUI);
            run.CTAButtons = Obj("CallToAction", root, false);
            // The call-to-action component gets the session, and its page opener is the only click
            // on its panel.
            var cta = run.CTAButtons.AddComponent<CTA>();
            cta.SessionController = Session;
            Button("Wishlist", run.CTAButtons.transform, "Wishlist on Steam", cta.OpenSteamPage);

            run.MirrorCanvas = Obj("MirrorCanvas", root, false);
            run.TrophyCanvas = Obj("TrophyCanvas", root, false);
            run.MementosObject = Obj("MementosPanel", root, false);
            run.FadingScreen = Obj("FadingScreen", root, false);

            // The mirror and the gift track (BuildMirror, BuildGiftTrack in CampScene.cs); closing the mirror ends the
            // reward sequence's wait for it.
            BuildMirror(run.MirrorCanvas.transform, () => { run.CloseMirror(); run.InteractedWithMirrorUI(); });
            Button("Mirror", hub, "Wall of Wisdom", run.ToggleMirror);
            // Built before the reward UI because BuildRewardUI takes the gift track as an
            // argument.
            run.GiftTrackUI = BuildGiftTrack(root);
            Button("Gifts", hub, "Gift track", run.OpenGiftTrack);
            run.RewardUI = BuildRewardUI(root, run.GiftTrackUI);

            // Parented to null, so it sits at the scene root and not under RunSelection, and it
            // starts inactive. It has to exist before BuildCharacterSelection, which builds
            // everything under its transform.
            run.CharacterSelectionCanvas = Obj("CharacterSelectionCanvas", null, false);
            BuildCharacterSelection(run);
        }

        /// <summary>
        /// Creates a clickable room: the component with a back-reference to the run and an Image on
        /// the same object.
        /// </summary>
        static RoomHighlightableObject Room(string name, Transform parent, RunSelection run)
        {
            var room = Add<RoomHighlightableObject>(name, parent);
            room.RunController = run;
            room.Image = room.gameObject.AddComponent<Image>();
            return room;
        }

        /// <summary>
        /// The party selection: hero details (stats, kit dropdown, abilities, rune, reaction,
        /// parley cards), one portrait a hero of the content pool, the three party slots with
        /// their four class buttons (the fourth for the expansion class), Ready and Reset.
        /// </summary>
        static void BuildCharacterSelection(RunSelection run)
        {
            // Same session as the hub. The portraits read its content pool, and the rune and
            // selection components get it.
            SessionController session = Session;
            // The selection script sits on the canvas's last object, so that the slots and
            // portraits it resets when the canvas opens are awake before it; the clicks below find
            // it through this variable.
            Transform root = run.CharacterSelectionCanvas.transform;
            CharacterSelection selection = null;

            var title = Text("PartyTitle", root);
            var detailsObject = Obj("CharacterDetails", root);
            Transform details = detailsObject.transform;
            // Eleven texts are keyed by their own object names. The assignments further down read
            // them back by the same strings, so a renamed entry must be renamed in both places. A
            // duplicate name would make ToDictionary throw.
            var texts = new[] { "HeroName", "HeroClass", "KitDescription", "Health", "Attack", "Defense", "Speed", "Move", "CritChance", "CritDamage", "Dodge" }
                .ToDictionary(n => n, n => Text(n, details));
            var dropdown = Add<TMP_Dropdown>("KitDropdown", details);
            // Range(1, 4) yields 1 to 4, giving the cards Ability1 through Ability4.
            AbilityObjectUI[] abilities = Enumerable.Range(1, 4).Select(i => AbilityCard($"Ability{i}", details)).ToArray();
            AbilityObjectUI reaction = AbilityCard("Reaction", details);
            var rune = Add<RuneObjectUI>("Rune", details);
            rune.SessionController = session;
            rune.Name = Text("RuneName", rune.transform);
            // Runs through the selection local, which is still null here and is assigned before
            // any click can happen.
            Button parley = Button("Parley", details, "Parley cards", () => selection.ToggleParleyPanel());
            GameObject parleyPanel = Obj("ParleyPanel", details, false);

            var pool = session.ContentPool;
            // Union drops a hero found in both pools, so that hero gets one portrait. Default
            // heroes come first, then the locked ones not already listed.
            List<HeroDataCard> heroes = pool.DefaultHeroPool.Union(pool.LockedHeroPool).ToList();
            foreach (HeroDataCard hero in heroes)
                if (hero.UIVisualPrefab == null) hero.UIVisualPrefab = Engine.NewPrefab(hero.Name + "Model");

            GameObject portraitsObject = Obj("Portraits", root);
            // One portrait per hero, in the same order as heroes.
            SelectionPortrait[] portraits = heroes.Select(hero =>
            {
                var portrait = Add<SelectionPortrait>("Portrait" + hero.Name, portraitsObject.transform);
                portrait.Image = portrait.gameObject.AddComponent<Image>();
                portrait.button = portrait.gameObject.AddComponent<Button>();
                portrait.button.onClick.AddListener(portrait.OnButtonPress);
                portrait.gameObject.AddComponent<TextMeshProUGUI>().text = hero.DisplayName;
                portrait.LockedImageObject = Text("Locked", portrait.transform, "Locked").gameObject;
                return portrait;
            }).ToArray();
            GameObject unlockText = Text("UnlockText", root, "Finish a chapter to unlock more heroes").gameObject;

            var slots = new List<PartyMemberSlot>();
            // Three party slots numbered 0 to 2. The click passes the same number through a
            // per-iteration copy.
            for (int i = 0; i < 3; i++)
            {
                var slot = Add<PartyMemberSlot>($"Slot{i + 1}", root);
                slot.SlotNumber = i;
                slot.button = slot.gameObject.AddComponent<Button>();
                int slotNumber = i;
                slot.button.onClick.AddListener(() => selection.SetCurrentPartySlot(slotNumber));
                slot.CharacterNameClass = Text($"Slot{i + 1}Hero", slot.transform);
                slot.Image = Add<Image>($"Slot{i + 1}Model", slot.transform);
                slot.NoneSelectedObject = Text($"Slot{i + 1}Empty", slot.transform, "Empty").gameObject;
                // Five parallel arrays of four: index k in each one refers to the same class
                // button.
                slot.ClassObjects = new GameObject[4];
                slot.ClassButtons = new Button[4];
                slot.ClassIcons = new Image[4];
                slot.ClassSelectedIcons = new GameObject[4];
                slot.ClassCrossObjects = new GameObject[4];
                for (int k = 0; k < 4; k++)
                {
                    // Named by slot and place; the slot wires their clicks when a hero is set.
                    Button classButton = Button($"Slot{i + 1}Class{k + 1}", slot.transform, "", null);
                    slot.ClassButtons[k] = classButton;
                    slot.ClassObjects[k] = classButton.gameObject;
                    classButton.gameObject.AddComponent<PartyMemberSlotClass>().PartyMemberSlot = slot;
                    slot.ClassIcons[k] = classButton.gameObject.AddComponent<Image>();
                    slot.ClassSelectedIcons[k] = Text("Chosen", classButton.transform, "Chosen").gameObject;
                    // The "Chosen" mark starts hidden, while the "Locked" cross stays visible
                    // until the slot changes it.
                    slot.ClassSelectedIcons[k].SetActive(false);
                    slot.ClassCrossObjects[k] = Text("Crossed", classButton.transform, "Locked").gameObject;
                }
                slots.Add(slot);
            }

            // Ready starts the run through the selection, which does not exist yet when this line
            // runs.
            Button ready = Button("Ready", root, "Ready", () => selection.StartNightmareRun());
            Button reset = Button("Reset", root, "Reset", () => selection.ResetButtonClick());
            Button("BackToHub", root, "Back", run.ReturnFromCharacterSelection);

            // Every field below links the selection to objects built above, so none of them can be
            // set before this line.
            selection = Add<CharacterSelection>("CharacterSelection", root);
            selection.SessionController = session;
            selection.RunSelection = run;
            selection.GameDesign = session.GameDesignCard;
            selection.firstSelected = selection.gameObject.AddComponent<FirstSelectedUIComponent>();
            selection.PartyTitleText = title;
            selection.CharacterDetails = detailsObject;
            selection.CharacterName = texts["HeroName"];
            selection.CharacterSubtitle = texts["HeroClass"];
            // The hero's and the class's name are keyword links: hovering one shows its card in the tooltip.
            selection.Tooltip = BuildTooltip(root);
            texts["HeroName"].gameObject.AddComponent<HoverTextLinks>().CharacterSelection = selection;
            texts["HeroClass"].gameObject.AddComponent<HoverTextLinks>().CharacterSelection = selection;
            selection.Description = texts["KitDescription"];
            selection.HealthText = texts["Health"];
            selection.AttackText = texts["Attack"];
            selection.DefenseText = texts["Defense"];
            selection.SpeedText = texts["Speed"];
            selection.MoveText = texts["Move"];
            selection.CriticalHitText = texts["CritChance"];
            selection.CriticalDamageText = texts["CritDamage"];
            selection.DodgeText = texts["Dodge"];
            selection.Dropdown = dropdown;
            selection.Abilities = abilities;
            selection.Reaction = reaction;
            selection.Rune = rune;
            selection.parleyButton = parley;
            selection.ParleyPanel = parleyPanel;
            // Four parley cards under the parley panel, each named by a text on its own object.
            selection.ParleyCardObjects = Enumerable.Range(1, 4).Select(i =>
            {
                var card = Add<ParleyCardObject>("ParleyCard" + i, parleyPanel.transform);
                card.Name = card.gameObject.AddComponent<TextMeshProUGUI>();
                return card;
            }).ToArray();
            selection.SelectableCharacters = portraitsObject;
            selection.SelectionPortraits = portraits;
            selection.UnlockTextObject = unlockText;
            selection.PartyMemberSlots = slots;
            selection.ReadyButton = ready;
            selection.ResetButton = reset;
            // Back-references are set last, once the selection exists.
            foreach (SelectionPortrait portrait in portraits) portrait.CharacterSelection = selection;
            foreach (PartyMemberSlot slot in slots) slot.CharacterSelection = selection;
        }

        /// <summary>
        /// Builds an ability card with the game design card, a name text and a button. Both the
        /// four abilities and the reaction use it.
        /// </summary>
        static AbilityObjectUI AbilityCard(string name, Transform parent)
        {
            var card = Add<AbilityObjectUI>(name, parent);
            card.GameDesign = Session.GameDesignCard;
            card.Name = Text(name + "Name", card.transform);
            card.button = card.gameObject.AddComponent<Button>();
            return card;
        }
    }
}
