/*
 * Builds the overworld character UI as a tree of objects under one CharacterUI. BuildCharacterUI
 * first reuses or builds the dialogue box, then the tooltip and the experience bar, then hands
 * over to AddLootScreens. AddLootScreens builds the party screen first, because every looting
 * screen and the level-up panel take it and the one shared Tooltip. LootRoot gives the four
 * looting screens their common fields by name, Confirm builds their prompts, and small card
 * builders make every ability, rune and level-up button. OpenedPanel and GemRowWiring run each
 * frame: one shows a screen's panel from its Animator, the other rewires and renames the gem rows.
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
        /// <summary>
        /// Every per-hero array is HeroColumns long. The screens copy slots[0], slots[1] and
        /// slots[2] into their Character1 to Character3 fields, so HeroColumns must be at least 3.
        /// Each hero has 2 item slots, 4 rune slots and 6 ability slots.
        /// </summary>
        const int HeroColumns = 3, ItemSlots = 2, RuneSlots = 4, AbilitySlots = 6;

        /// <summary>
        /// The overworld's CharacterUI (world map, camp; battle with inBattle) with what it opens: the four looting
        /// screens, the level-up panel, the experience bar and the party screen. Call it inside the scene's build; the
        /// caller assigns QuestUI, GoldUI and EchoesUI when its scene has them. The dialogue box is the scene's own
        /// (found, else built here).
        /// Names for typed commands (only the open screen's are active):
        /// loot screens: "Hero{n}Item{m}", "Hero{n}Rune{m}", "Hero{n} {ability}" (gem), "Hero{n}Tome" (tome), "Salvage",
        /// "ConfirmSalvage"/"CancelSalvage", "ConfirmEquip"/"CancelEquip";
        /// level-up: "RuneChoice{m}", "AbilityChoice{m}", "CurrentAbility{m}", "CurrentRune{m}", "CurrentReaction", "Skip";
        /// party screen: "Party" opens it (as does the "Character Screen Toggle" action), "CloseParty", columns "Party{n}...".
        /// </summary>
        public static CharacterUI BuildCharacterUI(Transform parent, bool inBattle = false)
        {
            SessionController session = Session;
            var ui = Add<CharacterUI>("CharacterUI", parent);
            ui.SessionController = session;
            ui.InBattle = inBattle;
            // The search includes inactive objects, so a scene's hidden dialogue box is found and
            // reused. Only when the scene has none is one built under the same parent.
            ui.DialogueController = Object.FindObjectsOfType<DialogueController>(true).FirstOrDefault() ?? BuildDialogueUI(parent);
            ui.DialogueCanvas = ui.DialogueController.gameObject;

            // The tooltip and the experience bar come before AddLootScreens, which reads
            // ui.Tooltip to pass it to every screen.
            ui.Tooltip = BuildTooltip(ui.transform);
            ui.ExperienceBar = BuildExperienceBar(ui.transform);
            AddLootScreens(ui);
            return ui;
        }

        /// <summary>The shared hover tooltip: its box (hidden until a hover shows it) with the title and the text.</summary>
        static Tooltip BuildTooltip(Transform parent)
        {
            var tooltip = Add<Tooltip>("Tooltip", parent);
            tooltip.GameDesign = Session.GameDesignCard;
            tooltip.TooltipVisual = Obj("TooltipVisual", tooltip.transform, false);
            tooltip.Title = Text("TooltipTitle", tooltip.TooltipVisual.transform);
            tooltip.Description = Text("TooltipText", tooltip.TooltipVisual.transform);
            return tooltip;
        }

        /// <summary>
        /// Gives a scene's CharacterUI (with its Tooltip set) the party screen, the four looting screens and the level-up
        /// panel, as children of it. A scene that builds its own HUD calls this in place of making its CharacterScreen.
        /// </summary>
        public static void AddLootScreens(CharacterUI ui)
        {
            Transform root = ui.transform;
            // The party screen is built first because each screen built after it is handed
            // ui.CharacterScreen.
            ui.CharacterScreen = BuildCharacterScreen(root, ui.Tooltip);
            ui.ItemLootingUI = BuildItemLooting(root, ui.CharacterScreen, ui.Tooltip);
            ui.GemLootingUI = BuildGemLooting(root, ui.CharacterScreen, ui.Tooltip);
            ui.RuneLootingUI = BuildRuneLooting(root, ui.CharacterScreen, ui.Tooltip);
            ui.TomeLootingUI = BuildTomeLooting(root, ui.CharacterScreen, ui.Tooltip);
            ui.LevelingUI = BuildLevelingUI(root, ui.CharacterScreen, ui.Tooltip);
        }

        /// <summary>The experience bar: "Level", "Experience" and the "+N XP" popup. A rise of the party level opens the level-up.</summary>
        public static ExperienceBar BuildExperienceBar(Transform parent)
        {
            var bar = Add<ExperienceBar>("ExperienceBar", parent);
            bar.gameObject.AddComponent<Image>();
            bar.SessionController = Session;
            bar.Animator = bar.gameObject.AddComponent<Animator>();
            // The fill, level and experience texts live under ExperienceBarObject. The popup and
            // the hover box are built inactive, so both start out of view.
            bar.ExperienceBarObject = Obj("ExperienceBarObject", bar.transform);
            bar.ExperienceBarImage = Add<Image>("ExperienceFill", bar.ExperienceBarObject.transform);
            bar.LevelText = Text("Level", bar.ExperienceBarObject.transform);
            bar.ExperienceText = Text("Experience", bar.ExperienceBarObject.transform);
            bar.PopupObject = Obj("ExperiencePopup", bar.transform, false);
            bar.PopupText = Text("ExperiencePopupText", bar.PopupObject.transform);
            bar.HoverObject = Obj("ExperienceHover", bar.transform, false);
            bar.HoverText = Text("ExperienceHoverText", bar.HoverObject.transform);
            return bar;
        }

        // ---- looting screens ----

        /// <summary>A looting screen's root (the component, its Animator and AudioSource) and its panel, which the
        /// "IsOpened" animation shows and hides. The panel is built active, as in the scene, so its objects wake with the
        /// scene; the animation hides it on the first frame.</summary>
        static T LootRoot<T>(string name, Transform parent, CharacterScreen characterScreen, Tooltip tooltip, string helpCard,
            out Transform panel) where T : Component
        {
            GameObject root = Obj(name, parent);
            // OpenedPanel reads the "IsOpened" flag from this Animator. The screen component
            // itself sits on the same root object.
            root.AddComponent<Animator>();
            root.AddComponent<AudioSource>();
            var screen = root.AddComponent<T>();
            panel = Obj(name + "Panel", root.transform).transform;
            // The panel is a child of the root, so hiding it leaves the screen component running
            // on the root.
            root.AddComponent<OpenedPanel>().Panel = panel.gameObject;
            // The four looting screens share these fields by name (they have no common base class).
            GameObject[] heroes = HeroPanels(panel, out Image[] portraits);
            // The field names are plain strings, so the compiler does not check them against T.
            // Each one must match a field that all four screen types declare under that exact
            // name.
            var shared = new (string field, object value)[]
            {
                ("SessionController", Session), ("CharacterScreen", characterScreen), ("Tooltip", tooltip),
                ("UIShake", panel.gameObject.AddComponent<UIShake>()),
                ("NameText", Text("LootName", panel)), ("RarityText", Text("LootRarity", panel)),
                ("EffectText", Text("LootEffect", panel)), ("FlavorText", Text("LootFlavor", panel)),
                ("DescriptionText", Text("LootHelp", panel)), ("DescriptionLocalisationCard", Loc(helpCard)),
                ("CharacterPanels", heroes), ("Portraits", portraits),
            };
            // Writes each value into the same-named field of the screen. CharacterPanels must be
            // assigned before the callers read ui.CharacterPanels.
            foreach (var (field, value) in shared) Engine.Assign(screen, field, value);
            return screen;
        }

        /// <summary>The confirmation prompt with its yes and no buttons, which the pad's Submit and Cancel
        /// press (the pad is on the UI map while it shows).</summary>
        static GameObject Confirm(string name, Transform parent, out TextMeshProUGUI text, string yes, UnityEngine.Events.UnityAction onYes, string no, UnityEngine.Events.UnityAction onNo)
        {
            // The prompt is built inactive, and its text child is returned through the out
            // parameter. The yes and no buttons are named for typed commands (for example
            // "ConfirmSalvage") but labelled "Yes" and "No". They go into the pad component's
            // submit and cancel fields.
            GameObject panel = Obj(name, parent, false);
            text = Text(name + "Text", panel.transform);
            panel.AddComponent<UiActiveCheckComponent>();
            var pad = panel.AddComponent<ConformationPopupControllerComponent>();
            Engine.Assign(pad, "submitButton", Button(yes, panel.transform, "Yes", onYes));
            Engine.Assign(pad, "cancelButton", Button(no, panel.transform, "No", onNo));
            return panel;
        }

        /// <summary>
        /// The names are 1-based so they match the typed command names. For example, i = 0 gives
        /// "Hero1Panel" holding "Hero1Portrait".
        /// </summary>
        static GameObject[] HeroPanels(Transform panel, out Image[] portraits)
        {
            var panels = new GameObject[HeroColumns];
            portraits = new Image[HeroColumns];
            for (int i = 0; i < HeroColumns; i++)
            {
                panels[i] = Obj($"Hero{i + 1}Panel", panel);
                portraits[i] = Add<Image>($"Hero{i + 1}Portrait", panels[i].transform);
            }
            return panels;
        }

        /// <summary>
        /// Adds a FirstSelectedUIComponent on a new child object named as given.
        /// </summary>
        static FirstSelectedUIComponent FirstSelected(Transform parent, string name) => Add<FirstSelectedUIComponent>(name, parent);

        static LocalisationDataCard Loc(string name) => Content.Get<LocalisationDataCard>(name);

        /// <summary>
        /// Runs LootRoot first, because the slots are parented under ui.CharacterPanels, which
        /// LootRoot assigns.
        /// </summary>
        static ItemLootingUI BuildItemLooting(Transform parent, CharacterScreen screen, Tooltip tooltip)
        {
            var ui = LootRoot<ItemLootingUI>("ItemLooting", parent, screen, tooltip, "LootItemHelp", out Transform panel);
            var slots = new AbilityItemLootingUIObject[HeroColumns][];
            for (int h = 0; h < HeroColumns; h++)
            {
                slots[h] = new AbilityItemLootingUIObject[ItemSlots];
                for (int s = 0; s < ItemSlots; s++)
                {
                    // The slot name follows the hero and slot, so h = 1 and s = 0 give
                    // "Hero2Item1". The button's text component on the same object becomes the
                    // slot's Name, and its click is bound further down, once the slot is set up.
                    Button button = Button($"Hero{h + 1}Item{s + 1}", ui.CharacterPanels[h].transform, "", null);
                    var slot = button.gameObject.AddComponent<AbilityItemLootingUIObject>();
                    slot.GameDesign = Session.GameDesignCard;
                    slot.ItemLootingUI = ui;
                    slot.Name = button.GetComponent<TextMeshProUGUI>();
                    slot.VisualObject = Obj("ItemVisual", button.transform);
                    slot.EmptySlotObject = Obj("EmptySlot", button.transform);
                    // The fixed "(empty slot)" label lives under EmptySlotObject, separate from
                    // VisualObject, which holds the item's icon, frame and texts.
                    Text("Empty", slot.EmptySlotObject.transform, "(empty slot)");
                    slot.Description = Text("ItemDescription", slot.VisualObject.transform);
                    slot.RarityText = Text("ItemRarity", slot.VisualObject.transform);
                    slot.DescriptionLocalisationCard = Loc("LootItemHelp");
                    // Set up while the screen is still hidden (before its Awake), so its art is made here.
                    slot.DescriptionText = Text("ItemHelp", Obj("ItemHelpBox", button.transform, false).transform);
                    slot.Icon = Add<Image>("ItemIcon", slot.VisualObject.transform);
                    slot.CardFrame = Add<Image>("ItemFrame", slot.VisualObject.transform);
                    button.onClick.AddListener(slot.SelectAbility);
                    slots[h][s] = slot;
                }
            }
            ui.Character1ItemUIObjects = slots[0];
            ui.Character2ItemUIObjects = slots[1];
            ui.Character3ItemUIObjects = slots[2];
            // The salvage button's text and its GameObject are the same object, kept in two
            // fields.
            ui.SalvageButtonText = Button("Salvage", panel, "", ui.OpenSellConfirmation).GetComponent<TextMeshProUGUI>();
            ui.SellButton = ui.SalvageButtonText.gameObject;
            ui.BackToVendorButton = Button("BackToVendor", panel, "Back", ui.BackToVendor).gameObject;
            ui.GoldTextVendor = Text("VendorGold", panel);
            // Confirm writes the prompt text straight into ui.SellText through out. The equip
            // prompt below does the same for ui.AssignText.
            ui.SellConfirmPanel = Confirm("SalvagePrompt", panel, out ui.SellText, "ConfirmSalvage", ui.ConfirmSell, "CancelSalvage", ui.CancelSell);
            ui.AssignConfirmPanel = Confirm("EquipPrompt", panel, out ui.AssignText, "ConfirmEquip", ui.ConfirmAssign, "CancelEquip", ui.CancelAssign);
            ui.firstSelected = FirstSelected(panel, "ItemFirstSelected");
            return ui;
        }

        static GemLootingUI BuildGemLooting(Transform parent, CharacterScreen screen, Tooltip tooltip)
        {
            var ui = LootRoot<GemLootingUI>("GemLooting", parent, screen, tooltip, "LootGemHelp", out Transform panel);
            // The gem content starts inactive. Each hero's ability parent "Hero{n}Abilities" is
            // made in the same order as CharacterPanels, so index n-1 is hero n. GemRowWiring
            // relies on that name.
            ui.GemLootingUIObject = Obj("GemLootingContent", panel, false);
            ui.UnlockedRecipeText = Text("RecipeUnlocked", panel, "New recipe unlocked!");
            ui.CharacterAbilityParents = ui.CharacterPanels.Select((p, i) => Obj($"Hero{i + 1}Abilities", p.transform).transform).ToArray();

            // The prefab of one ability row, instantiated per ability; a label names each after its hero and ability.
            GameObject prefab = Obj("AbilityGemPrefab", Obj("GemPrefabs", panel.parent, false).transform);
            var row = prefab.AddComponent<AbilityGemUIObject>();
            row.GameDesign = Session.GameDesignCard;
            row.button = prefab.AddComponent<Button>();
            row.Name = prefab.AddComponent<TextMeshProUGUI>();
            row.GemImage = Add<Image>("GemSocket", prefab.transform);
            row.Highlight = Obj("Highlight", prefab.transform);
            row.Frame = Add<Image>("Frame", prefab.transform);
            row.Background = Add<Image>("Background", prefab.transform);
            // One frame sprite and one background sprite per hero column, each a new empty Sprite.
            row.Frames = new Sprite[HeroColumns].Select(_ => new Sprite()).ToArray();
            row.Backgrounds = new Sprite[HeroColumns].Select(_ => new Sprite()).ToArray();
            row.GemSlotEmptyImage = new Sprite();
            // GemRowWiring finds this label by the exact name "GemFit". Renaming it leaves Find
            // with nothing to return.
            Text("GemFit", prefab.transform);
            // The wiring component is copied into every instantiated row along with the prefab.
            prefab.AddComponent<GemRowWiring>();
            ui.AbilityGemUIObjectPrefab = prefab;

            // The upgrade tooltip's canvas is a Canvas added on the gem panel itself. Its before
            // and after cards share the screen's tooltip.
            var upgrade = Add<CardUpgradeTooltip>("CardUpgradeTooltip", panel);
            upgrade.parentCanvas = panel.gameObject.AddComponent<Canvas>();
            upgrade.CardUpgradeVisual = Obj("CardUpgradeVisual", upgrade.transform, false);
            upgrade.AbilityBefore = AbilityCard("AbilityBefore", upgrade.CardUpgradeVisual.transform, tooltip);
            upgrade.AbilityAfter = AbilityCard("AbilityAfter", upgrade.CardUpgradeVisual.transform, tooltip);
            ui.CardUpgradeTooltip = upgrade;

            // Unlike the other screens, the gem salvage control is a text with a Button added to
            // the same object, and SellButton holds the Button rather than a GameObject.
            ui.SalvageButtonText = Text("Salvage", panel);
            ui.SellButton = ui.SalvageButtonText.gameObject.AddComponent<Button>();
            ui.SellButton.onClick.AddListener(ui.OpenSellGemConfirmation);
            ui.BackToVendorButton = Button("BackToVendor", panel, "Back", ui.BackToVendor);
            // The back-to-vendor button starts inactive on this screen only.
            ui.BackToVendorButton.gameObject.SetActive(false);
            ui.GoldTextVendor = Text("VendorGold", panel);
            ui.GemSellConfirmPanel = Confirm("SalvagePrompt", panel, out _, "ConfirmSalvage", ui.ConfirmSellGem, "CancelSalvage", ui.CancelSellGem);
            // The gem screen writes both prompts into one text, which stays in view.
            ui.GemAssignText = Text("GemPromptText", panel);
            ui.GemAssignConfirmPanel = Confirm("EquipPrompt", panel, out _, "ConfirmEquip", ui.ConfirmGemAssign, "CancelEquip", ui.CancelGemAssign);
            // GemSellText and GemAssignText are the same text object, a direct child of the panel
            // rather than of either prompt. The text discarded from each Confirm call is unused.
            ui.GemSellText = ui.GemAssignText;
            ui.firstSelected = FirstSelected(panel, "GemFirstSelected");
            return ui;
        }

        static RuneLootingUI BuildRuneLooting(Transform parent, CharacterScreen screen, Tooltip tooltip)
        {
            var ui = LootRoot<RuneLootingUI>("RuneLooting", parent, screen, tooltip, "LootRuneHelp", out Transform panel);
            ui.GoldValueText = Text("LootValue", panel);
            ui.UnlockedRecipeText = Text("RecipeUnlocked", panel, "New recipe unlocked!");
            var slots = new RuneLootUIObject[HeroColumns][];
            for (int h = 0; h < HeroColumns; h++)
            {
                slots[h] = new RuneLootUIObject[RuneSlots];
                for (int s = 0; s < RuneSlots; s++)
                {
                    // For example, h = 2 and s = 3 give "Hero3Rune4". Each slot keeps its own
                    // button, and its click calls that slot's Select.
                    Button button = Button($"Hero{h + 1}Rune{s + 1}", ui.CharacterPanels[h].transform, "", null);
                    var slot = button.gameObject.AddComponent<RuneLootUIObject>();
                    slot.RuneLootingUI = ui;
                    slot.button = button;
                    slot.Name = button.GetComponent<TextMeshProUGUI>();
                    slot.Effect = Text("RuneEffect", button.transform);
                    slot.Image = Add<Image>("RuneIcon", button.transform);
                    // The "Locked" overlay starts inactive, with its fixed label inside it.
                    slot.LockedObject = Obj("Locked", button.transform, false);
                    Text("LockedLabel", slot.LockedObject.transform, "Locked");
                    button.onClick.AddListener(slot.Select);
                    slots[h][s] = slot;
                }
            }
            ui.Character1RuneUIObjects = slots[0];
            ui.Character2RuneUIObjects = slots[1];
            ui.Character3RuneUIObjects = slots[2];
            var replace = Add<ReplaceLootTooltip>("ReplaceLootTooltip", panel);
            replace.runeLootingUI = ui;
            replace.parentCanvas = panel.gameObject.AddComponent<Canvas>();
            replace.TooltipVisual = Obj("ReplaceTooltipVisual", replace.transform, false);
            ui.ReplaceLootTooltip = replace;
            // The replace tooltip is referenced both by the rune screen and by the shared Tooltip.
            // Its canvas is a Canvas added on the rune panel, separate from the gem panel's.
            tooltip.ReplaceLootTooltip = replace;
            ui.SellButton = Button("Salvage", panel, "", ui.OpenSellConfirmation);
            ui.SalvageButtonText = ui.SellButton.GetComponent<TextMeshProUGUI>();
            ui.BackToVendorButton = Button("BackToVendor", panel, "Back", ui.BackToVendor).gameObject;
            ui.GoldTextVendor = Text("VendorGold", panel);
            ui.SellConfirmPanel = Confirm("SalvagePrompt", panel, out ui.SellText, "ConfirmSalvage", ui.ConfirmSell, "CancelSalvage", ui.CancelSell);
            ui.AssignConfirmPanel = Confirm("EquipPrompt", panel, out ui.AssignText, "ConfirmEquip", ui.ConfirmAssign, "CancelEquip", ui.CancelAssign);
            ui.firstSelected = FirstSelected(panel, "RuneFirstSelected");
            return ui;
        }

        /// <summary>
        /// The order is fixed and shared: in the tome texts and the level-up Before, Gain and Up
        /// arrays, index k is the same stat in each. The party columns reuse the same spellings for
        /// their named fields.
        /// </summary>
        static readonly string[] StatNames = { "MaxHealth", "Attack", "Defense", "Speed", "Move", "CriticalChance", "CriticalDamageBonus", "Dodge" };

        static TomeLootingUI BuildTomeLooting(Transform parent, CharacterScreen screen, Tooltip tooltip)
        {
            var ui = LootRoot<TomeLootingUI>("TomeLooting", parent, screen, tooltip, "LootTomeHelp", out Transform panel);
            var stats = new TextMeshProUGUI[HeroColumns][];
            for (int h = 0; h < HeroColumns; h++)
            {
                // hero is the per-iteration copy for the click lambda. The Select just below can
                // use h directly, because ToArray runs it at once inside this iteration.
                int hero = h;
                Button($"Hero{h + 1}Tome", ui.CharacterPanels[h].transform, "Use on this hero", () => ui.SelectHero(hero));
                stats[h] = StatNames.Select(s => Text($"Hero{h + 1}{s}", ui.CharacterPanels[h].transform)).ToArray();
            }
            // The three stat text arrays are in StatNames order, for example Hero2's entry 1 is
            // "Hero2Attack".
            ui.AttributeValueTextsFirst = stats[0];
            ui.AttributeValueTextsSecond = stats[1];
            ui.AttributeValueTextsThird = stats[2];
            ui.PopupObject = Obj("TomePopup", panel, false);
            ui.PopupText = Text("TomePopupText", ui.PopupObject.transform);
            // Here SellButton holds the GameObject, and SalvageButtonText is the text component on
            // that same object.
            ui.SellButton = Button("Salvage", panel, "", ui.OpenSellConfirmation).gameObject;
            ui.SalvageButtonText = ui.SellButton.GetComponent<TextMeshProUGUI>();
            ui.BackToVendorButton = Button("BackToVendor", panel, "Back", ui.BackToVendor).gameObject;
            ui.GoldTextVendor = Text("VendorGold", panel);
            ui.SellConfirmPanel = Confirm("SalvagePrompt", panel, out ui.SellText, "ConfirmSalvage", ui.ConfirmSell, "CancelSalvage", ui.CancelSell);
            ui.AssignConfirmPanel = Confirm("EquipPrompt", panel, out ui.AssignText, "ConfirmEquip", ui.ConfirmAssign, "CancelEquip", ui.CancelAssign);
            return ui;
        }

        // ---- level-up ----

        /// <summary>The level-up panel (starts hidden; the experience bar opens it): "LevelTitle", each stat's
        /// "{Stat}Before"/"{Stat}Gain", the three choices, the hero's current abilities/runes/reaction for replacing, "Skip".</summary>
        public static LevelingUI BuildLevelingUI(Transform parent, CharacterScreen screen, Tooltip tooltip)
        {
            SessionController session = Session;
            // The root is built inactive. The three localisation cards are fetched by name through
            // Loc.
            GameObject root = Obj("LevelingUI", parent, false);
            root.AddComponent<AudioSource>();
            var ui = root.AddComponent<LevelingUI>();
            ui.SessionController = session;
            ui.CharacterScreen = screen;
            ui.Tooltip = tooltip;
            ui.ChooseRune = Loc("LevelChooseRune");
            ui.ChooseReaction = Loc("LevelChooseReaction");
            ui.ChooseAbility = Loc("LevelChooseAbility");
            ui.VisualObject = Obj("LevelUpPanel", root.transform);
            Transform panel = ui.VisualObject.transform;
            ui.UIShake = panel.gameObject.AddComponent<UIShake>();
            ui.Portrait = Add<Image>("LevelPortrait", panel);
            ui.TitleText = Text("LevelTitle", panel);
            ui.MessageText = Text("LevelMessage", panel);
            ui.MessageText2 = Text("LevelMessage2", panel);
            ui.ReplaceText = Text("ReplaceText", panel);
            // These three collections run parallel to StatNames. Index 1, for example, gives
            // "AttackBefore", "AttackGain" and the inactive "AttackUp" icon.
            ui.AttributeOriginalValueTexts = StatNames.Select(s => Text(s + "Before", panel)).ToArray();
            ui.AttributeNewValueTexts = StatNames.Select(s => Text(s + "Gain", panel)).ToArray();
            ui.IncreaseIcons = StatNames.Select(s => Obj(s + "Up", panel, false)).ToList();
            ui.SkipButtonObject = Button("Skip", panel, "Skip", ui.CloseReplacementScreen);

            ui.AbilitiesPanel = Obj("AbilityChoices", panel);
            // The choice count comes from OverworldAPI.LevelUpChoiceCount, with 1-based names. The
            // factory a => a.SelectAbility binds each click to the card just built. Rune choices
            // are built with choice set to true, which gives them the same binding.
            ui.AbilityUIObjects = Enumerable.Range(1, UntamedTactics.Overworld.Domain.OverworldAPI.LevelUpChoiceCount).Select(i => LevelAbility($"AbilityChoice{i}", ui.AbilitiesPanel.transform, ui, a => a.SelectAbility)).ToArray();
            ui.RunesPanel = Obj("RuneChoices", panel);
            ui.RuneUIObjects = Enumerable.Range(1, UntamedTactics.Overworld.Domain.OverworldAPI.LevelUpChoiceCount).Select(i => LevelRune($"RuneChoice{i}", ui.RunesPanel.transform, ui, true)).ToArray();

            ui.AbilitiesDisplayObject = Obj("CurrentAbilities", panel);
            // i is the lambda's own parameter, so each listener keeps its index. The names are
            // 1-based while the indices are 0-based, so "CurrentAbility1" calls ReplaceAbility(0).
            ui.Abilities = Enumerable.Range(0, AbilitySlots).Select(i =>
            {
                AbilityObjectUI card = AbilityCard($"CurrentAbility{i + 1}", ui.AbilitiesDisplayObject.transform, tooltip);
                card.button.onClick.AddListener(() => ui.ReplaceAbility(i));
                return card;
            }).ToArray();
            ui.RuneDisplayObject = Obj("CurrentRunes", panel);
            ui.Runes = Enumerable.Range(0, RuneSlots).Select(i =>
            {
                RuneObjectUI rune = RuneCard($"CurrentRune{i + 1}", ui.RuneDisplayObject.transform, tooltip);
                rune.button.onClick.AddListener(() => ui.ReplaceRune(i));
                return rune;
            }).ToArray();
            ui.ReactionDisplayObject = Obj("CurrentReactionPanel", panel);
            // The factory ignores its card and binds ui.ReplaceReaction. The button is then made
            // non-interactable, so the listener is in place but the reaction starts unclickable.
            ui.Reaction = LevelAbility("CurrentReaction", ui.ReactionDisplayObject.transform, ui, _ => ui.ReplaceReaction);
            ui.Reaction.button.interactable = false;

            ui.AbilityReplacementUI = Obj("AbilityReplacement", panel);
            ui.RuneReplacementUI = Obj("RuneReplacement", panel);
            ui.ReactionReplacementUI = Obj("ReactionReplacement", panel);
            ui.RuneReplaceHighlight = Obj("RuneReplaceHighlight", panel);
            // The previews get no click: a null factory for the ability and choice false for the
            // rune.
            ui.AbilityPreview = LevelAbility("AbilityPreview", panel, ui, null);
            ui.RunePreview = LevelRune("RunePreview", panel, ui, false);

            // The heroes' models, which the panel shows playing their attack: each holds its skeleton.
            var pool = session.ContentPool;
            // Union visits each hero once even when it is in both the default and the locked pool.
            // A hero without a UI model gets a blank prefab named after it. A SkeletonGraphic is
            // added to the model's root only if none exists anywhere in it, inactive children
            // included. Both changes write to the content cards.
            foreach (HeroDataCard hero in pool.DefaultHeroPool.Union(pool.LockedHeroPool))
            {
                if (hero.UIVisualPrefab == null) hero.UIVisualPrefab = Engine.NewPrefab(hero.Name + "Model");
                if (hero.UIVisualPrefab.GetComponentInChildren<Spine.Unity.SkeletonGraphic>(true) == null) hero.UIVisualPrefab.AddComponent<Spine.Unity.SkeletonGraphic>();
            }

            ui.firstSelectedAbility = FirstSelected(panel, "FirstSelectedAbility");
            ui.firstSelectedCurrentAbilities = FirstSelected(panel, "FirstSelectedCurrentAbilities");
            ui.firstSelectedRune = FirstSelected(panel, "FirstSelectedRune");
            ui.firstSelectedCurrentRunes = FirstSelected(panel, "FirstSelectedCurrentRunes");
            return ui;
        }

        /// <summary>
        /// The factory receives the card it is wiring, so a listener can call a method on that very
        /// card. A null factory leaves the button with no listener.
        /// </summary>
        static AbilityUILevelup LevelAbility(string name, Transform parent, LevelingUI ui, System.Func<AbilityUILevelup, UnityEngine.Events.UnityAction> onClick)
        {
            Button button = Button(name, parent, "", null);
            var card = button.gameObject.AddComponent<AbilityUILevelup>();
            card.GameDesign = Session.GameDesignCard;
            card.LevelingUI = ui;
            card.button = button;
            card.Name = button.GetComponent<TextMeshProUGUI>();
            card.Description = Text(name + "Description", button.transform);
            card.Cost = Text(name + "Cost", button.transform);
            card.Icon = Add<Image>("Icon", button.transform);
            card.PowerCostObject = Obj("PowerCost", button.transform);
            if (onClick != null) button.onClick.AddListener(onClick(card));
            return card;
        }

        /// <summary>
        /// choice decides whether a click selects the card. With false, the button gets no
        /// listener.
        /// </summary>
        static RuneUILevelUp LevelRune(string name, Transform parent, LevelingUI ui, bool choice)
        {
            Button button = Button(name, parent, "", null);
            var card = button.gameObject.AddComponent<RuneUILevelUp>();
            card.GameDesign = Session.GameDesignCard;
            card.LevelingUI = ui;
            card.button = button;
            card.Name = button.GetComponent<TextMeshProUGUI>();
            card.Description = Text(name + "Description", button.transform);
            card.Image = Add<Image>("Icon", button.transform);
            card.GlowObject = Obj("Glow", button.transform, false);
            card.VisualObject = Obj("Visual", button.transform);
            if (choice) button.onClick.AddListener(card.SelectAbility);
            return card;
        }

        /// <summary>
        /// Used by the party columns, the level-up panel and the upgrade tooltip. It adds no click
        /// itself, and callers that need one attach it to card.button.
        /// </summary>
        static AbilityObjectUI AbilityCard(string name, Transform parent, Tooltip tooltip)
        {
            Button button = Button(name, parent, "", null);
            var card = button.gameObject.AddComponent<AbilityObjectUI>();
            card.GameDesign = Session.GameDesignCard;
            card.button = button;
            card.Tooltip = tooltip;
            card.Name = button.GetComponent<TextMeshProUGUI>();
            card.Description = Text(name + "Description", button.transform);
            card.TextCost = Text(name + "Cost", button.transform);
            card.Icon = Add<Image>("Icon", button.transform);
            card.IconGem = Add<Image>("Gem", button.transform);
            return card;
        }

        /// <summary>
        /// Like AbilityCard, but for a rune. It takes the session instead of the game design and
        /// adds no click.
        /// </summary>
        static RuneObjectUI RuneCard(string name, Transform parent, Tooltip tooltip)
        {
            Button button = Button(name, parent, "", null);
            var rune = button.gameObject.AddComponent<RuneObjectUI>();
            rune.SessionController = Session;
            rune.button = button;
            rune.Tooltip = tooltip;
            rune.Name = button.GetComponent<TextMeshProUGUI>();
            rune.Image = Add<Image>("Icon", button.transform);
            return rune;
        }

        // ---- party screen ----

        /// <summary>The party screen: the portrait panel with the "Party" button, and the screen ("PartyScreen") with one
        /// column per hero: "Party{n}Name", "Party{n}Class", the stats "Party{n}{Stat}", "Party{n}Ability{m}", "Party{n}Rune{m}",
        /// "Party{n}Item{m}", "Party{n}Reaction", "Party{n}Parley" (toggles the parley cards).</summary>
        public static CharacterScreen BuildCharacterScreen(Transform parent, Tooltip tooltip)
        {
            SessionController session = Session;
            var screen = Add<CharacterScreen>("CharacterScreen", parent);
            screen.SessionController = session;
            screen.Tooltip = tooltip;
            screen.firstSelected = FirstSelected(screen.transform, "PartyFirstSelected");
            screen.PortraitPanel = Obj("PartyPortraits", screen.transform);
            // "Party" toggles the screen and "CloseParty" closes it. Both are plain buttons whose
            // references are not kept.
            Button("Party", screen.PortraitPanel.transform, "Party", screen.ToggleCharacterScreen);
            screen.PortraitObjects = new GameObject[HeroColumns];
            screen.Portraits = new Image[HeroColumns];
            for (int i = 0; i < HeroColumns; i++)
            {
                // The portrait slots start inactive, each with its Image on the slot object
                // itself.
                screen.PortraitObjects[i] = Obj($"PartyPortrait{i + 1}", screen.PortraitPanel.transform, false);
                screen.Portraits[i] = screen.PortraitObjects[i].AddComponent<Image>();
            }
            screen.CharacterScreenObject = Obj("PartyScreen", screen.transform);
            Button("CloseParty", screen.CharacterScreenObject.transform, "Close", screen.CloseCharacterScreen);
            // Range(1, HeroColumns) gives the prefixes "Party1" to "Party3", so
            // CharacterDetails[0] is hero 1.
            screen.CharacterDetails = Enumerable.Range(1, HeroColumns).Select(i => HeroColumn($"Party{i}", screen.CharacterScreenObject.transform, tooltip, screen)).ToArray();
            return screen;
        }

        static CharacterDetails HeroColumn(string prefix, Transform parent, Tooltip tooltip, CharacterScreen screen)
        {
            GameObject column = Obj(prefix + "Column", parent);
            var details = column.AddComponent<CharacterDetails>();
            details.SessionController = Session;
            details.Tooltip = tooltip;
            details.CharacterName = Text(prefix + "Name", column.transform);
            details.Class = Text(prefix + "Class", column.transform);
            // Each stat text's name uses its StatNames spelling rather than the field name, for
            // example HealthText is "{prefix}MaxHealth" and CriticalHitText is
            // "{prefix}CriticalChance". The typed names therefore match the tome and level-up
            // screens.
            details.HealthText = Text(prefix + "MaxHealth", column.transform);
            details.AttackText = Text(prefix + "Attack", column.transform);
            details.DefenseText = Text(prefix + "Defense", column.transform);
            details.SpeedText = Text(prefix + "Speed", column.transform);
            details.MoveText = Text(prefix + "Move", column.transform);
            details.CriticalHitText = Text(prefix + "CriticalChance", column.transform);
            details.CriticalDamageText = Text(prefix + "CriticalDamageBonus", column.transform);
            details.DodgeText = Text(prefix + "Dodge", column.transform);
            details.CharacterImage = Add<Image>(prefix + "Portrait", column.transform);
            details.Abilities = Enumerable.Range(1, AbilitySlots).Select(i => AbilityCard($"{prefix}Ability{i}", column.transform, tooltip)).ToArray();
            details.Runes = Enumerable.Range(1, RuneSlots).Select(i => RuneCard($"{prefix}Rune{i}", column.transform, tooltip)).ToArray();
            details.AbilitiesItems = Enumerable.Range(1, ItemSlots).Select(i => AbilityCard($"{prefix}Item{i}", column.transform, tooltip)).ToArray();
            // The reaction is a one-element array built like any other ability card.
            details.Reaction = new[] { AbilityCard(prefix + "Reaction", column.transform, tooltip) };
            // The open parley cards put the pad on the UI map and keep the party screen's Cancel from closing it;
            // Cancel closes the cards instead.
            details.ParleyPanel = Obj(prefix + "ParleyCards", column.transform, false);
            details.ParleyPanel.AddComponent<UiActiveCheckComponent>();
            // The close trigger is handed the party screen this column belongs to.
            details.ParleyPanel.AddComponent<CloseParleyScreenTrigger>().characterScreen = screen;
            details.Parleybutton = Button(prefix + "Parley", column.transform, "Parley cards", details.ToggleParleyPanel);
            // Each column gets four parley cards, a fixed count that no constant controls, named
            // "{prefix}ParleyCard1" to "{prefix}ParleyCard4".
            details.ParleyCardObjects = Enumerable.Range(1, 4).Select(i =>
            {
                var card = Add<ParleyCardObject>($"{prefix}ParleyCard{i}", details.ParleyPanel.transform);
                card.Name = card.gameObject.AddComponent<TextMeshProUGUI>();
                card.Description = Text($"{prefix}ParleyCard{i}Text", card.transform);
                return card;
            }).ToArray();
            return details;
        }
    }

    /// <summary>Host-side stand-in for a looting screen's open/close animation: the panel is in view while the
    /// Animator's "IsOpened" is set.</summary>
    public class OpenedPanel : MonoBehaviour
    {
        public GameObject Panel;
        Animator animator;

        /// <summary>
        /// The Animator is looked up lazily and again each frame while it is missing. Without one,
        /// the panel counts as closed and is hidden. SetActive is called only when the state
        /// actually changes.
        /// </summary>
        void LateUpdate()
        {
            if (animator == null) animator = GetComponent<Animator>();
            bool open = animator != null && animator.GetBool("IsOpened");
            if (Panel != null && Panel.activeSelf != open) Panel.SetActive(open);
        }
    }

    /// <summary>An instantiated ability row of the gem screen, wired as its prefab is: the click selects it; it is
    /// named "Hero{n} {ability}" after its column and ability so typed commands can reach it, and its "GemFit" label
    /// says what the row's grey or highlighted art shows.</summary>
    public class GemRowWiring : MonoBehaviour
    {
        TextMeshProUGUI fit;

        /// <summary>
        /// The prefab template never wakes, so this Awake runs on each instance. It clears any
        /// listeners copied from the template, then binds the click to this instance's own row.
        /// </summary>
        void Awake()
        {
            Button button = GetComponent<Button>();
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(GetComponent<AbilityGemUIObject>().Select);
        }

        void LateUpdate()
        {
            var row = GetComponent<AbilityGemUIObject>();
            // The row is skipped until it has an ability and a parent, both of which its name is
            // built from.
            if (row.Ability == null || transform.parent == null) return;
            if (fit == null) fit = transform.Find("GemFit").GetComponent<TextMeshProUGUI>();
            // There are three texts. A row that cannot be gemmed is greyed out. A gemmable row
            // with no gem can take one, and one with a gem names the gem it would replace.
            fit.text = row.canBeGemmed ? (string.IsNullOrEmpty(row.Ability.Gem) ? "can take the gem" : "can take the gem (replaces " + row.Ability.Gem + ")") : "greyed out: cannot take this gem";
            // Dropping "Abilities" from the parent name gives the hero prefix, so parent
            // "Hero2Abilities" with ability "Slash" yields "Hero2 Slash". The name is written only
            // when it differs.
            string label = transform.parent.name.Replace("Abilities", "") + " " + row.Ability.DisplayName;
            if (name != label) name = label;
        }
    }
}
