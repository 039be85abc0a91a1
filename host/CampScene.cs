/*
 * Builds the camp scene's objects at startup and wires them into one CampController: BuildCamp
 * makes the controller, then hangs the dialogue box, vendor, HUD, navigation, throne room, one
 * CampNPC per building card, the two exits, the forge, the mirror, the gift track and the tutorial
 * under its transform, storing each in the controller's fields. Each helper creates one piece
 * under a given parent and returns its component, so the caller decides where it is stored.
 * BuildMirror needs every node to exist before it resolves the links in MirrorLinks. BuildRewardUI
 * and ScoreLine build the end-of-run reward screen. The small MonoBehaviours at the end stand in
 * for art: their LateUpdate rewrites a text from the component's state each frame, and the Wiring
 * ones add a click listener in Awake.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>The mirror's links, as the scene's nodes hold them: each upgrade card to the cards it opens.</summary>
        static readonly Dictionary<string, string[]> MirrorLinks = new Dictionary<string, string[]>
        {
            { "MirrorRoot", new[] { "MirrorReroll", "MirrorAbilitySlot" } },
            { "MirrorAbilitySlot", new[] { "MirrorRuneSlot" } },
        };

        /// <summary>
        /// The camp: one NPC a building of the camp card, named after its display name ("Tribute Chest", "Arcane Forge",
        /// "Wall of Wisdom", "Merchant Dorian", "Camp Cook"; its label shows while it is shown), "Leave Camp" with its
        /// window ("ConfirmLeaveCamp"/"CancelLeaveCamp"), the forge ("GemRecipes", "RuneRecipes", "Craft NAME",
        /// "ConfirmCraft", "CloseForge"), the mirror (nodes named after their upgrade cards, "UnlockMemory",
        /// "CloseMirror"), the gift track ("Gifts"), the merchant's shop ("Ware NAME", "CloseVendor"), the camp tutorial,
        /// the dialogue box and the HUD with the looting screens.
        /// </summary>
        static void BuildCamp()
        {
            // The session is read once into a local here; BuildForge, BuildMirror and
            // BuildGiftTrack read Session again for themselves.
            SessionController session = Session;
            // Only RewardPopup uses the design card in this method.
            GameDesignDataCard design = session.GameDesignCard;
            // The pause menu is built first so that the Camp input manager and the camp controller
            // share this one MenuSettings, and so that DebugLooting can later find the debug menu
            // inside it.
            MenuSettings pause = BuildPauseMenu();
            InputControllerManager(DefaultActionMap.Camp, false).MenuSettings = pause;
            // The MainCamera tag is what Unity's Camera.main looks up.
            Obj("CampCamera").AddComponent<Camera>().gameObject.tag = "MainCamera";

            var camp = Add<CampController>("CampController");
            camp.SessionController = session;
            camp.settingsController = pause;
            // Every later part is parented under the controller's transform, so the camp's whole
            // tree hangs from it.
            Transform root = camp.transform;

            DialogueController dialogue = BuildDialogueUI(root);
            camp.DialogueController = dialogue;
            camp.DialogueCanvas = dialogue.gameObject;
            // The evening dialogue is the only random camp dialogue.
            camp.RandomCampDialogues = new[] { Content.Get<Dorrador.DialogueSystem.DataContainers.DialogueContainer>("CampEvening") };
            // The boss list is the same array object as the camp list, so both draw the evening
            // dialogue.
            camp.RandomBossDialogues = camp.RandomCampDialogues;

            // The reward popup must exist before VendorPanel, which takes it.
            QuestRewardUI reward = RewardPopup(root, design);
            camp.Vendor = VendorPanel(root, reward);
            camp.Vendor.IsOnWorldMap = false;
            CharacterUI hud = BuildMapHud(root);
            camp.CharacterScreen = hud.CharacterScreen;
            camp.QuestUI = hud.QuestUI;
            // The chained assignments give the camp and the vendor the very same looting screens
            // from the HUD; the tome screen below goes to the vendor alone.
            camp.ItemLootingUI = camp.Vendor.ItemLootingUI = hud.ItemLootingUI;
            camp.GemLootingUI = camp.Vendor.GemLootingUI = hud.GemLootingUI;
            camp.RuneLootingUI = camp.Vendor.RuneLootingUI = hud.RuneLootingUI;
            camp.Vendor.TomeLootingUI = hud.TomeLootingUI;
            camp.Tooltip = hud.Tooltip;
            // This must run after BuildPauseMenu and BuildMapHud: it finds the MenuSettingsDebug
            // among the pause menu's children (inactive ones included) and hands it the HUD's
            // looting screens and the reward popup.
            DebugLooting(pause, hud, reward);

            var navigation = Add<CampNavigationController>("CampNavigation", root);
            // Engine.Assign sets the navigation's fields by name string, so these names have to
            // match CampNavigationController's fields as they are spelled.
            Engine.Assign(navigation, "campController", camp);
            Engine.Assign(navigation, "currentSellectedText", Text("CampSelection", navigation.transform));
            camp.campNavigationController = navigation;
            // The camp and its vendor share this one navigation controller.
            camp.Vendor.campNavigation = navigation;

            // The grounds with their buildings and characters; the throne room replaces them for the quests set there.
            var throne = Add<CampThroneRoom>("CampThroneRoom", root);
            // The grounds start active and the throne room starts hidden (the false argument), so
            // the camp first shows the grounds.
            throne.OldCamp = Obj("CampGrounds", root);
            throne.NewCamp = Obj("ThroneRoom", root, false);
            Text("ThroneRoomText", throne.NewCamp.transform, "The throne room");
            camp.CampThroneRoom = throne;
            // Buildings come from the "CampGrounds" card in their card order.
            var buildings = Content.Get<CampDataCard>("CampGrounds").Buildings;
            // One NPC a building; its index becomes its navigationPriority, and it walks only when
            // its building has more than one bark. A building with two barks, for instance, gets
            // two movement spots; one with a single bark gets none.
            camp.NPCs = buildings.Select((b, i) => CampNpc(b, root, navigation, i, b.Barks.Count > 1)).ToArray();
            // Since only walking NPCs get movement targets, exactly the walking ones are listed as
            // the characters the throne room disables.
            throne.DisabledCharacters = camp.NPCs.Where(n => n.MovementTargets.Count > 0).Select(n => n.gameObject).ToArray();

            // Two exits, one for each area, both bound to the same camp controller; the throne
            // room's exit sits under the hidden throne room and starts inactive with it.
            camp.ExitCampInteractable = ExitCamp("Leave Camp", throne.OldCamp.transform, camp);
            throne.ExitCampInteractable = ExitCamp("Leave Throne Room", throne.NewCamp.transform, camp);
            // The leave window is built hidden; its confirm and cancel buttons call the camp's own
            // methods.
            camp.LeaveCampWindow = Obj("LeaveCampWindow", root, false);
            Text("LeaveCampText", camp.LeaveCampWindow.transform, "Leave the camp for the world map?");
            Button("ConfirmLeaveCamp", camp.LeaveCampWindow.transform, "Leave", camp.ConfirmLeaveCampButton);
            Button("CancelLeaveCamp", camp.LeaveCampWindow.transform, "Stay", camp.CancelLeaveCamp);

            // The forge is stored in the camp's AltarOfMysteries field.
            camp.AltarOfMysteries = BuildForge(root, navigation);
            // The mirror's container starts hidden.
            camp.MirrorOfMemories = Obj("MirrorOfMemories", root, false);
            // The close callback only deactivates this container, so closing the mirror hides it
            // without destroying anything.
            BuildMirror(camp.MirrorOfMemories.transform, () => camp.MirrorOfMemories.SetActive(false));
            GiftTrackUI gifts = BuildGiftTrack(root);
            // The click shows the gift track before calling Setup, in that order.
            Button("Gifts", root, "Gift track", () => { gifts.gameObject.SetActive(true); gifts.Setup(); });

            camp.Tutorial = CampTutorial(root);
            // The spend hint starts hidden; its text child is the one the camp gets.
            camp.AvailableWisdomArtefactsObject = Obj("SpendHint", root, false);
            camp.AvailableWisdomArtefactsText = Text("SpendHintText", camp.AvailableWisdomArtefactsObject.transform);
            // The mist is the only atmosphere, built hidden.
            camp.Atmospheres = new[] { Obj("AtmosphereMist", root, false) };
            // Both lighting objects start hidden.
            camp.LightingDay = Obj("LightingDay", root, false);
            camp.LightingNight = Obj("LightingNight", root, false);
            // The resting Greycoat object is the only one of these built active.
            camp.GreycoatObject = Obj("GreycoatResting", root);
            camp.CampMusic = Clip("CampMusic");
        }

        /// <summary>A camp building or character: its label (the root's text) shows while its visual is shown.</summary>
        static CampNPC CampNpc(BuildingDataCard card, Transform parent, CampNavigationController navigation, int order, bool walks)
        {
            // The building's display name is both the object's name and its BuildingId.
            var npc = Add<CampNPC>(card.DisplayName, parent);
            npc.gameObject.AddComponent<BoxCollider>();
            npc.BuildingId = card.DisplayName;
            npc.UnlockID = "";
            npc.UnlockChoice = "";
            // The building's index in the card list sets the navigation order.
            npc.navigationPriority = order;
            Engine.Assign(npc, "campNavigationController", navigation);
            Transform t = npc.transform;
            // The visual and the character object are one object; CampNpcLabel blanks its text
            // whenever this visual is inactive.
            npc.VisualObject = Obj(card.DisplayName + " visual", t);
            npc.CharacterObject = npc.VisualObject;
            npc.Animator = npc.gameObject.AddComponent<Animator>();
            // The quest marker and the ready indicator start hidden; the ready indicator's active
            // state is what CampNpcLabel reports as "something to spend".
            npc.ActiveMarker = Obj(card.DisplayName + " quest", t, false);
            npc.ActiveIndicator = Obj(card.DisplayName + " ready", t, false);
            npc.InteractableName = Text(card.DisplayName + " name", t);
            // The name label is hidden until the NPC is shown.
            npc.InteractableName.gameObject.SetActive(false);
            // The bark bubble starts hidden with its text inside it.
            npc.SpeechBubble = Obj(card.DisplayName + " bark", t, false);
            npc.SpeechText = Text(card.DisplayName + " says", npc.SpeechBubble.transform);
            npc.MovementModifier = 1f;
            // A walking NPC gets two spots, "NAME spot 1" and "NAME spot 2", parented to the camp
            // root rather than the NPC, so they stay put while it moves; others get an empty list.
            npc.MovementTargets = walks ? Enumerable.Range(1, 2).Select(i => Obj($"{card.DisplayName} spot {i}", parent)).ToList() : new List<GameObject>();
            // Spot i sits at (2i+1, 0, i): the first at (1, 0, 0), the second at (3, 0, 1).
            for (int i = 0; i < npc.MovementTargets.Count; i++) npc.MovementTargets[i].transform.localPosition = new Vector3(i * 2 + 1, 0, i);
            npc.Skins = new GameObject[0];
            // The root's text is the one CampNpcLabel writes each frame, so both components have
            // to be on the same object.
            npc.gameObject.AddComponent<TextMeshProUGUI>();
            npc.gameObject.AddComponent<CampNpcLabel>();
            return npc;
        }

        /// <summary>
        /// Builds one exit interactable under the given parent, bound to the camp, with its
        /// particle, pad hint, marker and name label all built hidden.
        /// </summary>
        static ExitCampInteractable ExitCamp(string name, Transform parent, CampController camp)
        {
            var exit = Add<ExitCampInteractable>(name, parent);
            exit.CampController = camp;
            exit.Animator = exit.gameObject.AddComponent<Animator>();
            // The throne room's exit is built inactive, so it is given what its first use shows (a scene holds it).
            exit.AppearParticle = Obj(name + " particle", exit.transform, false);
            // The field name is passed as a string spelled as the component spells it.
            Engine.Assign(exit, "controlerPreview", Obj(name + " pad hint", exit.transform, false));
            exit.ActiveMarker = Obj(name + " marker", exit.transform, false);
            Text(name + " marker text", exit.ActiveMarker.transform, "The party can leave");
            // The name label shows the exit's own name and is hidden until the exit is shown.
            exit.InteractableName = Text(name + " name", exit.transform, name);
            exit.InteractableName.gameObject.SetActive(false);
            return exit;
        }

        /// <summary>The forge: the rune and gem recipe menus, one "Craft NAME" entry a recipe, the craft prompt.</summary>
        static AltarOfMysteries BuildForge(Transform parent, CampNavigationController navigation)
        {
            // The forge's object is named "ArcaneForge"; its whole panel below starts hidden.
            var forge = Add<AltarOfMysteries>("ArcaneForge", parent);
            forge.SessionController = Session;
            forge.campNavigationController = navigation;
            forge.VisualObject = Obj("ForgePanel", forge.transform, false);
            Transform panel = forge.VisualObject.transform;
            forge.ArtefactText = Text("ForgeArtefacts", panel);
            forge.RecipesText = Text("ForgeRecipes", panel);
            // The menu, back and close buttons call the forge's own methods.
            forge.OpenRuneMenuButton = Button("RuneRecipes", panel, "Runes", forge.OpenRuneMenu);
            forge.OpenGemMenuButton = Button("GemRecipes", panel, "Gems", forge.OpenGemMenu);
            forge.BackButtonObject = Button("ForgeBack", panel, "Back", forge.BackButton);
            Button("CloseForge", panel, "Close", forge.Close);
            // The rune and gem menus start hidden, and each menu's own transform is given to the
            // forge as its button transform.
            forge.RuneMenu = Obj("RuneMenu", panel, false);
            forge.RuneButtonTransform = forge.RuneMenu.transform;
            forge.GemMenu = Obj("GemMenu", panel, false);
            forge.GemButtonTransform = forge.GemMenu.transform;
            // The craft prompt starts hidden, with its confirm and cancel buttons inside it.
            forge.CraftingConfirmationObject = Obj("CraftPrompt", panel, false);
            forge.CraftingConfirmationText = Text("CraftPromptText", forge.CraftingConfirmationObject.transform);
            Button("ConfirmCraft", forge.CraftingConfirmationObject.transform, "Craft", forge.ConfirmCraft);
            Button("CancelCraft", forge.CraftingConfirmationObject.transform, "Cancel", forge.CancelCraft);

            // The craft entry prefab keeps its title text on the root and its cost and icon as
            // children.
            GameObject prefab = Engine.NewPrefab("CraftEntry");
            var entry = prefab.AddComponent<CraftLootButton>();
            entry.Button = prefab.AddComponent<Button>();
            entry.TitleText = prefab.AddComponent<TextMeshProUGUI>();
            entry.CostText = Text("CraftCost", prefab.transform);
            entry.Icon = Add<Image>("CraftIcon", prefab.transform);
            // CraftEntryWiring adds the click listener in Awake and renames each entry after its
            // card.
            prefab.AddComponent<CraftEntryWiring>();
            forge.CraftButtonPrefab = prefab;
            return forge;
        }

        /// <summary>The mirror: one node a mirror upgrade card, named after the card, linked as MirrorLinks says;
        /// hovering a node shows it ("MemoryTitle", "MemoryCost"), clicking a buyable node or "UnlockMemory" buys it.</summary>
        static MirrorUI BuildMirror(Transform parent, UnityAction onClose)
        {
            // The mirror is built under the parent it is given; the camp passes its hidden
            // MirrorOfMemories container.
            var mirror = Add<MirrorUI>("Mirror", parent);
            mirror.SessionController = Session;
            mirror.ScreenShake = Add<UIShake>("MirrorShake", mirror.transform);
            mirror.firstSelected = mirror.gameObject.AddComponent<FirstSelectedUIComponent>();
            mirror.DetailBox = Obj("MemoryDetails", mirror.transform);
            Transform detail = mirror.DetailBox.transform;
            mirror.TitleText = Text("MemoryTitle", detail);
            mirror.EffectText = Text("MemoryEffect", detail);
            mirror.EncounterText = Text("MemoryFlavor", detail);
            mirror.CostText = Text("MemoryCost", detail);
            // The field keeps the button's GameObject; a click calls AttemptPurchaseNode.
            mirror.UnlockButton = Button("UnlockMemory", detail, "Unlock", mirror.AttemptPurchaseNode).gameObject;
            // The close button runs whatever callback the caller passes.
            mirror.closeButton = Button("CloseMirror", mirror.transform, "Close", onClose);
            Button("ViewUnlocks", mirror.transform, "View unlocks", mirror.ToggleViewUnlocks);
            mirror.ViewUnlocksPanel = Obj("UnlocksPanel", mirror.transform);
            mirror.ViewUnlocksText = Text("UnlocksText", mirror.ViewUnlocksPanel.transform);
            mirror.PopupObject = Obj("MirrorPopup", mirror.transform, false);
            mirror.PopupText = Text("MirrorPopupText", mirror.PopupObject.transform);
            mirror.LineParent = Obj("MirrorLines", mirror.transform).transform;
            // Each link line is drawn from this prefab's UILineRenderer.
            GameObject line = Engine.NewPrefab("MirrorLine");
            line.AddComponent<UnityEngine.UI.Extensions.UILineRenderer>();
            mirror.LineRendererPrefab = line;

            // One node a UpgradeDataCard, in the order Content.AllOf returns them; that order also
            // sets each node's position.
            List<UpgradeDataCard> cards = Content.AllOf<UpgradeDataCard>().ToList();
            var nodes = cards.Select((card, i) => MirrorNode(card, mirror, i)).ToList();
            // Links are resolved only once every node exists, so a card can link to one built
            // after it. A card missing from MirrorLinks gets an empty array; for "MirrorRoot" the
            // nodes of "MirrorReroll" and "MirrorAbilitySlot" are found, and First throws
            // InvalidOperationException if a listed name has no card.
            foreach (MirrorNode node in nodes)
                node.LinkedNodes = (MirrorLinks.TryGetValue(node.Upgrade.Name, out string[] links) ? links : new string[0])
                    .Select(l => nodes.First(n => n.Upgrade.Name == l)).ToArray();
            mirror.Nodes = nodes.ToArray();
            return mirror;
        }

        /// <summary>
        /// Nodes sit 100 units apart along x: the node at place 2 is anchored at (200, 0).
        /// </summary>
        static MirrorNode MirrorNode(UpgradeDataCard card, MirrorUI mirror, int place)
        {
            var node = Add<MirrorNode>(card.Name, mirror.transform);
            ((RectTransform)node.transform).anchoredPosition = new Vector2(place * 100, 0);
            node.gameObject.AddComponent<Animator>();
            node.Upgrade = card;
            node.MirrorUI = mirror;
            node.NodeImage = node.gameObject.AddComponent<Image>();
            node.NodeIcon = Add<Image>(card.Name + " icon", node.transform);
            // The root's text is what MirrorNodeLabel rewrites each frame.
            node.gameObject.AddComponent<TextMeshProUGUI>();
            node.gameObject.AddComponent<MirrorNodeLabel>();
            return node;
        }

        /// <summary>The gift track ("GiftTrack", built hidden): "Gift{level}" entries (click claims one), "GiftLevel",
        /// "GiftXp", "GiftsPage", "GiftsPrevious"/"GiftsNext", "GiftTrackExit".</summary>
        public static GiftTrackUI BuildGiftTrack(Transform parent)
        {
            // The gift track is built hidden; the camp's "Gifts" button shows it.
            var ui = Add<GiftTrackUI>("GiftTrack", parent, false);
            ui.SessionController = Session;
            ui.GiftTrack = Content.Get<GiftTrackHandler>("GiftTrack");
            Transform t = ui.transform;
            ui.LevelText = Text("GiftLevel", t);
            ui.ExperienceBarFill = Add<Image>("GiftXpFill", t);
            // GiftXpLabel reads the progress through this GiftTrackUI's session, so Track is set
            // here.
            Text("GiftXp", t).gameObject.AddComponent<GiftXpLabel>().Track = ui;
            ui.PageText = Text("GiftsPage", t);
            ui.PreviousButton = Button("GiftsPrevious", t, "Previous", ui.PreviousPage);
            ui.NextButton = Button("GiftsNext", t, "Next", ui.NextPage);
            // The entries container is cast to RectTransform.
            ui.Content = (RectTransform)Obj("GiftEntries", t).transform;
            ui.UIShake = Add<UIShake>("GiftShake", t);
            ui.ExitButtonObject = Button("GiftTrackExit", t, "Close", ui.CloseGiftTrack).gameObject;
            ui.PopupObject = Obj("GiftPopup", t, false);
            ui.PopupText = Text("GiftPopupText", ui.PopupObject.transform);

            GameObject prefab = Engine.NewPrefab("Gift");
            var gift = prefab.AddComponent<RewardUIGift>();
            gift.SessionController = Session;
            // Gifts from this prefab are marked as items.
            gift.isItem = true;
            gift.UnlockButton = prefab.AddComponent<Button>();
            prefab.AddComponent<TextMeshProUGUI>();
            gift.Animator = prefab.AddComponent<Animator>();
            gift.ShineEffect = prefab.AddComponent<Coffee.UIEffects.UIShiny>();
            gift.Visual = Obj("GiftVisual", prefab.transform);
            // The particles, the claimable panel and the tooltip all start hidden.
            gift.Particles = Obj("GiftParticles", prefab.transform, false);
            gift.Image = Add<Image>("GiftImage", gift.Visual.transform);
            gift.EchoAmount = Text("GiftAmount", gift.Visual.transform);
            gift.LevelText = Text("GiftLevelNumber", gift.Visual.transform);
            gift.ActivePanel = Obj("GiftClaimable", prefab.transform, false);
            gift.Tooltip = Obj("GiftTooltip", prefab.transform, false);
            gift.TooltipTitle = Text("GiftTooltipTitle", gift.Tooltip.transform);
            gift.TooltipDescription = Text("GiftTooltipText", gift.Tooltip.transform);
            // GiftWiring adds the claim listener in Awake and names each gift after its level
            // text.
            prefab.AddComponent<GiftWiring>();
            ui.GiftTrackItemPrefab = prefab;
            return ui;
        }

        /// <summary>The end-of-run reward ("RewardScreen"): the run-complete notice ("RunCompleteContinue"), the score lines
        /// ("ScoreTitle"/"ScoreValue", the total "TotalTitle"/"TotalValue"), the gift track's bar, "AcceptReward".</summary>
        public static Assets.Scripts.Nightmare.RewardUI BuildRewardUI(Transform parent, GiftTrackUI gifts)
        {
            var reward = Add<Assets.Scripts.Nightmare.RewardUI>("RewardScreen", parent);
            reward.gameObject.AddComponent<AudioSource>();
            reward.GiftTrackUI = gifts;
            reward.GiftTrackCanvas = gifts.gameObject;
            // The reward screen starts with an empty gift list.
            reward.Gifts = new List<RewardUIGift>();
            reward.FillDuration = 1f;
            reward.RewardPanel = Obj("RewardPanel", reward.transform);
            Transform panel = reward.RewardPanel.transform;
            reward.RunCompleteScreen = Obj("RunComplete", panel);
            Text("RunCompleteText", reward.RunCompleteScreen.transform, "The run is over.");
            // The notice is captured in a local so that the Continue click hides just the
            // run-complete screen.
            GameObject notice = reward.RunCompleteScreen;
            Button("RunCompleteContinue", notice.transform, "Continue", () => notice.SetActive(false));
            reward.RewardScreen = Obj("RewardScores", panel);
            reward.ScoreContent = Obj("Scores", reward.RewardScreen.transform);
            // The score line and the total line are separate prefabs built by ScoreLine.
            reward.ScoreItem = ScoreLine("Score");
            reward.ScoreFinalItem = ScoreLine("Total");
            reward.ScoreDivider = Engine.NewPrefab("ScoreDivider");
            reward.MementoFill = Add<Image>("MementoFill", reward.RewardScreen.transform);
            // The continue button calls AcceptReward.
            reward.ContinueButton = Button("AcceptReward", panel, "Continue", reward.AcceptReward);
            reward.UIShake = Add<UIShake>("RewardShake", panel);
            reward.PopupObject = Obj("RewardPopup", panel, false);
            reward.PopupText = Text("RewardPopupText", reward.PopupObject.transform);
            return reward;
        }

        /// <summary>
        /// Builds a score line prefab whose object and texts take the given name: "Score" gives
        /// "ScoreLine" with "ScoreTitle" and "ScoreValue", and "Total" gives "TotalTitle" and
        /// "TotalValue".
        /// </summary>
        static GameObject ScoreLine(string name)
        {
            GameObject prefab = Engine.NewPrefab(name + "Line");
            var item = prefab.AddComponent<RewardUIItem>();
            item.AudioSource = prefab.AddComponent<AudioSource>();
            item.CountDuration = 0.5;
            item.Title = Text(name + "Title", prefab.transform);
            item.Score = Text(name + "Value", prefab.transform);
            return prefab;
        }

        /// <summary>The camp's first-visit tutorial: "TutorialNext" shows the next page, "TutorialSkip" closes it.</summary>
        static TutorialVideoUI CampTutorial(Transform parent)
        {
            var tutorial = Add<TutorialVideoUI>("CampTutorial", parent);
            Engine.Assign(tutorial, "SessionController", Session);
            // Tutorial pages are the localisation cards whose names start with "CampTutorial",
            // sorted by name string.
            var pages = Content.AllOf<LocalisationDataCard>().Where(c => c.name.StartsWith("CampTutorial")).OrderBy(c => c.name).ToArray();
            tutorial.TutorialLocalisationCard = pages;
            // One new clip a page, carrying only the page's name, so that videos and pages line up
            // by index.
            tutorial.Videos = pages.Select(p => new UnityEngine.Video.VideoClip { name = p.name }).ToArray();
            // The panel starts hidden, and the video object inside it starts hidden too.
            tutorial.TutorialVisualPanel = Obj("CampTutorialPanel", tutorial.transform, false);
            tutorial.VisualObject = Obj("CampTutorialVideo", tutorial.TutorialVisualPanel.transform, false);
            tutorial.TutorialTitle = Text("TutorialTitle", tutorial.VisualObject.transform);
            tutorial.TutorialDescription = Text("TutorialText", tutorial.VisualObject.transform);
            Button("TutorialNext", tutorial.VisualObject.transform, "Continue", tutorial.NextTutorialMessage);
            Button("TutorialSkip", tutorial.VisualObject.transform, "Skip", tutorial.CloseTutorial);
            // The replay close object starts hidden.
            tutorial.CloseButtonReplay = Obj("CampTutorialReplayClose", tutorial.transform, false);
            return tutorial;
        }
    }

    /// <summary>Stands in for a camp building's art: while its visual is shown the root's text names it and says
    /// whether it has a quest, something to spend, or a bark being spoken.</summary>
    public class CampNpcLabel : MonoBehaviour
    {
        /// <summary>
        /// Each frame it looks up the NPC and the root text and rebuilds the label from the NPC's
        /// state.
        /// </summary>
        void LateUpdate()
        {
            var npc = GetComponent<CampNPC>();
            var label = GetComponent<TextMeshProUGUI>();
            // With no building, or with its visual inactive, the label is empty.
            if (npc.Building == null || !npc.VisualObject.activeSelf) { label.text = ""; return; }
            var parts = new List<string> { npc.BuildingName };
            if (npc.HasQuest) parts.Add("quest");
            if (npc.ActiveIndicator.activeSelf) parts.Add("something to spend");
            // Parts are joined with commas: a building with a quest and its ready indicator shown
            // reads "NAME, quest, something to spend".
            label.text = string.Join(", ", parts);
        }
    }

    /// <summary>Stands in for a mirror node's colours: its text says the upgrade and whether it is unlocked, can be
    /// bought, is linked but too dear, or is out of reach.</summary>
    public class MirrorNodeLabel : MonoBehaviour
    {
        void LateUpdate()
        {
            var node = GetComponent<MirrorNode>();
            // The states are checked in order: unlocked first, then buyable, then linked. A linked
            // node that is not available with cost 3 reads "NAME: needs 3 wisdom".
            string state = node.Upgrade.IsUnlocked ? "unlocked" : node.isAvailable ? $"can be bought ({node.Upgrade.Cost})"
                : node.isLinked ? $"needs {node.Upgrade.Cost} wisdom" : "out of reach";
            GetComponent<TextMeshProUGUI>().text = $"{node.Upgrade.DisplayName}: {state}";
        }
    }

    /// <summary>Stands in for a forge entry's prefab wiring (its button crafts) and art: named "Craft NAME" after its card.</summary>
    public class CraftEntryWiring : MonoBehaviour
    {
        /// <summary>
        /// Each instance adds its own click listener when it wakes, so every clone's button calls
        /// LootItem.
        /// </summary>
        void Awake() => GetComponent<CraftLootButton>().Button.onClick.AddListener(GetComponent<CraftLootButton>().LootItem);

        void LateUpdate()
        {
            var entry = GetComponent<CraftLootButton>();
            // Until a card is set the name is left alone; afterwards it is set every frame, e.g.
            // "Craft NAME".
            if (entry.LootDataCard != null) name = "Craft " + entry.LootDataCard.Name;
        }
    }

    /// <summary>Stands in for a gift's prefab wiring (its button claims it) and art: named "Gift{level}", its text says the
    /// gift and whether it is claimed, can be claimed or is still locked.</summary>
    public class GiftWiring : MonoBehaviour
    {
        /// <summary>
        /// Each instance adds its own listener when it wakes, so clicking its button calls Unlock.
        /// </summary>
        void Awake() => GetComponent<RewardUIGift>().UnlockButton.onClick.AddListener(GetComponent<RewardUIGift>().Unlock);

        void LateUpdate()
        {
            var gift = GetComponent<RewardUIGift>();
            // A gift with no card assigned yet is left unnamed and its text unchanged.
            if (gift.Gift == null) return;
            // The name comes from the level text as shown: a level text of "5" names the object
            // "Gift5".
            name = "Gift" + gift.LevelText.text;
            // Claimed is checked first; an unclaimed gift counts as claimable only while its
            // button is interactable.
            string state = gift.isUnlocked ? "claimed" : gift.UnlockButton.interactable ? "can be claimed" : "locked";
            // A nameless gift is the track's wisdom (RewardUIGift pays it as upgrades).
            string title = gift.Gift.DisplayName == "" ? LocalizationHandler.Localize("Upgrades") : gift.Gift.DisplayName;
            GetComponent<TextMeshProUGUI>().text = $"{title}: {state}";
        }
    }

    /// <summary>Stands in for the gift track's experience bar: the progress to the next level as text.</summary>
    public class GiftXpLabel : MonoBehaviour
    {
        /// <summary>
        /// Set by BuildGiftTrack to the gift track it describes.
        /// </summary>
        public GiftTrackUI Track;

        /// <summary>
        /// Shows the account's progress against the fixed experience per level, e.g. "40 / 100".
        /// </summary>
        void LateUpdate() => GetComponent<TextMeshProUGUI>().text = $"{Track.SessionController.Account.Progression.GiftTrackXpProgress} / {UntamedTactics.Overworld.Domain.OverworldAPI.GiftTrackExperiencePerLevel}";
    }
}
