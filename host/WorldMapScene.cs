/*
 * Builds the world map scene in code by wiring a MapController to everything it drives: the
 * camera, navigation, region title and info panels, party portraits, the map tutorial, the camp,
 * one RegionVisual per region card, the dialogue UI, the reward popup, the vendor and the HUD.
 * RegionCards gathers region names; RegionVisual and Locations turn each card into a clickable
 * region with named points. The vendor takes the reward popup, and later takes its looting screens
 * from the HUD. Three small components at the end rename markers and wares at Start and hide
 * panels once their Close trigger is set.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UntamedTactics.Overworld.Domain.GameDesign.Region;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// The world map: one region visual a region card of the campaign and the adventure (named after the region's
        /// display name, its points named "Point X" and its encounter markers named after their location once drawn),
        /// the camp marker ("Camp"), the boss marker ("Boss"), the leave-region and camp buttons, the map tutorial,
        /// the reward popup ("QuestReward"), the vendor panel ("Vendor"), the dialogue box and the HUD (quest log, gold,
        /// upgrades, artefacts, experience, the order/chaos meter).
        /// </summary>
        static void BuildWorldMap()
        {
            // Session and its design card are read once here and passed to every component below
            // that needs them.
            SessionController session = Session;
            GameDesignDataCard design = session.GameDesignCard;
            InputControllerManager input = InputControllerManager(DefaultActionMap.WorldMap, false);
            // The pause menu is stored on the input manager. Its MenuPanel later receives the
            // Tutorials button, and DebugLooting gets the menu at the end.
            MenuSettings menu = input.MenuSettings = BuildPauseMenu();

            var cameraObject = Obj("MapCamera");
            // The MainCamera tag makes this the camera that Camera.main returns.
            cameraObject.tag = "MainCamera";
            cameraObject.AddComponent<Camera>();
            cameraObject.AddComponent<OverworldCamera>();

            var map = Add<MapController>("MapController");
            map.SessionController = session;
            Transform root = map.transform;
            map.UIShake = Add<UIShake>("MapShake", root);
            map.UIShake.gameObject.AddComponent<RectTransform>();

            var navigation = Add<WorldmapNavigationController>("WorldmapNavigation", root);
            // Member names are passed to Engine.Assign as strings, so they have to match
            // WorldmapNavigationController's spelling exactly, including currentSellectedText.
            Engine.Assign(navigation, "mapController", map);
            Engine.Assign(navigation, "currentSellectedText", Text("CurrentSelection", navigation.transform));
            map.navigationController = navigation;

            map.RegionTitle = Obj("RegionTitle", root, false);
            map.RegionTitleText = Text("RegionTitleText", map.RegionTitle.transform);
            map.EncounterInfoPanel = Obj("RegionInfo", root, false);
            map.EncounterTitle = Text("RegionInfoTitle", map.EncounterInfoPanel.transform);
            map.EncounterGoal = Text("RegionInfoText", map.EncounterInfoPanel.transform);
            // Both buttons are created with no click action and then deactivated. The camp's
            // StrongholdButton below is this same ReturnToCampButton object.
            map.ReturnToCampButton = Button("GoToCamp", root, "Go to camp", null);
            map.ReturnToCampButton.gameObject.SetActive(false);
            map.LeaveRegionButton = Button("LeaveRegion", root, "Leave region", null);
            map.LeaveRegionButton.gameObject.SetActive(false);
            map.MenuExitButton = Obj("MenuExit", root, false);
            map.MenuLeaveButton = Obj("MenuLeave", root, false);
            // CTAButton is given a selector that picks OpenFeedbackPage from a CTA, not a
            // ready-made action.
            map.FeedbackButtonObject = CTAButton("Feedback", root, "Give Feedback", cta => cta.OpenFeedbackPage);
            map.SeaNormal = Obj("SeaNormal", root);
            map.SeaBoss = Obj("SeaBoss", root, false);
            // The method group Content.Get is passed straight to Select, so the array keeps the
            // order MorningTalk, RoadsideTale.
            map.RandomRegionDialogues = new[] { "MorningTalk", "RoadsideTale" }.Select(Content.Get<Dorrador.DialogueSystem.DataContainers.DialogueContainer>).ToArray();
            map.FootstepsGround = new[] { Clip("Footstep") };
            map.MusicMapHumblewood = new[] { Clip("HumblewoodMap") };

            // There are three party slots. Both arrays have length 3, and slot i is named
            // PartyMember(i+1), giving PartyMember1 to PartyMember3. Each slot gets an Animator,
            // and its SpriteRenderer is stored at the same index.
            map.PartyPortraitObject = new GameObject[3];
            map.PartySpriteRenderer = new SpriteRenderer[3];
            for (int i = 0; i < 3; i++)
            {
                map.PartyPortraitObject[i] = Obj("PartyMember" + (i + 1), root);
                map.PartyPortraitObject[i].AddComponent<Animator>();
                map.PartySpriteRenderer[i] = map.PartyPortraitObject[i].AddComponent<SpriteRenderer>();
            }

            // One TutorialVideoUI with the default "Tutorial" prefix serves as both the map's
            // tutorial and the input manager's active tutorial component. The pause menu button
            // added next toggles its replay list.
            map.Tutorial = input.activeTutorialComponent = TutorialVideos("MapTutorial", root);
            Button("Tutorials", menu.MenuPanel.transform, "Tutorials", map.Tutorial.ToggleTutorialReplay);

            // The camp marker: its stronghold button is the camp button's click, as the scene wires it.
            var camp = Add<CampRegion>("Camp", root);
            camp.MapController = map;
            // The camp gets its own Button for clicks on the marker, separate from
            // StrongholdButton, which is the map's go-to-camp button.
            camp.button = camp.gameObject.AddComponent<Button>();
            camp.StrongholdButton = map.ReturnToCampButton;
            camp.QuestMarker = Obj("CampMarker", camp.transform, false);
            Text("CampMarkerText", camp.QuestMarker.transform, "A camp visit is due");
            camp.InfoObject = Obj("CampInfo", camp.transform, false);
            camp.RegionInfoTitle = Text("CampInfoTitle", camp.InfoObject.transform);
            camp.RegionInfoText = Text("CampInfoText", camp.InfoObject.transform);
            // CampStart and CampView are plain children of the camp. Only their transforms are
            // kept, as the party's starting position and the camera point.
            camp.PartyStartingPos = Obj("CampStart", camp.transform).transform;
            camp.Camera = Obj("CampView", camp.transform).transform;
            map.CampRegion = camp;

            // One RegionVisual is built per distinct region card, in the order RegionCards returns
            // them, all under the map root.
            map.regions = RegionCards().Select(card => RegionVisual(card, map, root, design)).ToArray();

            // The dialogue of events, character events and travellers.
            DialogueController dialogue = BuildDialogueUI(root);
            map.DialogueController = dialogue;
            map.DialogueCanvas = dialogue.gameObject;

            // The reward popup must be built before the vendor because VendorPanel takes it as an
            // argument.
            map.QuestRewardUI = RewardPopup(root, design);
            map.Vendor = VendorPanel(root, map.QuestRewardUI);

            CharacterUI hud = BuildMapHud(root);
            map.CharacterScreen = hud.CharacterScreen;
            // The vendor's four looting screens are copied from the HUD, so these assignments must
            // come after BuildMapHud returns.
            map.Vendor.ItemLootingUI = hud.ItemLootingUI;
            map.Vendor.GemLootingUI = hud.GemLootingUI;
            map.Vendor.RuneLootingUI = hud.RuneLootingUI;
            map.Vendor.TomeLootingUI = hud.TomeLootingUI;
            DebugLooting(menu, hud, map.QuestRewardUI);
        }

        /// <summary>The region cards of the campaign's chapters and of the adventure, each once.</summary>
        static List<RegionDataCard> RegionCards()
        {
            // Region names are gathered from every chapter's AvailableRegions in chapter order.
            var names = Session.CampaignCard.Chapters.SelectMany(c => c.AvailableRegions.Select(r => r.Name)).ToList();
            var run = Session.PGDataCard;
            // If PGDataCard or its AdventureFull is null, only campaign regions are used;
            // otherwise the adventure's region names are appended.
            if (run?.AdventureFull != null) names.AddRange(run.AdventureFull.Regions.Select(r => r.Name));
            // Distinct keeps the first occurrence of each name, so each region gets exactly one
            // card. Example: chapters [A, B] and [B, C] plus adventure [C, D] give A, B, C, D.
            return names.Distinct().Select(n => Content.Get<RegionDataCard>(n)).ToList();
        }

        /// <summary>
        /// A region on the map: clicking it enters the region when it is offered. Its points are those of the paths
        /// that may be drawn there, one a node location; the boss marker sits in it, hidden.
        /// </summary>
        static RegionVisual RegionVisual(RegionDataCard card, MapController map, Transform parent, GameDesignDataCard design)
        {
            // The card's DisplayName serves as the object's name, as its RegionId, and as the
            // prefix of every child name below.
            var region = Add<RegionVisual>(card.DisplayName, parent);
            region.gameObject.AddComponent<Image>();
            region.MapController = map;
            region.regionDataCard = card;
            region.RegionId = card.DisplayName;
            region.button = region.gameObject.AddComponent<Button>();
            region.QuestMarker = Obj(card.DisplayName + " marker", region.transform, false);
            Text(card.DisplayName + " marker text", region.QuestMarker.transform, "Can be entered");
            region.RegionInfoObject = Obj(card.DisplayName + " info", region.transform, false);
            region.RegionInfoTitle = Text(card.DisplayName + " info title", region.RegionInfoObject.transform, card.DisplayName);
            region.RegionInfoText = Text(card.DisplayName + " info text", region.RegionInfoObject.transform, card.Description);
            region.RewardWisdomObject = Obj(card.DisplayName + " wisdom reward", region.transform, false);
            region.RewardArtefactObject = Obj(card.DisplayName + " artefact reward", region.transform, false);
            // Each region gets its own marker template and path template from fresh calls.
            region.EncounterVisualPrefab = EncounterMarkerPrefab(design);
            region.PathVisualPrefab = PathPrefab();

            region.Points = Obj(card.DisplayName + " points", region.transform);
            var points = region.Points.AddComponent<RegionPoints>();
            points.PointsParent = region.Points.AddComponent<RectTransform>();
            // The enter and exit points hang directly off the region, while each location point
            // sits under the Points object.
            points.RegionEnter = PointTransform("Enter " + card.DisplayName, region.transform);
            points.RegionExit = PointTransform("Exit " + card.DisplayName, region.transform);
            // Each distinct location from Locations adds one RegionPoint whose Id is the location
            // string and whose object is named "Point LOCATION".
            foreach (string location in Locations(card))
                points.Points.Add(new RegionPoints.RegionPoint { Id = location, Point = PointTransform("Point " + location, region.Points.transform) });
            region.RegionPoints = points;

            // The boss marker is a child of each region. Its click is wired to ButtonClick here,
            // its label reads "The boss", and its description comes from the BossMarkerText card.
            var boss = Add<BossEncounterMapVisual>("Boss", region.transform, false);
            boss.GameDesign = design;
            boss.MapController = map;
            boss.anim = boss.gameObject.AddComponent<Animator>();
            boss.button = boss.gameObject.AddComponent<Button>();
            boss.button.onClick.AddListener(boss.ButtonClick);
            boss.gameObject.AddComponent<TextMeshProUGUI>().text = "The boss";
            boss.descriptionCard = Content.Get<LocalisationDataCard>("BossMarkerText");
            region.BossEncounterObject = boss;
            return region;
        }

        /// <summary>The node locations of the paths that may be laid in the region.</summary>
        static IEnumerable<string> Locations(RegionDataCard region) =>
            Content.AllOf<PathDataCard>().Where(p => p.AvailableInRegion(region.Name)).SelectMany(p => p.Nodes.Select(n => n.Location)).Distinct();

        /// <summary>
        /// Creates a named child under parent and returns the RectTransform added to it. It is used
        /// for the region enter, exit and location points.
        /// </summary>
        static RectTransform PointTransform(string name, Transform parent)
        {
            return Obj(name, parent).AddComponent<RectTransform>();
        }

        /// <summary>An encounter marker: its button, glow, reward badge and hover frame; named after its location once drawn.</summary>
        static GameObject EncounterMarkerPrefab(GameDesignDataCard design)
        {
            // Called once per region by RegionVisual and once more by RewardPopup, so each caller
            // gets its own template.
            GameObject go = Engine.NewPrefab("EncounterMarker");
            go.AddComponent<Animator>();
            var marker = go.AddComponent<EncounterMapVisual>();
            marker.GameDesign = design;
            marker.selectable = go.AddComponent<Button>();
            // Ten sprites are created in code, named Encounter0 to Encounter9 from
            // Enumerable.Range(0, 10).
            marker.EncounterImages = Enumerable.Range(0, 10).Select(i => new Sprite { name = "Encounter" + i }).ToArray();
            marker.Image = Add<Image>("Icon", go.transform);
            marker.Glow = Add<Image>("Glow", go.transform, false);
            marker.Background = Add<Image>("Background", go.transform);
            marker.HoveringSelectionObject = Add<Image>("Hover", go.transform, false);
            // HoveringSelectionObject and HoveringSelectionImage refer to the same Hover Image.
            marker.HoveringSelectionImage = marker.HoveringSelectionObject;
            marker.ParticleConstant = Obj("Particles", go.transform, false);
            marker.ParticlesBoom = Obj("Boom", go.transform, false);
            marker.FinalQuestImage = Obj("QuestMark", go.transform, false);
            marker.RewardObject = Obj("Reward", go.transform, false);
            marker.RewardIcon = marker.RewardObject.AddComponent<Image>();
            marker.RewardText = Text("RewardAmount", marker.RewardObject.transform);
            marker.uIShiny = go.AddComponent<Coffee.UIEffects.UIShiny>();
            // EncounterMarkerLabel fetches this TextMeshProUGUI and the EncounterMapVisual above
            // with GetComponent, so all three must live on the same object.
            go.AddComponent<TextMeshProUGUI>();
            go.AddComponent<EncounterMarkerLabel>();
            return go;
        }

        static GameObject PathPrefab()
        {
            // The path template carries only a RectTransform and a UILineRenderer.
            GameObject go = Engine.NewPrefab("Path");
            go.AddComponent<RectTransform>();
            go.AddComponent<UnityEngine.UI.Extensions.UILineRenderer>();
            return go;
        }

        /// <summary>The reward popup: the reward's title and text, "RewardContinue" grants it, "RewardReroll" rerolls it.</summary>
        static QuestRewardUI RewardPopup(Transform parent, GameDesignDataCard design)
        {
            var reward = Add<QuestRewardUI>("QuestReward", parent);
            reward.SessionController = Session;
            reward.GameDesign = design;
            // The heading, title, details and count texts sit under RewardPanel. The reroll
            // button's object is kept on the component; the continue button is not.
            reward.QuestRewardPanel = Obj("RewardPanel", reward.transform, false);
            Transform panel = reward.QuestRewardPanel.transform;
            reward.Title = Text("RewardHeading", panel);
            reward.RewardTitle = Text("RewardTitle", panel);
            reward.RewardDetails = Text("RewardDetails", panel);
            reward.RewardCount = Text("RewardCount", panel);
            reward.RerollButtonObject = Button("RewardReroll", panel, "Reroll", reward.RerollReward).gameObject;
            Button("RewardContinue", panel, "Continue", reward.Continue);
            // The popup gets its own EncounterMapVisual from a fresh marker template, separate
            // from any region's.
            reward.EncounterMapVisual = EncounterMarkerPrefab(design).GetComponent<EncounterMapVisual>();
            return reward;
        }

        /// <summary>The traveller's shop: one entry a ware ("Ware NAME"), "CloseVendor" leaves (and finishes the encounter).</summary>
        static VendorWorldMap VendorPanel(Transform parent, QuestRewardUI reward)
        {
            var vendor = Add<VendorWorldMap>("Vendor", parent);
            vendor.SessionController = Session;
            vendor.IsOnWorldMap = true;
            vendor.QuestRewardUI = reward;
            vendor.VendorScreen = Obj("VendorScreen", vendor.transform, false);
            vendor.VendorScreen.AddComponent<Animator>();
            vendor.VendorScreen.AddComponent<CloseAnimation>();
            Transform screen = vendor.VendorScreen.transform;
            vendor.VendorName = Text("VendorName", screen);
            vendor.VendorTabName = Text("VendorTab", screen);
            vendor.GoldTextVendor = Text("VendorGold", screen);
            vendor.VendorImage = Add<Image>("VendorPortrait", screen);
            vendor.VendorImage.gameObject.AddComponent<RectTransform>();
            vendor.ShopContent = Obj("VendorWares", screen).transform;
            // The ware template is built with this vendor, so each ware's Vendor field points back
            // to it.
            vendor.ShopItemPrefab = ShopItemPrefab(vendor);
            vendor.CloseButtonObject = Button("CloseVendor", screen, "Leave", vendor.CloseVendorScreen).gameObject;
            vendor.PurchaseConfirmationWindow = Obj("PurchaseConfirmation", vendor.transform, false);
            Button("ConfirmPurchase", vendor.PurchaseConfirmationWindow.transform, "Buy", vendor.ConfirmPurchase);
            Button("CancelPurchase", vendor.PurchaseConfirmationWindow.transform, "Cancel", vendor.CancelPurchase);
            vendor.firstSelected = vendor.gameObject.AddComponent<FirstSelectedUIComponent>();
            vendor.VendorGreetingSound = new[] { Clip("VendorGreeting") };
            // For each keeper name, a template with a Spine SkeletonGraphic is made and stored on
            // the vendor by reflection.
            foreach (string keeper in new[] { "Merchant", "Runesmith", "RunesmithMap", "SecretShop", "Gambler" })
            {
                GameObject art = Engine.NewPrefab(keeper + "Art");
                art.AddComponent<RectTransform>();
                art.AddComponent<Spine.Unity.SkeletonGraphic>();
                // GetField(string) finds only public fields, so a keeper name without a matching
                // public field on VendorWorldMap makes GetField return null, and SetValue then
                // throws.
                typeof(VendorWorldMap).GetField(keeper).SetValue(vendor, art);
            }
            return vendor;
        }

        static GameObject ShopItemPrefab(VendorWorldMap vendor)
        {
            GameObject go = Engine.NewPrefab("Ware");
            go.AddComponent<Animator>();
            var ware = go.AddComponent<ShopItemVisual>();
            ware.SessionController = Session;
            ware.Vendor = vendor;
            ware.button = go.AddComponent<Button>();
            // The ware's own TextMeshProUGUI is its NameText. Price, kind and effect are child
            // texts.
            ware.NameText = go.AddComponent<TextMeshProUGUI>();
            ware.CostText = Text("WarePrice", go.transform);
            ware.RarityText = Text("WareKind", go.transform);
            ware.EffectText = Text("WareEffect", go.transform);
            ware.ItemVisual = Obj("WareArt", go.transform);
            ware.ItemImage = ware.ItemVisual.AddComponent<Image>();
            ware.UnpurchaseableIcon = Obj("WareTooDear", go.transform, false);
            Text("WareTooDearText", ware.UnpurchaseableIcon.transform, "Not enough gold");
            // ShopItemWiring is added after ShopItemVisual and its button exist, because its Awake
            // reads both.
            go.AddComponent<ShopItemWiring>();
            return go;
        }

        /// <summary>
        /// The character UI of the map (BuildCharacterUI: looting screens, level-up, party screen, experience bar,
        /// tooltip) with the map's HUD: quest log ("QuestLog"), gold ("Gold"), upgrades ("Upgrades"), artefacts
        /// ("Artefacts"), the order/chaos meter ("Alignment").
        /// </summary>
        static CharacterUI BuildMapHud(Transform parent)
        {
            SessionController session = Session;
            // Builds on BuildCharacterUI and adds the map-only widgets under that UI's transform.
            CharacterUI ui = BuildCharacterUI(parent);
            Transform t = ui.transform;

            var quest = Add<QuestUI>("QuestLog", t);
            quest.SessionController = session;
            quest.QuestLogAnimator = quest.gameObject.AddComponent<Animator>();
            quest.Visual = Obj("QuestEntry", quest.transform, false);
            quest.Title = Text("QuestTitle", quest.Visual.transform);
            quest.Objectives = Text("QuestObjective", quest.Visual.transform);
            ui.QuestUI = quest;

            // Gold sits under its own GoldCanvas object, and its text is also exposed on the
            // CharacterUI as GoldText.
            ui.GoldCanvas = Obj("GoldCanvas", t);
            var gold = Add<GoldUI>("Gold", ui.GoldCanvas.transform);
            gold.SessionController = session;
            gold.GoldText = gold.gameObject.AddComponent<TextMeshProUGUI>();
            gold.GoldInfoBox = Obj("GoldInfo", gold.transform, false);
            gold.PopupObject = Obj("GoldPopup", gold.transform, false);
            gold.PopupText = gold.PopupObject.AddComponent<TextMeshProUGUI>();
            ui.GoldUI = gold;
            ui.GoldText = gold.GoldText;

            var upgrades = Add<UpgradesUI>("Upgrades", t);
            upgrades.SessionController = session;
            upgrades.Visual = upgrades.gameObject;
            upgrades.Text = upgrades.gameObject.AddComponent<TextMeshProUGUI>();
            upgrades.Tooltip = Obj("UpgradesInfo", upgrades.transform, false);
            upgrades.PopupObject = Obj("UpgradesPopup", upgrades.transform, false);
            upgrades.PopupText = upgrades.PopupObject.AddComponent<TextMeshProUGUI>();
            // The upgrades widget is stored on the CharacterUI as EchoesUI, while the artefacts
            // widget below is stored only as its GameObject.
            ui.EchoesUI = upgrades;

            var artefacts = Add<ArtefactUI>("Artefacts", t);
            artefacts.SessionController = session;
            artefacts.Visual = artefacts.gameObject;
            artefacts.Text = artefacts.gameObject.AddComponent<TextMeshProUGUI>();
            artefacts.Tooltip = Obj("ArtefactsInfo", artefacts.transform, false);
            artefacts.PopupObject = Obj("ArtefactsPopup", artefacts.transform, false);
            artefacts.PopupText = artefacts.PopupObject.AddComponent<TextMeshProUGUI>();
            ui.ArtefactUI = artefacts.gameObject;

            var meter = Add<AlignmentMeter>("Alignment", t);
            meter.SessionController = session;
            // Order is shown in StealthText and Chaos in ThreatText.
            meter.StealthText = Text("Order", meter.transform);
            meter.ThreatText = Text("Chaos", meter.transform);
            meter.HoverObject = Obj("AlignmentInfo", meter.transform, false);
            meter.HoverTitleText = Text("AlignmentInfoTitle", meter.HoverObject.transform);
            meter.HoverDescriptionText = Text("AlignmentInfoText", meter.HoverObject.transform);
            meter.PopupObject = Obj("AlignmentPopup", meter.transform, false);
            meter.PopupText = meter.PopupObject.AddComponent<TextMeshProUGUI>();
            // There is one unlock per side, both with a requirement of 25. The chaos flag is false
            // for the order unlock and true for the chaos unlock.
            meter.OrderUnlocks = new[] { Unlock(meter, "OrderUnlock1", "Quiet steps", "Enemies start a battle one tile further away.", false, 25) };
            meter.ChaosUnlocks = new[] { Unlock(meter, "ChaosUnlock1", "Alarm raised", "Enemies start a battle with more health.", true, 25) };

            return ui;
        }

        static AlignmentUnlock Unlock(AlignmentMeter meter, string name, string title, string text, bool chaos, int requirement)
        {
            // Creates an AlignmentUnlock under the meter with the given title, text, side and
            // requirement. It gets an outer Image on itself and an inner Image child named NAME +
            // "Inner".
            var unlock = Add<AlignmentUnlock>(name, meter.transform);
            unlock.AlignmentMeter = meter;
            unlock.Title = title;
            unlock.Description = text;
            unlock.IsChaos = chaos;
            unlock.Requirement = requirement;
            unlock.Image = unlock.gameObject.AddComponent<Image>();
            unlock.ImageInner = Add<Image>(name + "Inner", unlock.transform);
            return unlock;
        }
    }

    /// <summary>
    /// Stands in for an encounter marker's art: once drawn the marker is named after its location, so that a typed
    /// click reaches it, and its label says what the icon, glow and reward badge show (what it is, its reward,
    /// whether it can be chosen, whether it is done).
    /// </summary>
    public class EncounterMarkerLabel : MonoBehaviour
    {
        EncounterMapVisual marker;
        TextMeshProUGUI label;

        void Start()
        {
            // Both references come from the same object in Start, so the marker must carry an
            // EncounterMapVisual and a TextMeshProUGUI.
            marker = GetComponent<EncounterMapVisual>();
            label = GetComponent<TextMeshProUGUI>();
            // The rename happens only once, at Start. If RegionEncounter is still null then, the
            // object keeps its template name.
            if (marker.RegionEncounter != null) gameObject.name = marker.RegionEncounter.Location;
        }

        void LateUpdate()
        {
            // The label is recomputed every frame after Update, and nothing is written until the
            // marker has a node.
            RegionEncounter node = marker.RegionEncounter;
            if (node == null) return;
            // Hidden nodes read "???". Otherwise the label uses the encounter's display name, or
            // the encounter type when Encounter or its DisplayName is null.
            string what = node.IsHidden ? "???" : node.Encounter?.DisplayName ?? node.EncounterType.ToString();
            var parts = new List<string> { what };
            if (node.IsQuest) parts.Add("quest");
            // The reward is listed only while the badge object is active and the node has a
            // reward.
            if (marker.RewardObject.activeSelf && node.Reward != null) parts.Add($"reward {node.Reward.RewardAmount} {node.Reward.Type}");
            if (marker.enabled) parts.Add("can be chosen");
            if (node.IsComplete) parts.Add("done");
            // Example: a visible quest node with a badge showing an amount of 10, on an enabled,
            // unfinished marker, reads "NAME, quest, reward 10 TYPE, can be chosen".
            label.text = string.Join(", ", parts);
        }
    }

    /// <summary>
    /// Stands in for a shop entry's inspector wiring (its button buys it, a listener a clone keeps) and art: once set
    /// up the entry is named "Ware NAME" after its loot card, so that a typed click reaches it.
    /// </summary>
    public class ShopItemWiring : MonoBehaviour
    {
        void Awake()
        {
            var ware = GetComponent<ShopItemVisual>();
            // The buy click is attached in Awake, before Start renames the entry.
            ware.button.onClick.AddListener(ware.BuyItem);
        }

        void Start()
        {
            var ware = GetComponent<ShopItemVisual>();
            // If CurrentItem is still null at Start, the object keeps the name "Ware".
            if (ware.CurrentItem != null) gameObject.name = "Ware " + ware.CurrentItem.Name;
        }
    }

    /// <summary>Stands in for a panel's close animation, whose last frame hides the panel: the "Close" trigger hides it.</summary>
    public class CloseAnimation : MonoBehaviour
    {
        void LateUpdate()
        {
            var animator = GetComponent<Animator>();
            // The check runs every LateUpdate, and the Animator is fetched each time, so one must
            // be on the object.
            if (!animator.GetBool("Close")) return;
            // The trigger is reset before hiding, so a panel shown again is not hidden on its
            // first frame.
            animator.ResetTrigger("Close");
            gameObject.SetActive(false);
        }
    }
}
