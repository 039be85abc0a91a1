/*
 * Builds the battle scene in code. It creates a GameHost, a NestVisualizer and a UTVisualizer
 * linked to one another and to the session, then the camera, board handlers, UI panels, actions,
 * players, component prefabs, end screens, gold popup and character UI. The order of steps
 * matters: AddBattleRules, called last, reads the first action handler, the prefab list, the card
 * prefab and the three status handlers. Prefab helpers build templates through Engine.NewPrefab
 * and give them the NestName the engine sends. CardClick plays a card on click, and BattleLabel
 * renames spawned objects once they hold data.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UntamedTactics.Domain;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>The battle: the game host with its visualizers and handlers, the prefabs the engine's objects and
        /// actions are shown with (under the names the engine sends), the hand of ability cards, End Turn, the turn
        /// order, the objective, and the victory and defeat screens.</summary>
        static void BuildBattle()
        {
            SessionController session = Session;
            GameDesignDataCard design = session.GameDesignCard;
            // The pause menu built below is stored on this input manager, and AddBattleRules reads
            // it back from there.
            InputControllerManager battleInput = InputControllerManager(DefaultActionMap.BattleScene, false);

            // The host, nest and ut are linked in both directions in the lines below, so each can
            // reach the others and the session.
            var host = Obj("GameHost").AddComponent<GameHost>();
            var nest = Add<NestVisualizer>("NestVisualizer");
            // The nest is set here not to create a debug log file.
            nest.CreateDebugLogFile = false;
            nest.TaskList = Add<TaskList>("TaskList", nest.transform);
            var ut = Add<UTVisualizer>("UTVisualizer");
            (battleInput.MenuSettings = BuildPauseMenu()).UTVisualizer = ut;
            host.GGEVisualizer = nest;
            host.SessionController = session;
            host.UTVisualizer = ut;
            nest.GameVisualizer = ut;
            ut.SessionController = session;
            ut.Options = Options;
            ut.Nest = nest;

            // Camera and controller pointer.
            var cameraObject = Obj("BattleCamera");
            // The Camera and the CameraMover share one object. ut.Camera holds the mover, which is
            // why AddBattleRules reaches the camera's object through ut.Camera.gameObject.
            cameraObject.AddComponent<Camera>();
            ut.Camera = cameraObject.AddComponent<CameraMover>();
            ut.Camera.optionData = Options;
            ut.Camera.UTVisualizer = ut;
            ut.ControllerMouse = Add<ControllerMouse>("ControllerMouse");
            // Engine.Assign sets members by name, the same way as the move selection fields below.
            Engine.Assign(ut.ControllerMouse, "UTVisualizer", ut);
            // The move-selection card starts hidden under the controller pointer, and its visual
            // is hidden too.
            var moveSelection = Add<AbilityObjectMove>("MoveSelection", ut.ControllerMouse.transform, false);
            moveSelection.UTVisualizer = ut;
            moveSelection.AbilityFrame = Add<Image>("MoveSelectionFrame", moveSelection.transform);
            Engine.Assign(moveSelection, "visual", Obj("MoveSelectionVisual", moveSelection.transform, false));
            Engine.Assign(ut.ControllerMouse, "MoveSelectionObject", moveSelection);

            // Board handlers.
            ut.TileHandler = Add<TileHandler>("TileHandler");
            ut.TileHandler.SessionController = session;
            ut.TileHandler.UTVisualizer = ut;
            // This MoveAction instance is also handed to ActivateAbility, so tile moves and
            // ability activation share one move handler.
            var move = Add<MoveAction>("MoveAction", ut.TileHandler.transform);
            move.UTVisualizer = ut;
            ut.TileHandler.MoveAction = move;
            ut.TurnHandler = Add<TurnHandler>("TurnHandler");
            ut.TurnHandler.UTVisualizer = ut;
            ut.EnvironmentVisualizer = Add<EnvironmentVisualizer>("EnvironmentVisualizer");
            ut.EnvironmentVisualizer.SessionController = session;
            ut.TileInformationVisualizer = Add<TileInformationVisualizer>("TileInformationVisualizer");
            ut.TileInformationVisualizer.GameDesign = design;

            // The UI.
            Transform ui = Obj("BattleUI").transform;
            // The objective and instruction panels start hidden. The turn indicator starts shown,
            // with an Animator for its effects.
            ut.MainUI = Add<MainUI>("MainUI", ui);
            ut.MainUI.UTVisualizer = ut;
            ut.MainUI.ObjectiveScreen = Obj("ObjectiveScreen", ut.MainUI.transform, false);
            ut.MainUI.ObjectiveScreenText = Text("ObjectiveText", ut.MainUI.ObjectiveScreen.transform);
            ut.MainUI.InstructionTextObject = Obj("Instruction", ut.MainUI.transform, false);
            ut.MainUI.InstructionText = Text("InstructionText", ut.MainUI.InstructionTextObject.transform);
            ut.MainUI.TurnIndicator = Obj("TurnIndicator", ut.MainUI.transform);
            ut.MainUI.TurnIndicator.AddComponent<Animator>();
            // The hint texts are localisation cards looked up by key, not literal strings.
            ut.MainUI.AbilityTargetingInstruction = Content.Get<LocalisationDataCard>("BattleTargetingHint");
            ut.MainUI.MoveInstruction = Content.Get<LocalisationDataCard>("BattleMoveHint");
            ut.MainUI.InteractableInstruction = Content.Get<LocalisationDataCard>("BattleInteractHint");

            ut.InformationVisualizer = Add<InformationVisualizer>("InformationVisualizer", ui);
            ut.InformationVisualizer.GameDesign = design;
            ut.InformationVisualizer.UTVisualizer = ut;
            ut.InformationVisualizer.ReactionDescriptionPanel = Obj("ReactionDescription", ut.InformationVisualizer.transform, false);
            ut.InformationVisualizer.ReactionDescriptionPanel.AddComponent<Animator>();
            // The bottom bar starts hidden. The hand of cards is placed inside it.
            ut.InformationVisualizer.BottomBar = Obj("BottomBar", ut.InformationVisualizer.transform, false);
            // These three handlers only have a design here. AddBattleRules later adds their entry
            // prefabs, and DetailPanels moves the first one into the unit details box.
            ut.InformationVisualizer.StatusEffectHandler = StatusIcons("StatusEffects", ut.InformationVisualizer.transform, design);
            ut.InformationVisualizer.StatusEffectHandlerSmallIconsLeft = StatusIcons("StatusEffectsLeft", ut.InformationVisualizer.transform, design);
            ut.InformationVisualizer.StatusEffectHandlerSmallIconsRight = StatusIcons("StatusEffectsRight", ut.InformationVisualizer.transform, design);

            ut.TurnOrderHandler = Add<TurnOrderHandler>("TurnOrder", ui);
            ut.TurnOrderHandler.Container = Add<RectTransform>("TurnOrderPortraits", ut.TurnOrderHandler.transform);
            // PortraitPrefab builds the template that each turn-order portrait is cloned from
            // inside TurnOrderPortraits.
            ut.TurnOrderHandler.PortraitPrefab = PortraitPrefab(design);

            ut.AbilityHandler = Add<AbilityHandler>("AbilityHandler", ui);
            ut.AbilityHandler.UTVisualizer = ut;
            ut.AbilityHandler.TileHandler = ut.TileHandler;
            // The hand container sits inside the hidden BottomBar, so cards are dealt into an
            // inactive parent until the bar is shown.
            ut.AbilityHandler.AbilityContainer = Obj("Hand", ut.InformationVisualizer.BottomBar.transform).transform;
            ut.AbilityHandler.AbilityObjectPrefab = AbilityCardPrefab(design);
            // The two preview objects are children of the hand container and start hidden.
            ut.AbilityHandler.controllerPreviewImages = new List<GameObject>
            {
                Obj("PreviewFirst", ut.AbilityHandler.AbilityContainer, false), Obj("PreviewLast", ut.AbilityHandler.AbilityContainer, false),
            };

            // AddBattleRules finds this object again as the parent of ActionHandlers[0].
            var actions = Obj("Actions", ui);
            var activate = Handler<ActivateAbility>(actions.transform);
            activate.MoveAction = move;
            var endTurn = Add<EndTurn>("EndTurnAction", actions.transform);
            endTurn.NestName = "EndTurn";
            // The End Turn button is created and then hidden. Its confirmation window also starts
            // hidden.
            endTurn.EndTurnButton = Button("End Turn", ui, "End Turn", null);
            endTurn.EndTurnButton.gameObject.SetActive(false);
            endTurn.EndTurnConformationWindow = Obj("EndTurnConfirmation", ui, false);
            // ActivateAbility must stay first in this list, because AddBattleRules places its own
            // handlers under the parent of index 0.
            nest.ActionHandlers = new List<ActionVisualizer> { activate, endTurn };

            nest.OwnPlayerVisualizer = Add<UnityPlayerVisualizer>("OwnPlayer");
            // One enemy player visualizer is registered alongside the nest's own player.
            nest.PlayerHandlers = new List<PlayerVisualizer> { Add<EnemyPlayerVisualizer>("EnemyPlayer") };

            // Only the tile, hero and minion templates are listed here. AddBattleRules,
            // AddBattleSleep and AddBattleParley extend this list and its entries later.
            nest.ComponentPrefabs = new List<NestObjectVisualizer> { TilePrefab(), HeroPrefab(design), MinionPrefab(design) };

            // The end of the battle.
            ut.BattleEndHandler = Add<BattleEndHandler>("BattleEndHandler", ui);
            BattleEndHandler end = ut.BattleEndHandler;
            end.UTVisualizer = ut;
            // Both end screens start hidden. Only the defeat screen gets the restart, camp,
            // exit-run and call-to-action buttons.
            end.VictoryScreen = Obj("VictoryScreen", end.transform, false);
            Text("VictoryText", end.VictoryScreen.transform, "Victory!");
            end.DefeatScreen = Obj("DefeatScreen", end.transform, false);
            Text("DefeatText", end.DefeatScreen.transform, "Defeat");
            Button("Restart", end.DefeatScreen.transform, "Restart", end.RestartBattleButton);
            Button("Camp", end.DefeatScreen.transform, "Camp", end.QuitToCampButton);
            Button("Exit run", end.DefeatScreen.transform, "Exit run", end.ExitRunButton);
            end.GameEndCTA = CTAButton("GameEndCTA", end.DefeatScreen.transform, "Wishlist on Steam", cta => cta.OpenSteamPage);

            // The counter that pops up what the party receives in battle (a salvage's gold).
            var goldpopup = Add<Goldpopup>("Goldpopup", ui);
            goldpopup.UTVisualizer = ut;
            goldpopup.NewGold = Text("GoldpopupAmount", goldpopup.transform);
            goldpopup.GoldStash = Text("GoldpopupStash", goldpopup.transform);
            goldpopup.GoldText = Text("GoldpopupLabel", goldpopup.transform);
            // Duration is set to 1 on the gold popup.
            goldpopup.Duration = 1f;

            // The character UI (its experience bar fills after a victory).
            var characterUI = Add<CharacterUI>("CharacterUI", ui, false);
            // The character UI was created inactive and is activated only after all its fields are
            // set, so its components wake with their references in place.
            characterUI.SessionController = session;
            characterUI.InBattle = true;
            Engine.Assign(characterUI, "UTVisualizer", ut);
            characterUI.CharacterScreen = Add<CharacterScreen>("CharacterScreen", characterUI.transform);
            characterUI.CharacterScreen.SessionController = session;
            // Four hidden party portrait slots, PartyPortrait1 to PartyPortrait4, are made, and
            // each gets an Image the screen draws into.
            characterUI.CharacterScreen.PortraitObjects = Enumerable.Range(1, 4).Select(i => Obj("PartyPortrait" + i, characterUI.CharacterScreen.transform, false)).ToArray();
            characterUI.CharacterScreen.Portraits = characterUI.CharacterScreen.PortraitObjects.Select(o => o.AddComponent<Image>()).ToArray();
            characterUI.DialogueController = Add<DialogueController>("CharacterDialogue", characterUI.transform);
            characterUI.ExperienceBar = Add<ExperienceBar>("ExperienceBar", characterUI.transform);
            characterUI.ExperienceBar.gameObject.AddComponent<Image>();
            characterUI.ExperienceBar.SessionController = session;
            characterUI.ExperienceBar.InBattle = true;
            characterUI.ExperienceBar.ExperienceText = Text("ExperienceText", characterUI.ExperienceBar.transform);
            characterUI.gameObject.SetActive(true);

            // The battle's dialogue controller is the one made inside the character UI.
            ut.DialogueController = characterUI.DialogueController;
            BattleTutorial(ut, ui);
            // This must run last, since it builds on the handlers, prefabs, UI and pause menu set
            // up above.
            AddBattleRules(nest, ut, design, characterUI, battleInput.MenuSettings);
        }

        /// <summary>An action handler of the battle, named after its type as the engine's actions are.</summary>
        static T Handler<T>(Transform actions) where T : ActionVisualizer
        {
            // The object name and NestName are both the type name. For example,
            // Handler<EscapeAction> creates "EscapeAction" with NestName "EscapeAction".
            var handler = Add<T>(typeof(T).Name, actions);
            handler.NestName = typeof(T).Name;
            return handler;
        }

        static StatusEffectHandler StatusIcons(string name, Transform parent, GameDesignDataCard design)
        {
            // Only the design is set here. StatusIconParts adds the container and the entry prefab
            // later.
            var handler = Add<StatusEffectHandler>(name, parent);
            handler.GameDesign = design;
            return handler;
        }

        /// <summary>A blank sprite, as a frame or icon the scripts pick from.</summary>
        static Sprite[] Sprites() => new[] { new Sprite { name = "Frame" } };

        /// <summary>
        /// Builds the tile template. It holds every tile type card, a hidden walk indicator, a slot
        /// for the character standing on it, and a named placeholder clip for each footstep
        /// surface.
        /// </summary>
        static NestObjectVisualizer TilePrefab()
        {
            GameObject go = Engine.NewPrefab("Tile");
            go.AddComponent<Animator>();
            go.AddComponent<AudioSource>();
            var tile = go.AddComponent<TileVisualizer>();
            tile.NestName = "Tile";
            tile.TileTypes = Content.AllOf<TileTypeDataCard>().ToArray();
            tile.MeshRenderer = Add<MeshRenderer>("Mesh", go.transform);
            tile.WalkIndicator = Obj("WalkIndicator", go.transform, false);
            tile.WalkIndicator.AddComponent<SpriteRenderer>();
            tile.CharacterSlot = Obj("CharacterSlot", go.transform).transform;
            tile.FootstepsGround = new[] { new AudioClip { name = "Step" } };
            tile.FootstepsGrass = new[] { new AudioClip { name = "StepGrass" } };
            tile.FootstepsWater = new[] { new AudioClip { name = "StepWater" } };
            go.AddComponent<BattleLabel>();
            return tile;
        }

        /// <summary>
        /// These are the parts shared by hero and minion templates. Each template gets its own
        /// health bar, a new damage popup template and a canvas, and it always shows its health
        /// bar.
        /// </summary>
        static void UnitParts(UnitVisualizer unit, GameDesignDataCard design)
        {
            Transform t = unit.transform;
            unit.GameDesign = design;
            unit.PermanentHealthbar = true;
            unit.HealthBarUI = Obj("HealthBar", t);
            unit.Healthtext = Text("Health", unit.HealthBarUI.transform);
            unit.DamagePopupPrefab = DamagePopupPrefab();
            unit.Canvas = Add<Canvas>("UnitCanvas", t); // where its popups show
            unit.gameObject.AddComponent<BattleLabel>();
        }

        /// <summary>
        /// Builds the hero template with NestName "Hero" and the shared unit parts.
        /// </summary>
        static NestObjectVisualizer HeroPrefab(GameDesignDataCard design)
        {
            var hero = Engine.NewPrefab("Hero").AddComponent<HeroVisualizer>();
            hero.NestName = "Hero";
            UnitParts(hero, design);
            return hero;
        }

        /// <summary>
        /// Builds the minion template with NestName "Minion" and the same unit parts as the hero.
        /// </summary>
        static NestObjectVisualizer MinionPrefab(GameDesignDataCard design)
        {
            var minion = Engine.NewPrefab("Minion").AddComponent<MinionVisualizer>();
            minion.NestName = "Minion";
            UnitParts(minion, design);
            return minion;
        }

        /// <summary>
        /// Builds a new popup template on each call. Each popup has a text and a DestroySelfTimer
        /// set to 1.5.
        /// </summary>
        static GameObject DamagePopupPrefab()
        {
            GameObject go = Engine.NewPrefab("DamagePopup");
            go.AddComponent<RectTransform>();
            go.AddComponent<DamagePopup>().Text = Text("DamagePopupText", go.transform);
            go.AddComponent<DestroySelfTimer>().Timer = 1.5f;
            return go;
        }

        /// <summary>
        /// Each frame and health bar set is a separate one-element array of the blank sprite from
        /// Sprites(). The health text sits on the portrait's root, and the name text sits on a
        /// child.
        /// </summary>
        static GameObject PortraitPrefab(GameDesignDataCard design)
        {
            GameObject go = Engine.NewPrefab("Portrait");
            var portrait = go.AddComponent<PortraitVisualizer>();
            portrait.GameDesign = design;
            portrait.AllyFrames = Sprites();
            portrait.EnemyFrames = Sprites();
            portrait.AllyMinionFrames = Sprites();
            portrait.AllyHealthbars = Sprites();
            portrait.EnemyHealthbars = Sprites();
            portrait.AllyMinionHealthbars = Sprites();
            portrait.BackgroundImage = Add<Image>("Background", go.transform);
            portrait.BackgroundImage.gameObject.AddComponent<RectTransform>();
            portrait.NameText = Add<TextMeshProUGUI>("PortraitName", go.transform);
            portrait.Healthtext = go.AddComponent<TextMeshProUGUI>();
            go.AddComponent<BattleLabel>();
            return go;
        }

        /// <summary>A card of the hand: a button that plays it (AbilityObject.ClickOnCard), its name and cost.</summary>
        static GameObject AbilityCardPrefab(GameDesignDataCard design)
        {
            GameObject go = Engine.NewPrefab("AbilityCard");
            go.AddComponent<RectTransform>();
            go.AddComponent<Animator>();
            var card = go.AddComponent<AbilityObject>();
            card.CardInteraction = go.AddComponent<AbilityObjectInteraction>();
            card.GameDesign = design;
            card.FrameSprites = Sprites();
            card.FrameSpritesSmall = Sprites();
            card.TextName = go.AddComponent<TextMeshProUGUI>();
            card.TextCost = Text("CardCost", go.transform);
            go.AddComponent<CardClick>();
            go.AddComponent<BattleLabel>();
            return go;
        }
    }

    /// <summary>The click on a card of the hand, wired as the scene's card prefab wires it: it plays the card.</summary>
    public class CardClick : MonoBehaviour, UnityEngine.EventSystems.IPointerClickHandler
    {
        /// <summary>
        /// The AbilityObject is fetched on every click, with no null check.
        /// </summary>
        public void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData) => GetComponent<AbilityObject>().ClickOnCard();
    }

    /// <summary>Host-side: names the battle's spawned objects after what they show (the engine names clones after
    /// their prefab), so typed commands can address them: "Tile 2,3", "Hero Greycoat", "Minion Thornling",
    /// "Card Strike", "Portrait Greycoat".</summary>
    public class BattleLabel : MonoBehaviour
    {
        /// <summary>
        /// The name is written only when the label is non-null and differs from the current name.
        /// </summary>
        void LateUpdate()
        {
            string label = Label();
            if (label != null && name != label) name = label;
        }

        /// <summary>
        /// Tiles, heroes, minions, cards and portraits are tried in that order, and the first one
        /// with data wins. For a tile at X=2, Y=3 this gives "Tile 2,3". null means no match, and
        /// the name is left as it is.
        /// </summary>
        string Label()
        {
            if (GetComponent<TileVisualizer>() is TileVisualizer tile && tile.Data != null)
                return $"Tile {tile.TileCoordinates.X},{tile.TileCoordinates.Y}";
            if (GetComponent<HeroVisualizer>() is HeroVisualizer hero && hero.Data != null)
            {
                // The unit's health text is renamed as well, for example "Health Greycoat", so it
                // can be addressed apart from other units' health texts.
                if (hero.Healthtext) hero.Healthtext.name = "Health " + hero.UnitId;
                return "Hero " + hero.UnitId;
            }

            if (GetComponent<MinionVisualizer>() is MinionVisualizer minion && minion.Data != null)
            {
                if (minion.Healthtext) minion.Healthtext.name = "Health " + minion.UnitId;
                return "Minion " + minion.UnitId;
            }

            if (GetComponent<AbilityObject>() is AbilityObject card && card.AbilityData != null)
                return "Card " + (card.AbilityData.DisplayName ?? card.AbilityData.AbilityId);
            if (GetComponent<PortraitVisualizer>() is PortraitVisualizer portrait && portrait.Character != null)
                return "Portrait " + portrait.Character.UnitId;
            return null;
        }
    }
}
