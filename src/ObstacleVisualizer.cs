/*
 * Shows one board obstacle in the scene and keeps that view in step with game events. OnVisualize
 * reads the obstacle's stored values, builds its visual from a data card, places it on its tile
 * and subscribes the event handlers. Each handler ignores events whose first parameter is not this
 * object's Id. Most reactions are pushed onto TaskList, so moves, health flashes, popups and
 * destruction play in the order they were queued. Hovering shows the information panel, the health
 * bar and, when the data card has a destroy ability, the tiles that ability would hit. The
 * handlers rely on currentTile, dataCard and VisualHandler, which OnVisualize sets first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using General.Colors;
using Nest.Core.Domain;
using Nest.Core.Domain.Messages;
using Nest.Components.Grid;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UntamedTactics;
using UntamedTactics.Domain;
using UntamedTactics.Generation;
using Tile = Nest.Components.Grid.Tile;
using Ability = UntamedTactics.Domain.Ability;
using Unit = UntamedTactics.Domain.Unit;
using static NestVisualizer;

public class ObstacleVisualizer : NestObjectVisualizer
{
    /// <summary>
    /// Design database that OnObstacleIdUpdate searches by obstacle id to find this obstacle's data
    /// card.
    /// </summary>
    public GameDesignDataCard GameDesign;
    public ObstacleDataCard dataCard;

    [Header("Attributes")] public int healthCurrent;
    public int healthMax;
    /// <summary>
    /// Set while DoHealthUpdate plays a damage flash. A second health loss that arrives during the
    /// flash skips the popup and flash but still stores the new health.
    /// </summary>
    private bool isTakingDamage;
    public string obstacleName;

    public bool destructable;
    public bool movable;

    public bool disablesTile;
    /// <summary>
    /// Mirrors currentTile.Id. It is set on first placement and again at the end of each MoveUnit.
    /// </summary>
    public int currentTileId;

    public bool isSelectable;
    public bool isActivated;
    public bool hasBeenActivated;

    public bool isMoving;
    public bool IsSummoned;

    public Transform ObstacleVisualTransform;
    public Transform AbilityEffectTransform;
    public Transform DeathCloudTransform;

    public GameObject WalkDustParticles;

    public Light Spotlight;

    public TileVisualizer currentTile;
    /// <summary>
    /// False until the first OnTileIdUpdate. That first call snaps the obstacle into place, and
    /// every later call animates a move.
    /// </summary>
    private bool InitialTilePositionUpdated;
    public GameObject ObjectAppearCloud;
    public GameObject DamageParticlePrefab;
    public InformationVisualizer InformationVisualizer;

    [Header("Sound")]
    public AudioSource AudioSource;

    private AudioClip[] DestructionSound;

    [Header("Components")]
    public Animator ObstacleAnimator;

    public ObjectVisualHandler VisualHandler;

    [Header("Character UI")]
    public Canvas Canvas;

    public GameObject DamagePopupPrefab;
    public bool characterUIEnabled;
    public GameObject HealthBarUI;
    public Image Healthbar;
    public TextMeshProUGUI Healthtext;
    public GameObject AbilityTargetingUI;
    public TextMeshProUGUI AbilityBoxtext;

    [Header("Portrait")]
    public Sprite portraitSprite;

    public GameObject HealthPreviewPanel;
    public Image HealthPreviewBack;
    public Image HealthPreviewMid;
    public Image HealthPreviewFront;

    /// <summary>
    /// Seconds for an animated move at speed 1. MoveToTarget divides it by animationSpeed, so a
    /// speed of 2 gives 0.1 seconds.
    /// </summary>
    private float movementDuration = 0.2f;
    private float animationSpeed = 1f;
    /// <summary>
    /// Set by OnUnitTeleport so that the next TileId change makes an instant move rather than an
    /// animated one. OnTileIdUpdate clears it.
    /// </summary>
    private bool isTeleporting;

    /// <summary>
    /// Redraws the health bar every frame from healthCurrent, so health updates only need to set
    /// that field.
    /// </summary>
    public void Update()
    {
        UpdateHealthBar(healthCurrent);
    }

    /// <summary>
    /// Moves the visual into the highlighted or unselectable sorting layer. It does nothing until
    /// SetupObstacleVisual has assigned a VisualHandler.
    /// </summary>
    public void SwitchSortingGroup(bool highlighted)
    {
        if (!VisualHandler)
            return;

        if (highlighted)
        {
            print("highlit");
            VisualHandler.SetSortingLayer(SortingGroup.Highlighted);
            return;
        }

        VisualHandler.SetSortingLayer(SortingGroup.Unselectable);
        print("unhighlit");
    }

    /// <summary>
    /// Runs the setup in order. It looks up the tile, applies the obstacle id, reads the flags,
    /// places the obstacle on its tile, reads health and subscribes to events.
    /// </summary>
    public override void OnVisualize()
    {
        Events.Instance.Subscribe<OnGameEvent>(OnUnitSummoned);
        UTVisualizer.TurnHandler.AddObstacle(this);

        // OnObstacleIdUpdate reads currentTile for wall height, so the tile is looked up here,
        // before TileId is applied below. For a wall id, currentTile must already be set at this point.
        currentTile = Registry.GetNestObjectVisualizer(GetValue<int>("TileId")) as TileVisualizer;
        var obstacleId = GetValue<string>("ObstacleId");
        OnObstacleIdUpdate(obstacleId);

        destructable = GetValue<bool>("Destructable");
        movable = GetValue<bool>("Movable");
        disablesTile = GetValue<bool>("DisablesTile");

        var tileId = GetValue<int>("TileId");
        AddValueListener<int>("TileId", OnTileIdUpdate);
        OnTileIdUpdate(tileId);

        var coordinates = GetValue<Coordinates>("Coordinates");

        // Places the root transform under the tile's character slot so the obstacle follows the
        // tile.
        GetComponentInParent<Transform>().SetParent(currentTile.CharacterSlot);

        // Health is read through the names of the Unit attribute enum. Only max health gets a
        // value listener. Current health changes arrive through the OnUnitHealthUpdate game event.
        var currentHealth = GetValue<int>(Unit.UnitAttr.CurrentHealth.ToString());
        healthCurrent = currentHealth;
        healthMax = GetValue<int>(Unit.UnitAttr.MaxHealth.ToString());
        AddValueListener<int>(Unit.UnitAttr.MaxHealth.ToString(), OnMaxHealthUpdate);

        InformationVisualizer = UTVisualizer.InformationVisualizer;

        // Copies the global game speed so that move and wait durations scale with it.
        SetAnimationSpeed(UTVisualizer.GameSpeedMultiplier);

        Events.Instance.Subscribe<OnGameEvent>(OnObstacleDestroyed);
        Events.Instance.Subscribe<OnGameEvent>(OnUnitDodged);
        Events.Instance.Subscribe<OnGameEvent>(OnUnitImmune);
        Events.Instance.Subscribe<OnGameEvent>(OnEntityPush);
        Events.Instance.Subscribe<OnGameEvent>(OnEntityCollided);
        Events.Instance.Subscribe<OnGameEvent>(OnGameEvent);
    }

    /// <summary>
    /// Drops all seven subscriptions made in OnVisualize. Destroy is queued on TaskList, so
    /// animations already queued for this obstacle still run first.
    /// </summary>
    protected override void OnRemove()
    {
        Events.Instance.Unsubscribe<OnGameEvent>(OnObstacleDestroyed);
        Events.Instance.Unsubscribe<OnGameEvent>(OnUnitSummoned);
        Events.Instance.Unsubscribe<OnGameEvent>(OnUnitDodged);
        Events.Instance.Unsubscribe<OnGameEvent>(OnUnitImmune);
        Events.Instance.Unsubscribe<OnGameEvent>(OnEntityPush);
        Events.Instance.Unsubscribe<OnGameEvent>(OnEntityCollided);
        Events.Instance.Unsubscribe<OnGameEvent>(OnGameEvent);

        TaskList.EnqueueTask(() => { Destroy(gameObject); });
    }

    /// <summary>
    /// Routes id-targeted triggers to their handlers. Events with no parameters, or whose first
    /// parameter is not an int equal to Id, are ignored.
    /// </summary>
    private void OnGameEvent(TriggerData gameEvent)
    {
        if (gameEvent.Parameters.Length == 0 || !(gameEvent.Parameters[0] is int unitId) || unitId != Id)
            return;

        switch (gameEvent.TriggerType)
        {
            case "OnUnitTeleport":
                OnUnitTeleport((int)gameEvent.Parameters[0], (int)gameEvent.Parameters[1]);
                break;
            case "OnUnitHealthUpdate":
                // Parameter layout: unit id, new health, previous health, source type, source id,
                // damage type and a crit flag.
                OnUnitHealthUpdate((int)gameEvent.Parameters[0], (int)gameEvent.Parameters[1], (int)gameEvent.Parameters[2], (int)gameEvent.Parameters[3], (int)gameEvent.Parameters[4], (int)gameEvent.Parameters[5], (bool)gameEvent.Parameters[6]);
                break;
            case "OnUnitPushStart":
                OnUnitPushStart();
                break;
            case "OnUnitPullStart":
                OnUnitPullStart();
                break;
            case "OnUnitPushPullEnd":
                OnUnitPushPullEnd();
                break;
            default:
                return;
        }
    }

    /// <summary>
    /// Handles a change of the obstacle's TileId. The first call places the obstacle directly and
    /// registers it with the tile. Later calls queue an instant move after a teleport, or an
    /// animated move otherwise.
    /// </summary>
    public void OnTileIdUpdate(int id)
    {
        var tile = Registry.GetNestObjectVisualizer(id) as TileVisualizer;

        if (!InitialTilePositionUpdated)
        {
            InitialTilePositionUpdated = true;
            currentTileId = tile!.Id;
            currentTile = tile;

            // Snaps to the slot position immediately, since no earlier position exists to animate
            // from.
            transform.position = currentTile!.CharacterSlot.position;
            tile.EnterPlaceable(this);

            return;
        }

        if (isTeleporting)
        {
            isTeleporting = false;
            TaskList.EnqueueTask(MoveUnit(tile, true));
            return;
        }

        TaskList.EnqueueTask(MoveUnit(tile));

    }

    public void OnTileEffectApply(TriggerData data)
    {
        if (data.TriggerType == "OnTileEffectApply" && data.Parameters[0].ToString() == Id.ToString())
        {
        }

    }

    /// <summary>
    /// Loads the data card for this id and applies its name, a random visual, the portrait and the
    /// destruction sounds. An unknown id logs a warning and leaves the earlier values in place.
    /// </summary>
    public virtual void OnObstacleIdUpdate(string id)
    {
        dataCard = GameDesign.GetDataCard(id) as ObstacleDataCard;

        if (dataCard == null) {
            Debug.LogWarning($"Obstacle {id} not found in game design databse. Please refresh database");
            return;
        }

        obstacleName = dataCard.LocalizedDisplayName;

        if (dataCard.VisualPrefabs.Length > 0) {
            // Random.Range with ints excludes the upper bound. With three prefabs, it picks index
            // 0, 1 or 2.
            SetupObstacleVisual(dataCard.VisualPrefabs[UnityEngine.Random.Range(0, dataCard.VisualPrefabs.Length)]);
        }

        portraitSprite = dataCard.Sprite;

        DestructionSound = dataCard.OnDestroySounds;

        // Any id containing "wall", in any letter case, raises the current tile's height by one.
        // This is why currentTile must be set before this runs.
        if (id.ToLower().Contains("wall")) {
            currentTile.SetHeight(currentTile.Height + 1);
        }
    }

    /// <summary>
    /// Creates the visual from a prefab and parents it under ObstacleVisualTransform. It keeps the
    /// prefab's own local pose when OverrideTransform is set. Otherwise it centres the visual on
    /// the parent with zero local rotation.
    /// </summary>
    public void SetupObstacleVisual(GameObject character)
    {
        var newVisual = Instantiate(character);
        // Captured before SetParent, because reparenting would change the local values.
        Vector3 prevLocalPos = newVisual.transform.localPosition;
        Vector3 prevLocalRot = newVisual.transform.localEulerAngles;
        VisualHandler = newVisual.GetComponent<ObjectVisualHandler>();
        newVisual.transform.SetParent(ObstacleVisualTransform);
        if (VisualHandler.OverrideTransform)
        {
            newVisual.transform.localPosition = prevLocalPos;
            newVisual.transform.localEulerAngles = prevLocalRot;
        }
        else
        {
            newVisual.transform.position = ObstacleVisualTransform.position;
            newVisual.transform.localEulerAngles = Vector3.zero;
        }

        ObstacleAnimator = newVisual.GetComponent<Animator>();
    }

    /// <summary>
    /// Queues the new max health so it takes effect in order with other queued visuals. A short
    /// delay follows.
    /// </summary>
    public virtual void OnMaxHealthUpdate(int health)
    {
        TaskList.EnqueueTask(() => { healthMax = health; });

        TaskList.EnqueueDelay(0.1f);
    }

    private void OnUnitHealthUpdate(int unitId, int newHealth, int previousHealth, int sourceType, int sourceId, int damageType, bool isCrit)
    {
        if (unitId != Id) return;


        // Enum.ToObject casts the raw ints to the enums without checking that the values are
        // defined.
        DamageSourceType dmgType = (DamageSourceType)Enum.ToObject(typeof(DamageSourceType), sourceType);
        DamageType damType = (DamageType)Enum.ToObject(typeof(DamageType), damageType);

        TaskList.EnqueueTask(DoHealthUpdate(newHealth, previousHealth, dmgType, sourceId, damType, false));

        TaskList.EnqueueDelay(0.1f);
    }

    /// <summary>
    /// Plays a health change and then stores newHealth. The difference is new minus previous, so
    /// going from 10 to 7 gives -3 and takes the damage branch. Going from 7 to 10 gives +3 and
    /// calls OnHeal.
    /// </summary>
    public IEnumerator DoHealthUpdate(int newHealth, int previousHealth, DamageSourceType dmgType = DamageSourceType.Ability, int source = 0, DamageType damType = DamageType.Physical, bool isCrit = false)
    {
        var amountLost = newHealth - previousHealth;

        if (amountLost > 0)
        {
            OnHeal(amountLost, isCrit);
        }
        else if (amountLost < 0 && !isTakingDamage)
        {
            isTakingDamage = true;
            AbilityData destroyAbility = null;
            // When the loss drops health to zero or below and the card has a destroy ability, the
            // hit area is shown for half a second before the damage popup.
            if (newHealth <= 0 && dataCard.AbilityOnDestroy != null)
                destroyAbility = ObjectFactory.Instance.GenerateDefaultAbility(dataCard.AbilityOnDestroy.Name);
            
            if (destroyAbility != null)
            {
                UTVisualizer.TileHandler.CurrentAbility = destroyAbility;
                UTVisualizer.SelectedAbility = destroyAbility;
                UTVisualizer.TileHandler.ShowTargetedTilesObject(currentTile, destroyAbility, 4);
                yield return new WaitForSeconds(0.5f);
                UTVisualizer.TileHandler.ResetAllTiles();
            }

            // Negative for damage. In the example, -3 is passed on, and the popup text shows "-3".
            var total = newHealth - previousHealth;
            OnTakeDamage(total, dmgType, source, damType, isCrit);

            // Tints the material red for a quarter second as a hit flash, then restores it and
            // releases the isTakingDamage guard.
            VisualHandler.SetMaterialColor(Colors.Red);
            yield return new WaitForSeconds(0.25f);
            VisualHandler.ResetMaterialColor();
            isTakingDamage = false;
        }
        healthCurrent = newHealth;
    }

    /// <summary>
    /// Gives the localized critical label plus a line break for a crit, or an empty string
    /// otherwise. The result is used as a popup prefix.
    /// </summary>
    private string IsCriticalHit(bool isCrit) => !isCrit ? "" : $"{UTVisualizer.InformationVisualizer.localizedCriticalText}\n";

    /// <summary>
    /// Shows the health bar, plays a random destruction sound and spawns hit particles. Then it
    /// shows a popup that depends on the amount and source type.
    /// </summary>
    public virtual void OnTakeDamage(int amount, DamageSourceType dmgType = DamageSourceType.Ability, int source = 0, DamageType damType = DamageType.Physical, bool isCrit = false)
    {
        HealthBarUI.SetActive(true);

        if (DestructionSound.Length > 0)
        { SoundController.Instance?.PlayEffect(DestructionSound[UnityEngine.Random.Range(0, DestructionSound.Length)], 0.5f); }
        Instantiate(DamageParticlePrefab, AbilityEffectTransform);

        if (amount != 0)
            ScreenShake.Instance.ShakeScreen(0.35f, 0.2f);

        // A zero amount shows the no-damage text, skips the screen shake and the damage popup, and
        // closes the bar after a delay.
        if (amount == 0)
        {
            StartCoroutine(SpawnPopupImmune(UTVisualizer.InformationVisualizer.localizedNoDamageText ?? "",
                Color.white));
            StartCoroutine(CloseHealthBar());
            return;
        }

        // Fall damage adds the push label and shows in red. Ability and passive damage use the
        // damage type's colour. Both then jump to the Reflect case, which only closes the bar, so
        // reflect damage shows no popup. Any other source type throws.
        switch (dmgType)
        {
            case DamageSourceType.Fall:
                SpawnTextPopup($"{IsCriticalHit(isCrit)}{amount}({UTVisualizer.InformationVisualizer.localizedPushText})", Color.red);
                goto case DamageSourceType.Reflect;
            case DamageSourceType.Ability:
            case DamageSourceType.Passive:
                SpawnTextPopup($"{IsCriticalHit(isCrit)}{amount}", GetDamageTypeColor(damType));
                goto case DamageSourceType.Reflect;
            case DamageSourceType.Reflect:
                StartCoroutine(CloseHealthBar());
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(dmgType), dmgType, null);
        }
    }

    /// <summary>
    /// Maps each damage type to its popup colour. Types not listed use white.
    /// </summary>
    private Color GetDamageTypeColor(DamageType damType)
    {
        return damType switch
        {
            DamageType.Physical => Colors.Orange,
            DamageType.Arcane => Color.magenta,
            DamageType.Pure => Colors.Blue,
            DamageType.Slash => Color.red,
            _ => Color.white
        };
    }

    /// <summary>
    /// Shows the collision damage preview. A fixed knockback of 7, this object's attack damage and
    /// its push damage reduction go to GameAPI.CalculateDamage.
    /// </summary>
    public void SetCollidedDamageTargetUI()
    {
        int knockback = 7;
        var attackDamage = Value<int>(Unit.UnitAttr.AttackDamage.ToString());
        var pushDamageReduction = Value<int>(Unit.UnitAttr.PushDamageReduction.ToString());

        int totalDamage = GameAPI.CalculateDamage(attackDamage, knockback, pushDamageReduction);

        AbilityBoxtext.text =
            $"{UTVisualizer.InformationVisualizer.localizedCollisionDamageText} \n <color=orange>{totalDamage} {UTVisualizer.InformationVisualizer.localizedDamageText}</color>";
        AbilityTargetingUI.SetActive(true);
    }

    /// <summary>
    /// Hides the health bar after one second unless the obstacle is activated.
    /// </summary>
    IEnumerator CloseHealthBar()
    {
        yield return new WaitForSeconds(1f);
        if (!isActivated)
            HealthBarUI.SetActive(false);
    }

    /// <summary>
    /// Hook for health increases from DoHealthUpdate. It does nothing here, so subclasses can
    /// override it.
    /// </summary>
    public virtual void OnHeal(int amount, bool isCrit)
    {
    }

    public void OnUnitResisted(TriggerData data)
    {
        // Compares ids as strings, so an id matches whatever boxed type carries it, as long as the
        // text is equal.
        if (data.TriggerType != "OnUnitResisted" || data.Parameters[0].ToString() != Id.ToString())
            return;

        TaskList.EnqueueTask(() =>
        {
            SpawnTextPopup(UTVisualizer.InformationVisualizer.localizedResistText ?? "", Color.green);
        });

        TaskList.EnqueueDelay(0.1f);
    }

    public void OnUnitDodged(TriggerData data)
    {
        if (data.TriggerType != "OnUnitDodged" || data.Parameters[0].ToString() != Id.ToString())
            return;

        TaskList.EnqueueTask(() =>
        {
            SpawnTextPopup(UTVisualizer.InformationVisualizer.localizedMissText ?? "", Color.white);
        });

        TaskList.EnqueueDelay(0.1f);
    }

    public void OnUnitImmune(TriggerData data)
    {
        if (data.TriggerType != "OnUnitImmune" || data.Parameters[0].ToString() != Id.ToString())
            return;

        TaskList.EnqueueTask(() =>
         {
             StartCoroutine(SpawnPopupImmune(UTVisualizer.InformationVisualizer.localizedImmuneText ?? "", Color.white));
         });

        TaskList.EnqueueDelay(0.1f);
    }

    /// <summary>
    /// Hides the visual and marks the obstacle as summoned until DoUnitSummon shows it again.
    /// </summary>
    public void OnUnitSummoned(TriggerData data)
    {
        // Ignore events not intended for the character
        if (data.TriggerType != "OnUnitSummoned" || data.Parameters[0].ToString() != Id.ToString())
            return;

        VisualHandler.ToggleVisual(false);
        Debug.Log($"[Summon] {obstacleName} was summoned!");
        IsSummoned = true;
    }

    /// <summary>
    /// Ends the summoned state. The VisualHandler check uses Unity's null test, so a missing or
    /// destroyed handler is skipped.
    /// </summary>
    public void DoUnitSummon()
    {
        IsSummoned = false;

        if (VisualHandler)
            VisualHandler.ToggleVisual(true);
    }

    public void OnObstacleDestroyed(TriggerData data)
    {
        // Ignore events not intended for the character
        if (data.TriggerType != "OnObstacleDestroyed" || data.Parameters[0].ToString() != Id.ToString())
            return;

        // Queued so destruction plays after any damage animation already in TaskList.
        TaskList.EnqueueTask(DoUnitDeath());
    }

    /// <summary>
    /// Plays the cloud, then makes the material fully clear and drops the obstacle from the turn
    /// handler. Die is started rather than yielded, so the queued task ends here and does not wait
    /// for the deactivation.
    /// </summary>
    IEnumerator DoUnitDeath()
    {
        Instantiate(ObjectAppearCloud, DeathCloudTransform);

        yield return new WaitForSeconds(0.1f);

        VisualHandler.SetMaterialColor(Color.clear);
        UTVisualizer.TurnHandler.RemoveObstacle(this);

        StartCoroutine(Die());
    }

    /// <summary>
    /// Frees the tile at once, then deactivates the object after 0.8 seconds so the cloud can
    /// finish.
    /// </summary>
    IEnumerator Die()
    {
        currentTile.ExitPlaceable();

        yield return new WaitForSeconds(0.8f);

        gameObject.SetActive(false);

    }

    /// <summary>
    /// Fill is a fraction of max health. At 7 of 10, the fill is 0.7 and the text reads "7/10".
    /// </summary>
    public virtual void UpdateHealthBar(int health)
    {
        Healthbar.fillAmount = (float)health / healthMax;
        Healthtext.text = $"{health}/{healthMax}";
    }

    public virtual void OnEntityCollided(TriggerData data)
    {
        // Ignore events not intended for the character
        if (data.TriggerType != "OnEntityCollided" || data.Parameters[0].ToString() != Id.ToString())
            return;
    }

    /// <summary>
    /// Accepts both the move and push triggers. Unlike the string comparisons in the other
    /// handlers, it casts the first parameter directly to int.
    /// </summary>
    public virtual void OnEntityPush(TriggerData data)
    {
        if (data.TriggerType != "OnEntityMove" && data.TriggerType != "OnUnitPush")
            return;

        if ((int)data.Parameters[0] != Id) return;

        print("Push received");
        DoEntityPush(data);
    }

    public virtual void DoEntityPush(TriggerData data)
    {
        print("Push done");
        // Parameter 1 is an object array of tile ids, which is turned into the path's tile
        // visualizers.
        var path = ((object[])data.Parameters[1]).Select(s => (int)s).Select(x => Registry.GetVisualizer(x) as TileVisualizer).ToArray();
    }

    /// <summary>
    /// Queues an instant move to the target tile and sets isTeleporting so that the following
    /// TileId change is also handled without animation.
    /// </summary>
    void OnUnitTeleport(int unitId, int tileId)
    {
        if (Id != unitId) return;

        var tileVisualizer = Registry.GetNestObjectVisualizer(tileId) as TileVisualizer;

        TaskList.EnqueueTask(MoveUnit(tileVisualizer, true));

        isTeleporting = true;
    }

    /// <summary>
    /// Queued so the dust and moving flag switch on when the push animation reaches the front of
    /// the queue.
    /// </summary>
    void OnUnitPushStart()
    {
        TaskList.EnqueueTask(() =>
        {
            isMoving = true;
            WalkDustParticles.SetActive(true);
        });
    }

    /// <summary>
    /// Pulls use the same start effect as pushes.
    /// </summary>
    void OnUnitPullStart()
    {
        OnUnitPushStart();
    }

    void OnUnitPushPullEnd()
    {
        TaskList.EnqueueTask(() =>
        {
            WalkDustParticles.SetActive(false);

            isMoving = false;
        });
    }

    /// <summary>
    /// Frees the old tile, moves instantly or animates to the new tile's slot, shakes the tile,
    /// waits a short time scaled by speed, and then registers on the new tile. currentTile and
    /// currentTileId change only at the end, so during the move they still point at the old tile.
    /// </summary>
    protected IEnumerator MoveUnit(TileVisualizer tile, bool moveInstantly = false)
    {
        // Exits the old tile only if it holds this obstacle, so a tile already taken by something
        // else is left alone.
        if (currentTile.Obstacle == this)
            currentTile.ExitPlaceable();

        GetComponentInParent<Transform>().SetParent(tile.CharacterSlot);


        if (moveInstantly)
        {
            transform.parent = tile.CharacterSlot;
            transform.localPosition = Vector3.zero;
            transform.rotation = tile.CharacterSlot.rotation;
        }
        else
        {
            yield return StartCoroutine(MoveToTarget(tile.CharacterSlot));
        }

        tile.ShakeTile();

        yield return new WaitForSeconds(0.1f / animationSpeed);
        // Skips the registration if the tile already lists this object, so the same object is not
        // entered twice.
        if (tile.Character != this)
            tile.EnterPlaceable(this);
        currentTileId = tile.Id;
        currentTile = tile;
    }

    /// <summary>
    /// Reparents to the target and interpolates the local position to zero and the rotation to the
    /// target's rotation. The timer starts at one frame's delta, so the first frame already moves.
    /// With a duration of 0.2 and speed 1, the obstacle is halfway there at 0.1 seconds. The final
    /// lines snap it exactly onto the target.
    /// </summary>
    public virtual IEnumerator MoveToTarget(Transform target)
    {
        transform.parent = target;

        float totalTime = Time.deltaTime;

        Vector3 originalPos = transform.localPosition;
        Quaternion originalRot = transform.rotation;

        while (totalTime < movementDuration / animationSpeed)
        {
            float u = Mathf.Min(totalTime / (movementDuration / animationSpeed), 1);
            transform.localPosition = Vector3.Lerp(originalPos, Vector3.zero, u);
            transform.rotation = Quaternion.Lerp(originalRot, target.rotation, u);
            totalTime += Time.deltaTime;
            yield return null;
        }

        transform.localPosition = Vector3.zero;
        transform.rotation = target.rotation;
    }

    /// <summary>
    /// Called by Unity when the pointer enters this object's collider. It fills the information
    /// panel and lights the spotlight.
    /// </summary>
    public virtual void OnMouseEnter()
    {
        InformationVisualizer.SetupInformation(this);
        Spotlight.range = 16;

        // Show Targeted Tiles while hovering over an obstacle with a destroy ability
        AbilityData ability = null;

        // A fresh destroy ability is generated on each hover and set as the current and selected
        // ability, so its targeted tiles are shown.
        if (ability == null && dataCard.AbilityOnDestroy != null)
        {
            ability = ObjectFactory.Instance.GenerateDefaultAbility(dataCard.AbilityOnDestroy.Name);
        }

        if (ability != null)
        {
            UTVisualizer.TileHandler.CurrentAbility = ability;
            UTVisualizer.SelectedAbility = ability;
            UTVisualizer.TileHandler.ShowTargetedTilesObject(currentTile, ability, 0);
        }

        // Show Character UI while hovering
        if (characterUIEnabled) return;

        // Enable Character UI
        characterUIEnabled = true;

        // The health bar is shown only for destructible obstacles, and only once for each hover.
        if (HealthBarUI && dataCard.Destructible)
            HealthBarUI.SetActive(characterUIEnabled);
    }

    /// <summary>
    /// Clears the current ability only during the player's turn while the move action is active. It
    /// always untargets the tiles, closes the panel and turns off the spotlight.
    /// </summary>
    public virtual void OnMouseExit()
    {
        if (UTVisualizer.IsPlayerTurn && UTVisualizer.TileHandler.MoveAction.IsActive)
        {
            UTVisualizer.TileHandler.CurrentAbility = null;
        }

        UTVisualizer.TileHandler.UntargetAllTiles(true);

        InformationVisualizer.CloseCharacterInformation();
        Spotlight.range = 0;

        // Show Character UI while hovering
        if (!characterUIEnabled) return;

        // Disable Character UI
        characterUIEnabled = false;
        HealthBarUI.SetActive(false);
    }

    public void SetAnimationSpeed(float speed) => animationSpeed = speed;

    /// <summary>
    /// True only when the selected ability has the object-status attribute and that attribute is
    /// true. With no selected ability, it returns false.
    /// </summary>
    public bool IsAffectedByCurrentAbility()
    {
        if (UTVisualizer.SelectedAbility != null)
        {
            if (UTVisualizer.SelectedAbility.HasAttribute(Ability.Attr.IsObjectStatus.ToString()))
            {
                return UTVisualizer.SelectedAbility.GetValue<bool>(Ability.Attr.IsObjectStatus.ToString());
            }
        }
        return false;
    }

    /// <summary>
    /// Builds the targeting preview for the selected ability. Only one damage pair is read, chosen
    /// in this order: push, offensive, then bonus. For example, offensive damage of 3-5 at 10
    /// health gives "3-5" and a preview of 5, 7 and 10.
    /// </summary>
    public void RefreshAbilityTargetingUI()
    {
        var ability = UTVisualizer.SelectedAbility;

        if (ability == null) return;

        if (!IsAffectedByCurrentAbility()) { return; }

        var card = UTVisualizer.SessionController.GameDesignCard.GetDataCard(ability.AbilityId) as AbilityDataCard;

        if (card == null) return;

        bool shouldShowTargetUI = false;

        string preview = card.LocalizedDisplayName;

        int minPushDamage = 0, maxPushDamage = 0;
        int minOffensiveDamage = 0, maxOffensiveDamage = 0;
        int minHeal = 0, maxHeal = 0;

        if (ability.HasAttribute(Ability.Attr.PushDamageLow.ToString()))
        {
            minPushDamage = ability.GetValue<int>(Ability.Attr.PushDamageLow.ToString());
            maxPushDamage = ability.GetValue<int>(Ability.Attr.PushDamageHigh.ToString());
        } else if (ability.HasAttribute(Ability.Attr.OffensiveDamageLow.ToString()))
        {
            minOffensiveDamage = ability.GetValue<int>(Ability.Attr.OffensiveDamageLow.ToString());
            maxOffensiveDamage = ability.GetValue<int>(Ability.Attr.OffensiveDamageHigh.ToString());
        } else if (ability.HasAttribute(Ability.Attr.BonusDamageLow.ToString()))
        {
            minHeal = ability.GetValue<int>(Ability.Attr.BonusDamageLow.ToString());
            maxHeal = ability.GetValue<int>(Ability.Attr.BonusDamageHigh.ToString());
        }


        bool shouldShowDamage = (maxOffensiveDamage > 0 || maxPushDamage > 0 || maxHeal > 0);

        // Healing is shown only when no damage pair applies. The damage branch comes first.
        bool shouldShowHealing = (ability.HasAttribute(Ability.Attr.HealingLow.ToString()) && ability.GetValue<int>(Ability.Attr.HealingLow.ToString()) > 0);
        int pushDistance = ability.HasAttribute(Ability.Attr.Push.ToString()) ? ability.GetValue<int>(Ability.Attr.Push.ToString()) : 0;
        int pullDistance = ability.HasAttribute(Ability.Attr.Pull.ToString()) ? ability.GetValue<int>(Ability.Attr.Pull.ToString()) : 0;
        if (shouldShowDamage)
        {
            int min = minOffensiveDamage + minPushDamage + minHeal;
            int max = maxOffensiveDamage + maxPushDamage + maxHeal;

            preview += $"\n<color=orange>{min}-{max} {UTVisualizer.InformationVisualizer.localizedDamageText}</color>";

            EnableHealthPreview(healthCurrent - max, healthCurrent - min, healthCurrent, healthMax);

            shouldShowTargetUI = true;

        } else if (shouldShowHealing)
        {
            int minHealing = ability.ValueOf<int>(Ability.Attr.HealingLow.ToString());
            int maxHealing = ability.ValueOf<int>(Ability.Attr.HealingHigh.ToString());

            preview += $"\n<color=green>{minHealing}-{maxHealing} {UTVisualizer.InformationVisualizer.localizedHealText}</color>";

            EnableHealthPreview(healthCurrent, healthCurrent + minHealing, healthCurrent + maxHealing, healthMax);

            shouldShowTargetUI = true;

        }

        // Push and pull lines are added only when the stored "movable" value is true.
        if (Value<bool>("movable"))
        {
            if (pushDistance > 0)
            {
                preview += $"\n {UTVisualizer.InformationVisualizer.localizedPushText} {pushDistance}";
                shouldShowTargetUI = true;
            }

            if (pullDistance > 0)
            {
                preview += $"\n{UTVisualizer.InformationVisualizer.localizedPullText} {pullDistance}";
                shouldShowTargetUI = true;
            }
        }

        if (shouldShowTargetUI)
        {
            SetAbilityTargetUI(preview);
        }
    }

    public void SetAbilityTargetUI(string text)
    {
        AbilityBoxtext.text = text;
        AbilityTargetingUI.SetActive(true);
    }

    /// <summary>
    /// Turns the three health values into fractions of maxHealth. With 5, 7 and 10 out of 10, these
    /// are 0.5, 0.7 and 1.0. The back image gets the largest fraction and the front image the
    /// smallest.
    /// </summary>
    public void EnableHealthPreview(int low, int mid, int max, int maxHealth)
    {
        float backWidth = (float)low / maxHealth;
        float midWidth = (float)mid / maxHealth;
        float frontWidth = (float)max / maxHealth;

        HealthPreviewPanel.SetActive(true);
        HealthPreviewBack.fillAmount = frontWidth;
        HealthPreviewMid.fillAmount = midWidth;
        HealthPreviewFront.fillAmount = backWidth;
    }

    /// <summary>
    /// Hides both the health bar and the preview panel.
    /// </summary>
    public void DisableHealthPreview()
    {
        HealthBarUI.SetActive(false);
        HealthPreviewPanel.SetActive(false);
    }


    /// <summary>
    /// Creates a popup instance and lets its DamagePopup place it against this obstacle.
    /// </summary>
    void SpawnTextPopup(string text, Color color)
    {
        GameObject dmgPopup = Instantiate(DamagePopupPrefab);


        dmgPopup.GetComponent<DamagePopup>().SpawnDamagePopup(this, text, (Color32)color);
    }
    
    /// <summary>
    /// Uses Unity's null check on the game object, so nothing is spawned for a destroyed obstacle.
    /// </summary>
    IEnumerator SpawnPopupImmune(string text, Color color)
    {
        if (!gameObject)
            yield break;
        
        GameObject dmgPopup = Instantiate(DamagePopupPrefab);
        dmgPopup.SetActive(true);
        dmgPopup.GetComponent<DamagePopup>().SpawnImmunePopup(this, text, (Color32)color);

        yield return new WaitForSeconds(0.1f);
    }

}
