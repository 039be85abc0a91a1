/*
 * Adds the battle's extra rules to the objects BuildBattle has already made. AddBattleRules is the
 * last call in BuildBattle and relies on state set up before it: the three status handlers, the
 * tooltip's parent, the first action handler's parent, the card prefab and nest.ComponentPrefabs.
 * It appends the Interact, Escape, looting, selling, reward and SelectHero handlers to the action
 * list, extends the card, tile and unit prefabs, and adds obstacle, interactable and pickup
 * prefabs. Each prefab builder makes one template and gives data cards that have no visual a
 * shared placeholder. StatusHover and BattleRulesLabel are components placed on those templates.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>The battle's rules beyond the plain fight: status icons on the units and in the details
        /// panel, the obstacle, interactable and pickup prefabs, the Interact and Escape actions, and the looting screens
        /// with their Loot*/SellLoot actions, and the reward popup that offers gold, artefacts and wisdom
        /// (LootResourceAction; "RewardContinue" takes it). Names: "Obstacle NAME", "Chest NAME", "Pickup NAME",
        /// "Card Escape", "Card Interact"; the status icons are "Status NAME".</summary>
        static void AddBattleRules(NestVisualizer nest, UTVisualizer ut, GameDesignDataCard design, CharacterUI characterUI, MenuSettings pause)
        {
            // BuildBattle's StatusIcons created these three handlers with only a design. Here each
            // one gets its container and entry prefab, with inGame left false so its entries carry
            // StatusEffectIconUI.
            foreach (var handler in new[] { ut.InformationVisualizer.StatusEffectHandler, ut.InformationVisualizer.StatusEffectHandlerSmallIconsLeft, ut.InformationVisualizer.StatusEffectHandlerSmallIconsRight })
                StatusIconParts(handler, design);

            // A single tooltip is made here and stored on characterUI. DetailPanels receives the
            // same instance, so the hover panels and the unit details share it.
            characterUI.Tooltip = BuildTooltip(characterUI.transform);
            // The screen is read before AddLootScreens runs. The lines below give ut both to this
            // screen and to whatever characterUI.CharacterScreen holds after that call, so either
            // one has the link.
            CharacterScreen battleScreen = characterUI.CharacterScreen;
            AddLootScreens(characterUI);
            characterUI.CharacterScreen.UTVisualizer = ut;
            // The check uses Unity's object truth test, so a missing or destroyed screen is
            // skipped.
            if (battleScreen) battleScreen.UTVisualizer = ut;

            // The new handlers are made as siblings of ActionHandlers[0]. BuildBattle puts
            // ActivateAbility first, so its parent is the "Actions" object. This needs a non-empty
            // list.
            Transform actions = nest.ActionHandlers[0].transform.parent;
            var interact = Handler<InteractAction>(actions);
            var escape = Handler<EscapeAction>(actions);
            // Each Loot* handler gets the looting screen of its own kind.
            var item = Handler<LootItemAction>(actions);
            item.ItemLootingUI = characterUI.ItemLootingUI;
            var gem = Handler<LootGemAction>(actions);
            gem.GemLootingUI = characterUI.GemLootingUI;
            var rune = Handler<LootRuneAction>(actions);
            rune.RuneLootingUI = characterUI.RuneLootingUI;
            var tome = Handler<LootTomeAction>(actions);
            tome.TomeLootingUI = characterUI.TomeLootingUI;
            // Selling can happen from any of the four looting screens, so SellLootAction is given
            // all of them.
            var sell = Handler<SellLootAction>(actions);
            sell.ItemLootingUI = characterUI.ItemLootingUI;
            sell.GemLootingUI = characterUI.GemLootingUI;
            sell.RuneLootingUI = characterUI.RuneLootingUI;
            sell.TomeLootingUI = characterUI.TomeLootingUI;
            var resource = Handler<LootResourceAction>(actions);
            // The reward popup is placed under characterUI's parent, the battle UI root, rather
            // than inside the character UI.
            resource.RewardUI = RewardPopup(characterUI.transform.parent, design);
            resource.RewardUI.InBattle = true;
            DebugLooting(pause, characterUI, resource.RewardUI);
            // Built for an engine that offers it; this one never does (no first-commit line says when, see README).
            var selectHero = ut.MainUI.SelectHero = Handler<SelectHero>(actions);
            selectHero.SelectHeroObject = Obj("SelectHeroHint", ut.MainUI.transform, false);
            selectHero.SelectHeroText = Text("SelectHeroText", selectHero.SelectHeroObject.transform);
            // The nine new handlers go after ActivateAbility and EndTurn in this order. The head
            // of the list stays unchanged, so the parent lookup above remains valid.
            nest.ActionHandlers.AddRange(new ActionVisualizer[] { interact, escape, item, gem, rune, tome, sell, resource, selectHero });

            ut.Camera.gameObject.AddComponent<ScreenShake>();
            // These parts are added to the hand's card template from AbilityCardPrefab, so every
            // card dealt later is built from the extended version.
            var card = ut.AbilityHandler.AbilityObjectPrefab.GetComponent<AbilityObject>();
            card.AbilityFrame = Add<Image>("CardFrame", card.transform);
            card.AbilityFrame.gameObject.AddComponent<Coffee.UIEffects.UIShiny>();
            // Set on the prefab, so a card dealt into the hand while the bottom bar is hidden has it too.
            card.AbilityIcon = Add<Image>("CardIcon", card.transform);
            card.Background = Add<Image>("CardBackground", card.transform);
            card.PowerObject = Obj("CardPower", card.transform);
            card.VisualObject = Obj("CardVisual", card.transform);
            // Only tile templates already in the list are extended. Each gets an escape indicator
            // whose marker sprite, labelled "Escape", starts hidden.
            foreach (var tile in nest.ComponentPrefabs.OfType<TileVisualizer>())
            {
                tile.EscapeIndicator = Add<EscapeTileComponent>("EscapeIndicator", tile.transform);
                tile.EscapeIndicator.escapeIndicator = Add<SpriteRenderer>("EscapeMarker", tile.EscapeIndicator.transform, false);
                Text("EscapeMarkerText", tile.EscapeIndicator.escapeIndicator.transform, "Escape");
            }
            nest.ComponentPrefabs.Add(ObstaclePrefab(design));
            nest.ComponentPrefabs.Add(InteractablePrefab(design));
            nest.ComponentPrefabs.Add(PickupPrefab(design));
            // One visual prefab is shared by all unit cards that lack one. Its ObjectVisualHandler
            // animates through the Animator on the same object. Unit cards that already have a
            // VisualPrefab keep it.
            GameObject unitVisual = Engine.NewPrefab("UnitVisual");
            unitVisual.AddComponent<ObjectVisualHandler>().CharacterAnimator = unitVisual.AddComponent<Animator>();
            foreach (var unitCard in Content.AllOf<UnitDataCard>().Where(c => c.VisualPrefab == null))
                unitCard.VisualPrefab = unitVisual;
            // Each hero and minion template gets its own "UnitStatus" handler. inGame is true
            // here, so those entries get StatusEffectIconInGame instead of the UI icon.
            foreach (var prefab in nest.ComponentPrefabs.OfType<UnitVisualizer>())
                prefab.StatusEffectHandler = StatusIconParts(Add<StatusEffectHandler>("UnitStatus", prefab.transform), design, true);
            DetailPanels(ut.InformationVisualizer, ut.TileInformationVisualizer, characterUI.Tooltip);
            AddBattleParley(nest, ut, characterUI.transform.parent);
            AddBattleSleep(nest);
            // FindObjectOfType looks up the scene's GameHost, the one BuildBattle creates first.
            // The crash screen goes under the battle UI root.
            AddCrashScreen(Object.FindObjectOfType<GameHost>(), characterUI.transform.parent, characterUI.SessionController);
        }

        /// <summary>The panels a hovered tile fills (its unit's name, health and status icons; the tile's cell, type and
        /// effect) and the unit details panel that "key Unit Details" opens over the hovered unit (its stats, coloured by
        /// its buffs and debuffs, and its status effects), and the boss bars of the bosses and elites.</summary>
        static void DetailPanels(InformationVisualizer info, TileInformationVisualizer tiles, Tooltip tooltip)
        {
            // This is the same tooltip that AddBattleRules stored on characterUI.
            info.Tooltip = tooltip;
            info.HoverVisualObject = Obj("UnitHover", info.transform);
            info.CharacterName = Text("HoverName", info.HoverVisualObject.transform);
            info.CharacterClass = Text("HoverClass", info.HoverVisualObject.transform);
            info.Healthtext = Text("HoverHealth", info.HoverVisualObject.transform);
            // Built shown, so that their parts wake; InformationVisualizer.Start hides both.
            info.VisualExpand = Obj("UnitDetails", info.transform);
            Transform details = info.VisualExpand.transform;
            // Each pair holds the field name Engine.Assign fills and a suffix for the text object.
            // For example, ("AttackText", "Attack") makes "DetailsAttack" under UnitDetails and
            // assigns it to AttackText. Field names given as strings must match
            // InformationVisualizer's members.
            foreach (var (field, name) in new[] { ("CharacterNameExpand", "Name"), ("HealthtextExpand", "Health"), ("AttackText", "Attack"),
                         ("DefenseText", "Defense"), ("SpeedText", "Speed"), ("MoveText", "Move"), ("DodgeText", "Dodge") })
                Engine.Assign(info, field, Text("Details" + name, details));
            info.StatusEffectBox = Obj("DetailsStatus", details);
            // The main status handler was created under InformationVisualizer and is moved into
            // the details box here. worldPositionStays false keeps its local layout values.
            info.StatusEffectHandler.transform.SetParent(info.StatusEffectBox.transform, false);
            // An empty array is used rather than null, so code that loops over Runes finds nothing
            // to show.
            info.Runes = new RuneObjectUI[0];
            info.ReactionBoxExpand = Obj("DetailsReactionBox", details, false);
            info.Reaction = AbilityCard("DetailsReaction", info.ReactionBoxExpand.transform, tooltip);

            // Both boss bars start hidden, and each has its own name text, so two bosses or elites
            // can be shown at once.
            info.HealthbarObjectBoss = Obj("BossBar", info.transform, false);
            info.BossNameText = Text("BossName", info.HealthbarObjectBoss.transform);
            info.HealthbarObjectBoss2 = Obj("BossBar2", info.transform, false);
            info.BossNameText2 = Text("BossName2", info.HealthbarObjectBoss2.transform);

            // The cell text sits on the visualizer itself and stays visible. The type and effect
            // texts sit under TileInfo, which starts hidden.
            tiles.GridPos = Text("TileCell", tiles.transform);
            tiles.Visual = Obj("TileInfo", tiles.transform, false);
            tiles.TileTypeTitle = Text("TileTypeTitle", tiles.Visual.transform);
            tiles.TileType = Text("TileEffect", tiles.Visual.transform);
        }

        /// <summary>A status handler's entry prefab (an icon with its title) and the container the entries go in.</summary>
        static StatusEffectHandler StatusIconParts(StatusEffectHandler handler, GameDesignDataCard design, bool inGame = false)
        {
            // If the handler's object already has a RectTransform it is reused as the container;
            // otherwise one is added.
            handler.GameDesign = design;
            handler.Content = handler.gameObject.GetComponent<RectTransform>() ?? handler.gameObject.AddComponent<RectTransform>();
            GameObject entry = Engine.NewPrefab("StatusEntry");
            // The icon component type is chosen by inGame: units pass true, and the UI handlers
            // keep the default false.
            var icon = inGame ? entry.AddComponent<StatusEffectIconInGame>() : entry.AddComponent<StatusEffectIconUI>();
            icon.GameDesignData = design;
            icon.Background = Add<Image>("StatusBackground", entry.transform);
            entry.AddComponent<StatusHover>();
            icon.Icon = Add<Image>("StatusIcon", entry.transform);
            icon.Frame = Add<Image>("StatusFrame", entry.transform);
            // The title is a child of the entry itself, not of InfoObject, so it stays visible
            // while the hidden info object holds only the description.
            icon.InfoObject = Obj("StatusInfo", entry.transform, false);
            icon.InfoTitle = Text("StatusTitle", entry.transform);
            icon.InfoDescription = Text("StatusDescription", icon.InfoObject.transform);
            entry.AddComponent<BattleRulesLabel>();
            // The handler is returned so the caller can assign the configured handler in the same
            // expression, as the unit loop does.
            handler.StatusEffectItemPrefab = entry;
            return handler;
        }

        /// <summary>
        /// Builds the obstacle template. Obstacle cards with a null or empty VisualPrefabs array
        /// get a one-element array holding a shared placeholder visual.
        /// </summary>
        static NestObjectVisualizer ObstaclePrefab(GameDesignDataCard design)
        {
            GameObject go = Engine.NewPrefab("Obstacle");
            var obstacle = go.AddComponent<ObstacleVisualizer>();
            obstacle.NestName = "Obstacle";
            obstacle.GameDesign = design;
            obstacle.HealthBarUI = Obj("HealthBar", go.transform);
            obstacle.Healthtext = Text("ObstacleHealth", obstacle.HealthBarUI.transform);
            // DamagePopupPrefab builds a new popup template on every call, so the obstacle does
            // not share one with the units.
            obstacle.DamagePopupPrefab = DamagePopupPrefab();
            GameObject visual = Engine.NewPrefab("ObstacleVisual");
            visual.AddComponent<Animator>();
            visual.AddComponent<ObjectVisualHandler>();
            foreach (var card in Content.AllOf<ObstacleDataCard>().Where(c => c.VisualPrefabs == null || c.VisualPrefabs.Length == 0))
                card.VisualPrefabs = new[] { visual };
            go.AddComponent<BattleRulesLabel>();
            return obstacle;
        }

        /// <summary>
        /// Builds the chest template. It holds every interactable card, and it replaces a card's
        /// visual when that visual is missing or lacks an InteractableVisual component, so a prefab
        /// without that component is overwritten as well.
        /// </summary>
        static NestObjectVisualizer InteractablePrefab(GameDesignDataCard design)
        {
            GameObject go = Engine.NewPrefab("Interactable");
            var interactable = go.AddComponent<InteractableVisualizer>();
            interactable.NestName = "Interactable";
            interactable.GameDesign = design;
            interactable.LootChestSO = Content.AllOf<InteractableDataCard>().ToArray();
            GameObject chestVisual = Engine.NewPrefab("ChestVisual");
            chestVisual.AddComponent<Animator>();
            chestVisual.AddComponent<ObjectVisualHandler>();
            chestVisual.AddComponent<InteractableVisual>().IdVisual = "Chest";
            foreach (var card in interactable.LootChestSO.Where(c => c.VisualPrefab == null || c.VisualPrefab.GetComponent<InteractableVisual>() == null))
                card.VisualPrefab = chestVisual;
            go.AddComponent<BattleRulesLabel>();
            return interactable;
        }

        /// <summary>
        /// Builds the pickup template. Its loot preview lists rows cloned from a "LootRow" prefab,
        /// each with a text bound to the design data.
        /// </summary>
        static NestObjectVisualizer PickupPrefab(GameDesignDataCard design)
        {
            GameObject go = Engine.NewPrefab("Pickup");
            go.AddComponent<AudioSource>();
            var pickup = go.AddComponent<PickupVisualizer>();
            pickup.NestName = "Pickup";
            pickup.LootUI = Add<LootPreview>("LootPreview", go.transform);
            GameObject row = Engine.NewPrefab("LootRow");
            var rowItem = row.AddComponent<LootPreviewItem>();
            rowItem.GameDesign = design;
            rowItem.LootItemText = Text("LootRowText", row.transform);
            pickup.LootUI.LootPreviewItemPrefab = row;
            go.AddComponent<BattleRulesLabel>();
            return pickup;
        }
    }

    /// <summary>A status icon's hover, as the entry prefab's event trigger wires it: it expands to its details and shrinks back.</summary>
    public class StatusHover : MonoBehaviour, UnityEngine.EventSystems.IPointerEnterHandler, UnityEngine.EventSystems.IPointerExitHandler
    {
        /// <summary>
        /// The icon component is fetched on each event and called directly, with no null check.
        /// </summary>
        public void OnPointerEnter(UnityEngine.EventSystems.PointerEventData eventData) => GetComponent<StatusEffectIconUI>().Expand();
        public void OnPointerExit(UnityEngine.EventSystems.PointerEventData eventData) => GetComponent<StatusEffectIconUI>().Shrink();
    }

    /// <summary>Host-side: names the obstacles, chests, pickups and status entries after what they show.</summary>
    public class BattleRulesLabel : MonoBehaviour
    {
        /// <summary>
        /// The checks run in a fixed order, and only the first component with data assigned sets
        /// the label. An object with no data keeps its current name.
        /// </summary>
        void LateUpdate()
        {
            string label = null;
            // The obstacle key is "ObstacleId", while the chest key below is lowercase
            // "interactableid". Each is passed to Value<string> exactly as written.
            if (GetComponent<ObstacleVisualizer>() is ObstacleVisualizer o && o.Data != null) label = "Obstacle " + o.Value<string>("ObstacleId");
            else if (GetComponent<InteractableVisualizer>() is InteractableVisualizer i && i.Data != null) label = "Chest " + i.Value<string>("interactableid");
            else if (GetComponent<PickupVisualizer>() is PickupVisualizer p && p.Data != null) label = "Pickup " + (p.Loot?.FirstOrDefault()?.Name ?? "");
            else if (GetComponent<StatusEffectIconUI>() is StatusEffectIconUI s && s.StatsEffectData != null)
                label = "Status " + s.StatsEffectData.Name + (GetComponentInParent<UnitVisualizer>() is UnitVisualizer u && u.Data != null ? " " + u.UnitId : "");
            // The name is compared first, so an unchanged label is not written again on every
            // frame.
            if (label != null && name != label) name = label;
        }
    }
}
