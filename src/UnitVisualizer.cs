using System;
using System.Collections;
using System.Collections.Generic;
using Nest.Core.Domain.Messages;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static NestVisualizer;
using UntamedTactics.Domain;
using Attr = UntamedTactics.Domain.Ability.Attr;

/// <summary>
/// Battle view of a unit (the base of HeroVisualizer and MinionVisualizer): places the unit on its
/// tile and walks it when its TileId changes, spawns its visual prefab from its data card, keeps
/// its health, activation and selection state, and shows the popups and animator states of the
/// game events aimed at it (parameter 0 is the unit's id). Subclasses read their own values and
/// subscribe the turn, damage and ability handlers; this base also listens for the move, health,
/// resist and teleport events through one dispatcher.
/// </summary>
public class UnitVisualizer : NestObjectVisualizer
{
    [Header("Setup")]
    public GameDesignDataCard GameDesign;
    public InformationVisualizer InformationVisualizer;
    public CameraMover Camera;

    [Header("Unit")]
    public string UnitId;
    public UnitDataCard UnitDataCard;
    public string characterName;
    public Sprite PortraitSquare;

    /// <summary>
    /// The round portrait of the unit's data card.
    /// </summary>
    public Sprite PortraitCircle => UnitDataCard != null ? UnitDataCard.PortraitCircle : null;

    /// <summary>
    /// The turn order rank; heroes have none (0).
    /// </summary>
    public int Initiative => Value<int>("Initiative");

    /// <summary>
    /// False for units that pushes and pulls cannot move.
    /// </summary>
    public bool movable => Value<bool>("movable");

    /// <summary>
    /// The status effects on the unit, as the game sends them.
    /// </summary>
    public List<DataBucketData> StatusEffects => Value<List<DataBucketData>>("StatusEffects");

    /// <summary>
    /// The card of the unit's reaction ability (REACTION_ID), or null.
    /// </summary>
    public AbilityDataCard ReactionDataCard
    {
        get
        {
            string reactionId = Value<string>("REACTION_ID");
            if (string.IsNullOrEmpty(reactionId) || GameDesign == null || !GameDesign.HasDataCard(reactionId))
            {
                return null;
            }

            return GameDesign.GetDataCard(reactionId) as AbilityDataCard;
        }
    }

    [Header("Attributes")]
    public int healthCurrent;
    public int healthMax;
    public int move;
    public int Reactions;
    public int ReactionsMax;

    [Header("State")]
    public bool isAlive = true;
    public bool isActivated;
    public bool isElite;
    public bool isMoving;
    public bool IsVisualized;
    public bool HasSpawnedVisually;
    public bool characterUIEnabled;
    public bool PermanentHealthbar;
    public TileVisualizer currentTile;
    public PortraitVisualizer CharacterPortrait;

    [Header("Visual")]
    public Transform CharacterVisual;
    public GameObject CharacterShadow;
    public ObjectVisualHandler VisualHandler;
    public Animator CharacterAnimator;
    public GameObject HighlightArrow;
    public GameObject EliteIndicator;
    public GameObject DamagePopupPrefab;

    [Header("Character UI")]
    public Canvas Canvas;
    public Canvas CanvasHealthbar;
    public GameObject HealthBarUI;
    public Image Healthbar;
    public TextMeshProUGUI Healthtext;
    public GameObject AbilityTargetingUI;
    public TextMeshProUGUI AbilityBoxtext;
    public GameObject HealthPreviewPanel;
    /// <summary>
    /// The icons of the unit's status effects, shown above it.
    /// </summary>
    public StatusEffectHandler StatusEffectHandler;

    protected float animationSpeed = 1f;
    private float movementDuration = 0.2f;
    private bool initialTilePlaced;
    private bool isTeleporting;
    private bool subscribed;

    public override void OnVisualize()
    {
        if (!subscribed)
        {
            Events.Instance.Subscribe<OnGameEvent>(OnUnitGameEvent);
            subscribed = true;
        }

        AddValueListener<int>("TileId", OnTileIdUpdate);
        if (HasAttribute("TileId"))
        {
            OnTileIdUpdate(GetValue<int>("TileId"));
        }

        // The reaction charges left (REACTIONS); the most it had is its maximum.
        AddValueListener<int>("REACTIONS", OnReactionsUpdate);
        OnReactionsUpdate(Value<int>("REACTIONS"));
    }

    private void OnReactionsUpdate(int reactions)
    {
        Reactions = reactions;
        ReactionsMax = System.Math.Max(ReactionsMax, reactions);
    }

    protected override void OnRemove()
    {
        UnsubscribeBase();

        UTVisualizer.TurnHandler.RemoveHero(this);
        UTVisualizer.TurnHandler.RemoveEnemy(this);

        if (currentTile != null && currentTile.Character == this)
        {
            currentTile.ExitPlaceable();
        }

        // Destroyed in the task queue, after the death and the other visuals queued before it.
        TaskList.EnqueueTask(() =>
        {
            if (gameObject)
            {
                Destroy(gameObject);
            }
        }, 1);
    }

    protected virtual void OnDestroy()
    {
        UnsubscribeBase();
    }

    private void UnsubscribeBase()
    {
        if (!subscribed)
        {
            return;
        }

        Events.Instance.Unsubscribe<OnGameEvent>(OnUnitGameEvent);
        subscribed = false;
    }

    private bool IsForThisUnit(TriggerData data, string triggerType)
    {
        return data.TriggerType == triggerType && data.Parameters != null && data.Parameters.Length > 0
            && data.Parameters[0]?.ToString() == Id.ToString();
    }

    /// <summary>
    /// The events this base handles for every unit.
    /// </summary>
    private void OnUnitGameEvent(TriggerData data)
    {
        if (data.Parameters == null || data.Parameters.Length == 0 || data.Parameters[0]?.ToString() != Id.ToString())
        {
            return;
        }

        switch (data.TriggerType)
        {
            case "OnUnitStartMove":
                OnUnitStartMove(data);
                break;
            case "OnUnitEndMove":
                OnUnitEndMove(data);
                break;
            case "OnUnitHealthUpdate":
                OnUnitHealthUpdate(data);
                break;
            case "OnUnitResisted":
                OnUnitResisted(data);
                break;
            case "OnUnitTeleport":
                isTeleporting = true;
                break;
            case "OnUnitReaction":
                // The unit answers a blow with its reaction ([unit, attacker, reaction]).
                TaskList.EnqueueTask(() => SpawnTextPopup(UTVisualizer.InformationVisualizer.localizedReactionTriggeredText ?? "", Color.yellow));
                TaskList.EnqueueDelay(0.1f);
                break;
            case "OnUnitStatusEffectsUpdate":
                TaskList.EnqueueTask(() =>
                {
                    if (StatusEffectHandler)
                    {
                        StatusEffectHandler.DrawStatusEffects(StatusEffects ?? new List<DataBucketData>());
                    }
                });
                break;
        }
    }

    #region Data card and visual

    /// <summary>
    /// Looks the unit's data card up by its id and spawns its visual.
    /// </summary>
    public virtual void OnUnitIdUpdate(string id)
    {
        UnitDataCard = GameDesign != null ? GameDesign.GetDataCard(id) as UnitDataCard : null;
        if (UnitDataCard == null)
        {
            Debug.LogWarning($"Unit {id} not found in game design database.");
            return;
        }

        characterName = UnitDataCard.LocalizedDisplayName;
        PortraitSquare = UnitDataCard.Sprite;

        if (!HasSpawnedVisually && UnitDataCard.VisualPrefab != null)
        {
            // The body spawns once the unit's setup has read its values (its health, the elite
            // flag), which the minion's body reads for the boss bar.
            GameObject prefab = UnitDataCard.VisualPrefab;
            TaskList.EnqueueTask(() =>
            {
                if (!HasSpawnedVisually) SetupCharacterBody(prefab);
            });
        }
    }

    /// <summary>
    /// Spawns the visual prefab under CharacterVisual and takes its handler and animator.
    /// </summary>
    public virtual void SetupCharacterBody(GameObject character)
    {
        if (HealthBarUI)
        {
            HealthBarUI.SetActive(PermanentHealthbar);
        }

        if (CharacterShadow)
        {
            CharacterShadow.SetActive(true);
        }

        GameObject characterChild = Instantiate(character);
        if (CharacterVisual)
        {
            characterChild.transform.SetParent(CharacterVisual);
            characterChild.transform.position = CharacterVisual.position;
        }

        characterChild.transform.localEulerAngles = Vector3.zero;

        VisualHandler = characterChild.GetComponent<ObjectVisualHandler>();
        CharacterAnimator = VisualHandler != null && VisualHandler.CharacterAnimator
            ? VisualHandler.CharacterAnimator
            : characterChild.GetComponent<Animator>();

        SetAnimationSpeed(animationSpeed);

        HasSpawnedVisually = true;
    }

    /// <summary>
    /// Animations and walks play this many times faster.
    /// </summary>
    public void SetAnimationSpeed(float speed)
    {
        animationSpeed = speed > 0f ? speed : 1f;
        if (CharacterAnimator)
        {
            CharacterAnimator.speed = animationSpeed;
        }
    }

    #endregion

    #region Values

    public virtual void OnMaxHealthUpdate(int health)
    {
        // The unit's MaxHealth (MAX_HEALTH) when it has one: heroes call this for their Health,
        // which is their current health. Applied in the task queue so the bar changes in order
        // with the damage shown before it.
        int max = Value<int>("MaxHealth");
        TaskList.EnqueueTask(() => { healthMax = max > 0 ? max : health; });
    }

    public virtual void OnPlayedStateChange(bool played)
    {
        TaskList.EnqueueTask(() =>
        {
            if (CharacterPortrait)
            {
                CharacterPortrait.OnPlayedStateChange(played);
            }
        });
    }

    public virtual void UpdateHealthBar(int health)
    {
        if (Healthbar && healthMax > 0)
        {
            Healthbar.fillAmount = (float)health / healthMax;
        }

        if (Healthtext)
        {
            Healthtext.text = $"{health}/{healthMax}";
        }
    }

    #endregion

    #region Tiles and movement

    /// <summary>
    /// The first tile places the unit at once; later tiles walk it there in the task queue (a
    /// teleport moves it instantly).
    /// </summary>
    public void OnTileIdUpdate(int id)
    {
        var tile = Registry.GetNestObjectVisualizer(id) as TileVisualizer;
        if (tile == null)
        {
            return;
        }

        if (!initialTilePlaced)
        {
            initialTilePlaced = true;
            currentTile = tile;
            transform.position = tile.CharacterSlot.position;
            tile.EnterPlaceable(this);
            return;
        }

        bool instantly = isTeleporting;
        isTeleporting = false;
        TaskList.EnqueueTask(MoveUnit(tile, instantly));
    }

    public virtual void OnUnitStartMove(TriggerData data)
    {
        TaskList.EnqueueTask(() =>
        {
            isMoving = true;
            if (CharacterAnimator)
            {
                CharacterAnimator.SetBool("IsWalking", true);
            }
        });
    }

    public virtual void OnUnitEndMove(TriggerData data)
    {
        TaskList.EnqueueTask(() =>
        {
            isMoving = false;
            if (CharacterAnimator)
            {
                CharacterAnimator.SetBool("IsWalking", false);
            }
        });
    }

    protected IEnumerator MoveUnit(TileVisualizer tile, bool moveInstantly = false)
    {
        if (currentTile != null && currentTile.Character == this)
        {
            currentTile.ExitPlaceable();
        }

        if (moveInstantly)
        {
            transform.SetParent(tile.CharacterSlot);
            transform.localPosition = Vector3.zero;
            transform.rotation = tile.CharacterSlot.rotation;
        }
        else
        {
            yield return StartCoroutine(MoveToTarget(tile.CharacterSlot));
        }

        tile.EnterPlaceable(this);
        currentTile = tile;
    }

    public virtual IEnumerator MoveToTarget(Transform target)
    {
        transform.SetParent(target);

        float duration = movementDuration / animationSpeed;
        float totalTime = Time.deltaTime;
        Vector3 originalPos = transform.localPosition;
        Quaternion originalRot = transform.rotation;

        while (totalTime < duration)
        {
            float u = Mathf.Min(totalTime / duration, 1f);
            transform.localPosition = Vector3.Lerp(originalPos, Vector3.zero, u);
            transform.rotation = Quaternion.Lerp(originalRot, target.rotation, u);
            totalTime += Time.deltaTime;
            yield return null;
        }

        transform.localPosition = Vector3.zero;
        transform.rotation = target.rotation;
    }

    #endregion

    #region Turns

    public virtual void OnUnitTurnStart(TriggerData data)
    {
        if (!IsForThisUnit(data, "OnUnitTurn"))
        {
            return;
        }

        TaskList.EnqueueTask(() => DoUnitTurnStart(data));
    }

    public virtual void DoUnitTurnStart(TriggerData data)
    {
        UTVisualizer.TurnHandler.ResetUnitActivation();
        isActivated = true;
        HighlightUnitIsActive();
    }

    public virtual void OnUnitTurnEnd(TriggerData data)
    {
        if (!IsForThisUnit(data, "OnUnitTurnEnd"))
        {
            return;
        }

        TaskList.EnqueueTask(DoUnitEndTurn());
    }

    public virtual IEnumerator DoUnitEndTurn()
    {
        isActivated = false;
        HighlightUnitIsInactive();
        yield break;
    }

    public virtual void OnRoundEnd()
    {
        isActivated = false;
    }

    #endregion

    #region Highlight and selection

    public virtual void HighlightUnitIsActive()
    {
    }

    public virtual void HighlightUnitIsSelectable()
    {
    }

    public virtual void HighlightUnitIsInactive()
    {
    }

    /// <summary>
    /// Hovering the unit (or its tile) shows its name, health and status effects in the hover
    /// panel, which the Unit Details key expands; minions add their radius preview.
    /// </summary>
    public virtual void OnMouseEnter()
    {
        if (!HasSpawnedVisually) return;

        InformationVisualizer.SetupRightHoverInformation(this);
    }

    public virtual void OnMouseExit()
    {
        InformationVisualizer.CloseCharacterInformation();
    }

    /// <summary>
    /// A click on the unit (or its tile or portrait) chooses it when it is offered for selection.
    /// </summary>
    public virtual void OnMouseDown()
    {
        if (EnabledForSelection)
        {
            Callback();
        }
    }

    protected override void OnEnableSelection()
    {
        DoEnableSelection();
    }

    public override void OnDisableSelection()
    {
        HighlightUnitIsInactive();
    }

    public virtual void DoEnableSelection()
    {
        HighlightUnitIsSelectable();
    }

    /// <summary>
    /// Hovering the unit's portrait shows its health bar and draws it above the others.
    /// </summary>
    public virtual void HighlightCharacterPortrait()
    {
        if (HealthBarUI)
        {
            HealthBarUI.SetActive(true);
        }

        if (VisualHandler)
        {
            VisualHandler.SetHighlightLayer();
        }
    }

    public virtual void UnhighlightCharacterPortrait()
    {
        if (HealthBarUI && !isActivated && !PermanentHealthbar && !characterUIEnabled)
        {
            HealthBarUI.SetActive(false);
        }

        if (VisualHandler)
        {
            VisualHandler.ResetLayer();
        }
    }

    /// <summary>
    /// Turns the unit's visual to face the tile (on the ground plane).
    /// </summary>
    public void TurnCharacterToTile(TileVisualizer tile)
    {
        if (tile == null)
        {
            return;
        }

        Vector3 direction = tile.transform.position - transform.position;
        direction.y = 0f;
        if (direction == Vector3.zero)
        {
            return;
        }

        Transform visual = CharacterVisual ? CharacterVisual : transform;
        visual.rotation = Quaternion.LookRotation(direction, Vector3.up);
    }

    #endregion

    #region Ability previews

    /// <summary>
    /// Shows, above the unit, what the selected ability would do to it (damage and healing ranges,
    /// health preview, push and pull).
    /// </summary>
    public void RefreshAbilityTargetingUI(bool ignoreSelf, bool show)
    {
        AbilityData ability = UTVisualizer.SelectedAbility;
        if (!show || ability == null || !IsAffectedByCurrentAbility(ignoreSelf))
        {
            if (AbilityTargetingUI)
            {
                AbilityTargetingUI.SetActive(false);
            }

            DisableHealthPreview();
            return;
        }

        string preview = ability.DisplayName ?? ability.AbilityId;
        bool showUI = false;

        int minDamage = 0, maxDamage = 0;
        foreach (string kind in new[] { "Physical", "Elemental", "Mental" })
        {
            minDamage += ability.ValueOf<int>("DamageMin" + kind);
            maxDamage += ability.ValueOf<int>("DamageMax" + kind);
        }

        int minHeal = ability.ValueOf<int>(Attr.HealingLow.ToString());
        int maxHeal = ability.ValueOf<int>(Attr.HealingHigh.ToString());
        bool isOwnSide = AbilityCaster != null && AbilityCaster.OwnerId == OwnerId;

        if (maxDamage > 0 && !isOwnSide)
        {
            preview += $"\n<color=orange>{minDamage}-{maxDamage} {UTVisualizer.InformationVisualizer.localizedDamageText}</color>";
            // The health that would be left after the highest and the lowest damage.
            EnableHealthPreview(healthCurrent - maxDamage, healthCurrent - minDamage);
            showUI = true;
        }
        else if (maxHeal > 0 && isOwnSide)
        {
            preview += $"\n<color=green>{minHeal}-{maxHeal} {UTVisualizer.InformationVisualizer.localizedHealText}</color>";
            EnableHealthPreview(Mathf.Min(healthMax, healthCurrent + minHeal), Mathf.Min(healthMax, healthCurrent + maxHeal));
            showUI = true;
        }

        if (movable)
        {
            int push = ability.ValueOf<int>(Attr.Push.ToString());
            int pull = ability.ValueOf<int>(Attr.Pull.ToString());
            if (push > 0)
            {
                preview += $"\n{UTVisualizer.InformationVisualizer.localizedPushText} {push}";
                showUI = true;
            }

            if (pull > 0)
            {
                preview += $"\n{UTVisualizer.InformationVisualizer.localizedPullText} {pull}";
                showUI = true;
            }
        }

        if (showUI && AbilityTargetingUI)
        {
            if (AbilityBoxtext)
            {
                AbilityBoxtext.text = preview;
            }

            AbilityTargetingUI.SetActive(true);
        }
    }

    /// <summary>
    /// The unit using the selected ability: the hero whose hand is up, or the acting enemy.
    /// </summary>
    private UnitVisualizer AbilityCaster => UTVisualizer.IsPlayerTurn
        ? (UnitVisualizer)UTVisualizer.AbilityHandler.CurrentCharacter
        : UTVisualizer.AbilityHandler.CurrentEnemy;

    private void EnableHealthPreview(int low, int high)
    {
        if (HealthBarUI)
        {
            HealthBarUI.SetActive(true);
        }

        if (HealthPreviewPanel)
        {
            HealthPreviewPanel.SetActive(true);
        }

        if (Healthtext)
        {
            Healthtext.text = low == high ? $"{Mathf.Max(0, low)}/{healthMax}" : $"{Mathf.Max(0, low)}-{Mathf.Max(0, high)}/{healthMax}";
        }
    }

    /// <summary>
    /// Whether the selected ability would affect this unit.
    /// </summary>
    public bool IsAffectedByCurrentAbility(bool ignoreSelf)
    {
        AbilityData ability = UTVisualizer.SelectedAbility;
        if (ability == null || !isAlive)
        {
            return false;
        }

        UnitVisualizer caster = AbilityCaster;
        if (caster == this)
        {
            return !ignoreSelf && ability.ValueOf<bool>(Attr.AffectsSelf.ToString());
        }

        bool ally = caster != null && caster.OwnerId == OwnerId;
        return ally ? ability.ValueOf<bool>(Attr.AffectsAllies.ToString()) : ability.ValueOf<bool>(Attr.AffectsEnemies.ToString());
    }

    /// <summary>
    /// Shows the collision damage this unit would take when the source pushes something into it.
    /// </summary>
    public void SetCollidedDamageTargetUI(UnitVisualizer source)
    {
        // The same collision rule as for obstacles: a fixed knockback of 7 through the damage
        // formula, with the source's attack damage and this unit's push damage reduction.
        int attackDamage = source != null ? source.Value<int>(UntamedTactics.Domain.Unit.UnitAttr.AttackDamage.ToString()) : 0;
        int reduction = Value<int>(UntamedTactics.Domain.Unit.UnitAttr.PushDamageReduction.ToString());
        int damage = UntamedTactics.GameAPI.CalculateDamage(attackDamage, UntamedTactics.MainGameFlow.CollisionDamage, reduction);

        if (AbilityBoxtext)
        {
            AbilityBoxtext.text =
                $"{UTVisualizer.InformationVisualizer.localizedCollisionDamageText} \n <color=orange>{damage} {UTVisualizer.InformationVisualizer.localizedDamageText}</color>";
        }

        if (AbilityTargetingUI)
        {
            AbilityTargetingUI.SetActive(true);
        }

        EnableHealthPreview(healthCurrent - damage, healthCurrent - damage);
    }

    public void DisableHealthPreview()
    {
        if (HealthPreviewPanel)
        {
            HealthPreviewPanel.SetActive(false);
        }

        UpdateHealthBar(healthCurrent);
    }

    #endregion

    #region Damage, popups and death

    private void OnUnitHealthUpdate(TriggerData data)
    {
        object[] p = data.Parameters;
        int newHealth = Convert.ToInt32(p[1]);
        int previousHealth = Convert.ToInt32(p[2]);
        bool isCrit = p.Length > 6 && p[6] is bool crit && crit;

        TaskList.EnqueueTask(DoHealthUpdate(newHealth, previousHealth, isCrit));
        TaskList.EnqueueDelay(0.1f);
    }

    /// <summary>
    /// Stores the new health and shows the change: a heal or damage popup with the amount.
    /// </summary>
    public IEnumerator DoHealthUpdate(int newHealth, int previousHealth, bool isCrit = false)
    {
        int change = newHealth - previousHealth;
        healthCurrent = newHealth;
        UpdateHealthBar(healthCurrent);

        if (change > 0)
        {
            SpawnTextPopup($"+{change}", Color.green);
        }
        else if (change < 0)
        {
            string crit = isCrit && UTVisualizer.InformationVisualizer != null
                ? $"{UTVisualizer.InformationVisualizer.localizedCriticalText}\n"
                : "";
            SpawnTextPopup($"{crit}{change}", Color.red);
            if (CharacterAnimator)
            {
                CharacterAnimator.SetTrigger("TakeDamage");
            }
        }

        yield break;
    }

    public virtual void OnUnitDodged(TriggerData data)
    {
        if (!IsForThisUnit(data, "OnUnitDodged"))
        {
            return;
        }

        TaskList.EnqueueTask(() =>
        {
            if (CharacterAnimator)
            {
                CharacterAnimator.SetTrigger("Dodge");
            }

            SpawnTextPopup(UTVisualizer.InformationVisualizer.localizedMissText ?? "", Color.white);
        });
        TaskList.EnqueueDelay(0.1f);
    }

    public virtual void OnUnitImmune(TriggerData data)
    {
        if (!IsForThisUnit(data, "OnUnitImmune"))
        {
            return;
        }

        TaskList.EnqueueTask(() => SpawnTextPopup(UTVisualizer.InformationVisualizer.localizedImmuneText ?? "", Color.white));
        TaskList.EnqueueDelay(0.1f);
    }

    public virtual void OnUnitResisted(TriggerData data)
    {
        TaskList.EnqueueTask(() => SpawnTextPopup(UTVisualizer.InformationVisualizer.localizedResistText ?? "", Color.green));
        TaskList.EnqueueDelay(0.1f);
    }

    public virtual void OnUnitNoDamage(TriggerData data)
    {
        if (!IsForThisUnit(data, "OnUnitNoDamage"))
        {
            return;
        }

        TaskList.EnqueueTask(() => SpawnTextPopup(UTVisualizer.InformationVisualizer.localizedNoDamageText ?? "", Color.white));
        TaskList.EnqueueDelay(0.1f);
    }

    public virtual void OnUnitTakeZeroDamage(TriggerData data)
    {
        if (!IsForThisUnit(data, "OnUnitTakeZeroDamage"))
        {
            return;
        }

        TaskList.EnqueueTask(() => SpawnTextPopup("0", Color.white));
        TaskList.EnqueueDelay(0.1f);
    }

    /// <summary>
    /// Plays the use of an ability by this unit (the cast animation, an enemy's area preview, a
    /// hero's card marked as played).
    /// </summary>
    public virtual void OnUnitUseAbility(TriggerData data)
    {
        if (!IsForThisUnit(data, "OnUnitUseAbility"))
        {
            return;
        }

        TaskList.EnqueueTask(DoUnitUseAbility(data));
    }

    public virtual IEnumerator DoUnitUseAbility(TriggerData data)
    {
        AbilityData ability = data.Parameters.Length > 1 ? data.Parameters[1] as AbilityData : null;
        TileVisualizer target = data.Parameters.Length > 2 && data.Parameters[2] is int tileId
            ? Registry.GetNestObjectVisualizer(tileId) as TileVisualizer
            : null;

        if (this is HeroVisualizer hero)
        {
            // The card counts as played this round (it comes back at RoundEnd).
            if (ability != null)
            {
                hero.AddToCardsPlayed(ability.AbilityId);
            }
        }
        else if (this is MinionVisualizer minion && ability != null && target != null && currentTile != null)
        {
            // An enemy shows where it aims before the effect lands.
            yield return StartCoroutine(minion.ShowAbilityArea(this, currentTile, target, ability));
        }

        if (target != null)
        {
            TurnCharacterToTile(target);
        }

        if (CharacterAnimator)
        {
            CharacterAnimator.SetTrigger("Attack");
        }

        yield return new WaitForSeconds(0.3f / animationSpeed);

        // What the ability summoned appears once it is cast.
        UTVisualizer.TurnHandler.SummonedUnits.ForEach(u => u.DoUnitSummon());
        UTVisualizer.TurnHandler.SummonedObstacles.ForEach(o => o.DoUnitSummon());
    }

    public virtual void OnUnitDeath(TriggerData data)
    {
        if (!IsForThisUnit(data, "OnUnitDeath"))
        {
            return;
        }

        isAlive = false;
        TaskList.EnqueueTask(DoUnitDeath());
    }

    /// <summary>
    /// The death animation, then the unit leaves its tile, the turn order and the battle.
    /// </summary>
    public virtual IEnumerator DoUnitDeath()
    {
        if (CharacterAnimator)
        {
            CharacterAnimator.SetBool("IsDead", true);
            CharacterAnimator.SetTrigger("Death");
        }

        if (HealthBarUI)
        {
            HealthBarUI.SetActive(false);
        }

        if (HighlightArrow)
        {
            HighlightArrow.SetActive(false);
        }

        yield return new WaitForSeconds(0.5f / animationSpeed);

        if (currentTile != null && currentTile.Character == this)
        {
            currentTile.ExitPlaceable();
        }

        UTVisualizer.TurnOrderHandler.UpdateOrder();
        UTVisualizer.TurnHandler.RemoveHero(this);
        UTVisualizer.TurnHandler.RemoveEnemy(this);
    }

    protected void SpawnTextPopup(string text, Color color)
    {
        if (DamagePopupPrefab == null)
        {
            return;
        }

        GameObject popup = Instantiate(DamagePopupPrefab);
        popup.SetActive(true);
        popup.GetComponent<DamagePopup>().SpawnSimpleTextPopup(this, text, color);
    }

    #endregion
}
