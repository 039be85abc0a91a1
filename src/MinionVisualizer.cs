/*
 * Shows an enemy minion on the battle grid and keeps it in step with the game's values and events.
 * OnVisualize reads health, resistances, sleep and elite state and registers the unit with the
 * turn handler. Through a queued task it also adds the minion to the turn order once it is awake,
 * and SetupCharacterBody later spawns the body and applies elite or boss visuals. Sleep changes
 * flow through SetSleepStatus, which registers a portrait and plays narration when the minion
 * wakes. Turn and summon handlers filter OnGameEvent triggers by type and this unit's Id, and the
 * movement preview and turn start are queued through the TaskList. Every event subscription made
 * in OnVisualize is undone in OnRemove before the object is destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using Nest.Components.Grid;
using Nest.Core.Domain.Data;
using Nest.Core.Domain.Messages;
using UnityEngine;
using UnityEngine.UI;
using UntamedTactics;
using UntamedTactics.Domain;
using UntamedTactics.Domain.Ability;
using UntamedTactics.Domain.Unit;
using UntamedTactics.Generation;
using Attr = UntamedTactics.Domain.Ability.Attr;
using static NestVisualizer;

public class MinionVisualizer : UnitVisualizer
{
    [Header("Minion-specific Variables")]
    public ResistanceLevel PhysicalResist;
    public ResistanceLevel ElementalResist;
    public ResistanceLevel MentalResist;

    public int IsSleeping;
    public GameObject SleepingIndicator;
    public bool IsElite;
    public GameObject EliteAura;
    public GameObject EliteHealthbar;

    public bool IsSummoned;
    private bool isShowingSleep;

    public override void OnVisualize()
    {
        // Unlike the other subscriptions further down, this one is made before base.OnVisualize
        // runs; all of them are removed in OnRemove.
        Events.Instance.Subscribe<OnGameEvent>(OnUnitSummoned);

        base.OnVisualize();
        
        UnitId = Value<string>("MinionId");
        OnUnitIdUpdate(UnitId);

        Value<Coordinates>("Coordinates");

        // Current and maximum health both start at the MAX_HEALTH value, so the minion appears at
        // full health; only maximum health gets a listener here.
        healthCurrent = Value<int>(UnitAttr.MAX_HEALTH.ToString());

        healthMax = Value<int>(UnitAttr.MAX_HEALTH.ToString());

        AddValueListener<int>(UnitAttr.MAX_HEALTH.ToString(), OnMaxHealthUpdate);

        PhysicalResist = ResistanceLevel.None;
        ElementalResist = ResistanceLevel.None;
        MentalResist = ResistanceLevel.None;

        // Each resistance is read as an integer and converted with Enum.ToObject, which does not
        // check that the number names a defined ResistanceLevel; GetValue is used when the
        // attribute exists, otherwise Value.
        if (HasAttribute("ResistPhysical"))
        {
            PhysicalResist = (ResistanceLevel)System.Enum.ToObject(typeof(ResistanceLevel), GetValue<int>(UnitAttr.RESIST_PHYSICAL.ToString()));
        }
        else
        {
            PhysicalResist = (ResistanceLevel)System.Enum.ToObject(typeof(ResistanceLevel), Value<int>(UnitAttr.RESIST_PHYSICAL.ToString()));
        }

        if (HasAttribute("ResistElemental"))
        {
            ElementalResist = (ResistanceLevel)System.Enum.ToObject(typeof(ResistanceLevel), GetValue<int>(UnitAttr.RESIST_ELEMENTAL.ToString()));
        }
        else 
        {
            ElementalResist = (ResistanceLevel)System.Enum.ToObject(typeof(ResistanceLevel), Value<int>(UnitAttr.RESIST_ELEMENTAL.ToString()));
        }

        if (HasAttribute("ResistMental"))
        {
            MentalResist = (ResistanceLevel)System.Enum.ToObject(typeof(ResistanceLevel), GetValue<int>(UnitAttr.RESIST_MENTAL.ToString()));
        }
        else
        {
            MentalResist = (ResistanceLevel)System.Enum.ToObject(typeof(ResistanceLevel), Value<int>(UnitAttr.RESIST_MENTAL.ToString()));
        }

        // The initial sleep value is stored here, and the listener routes later changes through
        // SetSleepStatus, which compares them with this stored value.
        IsSleeping = Value<int>(UnitStatus.SLEEPING.ToString());
        AddValueListener<int>(UnitStatus.SLEEPING.ToString(), SetSleepStatus);

        AddValueListener<bool>(UnitAttr.IS_PLAYED.ToString(), OnPlayedStateChange);

        // Deferred through the TaskList. An awake minion gets a turn-order portrait unless one
        // already exists, while a sleeping one goes through SetSleepStatus, which with an
        // unchanged value of 1 only updates the sleep indicator and any portrait.
        TaskList.EnqueueTask(() => {
            if (IsSleeping == 0)
            {
                if(!UTVisualizer.TurnOrderHandler.ContainsPortraitCheck(this)){
                    CharacterPortrait = UTVisualizer.TurnOrderHandler.RegisterUnit(this);
                    CharacterPortrait.EnablePortraitVisual();
                }
            }
            else
            {
                SetSleepStatus(IsSleeping);
            }
        }, 1);

        InformationVisualizer = UTVisualizer.InformationVisualizer;
        
        UTVisualizer.TurnHandler.AddEnemy(this);
        Camera = UTVisualizer.Camera;
        CanvasHealthbar.worldCamera = UTVisualizer.CameraUI;

        SetAnimationSpeed(UTVisualizer.GameSpeedMultiplier);

        // Only a change to true shows the target indicator; the current value is not read here.
        AddValueListener<bool>("isobjectiverelevant", b => {
            if (b){
                SetTarget();
            }
        });

        // IsElite is read here and applied when SetupCharacterBody spawns the body.
        IsElite = Value<bool>(UnitAttr.IS_ELITE.ToString());

        Events.Instance.Subscribe<OnGameEvent>(OnUnitSleeping);

        Events.Instance.Subscribe<OnGameEvent>(OnUnitTurnStart);
        Events.Instance.Subscribe<OnGameEvent>(OnUnitNoDamage);
        Events.Instance.Subscribe<OnGameEvent>(OnUnitDodged);
        Events.Instance.Subscribe<OnGameEvent>(OnUnitImmune);
        Events.Instance.Subscribe<OnGameEvent>(OnUnitTakeZeroDamage);
        Events.Instance.Subscribe<OnGameEvent>(OnUnitUseAbility);
        Events.Instance.Subscribe<OnGameEvent>(OnUnitDeath);
        Events.Instance.Subscribe<OnGameEvent>(OnUnitTurnEnd);

        // SetSleepStatus plays the wake narration only once this flag is set.
        IsVisualized = true;
    }

    /// <summary>
    /// Spawns the body under CharacterVisual and takes the animator from the ObjectVisualHandler,
    /// or else from the spawned root. The health bar moves to the handler's CanvasPosition when one
    /// is given.
    /// </summary>
    public override void SetupCharacterBody(GameObject character)
    {
        HealthBarUI.SetActive(true);
        if (CharacterShadow) CharacterShadow.SetActive(true);

        GameObject characterChild = Instantiate(character);

        characterChild.transform.SetParent(CharacterVisual);

        characterChild.transform.position = CharacterVisual.position;

        characterChild.transform.localEulerAngles = Vector3.zero;

        VisualHandler = characterChild.GetComponent<ObjectVisualHandler>();

        if (VisualHandler.CharacterAnimator) CharacterAnimator = VisualHandler.CharacterAnimator;
        else CharacterAnimator = characterChild.GetComponent<Animator>();

        SetAnimationSpeed(UTVisualizer.GameSpeedMultiplier);

        HasSpawnedVisually = true;

        if(VisualHandler.CanvasPosition != null){
            HealthBarUI.GetComponent<RectTransform>().localPosition = VisualHandler.CanvasPosition.localPosition;
        }

        // Bosses and elite minions both get the boss health bar, but only elites also get the
        // aura, size and hue change from SetElite.
        MinionDataCard so = UnitDataCard as MinionDataCard;

        if (so.IsBoss == true)
        {
            UTVisualizer.InformationVisualizer.EnableBossHealthBar(characterName, healthMax);
        }else{
            if(IsElite){
                SetElite();
                UTVisualizer.InformationVisualizer.EnableBossHealthBar(characterName, healthMax);
            }
        }
    }

    private void SetTarget()
    {
        EliteIndicator.SetActive(true);
    }
    
    /// <summary>
    /// Needs VisualHandler, which SetupCharacterBody assigns before calling this.
    /// </summary>
    private void SetElite()
    {
        isElite = true;

        EliteAura.SetActive(true);

        VisualHandler.ChangeSize(1.25f);

        VisualHandler.ChangeHue();
    }

    /// <summary>
    /// Ignored once the unit is dead. A change from 1 to 0 is a wake-up: a portrait is registered
    /// if missing, and the wake narration plays once initialization is done. Any other change only
    /// updates the stored value, the indicator and the portrait, and the indicator shows only for
    /// exactly 1.
    /// </summary>
    public void SetSleepStatus(int isSleeping)
    {
        if(!isAlive) return;

        if (IsSleeping == 1 && isSleeping == 0)
        {
            if(!UTVisualizer.TurnOrderHandler.ContainsPortraitCheck(this)){
                CharacterPortrait = UTVisualizer.TurnOrderHandler.RegisterUnit(this);
                if (CharacterPortrait)
                {
                    CharacterPortrait.EnablePortraitVisual();
                }
            }

            if(IsVisualized) StartCoroutine(SoundController.Instance.NarrationController.PlayNarration(VoiceOverCategory.WAKE_UP, 0f));
        }

        IsSleeping = isSleeping;
        SleepingIndicator?.SetActive(isSleeping == 1);

        if (CharacterPortrait)
        {
            CharacterPortrait.SetSleepStatus(isSleeping == 1);
        }
    }

    /// <summary>
    /// A sleep radius shown by hover is cleared first, then every event subscription is removed
    /// before destruction is queued.
    /// </summary>
    protected override void OnRemove()
    {
        if(isShowingSleep)
            UTVisualizer.TileHandler.UnhighlightSleepRadius();

        Events.Instance.Unsubscribe<OnGameEvent>(OnUnitSleeping);

        Events.Instance.Unsubscribe<OnGameEvent>(OnUnitSummoned);

        Events.Instance.Unsubscribe<OnGameEvent>(OnUnitTurnStart);
        Events.Instance.Unsubscribe<OnGameEvent>(OnUnitNoDamage);
        Events.Instance.Unsubscribe<OnGameEvent>(OnUnitDodged);
        Events.Instance.Unsubscribe<OnGameEvent>(OnUnitImmune);
        Events.Instance.Unsubscribe<OnGameEvent>(OnUnitTakeZeroDamage);
        Events.Instance.Unsubscribe<OnGameEvent>(OnUnitUseAbility);
        Events.Instance.Unsubscribe<OnGameEvent>(OnUnitDeath);
        Events.Instance.Unsubscribe<OnGameEvent>(OnUnitTurnEnd);

        // The queued task checks gameObject first, because a destroyed Unity object compares as
        // null.
        TaskList.EnqueueTask(() =>
        {
            if (gameObject)
            {
                Destroy(gameObject);
            }
        }, 1);
    }

    /// <summary>
    /// Hides the body and flags the minion as summoned; DoUnitSummon later shows it again and
    /// clears the flag.
    /// </summary>
    public void OnUnitSummoned(TriggerData data)
    {
        if (data.TriggerType != "OnUnitSummoned" || data.Parameters[0].ToString() != Id.ToString()) return;

        Debug.Log($"[Summon] {UnitDataCard.DisplayName} was summoned!");

        if (VisualHandler)
        {
            VisualHandler.ToggleVisual(false);
        }
        IsSummoned = true;
    }

    public void DoUnitSummon()
    {
        IsSummoned = false;
        if (VisualHandler)
        {
            VisualHandler.ToggleVisual(true);
        }
    }

    public override void OnUnitStartMove(TriggerData data)
    {
        // Parameters[1] holds the destination tile id, and the preview is queued with currentTile
        // before the base handler runs.
        int targetTileId = (int)data.Parameters[1];
        TileVisualizer target = Registry.GetVisualizer(targetTileId) as TileVisualizer;

        Debug.Log($"[Unit] Moving from #{currentTile.Id} ({currentTile.TileCoordinates.X},{currentTile.TileCoordinates.Y}) to #{target.Id} ({target.TileCoordinates.X},{target.TileCoordinates.Y})");

        TaskList.EnqueueTask(ShowMovementArea(currentTile, target), 1);

        base.OnUnitStartMove(data);
    }

    /// <summary>
    /// Shows the reach around the start tile, then after one second the planned ENEMY_PATH. The
    /// reach uses movement plus one, e.g. MOVEMENT 3 gives 4. A null or empty path ends the preview
    /// after the first reset.
    /// </summary>
    private IEnumerator ShowMovementArea(TileVisualizer tile, TileVisualizer target)
    {
        int move = Value<int>(UnitAttr.MOVEMENT.ToString());

        UTVisualizer.TileHandler.ShowEnemiesWalkingDistance(tile, move + 1, 3);

        //Wait a second before showing arrow
        yield return new WaitForSeconds(1f);

        UTVisualizer.TileHandler.ResetTileHighlights(false);

        List<int> path = Value<List<int>>(UnitAttr.ENEMY_PATH.ToString());
        if (path == null || path.Count == 0) yield break;

        UTVisualizer.PreviewMove(UTVisualizer.TileHandler.GetTiles(path), move + 1);
        target.IsBeingTargeted(false);

        yield return new WaitForSeconds(0.7f);

        UTVisualizer.TileHandler.ResetTileHighlights(false);
    }

    /// <summary>
    /// Two phases, each held for 1.5 seconds divided by GameSpeedMultiplier (0.75 seconds at speed
    /// 2). The first shows the full reach from the caster's tile and the second the effect area
    /// around the chosen tile. A null ability shows nothing.
    /// </summary>
    public IEnumerator ShowAbilityArea(UnitVisualizer enemyCaster, TileVisualizer sourcetile, TileVisualizer sellectedTile, AbilityData ability)
    {
        if (ability == null)
        {
            yield break;
        }

        UTVisualizer.TileHandler.CurrentAbility = ability;
        UTVisualizer.SelectedAbility = ability;

        int effectRange = ability.ValueOf<int>(Attr.EFFECT_DIMENSIONS.ToString());
        int castRange = ability.ValueOf<int>(Attr.CAST_RANGE.ToString());
        // Reach is the cast range plus the effect size, e.g. cast 3 and effect 1 give 4;
        // orthogonal lines and self patterns use the cast range alone.
        int range = castRange + effectRange;

        PatternType pattern = ability.ValueOf<PatternType>(Attr.TARGET_PATTERN.ToString());
        if (pattern == PatternType.ORTHOGONAL_LINE || pattern == PatternType.SELF)
        {
            range = castRange;
        }

        UTVisualizer.TileHandler.ShowTargetedTilesEnemies(sourcetile, enemyCaster, sourcetile, range, ability, 1);

        yield return new WaitForSeconds(1.5f / UTVisualizer.GameSpeedMultiplier);

        UTVisualizer.TileHandler.ResetTileHighlights(false);

        UTVisualizer.TileHandler.ShowTargetedTilesEnemies(sourcetile, enemyCaster, sellectedTile, effectRange, ability, 0);

        yield return new WaitForSeconds(1.5f/ UTVisualizer.GameSpeedMultiplier);

        UTVisualizer.TileHandler.ResetAllTiles();
    }

    public override void OnUnitTurnStart(TriggerData data)
    {
        // Reacts only to "OnUnitTurn" triggers naming this unit; the work is queued, followed by a
        // delay of 0.2 seconds divided by animationSpeed.
        if (data.TriggerType != "OnUnitTurn" || data.Parameters[0].ToString() != Id.ToString()) return;

        InformationVisualizer.BottomBar.SetActive(false);
        
        TaskList.EnqueueTask(() => DoUnitTurnStart(data), 5);

        Debug.Log($"[Queue] Unit {Id} turn starting");

        TaskList.EnqueueDelay(0.2f / animationSpeed, 5);
    }

    /// <summary>
    /// Resets tiles and selection and marks the enemy side as current. A sleeping minion still
    /// becomes the current enemy and is activated, but gets no portrait activation, bust, camera
    /// move or highlight.
    /// </summary>
    public override void DoUnitTurnStart(TriggerData data)
    {
        UTVisualizer.TileHandler.ResetAllTiles();
        InformationVisualizer.BottomBar.SetActive(false);
        
        UTVisualizer.CurrentPlayer = "Enemy";
        UTVisualizer.SelectedAbility = null;
        UTVisualizer.TurnHandler.ResetUnitActivation();

        UTVisualizer.MainUI.AbilityTargetingTextShowing = false;
        UTVisualizer.MainUI.MoveTextShowing = false;

        UTVisualizer.AbilityHandler.CurrentEnemy = this;

        isActivated = true;

        if (IsSleeping == 0)
        {
            if (CharacterPortrait)
                CharacterPortrait.OnActivation();

            UTVisualizer.MainUI.SetCharacterBust(this);

            UTVisualizer.Camera.MoveToTarget(transform);

            HighlightUnitIsActive();
        }
    }

    /// <summary>
    /// Only logs; no visual change is made here.
    /// </summary>
    public void OnUnitSleeping(TriggerData data)
    {
        if (data.TriggerType != "OnUnitSleeping" || data.Parameters[0].ToString() != Id.ToString()) return;

        Debug.Log("[Minion] Minion is Sleeping");
    }

    public void DisableSelected()
    {
        HighlightArrow.SetActive(false);
    }

    public override void HighlightUnitIsActive()
    {
        HighlightArrow.SetActive(true);
    }

    public override void HighlightUnitIsSelectable()
    {
        HighlightArrow.SetActive(true);
    }

    /// <summary>
    /// The arrow stays on for a unit activated this turn, and the health bar hides unless
    /// PermanentHealthbar is set.
    /// </summary>
    public override void HighlightUnitIsInactive()
    {
        if (isActivated)
        {
            HighlightArrow.SetActive(true);
        }
        else
        {
            HighlightArrow.SetActive(false);
        }

        if (PermanentHealthbar == false)
        {
            HealthBarUI.SetActive(false);
        }
    }

    public override void OnMouseEnter()
    {
        if (!HasSpawnedVisually) return;
        
        InformationVisualizer.SetupRightHoverInformation(this);

        // On the player's turn with no ability selected, a sleeping minion shows a radius of its
        // NOISINESS and an awake one its MOVEMENT, passing 4 and 3 respectively as the last
        // argument.
        if (UTVisualizer.IsPlayerTurn && UTVisualizer.SelectedAbility == null)
        {
            isShowingSleep = true;

            if (IsSleeping == 1)
            {
                UTVisualizer.TileHandler.ShowSleepRadius(currentTile, Value<int>(UnitAttr.NOISINESS.ToString()) , 4);
            }
            else
            {
                UTVisualizer.TileHandler.ShowSleepRadius(currentTile, GetValue<int>(UnitAttr.MOVEMENT.ToString()), 3);
            }
        }

        // characterUIEnabled stops repeated enters from reshowing the health bar until OnMouseExit
        // clears the flag.
        if (characterUIEnabled) return;
        characterUIEnabled = true;

        if (HealthBarUI)
        {
            HealthBarUI.SetActive(true);
        }   
    }

    public override void OnMouseExit()
    {
        InformationVisualizer.CloseCharacterInformation();

        if (UTVisualizer.IsPlayerTurn)
            UTVisualizer.TileHandler.DeselectAllTiles(false);

        if(isShowingSleep)
            UTVisualizer.TileHandler.UnhighlightSleepRadius();

        // The health bar stays visible for an activated unit or when PermanentHealthbar is set.
        if (!characterUIEnabled) return;

        characterUIEnabled = false;

        AbilityTargetingUI.SetActive(false);

        if (HealthBarUI && isActivated == false && PermanentHealthbar == false)
        {
            HealthBarUI.SetActive(false);
        }
    }
}
