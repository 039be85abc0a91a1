/*
 * Drives the battle screen's information panels: a hover panel for the unit, obstacle or
 * interactable under the cursor, an expanded details panel toggled by the "Unit Details" input
 * action, a bottom-left portrait for the acting character, up to two boss health bars, icon rows
 * for power, move and reactions, and a parley meter. The hover methods record the hovered object
 * in currentHoverTarget and the lastShown fields. ToggleDetails compares currentHoverTarget with
 * currentFocusTarget to decide whether to open or close the details panel. Game events from the
 * shared Events bus redraw the open details panel and feed the parley meter, whose update is
 * queued on the Nest task list instead of being applied at once. Refresh, run on a localization
 * change, redraws each visible panel from these stored targets.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using General.Colors;
using I2.Loc;
using Nest.Core.Domain.Data;
using Nest.Core.Domain.Messages;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using UntamedTactics;
using UntamedTactics.Domain.Unit;
using UntamedTactics.Overworld.Domain.GameDesign;
using UntamedTactics.Overworld.Domain.GameDesign.Battle;
using UntamedTactics.Overworld.Domain.GameDesign.Loot;

/// <summary>
/// A MonoBehaviour whose inspector fields point at the panel objects it fills; nothing is created
/// at runtime, so each referenced object must be assigned in the scene.
/// </summary>
public class InformationVisualizer : MonoBehaviour
{
    /// <summary>
    /// Looked up by id for unit, rune and ability data cards; a missing or wrongly typed unit card
    /// makes the unit setup methods return without drawing.
    /// </summary>
    public GameDesignDataCard GameDesign;

    public UTVisualizer UTVisualizer;

    [Header("General")]
    public UnitVisualizer CurrentCharacter;

    public Animator Animator;

    public GameObject TextPopupPrefab;

    public GameObject BottomBar;

    /// <summary>
    /// Pending 0.1 second close of the hover panel; every new hover stops it, so moving from one
    /// target to the next does not make the panel blink shut.
    /// </summary>
    private Coroutine characterInfoCountdown;

    [Header("Boss")]
    private string boss1Name;

    public GameObject HealthbarObjectBoss;

    public Image HealthbarBoss;

    public TextMeshProUGUI BossNameText;

    private string boss2Name;

    public GameObject HealthbarObjectBoss2;

    public Image HealthbarBoss2;

    public TextMeshProUGUI BossNameText2;

    /// <summary>
    /// Counts EnableBossHealthBar calls: zero sends the next boss to the first bar, and any other
    /// value sends it to the second.
    /// </summary>
    private int bossAmount;

    [Header("Left Bottom Portraits")]
    public GameObject StatusScreenVisualPC;

    public Image CharacterImagePC;

    public Image HealthbarPC;

    public TextMeshProUGUI HealthtextPC;

    /// <summary>
    /// Ring sprites for the bottom-left health bar, chosen by side: enemy, owned hero, or owned
    /// non-hero.
    /// </summary>
    public Sprite HealthbarEnemyCircle;

    public Sprite HealthbarAllyCircle;

    public Sprite HealthbarAllyMinionCircle;

    public Image CharacterImagePC1;

    public Image HealthbarPC1;

    public TextMeshProUGUI HealthtextPC1;

    public Image CharacterImagePC2;

    public Image HealthbarPC2;

    public TextMeshProUGUI HealthtextPC2;

    [Header("Hover")]
    public GameObject HoverVisualObject;

    public TextMeshProUGUI CharacterName;

    public Image PortraitImage;

    public TextMeshProUGUI CharacterClass;

    public GameObject HealthbarObject;

    public Image Healthbar;

    public TextMeshProUGUI Healthtext;

    public Sprite DetailsRightEnemySprite;

    public Sprite DetailsRightAllySprite;

    public Sprite DetailsRightAllyMinionSprite;

    public TextMeshProUGUI ResistPhysicalTextHover;

    public TextMeshProUGUI ResistMagicalTextHover;

    public TextMeshProUGUI ResistMentalTextHover;

    public TextMeshProUGUI ResistMovementTextHover;

    [Header("Character Details Popup")]
    public GameObject VisualExpand;

    public TextMeshProUGUI CharacterNameExpand;

    public TextMeshProUGUI CharacterClassExpand;

    public Image CharacterImageExpand;

    public TextMeshProUGUI AttackText;

    public TextMeshProUGUI DefenseText;

    public TextMeshProUGUI SpeedText;

    public TextMeshProUGUI MoveText;

    public TextMeshProUGUI CriticalHitText;

    public TextMeshProUGUI CriticalDamageText;

    public TextMeshProUGUI DodgeText;

    public TextMeshProUGUI ResistPhysicalText;

    public TextMeshProUGUI ResistMagicalText;

    public TextMeshProUGUI ResistMentalText;

    public TextMeshProUGUI ResistMovementText;

    public TextMeshProUGUI ExpandDescriptionText;

    public GameObject HealthbarObjectExpand;

    public Image HealthbarExpand;

    public TextMeshProUGUI HealthtextExpand;

    public Sprite HealthbarEnemyDetails;

    public Sprite HealthbarAllyDetails;

    public Sprite HealthbarAllyMinionDetails;

    public AbilityObjectUI Reaction;

    public GameObject ReactionBoxExpand;

    /// <summary>
    /// Fixed rune slots, filled in order from index 0 and emptied before each redraw.
    /// </summary>
    public RuneObjectUI[] Runes;

    public GameObject StatusEffectBox;

    [Header("Abilities")]
    public GameObject AbilityTextObject;

    public TMP_Text AbilityTitle;

    public TMP_Text AbilityDescription;

    /// <summary>
    /// Delayed hide of the ability text; kept so ShowAbilityText can cancel it when a new ability
    /// is hovered within 0.1 seconds.
    /// </summary>
    private Coroutine closeAbilityTextRoutine;

    public GameObject ReactionDescriptionPanel;

    /// <summary>
    /// Fetched in Start from ReactionDescriptionPanel; DisableReactionDescriptionPanel sets its
    /// Fade bool instead of turning the panel off.
    /// </summary>
    private Animator ReactionDescriptionAnim;

    public TextMeshProUGUI ReactionDescriptionPanelNameText;

    public TextMeshProUGUI ReactionDescriptionPanelDescriptionText;

    [Header("Movement")]
    public GameObject[] MoveIcons;

    [Header("Power")]
    public GameObject PowerBar;

    public GameObject[] PowerIcons;

    public GameObject[] PowerIconBackgrounds;

    public GameObject[] PowerIconsGlow;

    [Header("Reactions")]
    public TMP_Text ReactionTextHover;

    public GameObject ReactionBoxHover;

    public Image[] ReactionHoverIcons;

    public Image[] ReactionHoverIconsBackground;

    [Header("Parley Meter")]
    public Image ParleyMeterImage;

    public GameObject ParleyMeter;

    /// <summary>
    /// Last fill value that DoUpdateParleyMeter handled; a different incoming value triggers the
    /// "+N" popup and the orange flash.
    /// </summary>
    private int parleyMeterFill;

    public GameObject ParleyBar;

    public GameObject ParleyReadyPopupObject;

    public TextMeshProUGUI ParleyChargeText;

    public TMP_Text ParleyBarAmount;

    [Header("Other")]
    public GameObject PowerPopupObject;

    [HideInInspector]
    public string localizedObstacleText = "Obstacle";

    [HideInInspector]
    public string localizedUnitText = "Unit";

    [HideInInspector]
    public string localizedHeroText = "Hero";

    [HideInInspector]
    public string localizedPhysicalText = "Physical";

    [HideInInspector]
    public string localizedMagicalText = "Magical";

    [HideInInspector]
    public string localizedMentalText = "Mental";

    [HideInInspector]
    public string localizedInteractableText = "Interactable";

    [HideInInspector]
    public string localizedWeakText = "Weak";

    [HideInInspector]
    public string localizedStrongText = "Strong";

    [HideInInspector]
    public string localizedNeutralText = "Neutral";

    [HideInInspector]
    public string localizedImmuneText = "Immune";

    [HideInInspector]
    public string localizedResistanceText = "Resistances";

    [HideInInspector]
    public string localizedParleyReadyText = "Parley Ready!";

    [HideInInspector]
    public string localizedPowerText = "Power";

    [HideInInspector]
    public string localizedPushText = "Push";

    [HideInInspector]
    public string localizedPullText = "Pull";

    [HideInInspector]
    public string localizedDamageText = "Pull";

    [HideInInspector]
    public string localizedHealText = "Heal";

    [HideInInspector]
    public string localizedCriticalText = "CRITICAL!";

    [HideInInspector]
    public string localizedNoDamageText = "No Damage";

    [HideInInspector]
    public string localizedCollisionDamageText = "Collision Damage";

    [HideInInspector]
    public string localizedResistText = "Resist";

    [HideInInspector]
    public string localizedParleyText = "Parley";

    [HideInInspector]
    public string localizedMissText = "Miss";

    [HideInInspector]
    public string localizedStunnedText = "Stunned";

    [HideInInspector]
    public string localizedReactionText = "Reaction";

    [HideInInspector]
    public string localizedReactionTriggeredText = "Reaction triggered";

    [HideInInspector]
    public string localizedTalkToAnimalText = "Talk to this Animal.";

    [HideInInspector]
    public string localizedCritText = "CRIT";

    /// <summary>
    /// Object whose details panel is open, or null when it is closed; OnGameEvent redraws only
    /// while this is set.
    /// </summary>
    public NestObjectVisualizer currentFocusTarget;

    /// <summary>
    /// Object the hover panel currently describes; set by the hover setup methods and cleared at
    /// once by CloseCharacterInformation.
    /// </summary>
    public NestObjectVisualizer currentHoverTarget;

    public bool isLocked;

    public Tooltip Tooltip;

    /// <summary>
    /// Remembered for Refresh so the hover panel can be rebuilt after a language change; the close
    /// countdown clears all three lastShown fields.
    /// </summary>
    private UnitVisualizer lastShownUnit;

    private ObstacleVisualizer lastShownObstacle;

    private InteractableVisualizer lastShownInteractable;

    /// <summary>
    /// True when the hover panel last showed a unit; Refresh uses it to choose between
    /// lastShownUnit and the obstacle or interactable fields.
    /// </summary>
    private bool showingUnit;

    public AudioClip BonusPowerAddSound;

    [Header("Status Effects")]
    public StatusEffectHandler StatusEffectHandler;

    public StatusEffectHandler StatusEffectHandlerSmallIconsRight;

    public StatusEffectHandler StatusEffectHandlerSmallIconsLeft;

    /// <summary>
    /// Timer that shows the status effect explanation 0.75 seconds after an ability is hovered.
    /// </summary>
    private Coroutine statusEffectDetailHover;

    public GameObject StatusEffectDescription;

    public TextMeshProUGUI StatusEffectExplanationText;

    /// <summary>
    /// Charges needed to fill the parley meter; the bar fraction is fill divided by this, so 6
    /// charges gives 0.4.
    /// </summary>
    private const int parleyMeterAssimiliationTime = 15;

    /// <summary>
    /// Set when the meter first reaches the cap, so the ready sound and popup play once until the
    /// fill drops below the cap or is reset.
    /// </summary>
    private bool parleyBarReady = false;

    /// <summary>
    /// Running FillBar animation for the parley meter; stopped before a new one starts so two
    /// animations never push the same image.
    /// </summary>
    private Coroutine ParleyRoutine;

    private void OnEnable()
    {
        // Both handlers receive every OnGameEvent and each filters by TriggerType itself.
        Events.Instance.Subscribe<NestVisualizer.OnGameEvent>(UpdateParleyMeter);
        Events.Instance.Subscribe<NestVisualizer.OnGameEvent>(OnGameEvent);
        // A language change calls Refresh so the visible panels are rebuilt.
        LocalizationManager.OnUpdateLocalization += Refresh;
    }

    private void OnDisable()
    {
        // Mirrors OnEnable, so a disabled visualizer no longer reacts to game events or
        // localization changes.
        Events.Instance.Unsubscribe<NestVisualizer.OnGameEvent>(UpdateParleyMeter);
        Events.Instance.Unsubscribe<NestVisualizer.OnGameEvent>(OnGameEvent);
        LocalizationManager.OnUpdateLocalization -= Refresh;
    }

    /// <summary>
    /// Returned as an enumerator for PersistentInputManager.AddToActionMap; the handler is attached
    /// when the enumerator is first advanced, then it yields one frame.
    /// </summary>
    public IEnumerator BindKeyboardKeys()
    {
        PersistentInputManager.s_playerInputKeyboard.actions["Unit Details"].performed += ToggleDetailsCallback;
        yield return null;
    }

    public IEnumerator BindControllerKeys()
    {
        // Controller play binds both "Unit Details" and "Unit Details_UI" to the same callback, so
        // the toggle works from gameplay and from UI input.
        PersistentInputManager.s_playerInput.actions["Unit Details"].performed += ToggleDetailsCallback;
        PersistentInputManager.s_playerInput.actions["Unit Details_UI"].performed += ToggleDetailsCallback;
        yield return null;
    }

    /// <summary>
    /// Removal must use the same ToggleDetailsCallback delegate that the bind methods attached,
    /// otherwise the handler would remain.
    /// </summary>
    public IEnumerator RemoveKeyboardKeys()
    {
        PersistentInputManager.s_playerInputKeyboard.actions["Unit Details"].performed -= ToggleDetailsCallback;
        yield return null;
    }

    public IEnumerator RemoveControllerKeys()
    {
        PersistentInputManager.s_playerInput.actions["Unit Details"].performed -= ToggleDetailsCallback;
        PersistentInputManager.s_playerInput.actions["Unit Details_UI"].performed -= ToggleDetailsCallback;
        yield return null;
    }


    /// <summary>
    /// Runs on scene loading; it unsubscribes itself first so it runs once per subscription, then
    /// removes the bindings with the same controller or keyboard split used in Start.
    /// </summary>
    private void OnExit()
    {
        SceneLoader.onSceneLoading -= OnExit;
        if (UTVisualizer.SessionController.UsesController)
        {

            PersistentInputManager.AddToActionMap(RemoveKeyboardKeys(), RemoveControllerKeys());
        }
        else
        {

            PersistentInputManager.AddToActionMap(RemoveKeyboardKeys(), null);
        }
    }

    /// <summary>
    /// Localized labels are loaded here, before Start and before any panel text is written.
    /// </summary>
    private void Awake()
    {
        StartingLocalizations();
    }

    /// <summary>
    /// Hides the three panels and resets the parley meter to an empty bar and "0/15" text.
    /// </summary>
    private void Start()
    {
        HoverVisualObject.SetActive(value: false);
        VisualExpand.SetActive(value: false);
        StatusScreenVisualPC.SetActive(value: false);
        ReactionDescriptionAnim = ReactionDescriptionPanel.GetComponent<Animator>();
        ParleyMeterImage.fillAmount = 0f;
        ParleyChargeText.text = $"0/{parleyMeterAssimiliationTime}";
        // Subscribed here so OnExit can later undo the input bindings made below.
        SceneLoader.onSceneLoading += OnExit;
        if (UTVisualizer.SessionController.UsesController)
        {
            // A controller session binds keyboard and controller actions; the early return stops
            // the keyboard-only call below from also running.
            PersistentInputManager.AddToActionMap(BindKeyboardKeys(), BindControllerKeys());
            return;
        }
        PersistentInputManager.AddToActionMap(BindKeyboardKeys(), null);
    }

    private void OnGameEvent(TriggerData data)
    {
        // Events are ignored while no details panel is open.
        if (currentFocusTarget == null) return;

        switch (data.TriggerType)
        {
            // Any of these four trigger types rebuilds the details panel for the focused target;
            // every other type falls through untouched.
            case "OnAbilityResolve":
            case "OnUnitApplyStatusEffect":
            case "OnUnitClearStatusEffect":
            case "OnUnitStatusEffectsUpdate":
                SetupDetails(currentFocusTarget);
                break;
        }
    }

    /// <summary>
    /// Reads each label from LocalizationHandler by its English key, replacing the field defaults.
    /// </summary>
    private void StartingLocalizations()
    {
        localizedObstacleText = LocalizationHandler.Localize("Obstacle");
        localizedUnitText = LocalizationHandler.Localize("Unit");
        localizedHeroText = LocalizationHandler.Localize("Hero");
        localizedPhysicalText = LocalizationHandler.Localize("Physical");
        localizedMagicalText = LocalizationHandler.Localize("Magical");
        localizedMentalText = LocalizationHandler.Localize("Mental");
        localizedInteractableText = LocalizationHandler.Localize("Interactable");
        localizedWeakText = LocalizationHandler.Localize("Weak");
        localizedStrongText = LocalizationHandler.Localize("Strong");
        localizedNeutralText = LocalizationHandler.Localize("Neutral");
        localizedImmuneText = LocalizationHandler.Localize("Immune");
        localizedResistanceText = LocalizationHandler.Localize("Resistances");
        localizedParleyReadyText = LocalizationHandler.Localize("Parley Ready!");
        localizedPowerText = LocalizationHandler.Localize("Power");
        localizedPushText = LocalizationHandler.Localize("Push");
        localizedPullText = LocalizationHandler.Localize("Pull");
        localizedDamageText = LocalizationHandler.Localize("Pull");
        localizedHealText = LocalizationHandler.Localize("Heal");
        localizedCriticalText = LocalizationHandler.Localize("CRITICAL!");
        localizedNoDamageText = LocalizationHandler.Localize("No Damage");
        localizedCollisionDamageText = LocalizationHandler.Localize("Collision Damage");
        localizedResistText = LocalizationHandler.Localize("Resist");
        localizedParleyText = LocalizationHandler.Localize("Parley");
        localizedMissText = LocalizationHandler.Localize("Miss");
        localizedStunnedText = LocalizationHandler.Localize("Stunned");
        localizedReactionText = LocalizationHandler.Localize("Reaction");
        localizedReactionTriggeredText = LocalizationHandler.Localize("Reaction triggered");
        localizedTalkToAnimalText = LocalizationHandler.Localize("Talk to this Animal");
        localizedCritText = LocalizationHandler.Localize("CRIT");
    }

    /// <summary>
    /// The input context is ignored; any performed press toggles.
    /// </summary>
    public void ToggleDetailsCallback(InputAction.CallbackContext context)
    {
        ToggleDetails();
    }

    private void ToggleDetails()
    {
        // While the details panel is closed and another UI is open, the press is ignored; when the
        // panel is open the press still goes through so it can close.
        if (!VisualExpand.activeInHierarchy && InputControllerManager.AnyUIopen())
        {
            return;
        }
        // Pressing on the target already in focus closes the panel, as does pressing with nothing
        // hovered; only a different hovered target opens it. When both targets are null the first
        // branch closes.
        if (currentHoverTarget == currentFocusTarget)
        {
            CloseDetails();
        }
        else if (currentHoverTarget != null)
        {
            OpenDetails();
        }
        else
        {
            CloseDetails();
        }
    }

    /// <summary>
    /// Clearing currentFocusTarget also stops OnGameEvent from redrawing the panel.
    /// </summary>
    public void CloseDetails()
    {
        currentFocusTarget = null;
        // The bool casts use Unity's destroyed-object check, so this call still works while the
        // scene is being torn down.
        if ((bool)VisualExpand)
        {
            VisualExpand.SetActive(value: false);
        }

        if ((bool)Tooltip)
        {
            Tooltip.ResetTooltip();
        }
    }

    /// <summary>
    /// The hover panel is hidden so it does not overlap the details panel now describing the same
    /// target.
    /// </summary>
    private void OpenDetails()
    {
        SetupDetails(currentHoverTarget);
        HoverVisualObject.SetActive(false);
    }

    /// <summary>
    /// Empties every slot first; a null id list leaves them all empty, which is how
    /// SetupEmptyAttributesExpand clears runes.
    /// </summary>
    private void SetupRunesById(List<string> runeIds)
    {
        RuneObjectUI[] runes = Runes;
        foreach (RuneObjectUI rune in runes)
        {
            rune.SetEmpty();
        }
        if (runeIds == null)
        {
            return;
        }
        List<Rune> runeList = new List<Rune>();
        runeIds.ForEach(delegate (string id)
        {
            // Each id must resolve to a RuneDataCard whose DataObject is a Rune.
            runeList.Add((GameDesign.GetDataCard(id) as RuneDataCard).DataObject as Rune);
        });
        // Slots are filled in list order starting at slot 0.
        for (int i = 0; i < runeList.Count; i++)
        {
            Runes[i].Tooltip = Tooltip;
            Runes[i].SetupRuneObject(runeList[i]);
        }
        // Reset after filling so a tooltip from a previous rune display is not left showing.
        Tooltip.ResetTooltip();
    }

    /// <summary>
    /// Empties every slot, then fills from slot 0 and stops at the last slot, so five runes with
    /// three slots show only the first three.
    /// </summary>
    private void SetupRunes(List<Rune> runes)
    {
        RuneObjectUI[] runeSlots = Runes;
        foreach (RuneObjectUI rune in runeSlots)
        {
            rune.SetEmpty();
        }
        for (int i = 0; i < runes.Count; i++)
        {
            if (i > Runes.Length - 1)
            {
                break;
            }
            Runes[i].Tooltip = Tooltip;
            Runes[i].SetupRuneObject(runes[i]);
        }
        Tooltip.ResetTooltip();
    }

    /// <summary>
    /// Stores the focus before dispatching, so the focus stays set even if the typed overload
    /// returns early or the object matches none of the three types.
    /// </summary>
    private void SetupDetails(NestObjectVisualizer obj)
    {
        currentFocusTarget = obj;
        UnitVisualizer unit;
        ObstacleVisualizer obstacle;
        InteractableVisualizer interactable;
        if ((unit = obj as UnitVisualizer) != null)
        {
            SetupDetails(unit);
        }
        else if ((obstacle = obj as ObstacleVisualizer) != null)
        {
            SetupDetails(obstacle);
        }
        else if ((interactable = obj as InteractableVisualizer) != null)
        {
            SetupDetails(interactable);
        }
    }

    public void SetupDetails(UnitVisualizer unit)
    {
        // An inactive visualizer draws nothing and leaves the panel as it was.
        if (!base.gameObject.activeInHierarchy)
        {
            return;
        }
        // Heroes are looked up by "HeroId" and all other units by "MinionId"; no matching unit
        // card means no drawing.
        UnitDataCard DataCard = GameDesign.GetDataCard((unit is HeroVisualizer) ? unit.GetValue<string>("HeroId") : unit.GetValue<string>("MinionId")) as UnitDataCard;
        if (DataCard == null)
        {
            return;
        }
        CharacterNameExpand.text = unit.characterName;
        string text = "Unit";
        if (unit is HeroVisualizer)
        {
            // The party hero is matched by its Name against the data card name; First throws if no
            // hero matches, so a displayed hero must be in the current party.
            Hero hero = UTVisualizer.SessionController.CurrentSession.Party.Heroes.Where((Hero x) => x.Name == unit.UnitDataCard.Name).First();
            // The class label comes from the hero kit whose name equals the hero's HeroKit.
            HeroKitDataCard heroKitDataCard = (unit.UnitDataCard as HeroDataCard).HeroKits.Where((HeroKitDataCard k) => k.Name == hero.HeroKit).First();
            text = heroKitDataCard.LocalizedDisplayName ?? "";
        }
        else
        {
            text = localizedUnitText;
        }
        CharacterClassExpand.text = text;
        ExpandDescriptionText.text = DataCard.LocalizedDescription;
        HealthbarObjectExpand.SetActive(value: true);
        // Health bar sprite by side: owned hero, owned non-hero, or anything not owned.
        if (unit.Owned && unit is HeroVisualizer)
        {
            HealthbarExpand.sprite = HealthbarAllyDetails;
        }
        else if (unit.Owned)
        {
            HealthbarExpand.sprite = HealthbarAllyMinionDetails;
        }
        else
        {
            HealthbarExpand.sprite = HealthbarEnemyDetails;
        }
        UpdateHealthBarExpand(unit.healthCurrent, unit.healthMax);
        CharacterImageExpand.sprite = unit.PortraitCircle;
        // Effects are cleared and the box hidden first, so a unit with no effects shows no box.
        StatusEffectHandler.ClearStatusEffects();
        StatusEffectBox.SetActive(value: false);
        if (unit.StatusEffects != null && unit.StatusEffects.Any())
        {
            StatusEffectBox.SetActive(value: true);
            StatusEffectHandler.DrawStatusEffects(unit.StatusEffects);
        }
        // A sleeping minion shows the box with the sleep status even when it has no other effects.
        if (unit is MinionVisualizer && (unit as MinionVisualizer).IsSleeping == 1)
        {
            StatusEffectBox.SetActive(value: true);
            StatusEffectHandler.ShowSleepStatus();
        }
        // The stats, runes, resistances and reaction are filled in SetupDetailsExpand, which also
        // shows the panel.
        SetupDetailsExpand(unit);
    }

    /// <summary>
    /// Picks a rich-text colour from the unit's status effect count for an attribute name: positive
    /// is green, negative is red, zero or an empty name is white. For example, "Attack" with a
    /// count of -2 gives red.
    /// </summary>
    private string ColorAttributeText(UnitVisualizer unit, string name)
    {
        if (name == "") return "white";
        int amt = unit.StatusEffectHandler.GetStatusEffectCount(name);

        if (amt > 0)
        {
            return "green";
        }
        else if (amt < 0)
        {
            return "red";
        }
        else
        {
            return "white";
        }
    }

    /// <summary>
    /// Fills the stat lines, runes, resistances and reaction box, then shows the details panel; it
    /// repeats the data card check from SetupDetails.
    /// </summary>
    private void SetupDetailsExpand(UnitVisualizer unit)
    {
        string id = "";
        if (unit is HeroVisualizer)
        {
            id = unit.GetValue<string>("HeroId");
        }
        else
        {
            id = unit.GetValue<string>("MinionId");
        }
        // A unit with no data card leaves every stat line as it was and the panel unchanged.
        if ((GameDesign.GetDataCard(id) as UnitDataCard) == null)
        {
            return;
        }


        //Get variables and process them
        int attack = unit.GetValue<int>(UnitAttr.ATTACK.ToString());
        int defence = unit.GetValue<int>(UnitAttr.DEFENSE.ToString());
        int speed = unit.GetValue<int>(UnitAttr.SPEED.ToString());
        int move = unit.GetValue<int>(UnitAttr.MOVE.ToString());
        int critChance = unit.GetValue<int>(UnitAttr.CRITICAL.ToString());
        int critDamage = unit.GetValue<int>(UnitAttr.CRIT_DAMAGE.ToString());
        int dodge = unit.GetValue<int>(UnitAttr.DODGE.ToString());
        int moveLeft;

        //Resist always starts out neutral.
        string resistMovement = "<color=white>" + localizedNeutralText + "</color>";
        if (unit.movable == false)
        {
            resistMovement = "<color=" + Colors.GetHexCode(Colors.Yellow) + ">" + localizedImmuneText + "</color>";
        }
        ResistMovementText.text = resistMovement;

        if (unit is HeroVisualizer)
        {
            // Here the party hero is matched by Name against the HeroId value, and First throws if
            // none matches.
            Hero currentHero = UTVisualizer.SessionController.CurrentSession.Party.Heroes.Where((Hero x) => x.Name == id).First();
            SetupRunes(currentHero.Runes);
            SetPowerExpanded((unit as HeroVisualizer).PowerMax, (unit as HeroVisualizer).Power);
            // Remaining move is the MOVE attribute minus points already moved; MOVE 5 with 2 moved
            // gives 3.
            moveLeft = move - (unit as HeroVisualizer).MovedPoints;
            ResistPhysicalText.text = "<color=white>" + localizedNeutralText + "</color>";
            ResistMentalText.text = "<color=white>" + localizedNeutralText + "</color>";
            ResistMagicalText.text = "<color=white>" + localizedNeutralText + "</color>";
        }
        else
        {
            // Units other than heroes show runes from their innate rune ids and their full move,
            // and are read as MinionVisualizer for resistances.
            List<string> runeId = unit.GetValue<List<string>>(UnitAttr.INNATE_RUNE_IDS.ToString());
            SetupRunesById(runeId);
            moveLeft = move;
            // The as-casts expect every non-hero unit to be a MinionVisualizer; the null-coalesce
            // only covers the text, not the cast.
            ResistPhysicalText.text = GetResistancesText((unit as MinionVisualizer).PhysicalResist) ?? "";
            ResistMentalText.text = GetResistancesText((unit as MinionVisualizer).MentalResist) ?? "";
            ResistMagicalText.text = GetResistancesText((unit as MinionVisualizer).ElementalResist) ?? "";
        }
        // Each stat is tinted by the unit's status effect count under a matching name, through
        // ColorAttributeText.
        AttackText.text = string.Format("<color={0}>{1}</color>", ColorAttributeText(unit, "Attack"), attack);
        DefenseText.text = string.Format("<color={0}>{1}</color>", ColorAttributeText(unit, "Defense"), defence);
        SpeedText.text = string.Format("<color={0}>{1}</color>", ColorAttributeText(unit, "Speed"), speed);
        // Shows remaining over unit.move, so MOVE 5 with 2 moved and unit.move 5 renders "3/5".
        MoveText.text = string.Format("<color={0}>{1}/{2}</color>", ColorAttributeText(unit, "Move"), moveLeft, unit.move);
        CriticalHitText.text = string.Format("<color={0}>{1}</color>", ColorAttributeText(unit, "Critical"), critChance);
        // Critical damage is tinted by the same "Critical" effect count as critical chance.
        CriticalDamageText.text = string.Format("<color={0}>{1}</color>", ColorAttributeText(unit, "Critical"), critDamage);
        DodgeText.text = string.Format("<color={0}>{1}</color>", ColorAttributeText(unit, "Dodge"), dodge);

        AbilityDataCard reactionDataCard = unit.ReactionDataCard;
        // Without a reaction card the reaction box is hidden.
        if ((bool)reactionDataCard)
        {
            SetupReactionExpanded(reactionDataCard);
            ReactionBoxExpand.SetActive(value: true);
        }
        else
        {
            ReactionBoxExpand.SetActive(value: false);
        }

        // Shown last, after every field has been written.
        VisualExpand.SetActive(value: true);
    }

    public void SetPowerExpanded(int max, int current)
    {
    }

    private void SetupReactionExpanded(AbilityDataCard reaction)
    {
        Reaction.gameObject.SetActive(true);
        // The shared Tooltip is handed over before setup so the reaction icon can use it.
        Reaction.Tooltip = Tooltip;
        Reaction.SetupAbilityObjectReaction(reaction, null);
    }

    /// <summary>
    /// Interactables show a name, description and sprite, no health bar or effects, dashed stats
    /// and immune to every resistance.
    /// </summary>
    public void SetupDetails(InteractableVisualizer interactable)
    {
        if (!base.gameObject.activeInHierarchy)
        {
            return;
        }
        CharacterNameExpand.text = interactable.SO.LocalizedDisplayName;
        ExpandDescriptionText.text = interactable.SO.LocalizedDescription;
        // This label is a fixed English string, unlike localizedInteractableText used by the hover
        // panel.
        CharacterClassExpand.text = "Interactable";
        HealthbarObjectExpand.SetActive(value: false);
        StatusEffectBox.SetActive(value: false);
        HealthbarExpand.sprite = HealthbarEnemyDetails;
        StatusEffectHandler.ClearStatusEffects();
        CharacterImageExpand.sprite = interactable.SO.Sprite;
        SetupEmptyAttributesExpand();
        SetResistancesImmuneDetail();
        ResistMovementText.text = "<color=" + Colors.GetHexCode(Colors.Yellow) + ">" + localizedImmuneText + "</color>";
        VisualExpand.SetActive(value: true);
    }

    /// <summary>
    /// Obstacles show health, dashed stats and neutral resistances, switched to immune only when
    /// the obstacle cannot be destroyed; movement reads immune when the obstacle cannot be moved.
    /// </summary>
    public void SetupDetails(ObstacleVisualizer obstacle)
    {
        if (!base.gameObject.activeInHierarchy)
        {
            return;
        }
        CharacterNameExpand.text = obstacle.obstacleName;
        ExpandDescriptionText.text = obstacle.dataCard.LocalizedDescription;
        CharacterClassExpand.text = localizedObstacleText;
        HealthbarExpand.sprite = HealthbarEnemyDetails;
        HealthbarObjectExpand.SetActive(value: true);
        StatusEffectBox.SetActive(value: false);
        UpdateHealthBarExpand(obstacle.healthCurrent, obstacle.healthMax);
        StatusEffectHandler.ClearStatusEffects();
        CharacterImageExpand.sprite = obstacle.portraitSprite;
        SetupEmptyAttributesExpand();
        if (!obstacle.destructable)
        {
            SetResistancesImmuneDetail();
        }
        string resistMovement = "<color=white>" + localizedNeutralText + "</color>";
        if (obstacle.movable == false)
        {
            resistMovement = "<color=" + Colors.GetHexCode(Colors.Yellow) + ">" + localizedImmuneText + "</color>";
        }
        ResistMovementText.text = resistMovement;
        VisualExpand.SetActive(value: true);
    }

    /// <summary>
    /// Fill is the health fraction, so 30 of 40 gives 0.75; a healthMax of 0 makes the float
    /// division give infinity or NaN instead of throwing.
    /// </summary>
    public void UpdateHealthBarExpand(int health, int healthMax)
    {
        HealthbarExpand.fillAmount = (float)health / (float)healthMax;
        HealthtextExpand.text = $"{health}/{healthMax}";
    }

    /// <summary>
    /// Resets the details panel for objects without stats: dashes for numbers, neutral resistances,
    /// empty runes and no reaction box.
    /// </summary>
    private void SetupEmptyAttributesExpand()
    {
        AttackText.text = "-";
        DefenseText.text = "-";
        SpeedText.text = "-";
        MoveText.text = "-";
        CriticalHitText.text = "-";
        CriticalDamageText.text = "-";
        DodgeText.text = "-";
        ResistPhysicalText.text = "<color=white>" + localizedNeutralText + "</color>";
        ResistMentalText.text = "<color=white>" + localizedNeutralText + "</color>";
        ResistMagicalText.text = "<color=white>" + localizedNeutralText + "</color>";
        ResistMovementText.text = "<color=white>" + localizedNeutralText + "</color>";
        SetupRunesById(null);
        ReactionBoxExpand.SetActive(value: false);
    }

    /// <summary>
    /// Marks the three damage resistances immune in the details panel; movement is set separately
    /// by each caller.
    /// </summary>
    private void SetResistancesImmuneDetail()
    {
        ResistPhysicalText.text = "<color=" + Colors.GetHexCode(Colors.Yellow) + ">" + localizedImmuneText + "</color>";
        ResistMentalText.text = "<color=" + Colors.GetHexCode(Colors.Yellow) + ">" + localizedImmuneText + "</color>";
        ResistMagicalText.text = "<color=" + Colors.GetHexCode(Colors.Yellow) + ">" + localizedImmuneText + "</color>";
    }

    /// <summary>
    /// Hover-panel counterpart of SetResistancesImmuneDetail.
    /// </summary>
    private void SetResistancesImmuneHover()
    {
        ResistPhysicalTextHover.text = "<color=" + Colors.GetHexCode(Colors.Yellow) + ">" + localizedImmuneText + "</color>";
        ResistMentalTextHover.text = "<color=" + Colors.GetHexCode(Colors.Yellow) + ">" + localizedImmuneText + "</color>";
        ResistMagicalTextHover.text = "<color=" + Colors.GetHexCode(Colors.Yellow) + ">" + localizedImmuneText + "</color>";
    }

    /// <summary>
    /// A pending delayed close is stopped first, so hovering a new ability within 0.1 seconds keeps
    /// the text open.
    /// </summary>
    public void ShowAbilityText(AbilityObject ability)
    {
        if (closeAbilityTextRoutine != null)
        {
            StopCoroutine(closeAbilityTextRoutine);
        }
        AbilityTitle.text = ability.AbilityObjectNameLocalized;
        AbilityDescription.text = ability.TextName.text + "\n" + ability.TextDescription + "\n\n";
        AbilityTextObject.SetActive(value: true);
        // Restarts the status effect explanation timer so the previous ability's timer cannot show
        // this one's text.
        if (statusEffectDetailHover != null)
        {
            StopCoroutine(statusEffectDetailHover);
        }
        // The explanation panel appears 0.75 seconds later, only when the ability has status
        // effect text; the pieces are joined with no separator.
        if (ability.StatusEffectFullText.Count != 0)
        {
            statusEffectDetailHover = StartCoroutine(StatusEffectDetails());
            StatusEffectExplanationText.text = "";
            for (int i = 0; i < ability.StatusEffectFullText.Count; i++)
            {
                StatusEffectExplanationText.text += ability.StatusEffectFullText[i];
            }
        }
    }

    /// <summary>
    /// The ability text closes after 0.1 seconds, giving a following ShowAbilityText time to cancel
    /// it, while the status explanation is hidden at once.
    /// </summary>
    public void CloseAbilityText()
    {
        // StartCoroutine fails on an inactive object, so nothing happens while inactive.
        if (!base.gameObject.activeInHierarchy)
        {
            return;
        }
        if (closeAbilityTextRoutine != null)
        {
            StopCoroutine(closeAbilityTextRoutine);
        }
        closeAbilityTextRoutine = StartCoroutine(CloseAbilityTextSequence());
        if (statusEffectDetailHover != null)
        {
            StopCoroutine(statusEffectDetailHover);
        }
        StatusEffectDescription.SetActive(value: false);
    }

    public IEnumerator CloseAbilityTextSequence()
    {
        yield return new WaitForSeconds(0.1f);
        AbilityTextObject.SetActive(value: false);
    }

    private IEnumerator StatusEffectDetails()
    {
        yield return new WaitForSeconds(0.75f);
        StatusEffectDescription.SetActive(value: true);
    }

    /// <summary>
    /// Redraws every visible panel with current data after a language change.
    /// </summary>
    public void Refresh()
    {
        // The bottom-left portrait is redrawn only on the player's turn while the ability handler
        // has a current character.
        if (UTVisualizer.AbilityHandler.CurrentCharacter != null && UTVisualizer.IsPlayerTurn)
        {
            SetupAttributesLeft(UTVisualizer.AbilityHandler.CurrentCharacter);
        }
        if (VisualExpand.activeInHierarchy)
        {
            SetupDetails(currentFocusTarget);
        }
        // When the hover panel last showed a unit, only the unit is redrawn; otherwise a
        // remembered interactable takes precedence over an obstacle.
        if (showingUnit)
        {
            if (lastShownUnit != null)
            {
                SetupRightHoverInformation(lastShownUnit);
                SetupAttributesRightHover(lastShownUnit);
            }
        }
        else if (lastShownInteractable != null)
        {
            SetupInformation(lastShownInteractable);
        }
        else if (lastShownObstacle != null)
        {
            SetupInformation(lastShownObstacle);
        }
    }

    /// <summary>
    /// Resets the hover resistances to neutral and hides the hover reaction box.
    /// </summary>
    private void SetupEmptyAttributes()
    {
        ResistPhysicalTextHover.text = "<color=white>" + localizedNeutralText + "</color>";
        ResistMentalTextHover.text = "<color=white>" + localizedNeutralText + "</color>";
        ResistMagicalTextHover.text = "<color=white>" + localizedNeutralText + "</color>";
        ResistMovementTextHover.text = "<color=white>" + localizedNeutralText + "</color>";
        ReactionBoxHover.SetActive(value: false);
    }

    /// <summary>
    /// Returns the English rarity name with no tags and no localization; a value outside the five
    /// cases returns an empty string.
    /// </summary>
    public string GetRarityRichText(Rarity rarity)
    {
        string rarityString = "";
        switch (rarity)
        {
            case Rarity.NORMAL:
                rarityString = "Normal";
                break;
            case Rarity.RARE:
                rarityString = "Rare";
                break;
            case Rarity.EPIC:
                rarityString = "Epic";
                break;
            case Rarity.LEGENDARY:
                rarityString = "Legendary";
                break;
            case Rarity.ELITE:
                rarityString = "Elite";
                break;
        }
        return rarityString;
    }

    /// <summary>
    /// Same fraction as UpdateHealthBarExpand, applied to the hover panel's bar.
    /// </summary>
    public void UpdateHealthBar(int health, int healthMax)
    {
        Healthbar.fillAmount = (float)health / (float)healthMax;
        Healthtext.text = $"{health}/{healthMax}";
    }

    /// <summary>
    /// Below 30 percent the portrait is tinted red: 5 of 20 gives 0.25 and turns red, while 6 of 20
    /// gives 0.3 and stays white.
    /// </summary>
    public void UpdateHealthBarPC(int health, int healthMax)
    {
        HealthbarPC.fillAmount = (float)health / (float)healthMax;
        HealthtextPC.text = $"{health}/{healthMax}";
        if (HealthbarPC.fillAmount < 0.3f)
        {
            CharacterImagePC.color = Colors.Red;
            return;
        }
        CharacterImagePC.color = Color.white;
    }

    /// <summary>
    /// The first call fills the first boss bar and every later call fills the second, replacing any
    /// earlier second boss; the bar then starts full.
    /// </summary>
    public void EnableBossHealthBar(string name, int healthMax)
    {
        if (bossAmount == 0)
        {
            bossAmount++;
            boss1Name = name;
            BossNameText.text = name;
            HealthbarObjectBoss.SetActive(value: true);
        }
        else
        {
            bossAmount++;
            boss2Name = name;
            BossNameText2.text = name;
            HealthbarObjectBoss2.SetActive(value: true);
        }
        UpdateHealthBarBoss(name, healthMax, healthMax);
    }

    /// <summary>
    /// Matches by name against the two stored bosses; an unknown name changes nothing, and if both
    /// bosses share a name only the first bar moves.
    /// </summary>
    public void UpdateHealthBarBoss(string boss, int health, int healthMax)
    {
        if (boss1Name == boss)
        {
            HealthbarBoss.fillAmount = (float)health / (float)healthMax;
        }
        else if (boss2Name == boss)
        {
            HealthbarBoss2.fillAmount = (float)health / (float)healthMax;
        }
    }

    /// <summary>
    /// Fills the bottom-left portrait for the acting unit and records it as CurrentCharacter; a
    /// unit with no data card leaves the portrait untouched.
    /// </summary>
    public void SetupAttributesLeft(UnitVisualizer unit)
    {
        UnitDataCard DataCard = GameDesign.GetDataCard((unit is HeroVisualizer) ? unit.GetValue<string>("HeroId") : unit.GetValue<string>("MinionId")) as UnitDataCard;
        if (DataCard == null)
        {
            return;
        }
        CurrentCharacter = unit;
        string text = "Unit";
        if (DataCard != null)
        {
            // The label written here is the hero text for every unit that gets this far, and it
            // goes to CharacterClass, the same label the hover panel uses.
            text = localizedHeroText ?? "";
        }
        CharacterClass.text = text ?? "";
        // Ring sprite by side, same split as the details panel: owned hero, owned non-hero, or not
        // owned.
        if (unit.Owned && unit is HeroVisualizer)
        {
            HealthbarPC.sprite = HealthbarAllyCircle;
        }
        else if (unit.Owned)
        {
            HealthbarPC.sprite = HealthbarAllyMinionCircle;
        }
        else
        {
            HealthbarPC.sprite = HealthbarEnemyCircle;
        }
        UpdateHealthBarPC(unit.healthCurrent, unit.healthMax);
        CharacterImagePC.sprite = unit.PortraitCircle;
        // Small effect icons for the portrait go to the left-hand handler.
        StatusEffectHandlerSmallIconsLeft.DrawStatusEffectIcons(unit.StatusEffects);

        StatusScreenVisualPC.SetActive(value: true);
    }

    /// <summary>
    /// Fills the hover panel for a unit and records it for Refresh and ToggleDetails.
    /// </summary>
    public void SetupRightHoverInformation(UnitVisualizer unit)
    {
        if (!base.gameObject.activeInHierarchy)
        {
            return;
        }
        currentHoverTarget = unit;
        lastShownUnit = unit;
        showingUnit = true;
        // Cancels a pending close so the panel stays up when moving straight from one target to
        // another.
        if (characterInfoCountdown != null)
        {
            StopCoroutine(characterInfoCountdown);
        }
        UnitDataCard DataCard = GameDesign.GetDataCard((unit is HeroVisualizer) ? unit.GetValue<string>("HeroId") : unit.GetValue<string>("MinionId")) as UnitDataCard;
        CharacterName.text = unit.characterName;
        // The class label is updated only when a data card exists; otherwise the previous label
        // stays.
        if (DataCard != null)
        {
            string text = localizedUnitText;
            CharacterClass.text = text ?? "";
        }
        HealthbarObject.SetActive(value: true);
        UpdateHealthBar(unit.healthCurrent, unit.healthMax);
        PortraitImage.sprite = unit.PortraitCircle;
        HoverVisualObject.SetActive(value: true);
        StatusEffectHandlerSmallIconsRight.DrawStatusEffectIcons(unit.StatusEffects);
        SetupAttributesRightHover(unit);
    }

    /// <summary>
    /// Picks the bar sprite and fills the hover resistances and reaction line; heroes always get
    /// the ally sprite whether owned or not.
    /// </summary>
    private void SetupAttributesRightHover(UnitVisualizer unit)
    {
        string id = "";
        if (unit is HeroVisualizer)
        {
            id = unit.GetValue<string>("HeroId");
            Healthbar.sprite = DetailsRightAllySprite;
        }
        else if (unit.Owned)
        {
            id = unit.GetValue<string>("MinionId");
            Healthbar.sprite = DetailsRightAllyMinionSprite;
        }
        else
        {
            Healthbar.sprite = DetailsRightEnemySprite;
            id = unit.GetValue<string>("MinionId");
        }
        // Without a data card the resistance and reaction lines keep their previous content.
        if ((GameDesign.GetDataCard(id) as UnitDataCard) == null)
        {
            return;
        }
        string resistMovement = "<color=white>" + localizedNeutralText + "</color>";
        if (unit.movable == false)
        {
            resistMovement = "<color=" + Colors.GetHexCode(Colors.Yellow) + ">" + localizedImmuneText + "</color>";
        }
        ResistMovementTextHover.text = resistMovement;
        // Heroes show neutral resistances; other units read their values as a MinionVisualizer.
        if (unit is HeroVisualizer)
        {
            SetPowerHover((unit as HeroVisualizer).PowerMax, (unit as HeroVisualizer).Power);
            ResistPhysicalTextHover.text = "<color=white>" + localizedNeutralText + "</color>";
            ResistMentalTextHover.text = "<color=white>" + localizedNeutralText + "</color>";
            ResistMagicalTextHover.text = "<color=white>" + localizedNeutralText + "</color>";
        }
        else
        {
            ResistPhysicalTextHover.text = GetResistancesText((unit as MinionVisualizer).PhysicalResist) ?? "";
            ResistMentalTextHover.text = GetResistancesText((unit as MinionVisualizer).MentalResist) ?? "";
            ResistMagicalTextHover.text = GetResistancesText((unit as MinionVisualizer).ElementalResist) ?? "";
        }
        string reactionId = unit.GetValue<string>(UnitAttr.REACTION_ID.ToString());
        // The reaction line is hidden when the unit has no reaction id or no reactions left.
        if (string.IsNullOrEmpty(reactionId) || unit.GetValue<int>(UnitAttr.REACTIONS.ToString()) <= 0)
        {
            ReactionBoxHover.SetActive(value: false);
            return;
        }
        // The name comes from the unit's own GameDesign, not from this visualizer's field.
        string text = unit.GameDesign.GetDataCard(reactionId).LocalizedDisplayName;
        ReactionTextHover.text = "<color=" + Colors.GetHexCode(Colors.Yellow) + ">" + text + "</color>";
        ReactionBoxHover.SetActive(value: true);
    }

    /// <summary>
    /// Interactables show name and sprite with no health or effects, and immune to everything
    /// including movement.
    /// </summary>
    public void SetupInformation(InteractableVisualizer interactable)
    {
        if (!base.gameObject.activeInHierarchy)
        {
            return;
        }
        currentHoverTarget = interactable;
        lastShownInteractable = interactable;
        showingUnit = false;
        if (characterInfoCountdown != null)
        {
            StopCoroutine(characterInfoCountdown);
        }
        CharacterName.text = interactable.SO.LocalizedDisplayName;
        CharacterClass.text = localizedInteractableText;
        HealthbarObject.SetActive(value: false);
        StatusEffectHandlerSmallIconsRight.ClearStatusEffects();
        PortraitImage.sprite = interactable.SO.Sprite;
        // Interactables reuse the ally non-hero bar sprite even though the bar itself is hidden.
        Healthbar.sprite = DetailsRightAllyMinionSprite;
        SetupEmptyAttributes();
        SetResistancesImmuneHover();
        ResistMovementTextHover.text = "<color=" + Colors.GetHexCode(Colors.Yellow) + ">" + localizedImmuneText + "</color>";
        HoverVisualObject.SetActive(value: true);
    }

    /// <summary>
    /// Obstacles show health with the enemy sprite; resistances are immune only when the obstacle
    /// cannot be destroyed, and movement follows movable.
    /// </summary>
    public void SetupInformation(ObstacleVisualizer obstacle)
    {
        if (!base.gameObject.activeInHierarchy)
        {
            return;
        }
        currentHoverTarget = obstacle;
        lastShownObstacle = obstacle;
        showingUnit = false;
        if (characterInfoCountdown != null)
        {
            StopCoroutine(characterInfoCountdown);
        }
        CharacterName.text = obstacle.obstacleName;
        CharacterClass.text = localizedObstacleText;
        HealthbarObject.SetActive(value: true);
        UpdateHealthBar(obstacle.healthCurrent, obstacle.healthMax);
        StatusEffectHandlerSmallIconsRight.ClearStatusEffects();
        PortraitImage.sprite = obstacle.portraitSprite;
        Healthbar.sprite = DetailsRightEnemySprite;
        SetupEmptyAttributes();
        if (!obstacle.destructable)
        {
            SetResistancesImmuneHover();
        }
        string resistMovement = "<color=white>" + localizedNeutralText + "</color>";
        if (obstacle.movable == false)
        {
            resistMovement = "<color=" + Colors.GetHexCode(Colors.Yellow) + ">" + localizedImmuneText + "</color>";
        }
        ResistMovementTextHover.text = resistMovement;
        HoverVisualObject.SetActive(value: true);
    }

    /// <summary>
    /// Clears the hover target at once so a details toggle cannot open it, while the panel itself
    /// hides 0.1 seconds later unless a new hover cancels the countdown.
    /// </summary>
    public void CloseCharacterInformation()
    {
        if (!base.gameObject.activeInHierarchy)
        {
            return;
        }
        currentHoverTarget = null;
        if (characterInfoCountdown != null)
        {
            StopCoroutine(characterInfoCountdown);
        }
        characterInfoCountdown = StartCoroutine(CharacterInformationCloseCountdown());
    }

    /// <summary>
    /// After the delay, forgets every remembered target so Refresh no longer rebuilds the hover
    /// panel.
    /// </summary>
    private IEnumerator CharacterInformationCloseCountdown()
    {
        yield return new WaitForSeconds(0.1f);
        showingUnit = false;
        lastShownUnit = null;
        lastShownInteractable = null;
        lastShownObstacle = null;
        currentHoverTarget = null;
        HoverVisualObject.SetActive(value: false);
    }

    public void OnDeactivation()
    {
        CloseCharacterInformation();
    }

    /// <summary>
    /// Shows the first val icons and hides the rest: val 2 with four icons turns on icons 0 and 1,
    /// and zero or a negative value hides all of them.
    /// </summary>
    public void UpdateReactions(int val)
    {
        for (int i = 0; i < ReactionHoverIcons.Length; i++)
        {
            if (val != 0 && val - 1 >= i)
            {
                ReactionHoverIcons[i].gameObject.SetActive(value: true);
            }
            else
            {
                ReactionHoverIcons[i].gameObject.SetActive(value: false);
            }
        }
    }

    /// <summary>
    /// Shows one background slot for each available reaction, j below val.
    /// </summary>
    public void SetupReactions(int val)
    {
        for (int j = 0; j < ReactionHoverIconsBackground.Length; j++)
        {
            ReactionHoverIconsBackground[j].gameObject.SetActive(j < val);
        }
    }

    public void ShowCurrentAbilityDescriptionPanel(AbilityDataCard ability)
    {
        // Switched off before filling and back on afterwards, so the panel is re-enabled even when
        // it was already showing.
        ReactionDescriptionPanel.SetActive(value: false);
        ReactionDescriptionPanelNameText.text = ability.LocalizedDisplayName ?? "";
        ReactionDescriptionPanelDescriptionText.text = ability.GetFormattedLocalisedDescriptionNoRange(1) ?? "";
        ReactionDescriptionPanel.SetActive(value: true);
    }

    public void DisableReactionDescriptionPanel()
    {
        // Only the animator flag is set; the panel object stays active.
        ReactionDescriptionAnim.SetBool("Fade", value: true);
    }

    /// <summary>
    /// Same first-val pattern as UpdateReactions, applied to power icons.
    /// </summary>
    public void UpdatePower(int val)
    {
        for (int i = 0; i < PowerIcons.Length; i++)
        {
            if (val != 0 && val - 1 >= i)
            {
                PowerIcons[i].SetActive(value: true);
            }
            else
            {
                PowerIcons[i].SetActive(value: false);
            }
        }
    }

    /// <summary>
    /// Same first-val pattern, applied to move icons.
    /// </summary>
    public void UpdateMove(int val)
    {
        for (int i = 0; i < MoveIcons.Length; i++)
        {
            if (val != 0 && val - 1 >= i)
            {
                MoveIcons[i].SetActive(value: true);
            }
            else
            {
                MoveIcons[i].SetActive(value: false);
            }
        }
    }

    public void SetPowerHover(int max, int current)
    {

    }

    /// <summary>
    /// Shows one background slot for each point of maximum power.
    /// </summary>
    public void SetupPowerBar(int powerMax)
    {
        for (int i = 0; i < PowerIconBackgrounds.Length; i++)
        {
            PowerIconBackgrounds[i].SetActive(i < powerMax);
        }
    }

    /// <summary>
    /// Lights the first power glows without clearing higher ones, so previewing 3 and then 1 leaves
    /// three lit until ClearPreviewPowerUse.
    /// </summary>
    public void PreviewPowerUse(int power)
    {
        for (int i = 0; i < power; i++)
        {
            PowerIconsGlow[i].SetActive(value: true);
        }
    }

    public void ClearPreviewPowerUse()
    {
        for (int i = 0; i < PowerIconsGlow.Length; i++)
        {
            PowerIconsGlow[i].SetActive(value: false);
        }
    }


    /// <summary>
    /// Only "UpdateParleyMeter" triggers, or a null data object, reach the queued update.
    /// </summary>
    private void UpdateParleyMeter(TriggerData data)
    {
        if (data != null && data.TriggerType != "UpdateParleyMeter")
        {
            return;
        }
        // Queued on the Nest task list instead of run now, so the meter changes in order with
        // other queued work.
        UTVisualizer.Nest.TaskList.EnqueueTask(delegate
        {
            DoUpdateParleyMeter(data);
        }, 1, false);
    }

    /// <summary>
    /// Parameters hold, in order, the reset flag, the total fill and the amount just added, each
    /// unboxed as int.
    /// </summary>
    private void DoUpdateParleyMeter(TriggerData data)
    {
        int reset = (int)data.Parameters[0];
        int fill = (int)data.Parameters[1];
        int addedFill = (int)data.Parameters[2];
        // A reset stops the animation, zeroes the stored fill and ready flag, and empties the bar.
        if (reset == 1)
        {
            if (ParleyRoutine != null)
            {
                StopCoroutine(ParleyRoutine);
            }
            parleyMeterFill = 0;
            parleyBarReady = false;
            ParleyMeterImage.fillAmount = 0f;
            return;
        }
        // A fill at the cap while the bar is already ready snaps the bar to full and returns early.
        // The first fill to reach the cap goes on, so the ready state is announced below.
        if (fill == parleyMeterAssimiliationTime && parleyBarReady)
        {
            ParleyMeterImage.fillAmount = 1f;
            return;
        }
        if (ParleyRoutine != null)
        {
            StopCoroutine(ParleyRoutine);
        }
        // Animates toward fill over the cap, so 9 charges targets 0.6.
        ParleyRoutine = StartCoroutine(FillBar((float)fill / (float)parleyMeterAssimiliationTime, ParleyMeterImage));
        ParleyChargeText.text = $"{fill}/{parleyMeterAssimiliationTime}";
        // The "+N" popup and flash play only when the fill differs from the last handled value,
        // and N is the added amount sent with the event.
        if (fill != parleyMeterFill)
        {
            DoGainParleyEffect(addedFill);
            parleyMeterFill = fill;
        }
        if (fill < parleyMeterAssimiliationTime)
        {
            parleyBarReady = false;
        }
        // The first time the fill reaches the cap, from 12 to 15 for example, the bar snaps full,
        // the sound plays and the ready popup shows; a later 15 takes the early return above.
        if (fill >= parleyMeterAssimiliationTime && !parleyBarReady)
        {
            parleyBarReady = true;
            ParleyMeterImage.fillAmount = 1f;
            SoundController.Instance.PlayEffect(BonusPowerAddSound, 0.1f);
            ParleyReadyPopup();
        }
    }

    /// <summary>
    /// Shows the added charge as white popup text and flashes the meter orange for half a second.
    /// </summary>
    private void DoGainParleyEffect(int addedFill)
    {
        TextPopupPrefab.SetActive(value: true);
        TextPopupPrefab.GetComponent<DamagePopup>().SpawnDamagePopupOther($"+{addedFill}", Color.white);
        StartCoroutine(FlashBar(0.5f));
    }

    /// <summary>
    /// The colour resets after the timer, but a second flash started meanwhile can be cut short by
    /// the first one's reset.
    /// </summary>
    private IEnumerator FlashBar(float timer)
    {
        ParleyMeterImage.color = Colors.Orange;
        yield return new WaitForSeconds(timer);
        ParleyMeterImage.color = Color.white;
    }

    public void ParleyReadyPopup()
    {
        ParleyReadyPopupObject.SetActive(value: true);
        ParleyReadyPopupObject.GetComponent<DamagePopup>().SpawnDamagePopupOther(localizedParleyReadyText, Colors.Orange);
    }

    /// <summary>
    /// Positive values get a "+ " prefix, while zero and negative values show as is, so -2 reads
    /// "-2 Power".
    /// </summary>
    public void PowerAddedPopup(int powerAdded)
    {
        PowerPopupObject.SetActive(value: true);
        string text = "";
        if (powerAdded > 0)
        {
            text = $"+ {powerAdded} {localizedPowerText}";
        }
        else
        {
            text = $"{powerAdded} {localizedPowerText}";
        }
        PowerPopupObject.GetComponent<DamagePopup>().SpawnDamagePopupOther(text, Color.blue);
    }

    /// <summary>
    /// Each frame adds a thirtieth of the target, so from empty the bar reaches 0.6 in about 30
    /// frames with steps of 0.02; if the bar is already at or above the target, the loop skips and
    /// the fill snaps straight to it.
    /// </summary>
    private IEnumerator FillBar(float fillNew, Image image)
    {
        float fixedFill = fillNew / 30f;
        while (image.fillAmount < fillNew)
        {
            image.fillAmount += fixedFill;
            yield return null;
        }
        image.fillAmount = fillNew;
    }

    /// <summary>
    /// Maps one resistance level to coloured text: neutral white, weak red, strong green, immune
    /// yellow; any other value gives an empty string.
    /// </summary>
    private string GetResistancesText(ResistanceLevel physical)
    {
        string val = "";
        switch (physical)
        {
            case ResistanceLevel.None:
                val = "<color=white>" + localizedNeutralText + "</color>";
                break;
            case ResistanceLevel.Weak:
                val = "<color=" + Colors.GetHexCode(Colors.Red) + ">" + localizedWeakText + "</color>";
                break;
            case ResistanceLevel.Strong:
                val = "<color=" + Colors.GetHexCode(Colors.Green) + ">" + localizedStrongText + "</color>";
                break;
            case ResistanceLevel.Immune:
                val = "<color=" + Colors.GetHexCode(Colors.Yellow) + ">" + localizedImmuneText + "</color>";
                break;
        }
        return val ?? "";
    }

    /// <summary>
    /// Builds a four-line block: the resistance heading, then the physical, magical and mental
    /// lines. Each of the four known levels replaces the "Neutral" default, and None shows "-".
    /// </summary>
    private string GetResistancesText(ResistanceLevel physical, ResistanceLevel elemental, ResistanceLevel mental)
    {
        string finalPhysical = localizedPhysicalText + ": " + localizedNeutralText;
        string finalMagical = localizedMagicalText + ": " + localizedNeutralText;
        string finalMetal = localizedMentalText + ": " + localizedNeutralText;
        switch (physical)
        {
            case ResistanceLevel.None:
                finalPhysical = localizedPhysicalText + ": -";
                break;
            case ResistanceLevel.Weak:
                finalPhysical = localizedPhysicalText + ": <color=" + Colors.GetHexCode(Colors.Red) + ">" + localizedWeakText + "</color>";
                break;
            case ResistanceLevel.Strong:
                finalPhysical = localizedPhysicalText + ": <color=" + Colors.GetHexCode(Colors.Green) + ">" + localizedStrongText + "</color>";
                break;
            case ResistanceLevel.Immune:
                finalPhysical = localizedPhysicalText + ": <color=" + Colors.GetHexCode(Colors.Yellow) + ">" + localizedImmuneText + "</color>";
                break;
        }
        switch (elemental)
        {
            case ResistanceLevel.None:
                finalMagical = localizedMagicalText + ": -";
                break;
            case ResistanceLevel.Weak:
                finalMagical = localizedMagicalText + ": <color=" + Colors.GetHexCode(Colors.Red) + ">" + localizedWeakText + "</color>";
                break;
            case ResistanceLevel.Strong:
                finalMagical = localizedMagicalText + ": <color=" + Colors.GetHexCode(Colors.Green) + ">" + localizedStrongText + "</color>";
                break;
            case ResistanceLevel.Immune:
                finalMagical = localizedMagicalText + ": <color=" + Colors.GetHexCode(Colors.Yellow) + ">" + localizedImmuneText + "</color>";
                break;
        }
        switch (mental)
        {
            case ResistanceLevel.None:
                finalMetal = localizedMentalText + ": -";
                break;
            case ResistanceLevel.Weak:
                finalMetal = localizedMentalText + ": <color=" + Colors.GetHexCode(Colors.Red) + ">" + localizedWeakText + "</color>";
                break;
            case ResistanceLevel.Strong:
                finalMetal = localizedMentalText + ": <color=" + Colors.GetHexCode(Colors.Green) + ">" + localizedStrongText + "</color>";
                break;
            case ResistanceLevel.Immune:
                finalMetal = localizedMentalText + ": <color=" + Colors.GetHexCode(Colors.Yellow) + ">" + localizedImmuneText + "</color>";
                break;
        }
        return localizedResistanceText + "\n" + finalPhysical + "\n" + finalMagical + "\n" + finalMetal;
    }
}
