/*
 * Drives the on-screen state of one board tile from the values of its underlying object.
 * OnVisualize reads the coordinates, tile type, effect and objective flags, registers listeners
 * for them, and applies the first tile type right away; later type changes are queued and rebuilt
 * by DoSetTileType. Highlight state lives in the flags isActive, isHighlighted, isTargeted,
 * IsShowingRange, previousHighlight and highlightCurrent, which EnableHighlight, IsBeingTargeted,
 * IsNotBeingTargeted and ResetTileHighlight read and restore. Pointer events route into HoverTile,
 * UnhoverTile and ClickTile, which forward to whichever character, obstacle or interactable the
 * EnterPlaceable overloads recorded and call into UTVisualizer.TileHandler for targeting and move
 * previews.
 */
using System.Collections.Generic;
using System.Linq;
using Nest.Components.Grid;
using Nest.Core;
using UnityEngine;
using UnityEngine.EventSystems;
using UntamedTactics;
using UntamedTactics.Domain.Tile;

/// <summary>
/// Tile objects for Level Editor
/// </summary>
public class TileVisualizer : NestObjectVisualizer, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
{
    [Header("General")]
    public string tileType;
    /// <summary>
    /// Set from "tileEffectType" in OnVisualize and replaced by OnChangeTileEffect, which also
    /// blanks tileEffectDescription.
    /// </summary>
    public string tileEffect;
    public string tileEffectDescription;
    
    /// <summary>
    /// Position is the world point from UTVisualizer.TranslateCoordinates; SetHeight later moves
    /// the transform's y, but Position keeps the translated value.
    /// </summary>
    public Coordinates TileCoordinates;
    public Vector3 Position;
    
    /// <summary>
    /// DoSetTileType searches this table by Name; CurrentTileType stays null when no entry matches
    /// the id.
    /// </summary>
    public TileTypeDataCard[] TileTypes;
    public TileTypeDataCard CurrentTileType;
    
    /// <summary>
    /// Holds the instance spawned from CurrentTileType.BushObject, and it is destroyed at the start
    /// of every non-hidden type change.
    /// </summary>
    public GameObject BushObject;

    /// <summary>
    /// True from OnEnableSelection until Click, OnDisableSelection or ResetTileHighlight; it gates
    /// the click callback and keeps the highlight up in DisableHighlight.
    /// </summary>
    private bool isActive;
    /// <summary>
    /// Assigned in OnEnableSelection and invoked once per Click while isActive is true.
    /// </summary>
    private System.Action onClickCallback;
    
    public MeshRenderer MeshRenderer;
    public GameObject VisualObject;
    
    public TileInformationVisualizer TileInformationVisualizer;
    
    [Header("Height")]
    public int Height;
    /// <summary>
    /// World units per height step, so the tile's y equals Height times this value.
    /// </summary>
    private float heightMultiplier = 1f;
    
    [Header("Highlight")]
    public GameObject Highlight;
    public SpriteRenderer HighlightSpriteRenderer;
    public GameObject HighlightSelection;
    public GameObject SleepHighlightObject;

    /// <summary>
    /// While true, IsNotBeingTargeted restores the highlight saved in previousHighlight instead of
    /// hiding it.
    /// </summary>
    public bool IsShowingRange;
    
    /// <summary>
    /// Snapshot of highlightCurrent taken when SetRangeStatus(true) is called.
    /// </summary>
    private int previousHighlight;
    public Color32 glowRed; 
    public Color32 glowYellow;
    public Color32 glowBlue;
    public Color32 glowGreen;
    
    public GameObject HasMoveableObstacle;
    /// <summary>
    /// Last status code shown: the value passed to EnableHighlight, or 0 after IsBeingTargeted.
    /// </summary>
    public int highlightCurrent;
    
    public GameObject WalkIndicator;
    public Sprite MovementNeutralSprite;
    public Sprite MovementDangerSprite;
    
    [Header("Preview")]
    public GameObject pushPreviewArrow;
    
    [Header("Decorations")] 
    public GameObject DecorationObject;
    public GameObject DecorationFront;
    private bool hasDecoration;
    public Transform DustCloudTransform;
    public GameObject DustCloudPrefab;
    public GameObject WaterEffectObject;
    public SpriteRenderer Water1;
    public SpriteRenderer Water2;
    
    public GameObject ObjectiveIndicator;
    public EscapeTileComponent EscapeIndicator;
    public GameObject LineAttackIndicator;
    
    [Header("Tile Effects")]
    public GameObject LavaEffect;
    public GameObject ArcaneEffect;
    public GameObject ShockEffect;
    public GameObject OozeBubbleEffect;
    public GameObject WrathEffect;
    public GameObject PortalEffect;

    [Header("Tile Walk Triggers")]
    private GameObject CurrentTrigger;
    public GameObject LavaTrigger;
    public GameObject ArcaneTrigger;
    public GameObject BushTrigger;
    public GameObject WaterTrigger;
    public GameObject OozeTrigger;
    
    [Header("Character")]
    public Transform CharacterSlot;
    public UnitVisualizer Character;
    
    [Header("Interaction Effect")]
    public InteractableVisualizer Interactable;
    public ObstacleVisualizer Obstacle;
    public PickupVisualizer Pickup;

    [Header("Components")]
    private Animator anim;

    [Header("Sound")]
    private AudioSource audioSource;
    public AudioClip[] FootstepsGround;
    public AudioClip[] FootstepsWater;
    public AudioClip[] FootstepsGrass;

    // Tile checks
    public bool isHighlighted;
    public bool isTargeted;
    /// <summary>
    /// Makes ShakeMassive query neighbours only once; if that query returns null or nothing,
    /// surroundingTiles stays an empty list.
    /// </summary>
    private bool addedSurroundingTiles;
    private List<TileVisualizer> surroundingTiles = new List<TileVisualizer>();

    /// <summary>
    /// Reads the object's values, places the tile, applies its current type and subscribes to
    /// changes of type, effect and objective flags.
    /// </summary>
    public override void OnVisualize()
    {
        TileInformationVisualizer = UTVisualizer.TileInformationVisualizer;
        
        audioSource = GetComponent<AudioSource>();
        anim = GetComponent<Animator>();
        TileCoordinates = Value<Coordinates>("Coordinates");
        // Position has to be computed before SetHeight runs inside DoSetTileType, because
        // SetHeight keeps x and z from the transform set here.
        Position = UTVisualizer.TranslateCoordinates(TileCoordinates);
        
        transform.position = Position;

        tileEffect = Value<string>("tileEffectType");
        AddValueListener<string>("tileEffectType", OnChangeTileEffect);
        
        UTVisualizer.TileHandler.AddTile(this);
        // The first type is applied at once; later changes arrive through OnSetTileType, which
        // defers them.
        DoSetTileType(Value<string>(TileAttr.TILE_TYPE.ToString()));
        AddValueListener<string>(TileAttr.TILE_TYPE.ToString(), OnSetTileType);
        
        // Animation playback is scaled by the game speed multiplier.
        anim.SetFloat("AnimationSpeed", UTVisualizer.GameSpeedMultiplier);
        anim.SetTrigger("OnVisualize");

        // If both objective flags are already true, the second call below runs last and leaves the
        // escape indicator active.
        if (Value<bool>("isobjectiverelevant"))
        {
            EnableEscapeIndicator(false);
            Debug.Log("[WinCon] set tile active");
        }
        // These listeners react only to true, so a flag turning false leaves the escape indicator
        // as it was.
        AddValueListener<bool>("isobjectiverelevant", b => { if (b) {EnableEscapeIndicator(false);} });
        
        if (Value<bool>("isObjectiveTriggerdObject"))
        {
            EnableEscapeIndicator(true);
            Debug.Log("[WinCon] set escape ready");
        }

        AddValueListener<bool>("isObjectiveTriggerdObject", b => { if (b) { EnableEscapeIndicator(true); } });
        
        // Any controller change drops the hover state; the handler is removed in OnDisable.
        PersistentInputManager.onControllerChange += UnhoverTileCallback;
    }

    private void OnDisable()
    {
        PersistentInputManager.onControllerChange -= UnhoverTileCallback;
    }

    public void OnSetTileType(string id)
    {
        // The rebuild runs through TaskList rather than inside the value listener itself.
        TaskList.EnqueueTask(() =>
        {
            DoSetTileType(id);
        }, 1);
    }

    /// <summary>
    /// Set Tile Type
    /// </summary>
    /// <param name="id">id for tile to be set to</param>
    public void DoSetTileType(string id)
    {
        // A null or empty id keeps tileType and every current visual unchanged.
        if (string.IsNullOrEmpty(id))
        {
            return;
        }
        tileType = id;
        // A hidden tile only loses its mesh object and returns before the effect reset; other
        // methods compare tileType with TileType.Hidden to skip their work.
        if(id == "Hidden")
        {
            if (MeshRenderer)
            {
                Destroy(MeshRenderer.gameObject);
            }
            return;
        }
        // Start from a neutral white indicator; the hazard branches below override the sprite and
        // tint.
        WalkIndicator.GetComponent<SpriteRenderer>().sprite = MovementNeutralSprite;
        WalkIndicator.GetComponent<SpriteRenderer>().color = Color.white;

        // Remove preexisting objects
        if(BushObject != null)
        {
            Destroy(BushObject.gameObject);
            BushObject = null;
        }
        
        // Everything a previous type may have switched on is turned off first, so changing type
        // leaves no stale effect or trigger behind.
        WaterEffectObject.SetActive(false);
        DisableIfSet(LavaEffect);
        DisableIfSet(ArcaneEffect);
        DisableIfSet(ShockEffect);
        DisableIfSet(OozeBubbleEffect);
        DisableIfSet(WrathEffect);
        DisableIfSet(PortalEffect);
        DisableIfSet(CurrentTrigger);
        CurrentTrigger = null;
        hasDecoration = false;
        anim.SetBool("HasDecoration", hasDecoration);
        
        // An unknown id returns after the reset, leaving a plain tile with no material change,
        // height change or effect.
        CurrentTileType = TileTypes.FirstOrDefault(x => x.Name == id); 
        if (CurrentTileType == null)
        {
            Debug.Log("Tile type " + id + " not found.");
            return;
        }
        
        if (MeshRenderer)
        {
            // new Material copies the chosen material, so later changes to this tile's material
            // leave the shared asset alone.
            MeshRenderer.material = new Material(CurrentTileType.GetRandomMaterial());
        }
        SetHeight(CurrentTileType.Height, CurrentTileType.Variance);
        
        // Only one branch applies, and water is checked before bush and before the id-specific
        // cases.
        if(CurrentTileType.HasWater)
        {
            WaterEffectObject.SetActive(true);
            CurrentTrigger = WaterTrigger;
            // Random.Range(0, 2) on ints returns 0 or 1, so each flip has an even chance and the
            // two water sprites vary from tile to tile.
            bool b = UnityEngine.Random.Range(0, 2) > 0;
            Water1.flipX = b;
            b = UnityEngine.Random.Range(0, 2) > 0;
            Water1.flipY = b;
            b = UnityEngine.Random.Range(0, 2) > 0;
            Water2.flipX = b;
            b = UnityEngine.Random.Range(0, 2) > 0;
            Water2.flipY = b;
            WalkIndicator.GetComponent<SpriteRenderer>().sprite = MovementDangerSprite;
            WalkIndicator.GetComponent<SpriteRenderer>().color = General.Colors.Colors.Yellow;
        }
        else if(CurrentTileType.BushObject != null)
        {
            DecorationFront.SetActive(true);
            CurrentTrigger = BushTrigger;
            BushObject = Instantiate(CurrentTileType.BushObject, DecorationFront.transform, false);
            hasDecoration = true;
            anim.SetBool("HasDecoration", hasDecoration);
        }
        else if (tileType == "SVR_Spikes" || tileType == "Cave_Spikes")
        {
            WalkIndicator.GetComponent<SpriteRenderer>().sprite = MovementDangerSprite;
            WalkIndicator.GetComponent<SpriteRenderer>().color = General.Colors.Colors.Red;
        }
        else if (tileType == "SC_Lava")
        {
            LavaEffect.SetActive(true);
            WalkIndicator.GetComponent<SpriteRenderer>().sprite = MovementDangerSprite;
            WalkIndicator.GetComponent<SpriteRenderer>().color = General.Colors.Colors.Red;
            CurrentTrigger = LavaTrigger;
        }
        else if (tileType == "SC_Arcane")
        {
            ArcaneEffect.SetActive(true);
            CurrentTrigger = ArcaneTrigger;
            WalkIndicator.GetComponent<SpriteRenderer>().color = General.Colors.Colors.Green;
        }
        else if (tileType == "MF_Ooze")
        {
            OozeBubbleEffect.SetActive(true);
            WalkIndicator.GetComponent<SpriteRenderer>().sprite = MovementDangerSprite;
            WalkIndicator.GetComponent<SpriteRenderer>().color = General.Colors.Colors.Red;
            CurrentTrigger = OozeTrigger;
        }
        else if (tileType == "NG_Shock")
        {
            ShockEffect.SetActive(true);
            WalkIndicator.GetComponent<SpriteRenderer>().sprite = MovementDangerSprite;
            WalkIndicator.GetComponent<SpriteRenderer>().color = General.Colors.Colors.Red;
        } 
        else if (tileType == "NG_Wrath")
        {
            WrathEffect.SetActive(true);
            WalkIndicator.GetComponent<SpriteRenderer>().sprite = MovementDangerSprite;
            WalkIndicator.GetComponent<SpriteRenderer>().color = General.Colors.Colors.Red;
        }
        else if (tileType == "NG_Portal")
        {
            PortalEffect.SetActive(true);
            WalkIndicator.GetComponent<SpriteRenderer>().color = General.Colors.Colors.Green;
        }
    }

    /// <summary>
    /// Unity's bool conversion skips unassigned or destroyed references.
    /// </summary>
    private void DisableIfSet(GameObject go)
    {
        if (go)
        {
            go.SetActive(false);
        }
    }

    /// <summary>
    /// Only tiles whose type spawned a bush produce a dust cloud here.
    /// </summary>
    public void SpawnDustCloudIfDecorated()
    {
        if (hasDecoration)
        {
            SpawnDustCloudObject();
        }
    }

    public void SpawnDustCloudObject()
    {
        // The cloud is parented to VisualObject, so it follows the tile's visual.
        Instantiate(DustCloudPrefab, DustCloudTransform.position, DustCloudTransform.rotation, VisualObject.transform);
    }

    /// <summary>
    /// Adjust Tile and Placeable Objects Y Position by Height
    /// </summary>
    public void SetHeight(int height, int variance = 0)
    {
        // Random.Range with ints excludes the maximum, so adding variance + 1 draws from 0 to
        // variance inclusive; height 2 with variance 1 gives 2 or 3, and variance 0 always gives
        // exactly height.
        height += UnityEngine.Random.Range(0, variance + 1);
        Height = height;
        gameObject.transform.position = new Vector3(
            gameObject.transform.position.x,
            height * this.heightMultiplier,
            gameObject.transform.position.z);
    }

    /// <summary>
    /// Placable on Tile
    /// </summary>
    /// <param name="character"></param>
    public void EnterPlaceable(UnitVisualizer character)
    {
        // The occupant is recorded before the game-started check, so units placed during setup
        // make no sound and fire no trigger.
        Character = character;

        if (!UTVisualizer.GameStarted)
        {
            return;
        }

        // The clip set is picked by substring of tileType, with "Water" checked first; the chosen
        // array needs at least one clip, since Range(0, 0) returns index 0.
        if (tileType.Contains("Water"))
        {
            audioSource.PlayOneShot(FootstepsWater[UnityEngine.Random.Range(0, FootstepsWater.Length)], 0.2f);
        }
        else if (tileType.Contains("Grass") || tileType.Contains("Bush"))
        {
            audioSource.PlayOneShot(FootstepsGrass[UnityEngine.Random.Range(0, FootstepsGrass.Length)], 0.2f);
        }
        else
        {
            audioSource.PlayOneShot(FootstepsGround[UnityEngine.Random.Range(0, FootstepsGround.Length)], 0.2f);
        }

        if (CurrentTrigger)
        {
            CurrentTrigger.SetActive(true);
        }
    }

    /// <summary>
    /// Obstacle on Tile
    /// </summary>
    /// <param name="obstacle"></param>
    public void EnterPlaceable(ObstacleVisualizer obstacle)
    {
        // Obstacles flagged disablesTile hide the tile's visual.
        Obstacle = obstacle;
        if (Obstacle.disablesTile)
        {
            VisualObject.SetActive(false);
        }
    }

    /// <summary>
    /// Interactable on Tile
    /// </summary>
    /// <param name="interactable"></param>
    public void EnterPlaceable(InteractableVisualizer interactable)
    {
        // An interactable hides the moveable-obstacle marker.
        Interactable = interactable;
        HasMoveableObstacle.SetActive(false);
    }

    /// <summary>
    /// No Placeable on Tile
    /// </summary>
    public void ExitPlaceable()
    {
        // Clears all three occupants at once, whichever one left.
        Character = null;
        Obstacle = null;
        Interactable = null;
        HasMoveableObstacle.SetActive(false);
        DisableObjectiveIndicator();
        if (CurrentTrigger)
        {
            CurrentTrigger.SetActive(false);
        }
    }

    #region Tile Actions
    
    #region Tile table selection actions

    /// <summary>
    /// Stores the inherited Callback for Click and shows the green targetable highlight (status 3).
    /// </summary>
    protected override void OnEnableSelection()
    {
        isActive = true;
        onClickCallback = Callback;
        EnableHighlight(3);
    }
    
    /// <summary>
    /// Hides the highlight object directly, without clearing isHighlighted.
    /// </summary>
    public override void OnDisableSelection()
    {
        isActive = false;
        Highlight.SetActive(false);
        UnhighlightPlaceable();
    }
    
    #endregion
    
    #region Tile Highlight/Unhighlight
    
    /// <summary>
    /// Highlight tile and spawn any placables on it
    /// </summary>
    public void EnableHighlight(int status)
    {
        // Hidden tiles, untargetable obstacles and any interactable are never highlighted.
        if (tileType == TileType.Hidden.ToString() || (Obstacle != null && Obstacle.dataCard.IsUntargetable) || Interactable != null)
        {
            return;
        }

        UTVisualizer.TileHandler.AddTileToCache(this);
        isHighlighted = true;
        // Clears an earlier red tint and targeting UI on the occupant before the new colour is
        // applied.
        UnhighlightPlaceable();
        
        switch(status)
        {
            // Move
            case 0:
                IsBeingTargeted();
                break;
            // Select
            case 1:
                HighlightSpriteRenderer.color = glowBlue;
                break;
            // Hover
            case 2:
                HighlightSpriteRenderer.color = glowYellow;
                break;
            // Targetable
            case 3:
                HighlightSpriteRenderer.color = glowGreen;
                break;
            // Collided
            case 4:
                HighlightSpriteRenderer.color = glowRed;
                break;
            default:
                HighlightSpriteRenderer.color = Color.cyan;
                break;
        }
        
        Highlight.SetActive(true);
        highlightCurrent = status;
        
        // A highlighted tile turns on the UI above its occupant; DisableHighlight turns it off
        // again.
        if(Character != null)
        {
            Character.characterUIEnabled = true;
        }
        
        if(Obstacle != null)
        {
            Obstacle.characterUIEnabled = true;
        }
    }

    /// <summary>
    /// Disable tile highlight
    /// </summary>
    public void DisableHighlight()
    {
        // Occupant UI and tint are reset even on an active tile, but the tile glow stays while
        // isActive is true.
        if (tileType == TileType.Hidden.ToString())
        {
            return;
        }
        
        // Disable the UI above the placeables on the tile, reset material color
        if (Character != null)
        {
            Character.characterUIEnabled = false;
            Character.VisualHandler?.ResetMaterialColor();
        }

        if (Obstacle != null)
        {
            Obstacle.characterUIEnabled = false;
            Obstacle.VisualHandler?.ResetMaterialColor();
        }

        if (isActive)
        {
            return;
        }

        isHighlighted = false;
        Highlight.SetActive(false);
        pushPreviewArrow.SetActive(false);
        IsNotBeingTargeted();
    }
    
    /// <summary>
    /// Entering range display saves the current highlight for IsNotBeingTargeted; leaving it clears
    /// previews but does not hide the glow.
    /// </summary>
    public void SetRangeStatus(bool status)
    {
        if (tileType == TileType.Hidden.ToString())
        {
            return;
        }
        
        IsShowingRange = status;

        if (status)
        {
            previousHighlight = highlightCurrent;
        }
        
        if(!status)
        {
            pushPreviewArrow.SetActive(false);
            UnhighlightPlaceable();
        }
    }
    
    #endregion
    
    /// <summary>
    /// Be targeted by a character fx
    /// </summary>
    /// <param name="ignoreSelf">Ignore targeting self. Used when showing targeting before targeting.</param>
    public void IsBeingTargeted(bool ignoreSelf = false)
    {
        if (tileType == TileType.Hidden.ToString() || (Obstacle != null && Obstacle.dataCard.IsUntargetable) || Interactable != null)
        {
            return;
        }

        UTVisualizer.TileHandler.AddTileToCache(this);
        isTargeted = true;
        HighlightSpriteRenderer.color = glowRed;
        highlightCurrent = 0;
        Highlight.SetActive(true);

        if (Character != null)
        {
            Character.RefreshAbilityTargetingUI(ignoreSelf, true);

            if (Character.IsAffectedByCurrentAbility(ignoreSelf))
            {
                Character.VisualHandler?.SetMaterialColor(General.Colors.Colors.Red);
            }
            
        }
        
        if (Obstacle != null)
        {
            Obstacle.RefreshAbilityTargetingUI();

            if (Obstacle.IsAffectedByCurrentAbility())
            {
                Obstacle.VisualHandler?.SetMaterialColor(General.Colors.Colors.Red);
            }
        }
    }

    /// <summary>
    /// Show that these tiles collide when pusher uses ability
    /// </summary>
    /// <param name="source">The character pushing</param>
    public void IsPlacablesCollide(UnitVisualizer source)
    {
        if (tileType == TileType.Hidden.ToString())
        {
            return;
        }
        
        EnableHighlight(4);
        ShowPushPreviewArrow(source.transform);
        
        if (Character != null)
        {
            Character.SetCollidedDamageTargetUI(source);
            Character.VisualHandler?.SetMaterialColor(General.Colors.Colors.Red);
        }
        else if (Obstacle != null && Obstacle.dataCard.Movable)
        {
            Obstacle.SetCollidedDamageTargetUI();
            Obstacle.VisualHandler?.SetMaterialColor(General.Colors.Colors.Red);
        }
    }

    /// <summary>
    /// Preview direction of push
    /// </summary>
    public void ShowPushPreviewArrow(Transform pushedOrigin)
    {
        // Aims the arrow at the pusher, then keeps only the yaw so it lies flat; a pusher along +x
        // gives a yaw of 90°.
        var lookRot = Quaternion.LookRotation(pushedOrigin.position - transform.position, Vector3.up);
        float y = lookRot.eulerAngles.y;
        Quaternion previewRotation = Quaternion.Euler(0, y, 0);
        pushPreviewArrow.transform.rotation = previewRotation;
        pushPreviewArrow.SetActive(true);
    }

    /// <summary>
    /// Moves the character, or if there is none the obstacle, plus any bush decoration, onto the
    /// highlight layer, or back when status is false.
    /// </summary>
    public void SetObjectLayer(bool status)
    {
        if (status)
        {
            if (Character != null)
            {
                Character.VisualHandler?.SetHighlightLayer();
            } 
            else if (Obstacle != null)
            {
                Obstacle.VisualHandler?.SetHighlightLayer();
            }

            if (BushObject != null)
            {
                ObjectVisualHandler objectVisualHandler
                    = BushObject.GetComponent<ObjectVisualHandler>();

                if (objectVisualHandler != null)
                {
                    objectVisualHandler.SetHighlightLayer();
                }
            }
        }
        else
        {
            if (Character != null)
            {
                Character.VisualHandler?.ResetLayer();
            } 
            else if (Obstacle != null)
            {
                Obstacle.VisualHandler?.ResetLayer();
            }
            
            if (BushObject != null)
            {
                ObjectVisualHandler objectVisualHandler
                    = BushObject.GetComponent<ObjectVisualHandler>();

                if (objectVisualHandler != null)
                {
                    objectVisualHandler.ResetLayer();
                }
            }
        }
    }

    /// <summary>
    /// Not being targeted by character fx
    /// </summary>
    public void IsNotBeingTargeted()
    {
        // During range display the saved highlight comes back; otherwise the glow is hidden.
        if (tileType == TileType.Hidden.ToString())
        {
            return;
        }
        
        if (IsShowingRange)
        {
            EnableHighlight(previousHighlight);
        }
        else
        {
            isHighlighted = false;
            Highlight.SetActive(false);
        }
        
        isTargeted = false;
        pushPreviewArrow.SetActive(false);
        UnhighlightPlaceable();
    }

    /// <summary>
    /// Each occupant present needs an AbilityTargetingUI object, since it is deactivated here
    /// without a check.
    /// </summary>
    private void UnhighlightPlaceable()
    {
        if (tileType == TileType.Hidden.ToString())
        {
            return;
        }
        
        if (Character != null)
        {
            Character.VisualHandler?.ResetMaterialColor();
            Character.DisableHealthPreview();
            Character.AbilityTargetingUI.SetActive(false);
        }
        
        if (Obstacle != null)
        {
            Obstacle.VisualHandler?.ResetMaterialColor();
            Obstacle.DisableHealthPreview();
            Obstacle.AbilityTargetingUI.SetActive(false);
        }
        
        pushPreviewArrow.SetActive(false);
    }

    /// <summary>
    /// Reset tile highlighting
    /// </summary>
    public void ResetTileHighlight()
    {
        // Clears every highlight flag and the saved status before hiding visuals, then ends
        // selection through the inherited DisableSelection.
        isHighlighted = false;
        isTargeted = false;
        isActive = false;
        IsShowingRange = false;
        previousHighlight = 0;

        Highlight.SetActive(false);
        pushPreviewArrow.SetActive(false);
        UnhighlightPlaceable();
        
        DisableSelection();

        if (LineAttackIndicator)
        {
            LineAttackIndicator.SetActive(false);
        }
    }

    /// <summary>
    /// Show visual indicator that a line attack will go through this tile.
    /// </summary>
    public void ShowLineAttackVisual()
    {
        if (LineAttackIndicator)
        {
            LineAttackIndicator.SetActive(true);
        }
    }

    /// <summary>
    /// Hide visual indicator that a line attack is going through this tile.
    /// </summary>
    public void HideLineAttackVisual()
    {
        if (LineAttackIndicator)
        {
            LineAttackIndicator.SetActive(false);
        }
    }
    
    /// <summary>
    /// Enable Escape Indicator
    /// Set to just be ready to escape
    /// </summary>
    public void EnableEscapeIndicator(bool onlySetReady = false)
    {
        // The argument is passed straight through as the active state, so the default false hides
        // the indicator.
        EscapeIndicator.SetActive(onlySetReady);
    }
    
    /// <summary>
    /// Disable Escape Indicator
    /// </summary>
    public void DisableEscapeIndicator()
    {
        EscapeIndicator.SetActive(false);
    }
    
    /// <summary>
    /// Enable target indicator
    /// </summary>
    public void EnableObjectiveIndicator()
    {
        ObjectiveIndicator.SetActive(true);
    }

    /// <summary>
    /// Disable target indicator
    /// </summary>
    public void DisableObjectiveIndicator()
    {
        ObjectiveIndicator.SetActive(false);
    }
#endregion
    
    #region Tile Interactions
    
    /// <summary>
    /// Click on tile
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        // Only the left mouse button counts as a click.
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            ClickTile();
        }
    }

    /// <summary>
    /// Click on tile
    /// </summary>
    public void ClickTile()
    {
        // Cancel if tile is not a physical tile
        if (tileType == TileType.Hidden.ToString())
        {
            return;
        }
        
        // Cancel if when targeting - select target on hover, confirm on click
        if(UTVisualizer.AbilityHandler.IsTargeting)
        {
            return;
        }

        if (Character != null)
        {
            Character.OnMouseDown();
        }
        if (Interactable != null)
        {
            print("[Interactable] Clicked on interactable!");
            Interactable.OnMouseDown();
        }
        Click();
    }

    /// <summary>
    /// Same as ClickTile, except that an interactable on the tile is not notified.
    /// </summary>
    public void OnClickPortrait()
    {
        // Cancel if tile is not a physical tile
        if (tileType == TileType.Hidden.ToString())
        {
            return;
        }
        
        // Cancel if when targeting - select target on hover, confirm on click
        if(UTVisualizer.AbilityHandler.IsTargeting)
        {
            return;
        }

        if (Character != null)
        {
            Character.OnMouseDown();
        }
        Click();
    }

    /// <summary>
    /// An active tile fires its callback once and deactivates; a tile that isn't selectable shakes
    /// itself and its neighbours as feedback.
    /// </summary>
    public void Click()
    {
        if (isActive)
        {
            onClickCallback();
            isActive = false;

            // With a controller, every tile is reset after the callback.
            if (UTVisualizer.SessionController.UsesController)
            {
                UTVisualizer.TileHandler.ResetAllTiles();
            }
        }
        else
        {
            ShakeMassive();
        }
    }

    /// <summary>
    /// Pointer hover is ignored while a controller is active.
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData)
    {
        // Disable control scheme collision focus
        if (!PersistentInputManager.IsControllerActive)
        {
            HoverTile();
        }
    }

    // Legacy
    public void OnMouseEnter()
    {
        // Disable control scheme collision focus
        if (!PersistentInputManager.IsControllerActive)
        {
            HoverTile();
        }
    }

    /// <summary>
    /// Hidden tiles are skipped only when no controller is active; occupant priority is character,
    /// then obstacle, then interactable.
    /// </summary>
    public void HoverTile()
    {
        if (tileType == TileType.Hidden.ToString() && !PersistentInputManager.IsControllerActive)
        {
            return;
        }

        HighlightSelection.SetActive(true);
        ShakeSmall();
        
        TileInformationVisualizer.SetupTileInformation(this);
        
        if (Character != null)
        {
            Character.OnMouseEnter();
        }
        else if (Obstacle != null)
        {
            Obstacle.OnMouseEnter();
        }
        else if (Interactable != null)
        {
            Interactable.OnMouseEnter();
        }

        // If we are simulating a mouse tile hover (vs. in some input that doesnt rely on control scheme being in play)
        if (!UTVisualizer.TileHandler.mouseHoveringAvailable)
        {
            return;
        }
        
        // Self-centred area abilities never get a walk-path preview.
        var isSelfAoE = UTVisualizer.TileHandler != null && UTVisualizer.TileHandler.CurrentAbility != null && UTVisualizer.TileHandler.CurrentAbility.IsSelfAoE;
        
        // Don't target if is casting skill already and has selected a unit target
        if (isActive && !UTVisualizer.TileHandler.MoveAction.IsActive)
        {
            // Previewing damage and skill radius
            ShowEffectTargetAbility();
        }
        // If we're not casting and no move preview is up, reset targeting ability onto tile
        else if (!UTVisualizer.TileHandler.MoveAction.IsActive)
        {
            UTVisualizer.TileHandler.UntargetAllTiles();
        }
        // Not confirmed click actions yet - hovering movement
        else if (UTVisualizer.TileHandler.MoveAction.targets.Contains(Id) && !isSelfAoE)
        {
            var path = UTVisualizer.GameHost.GameAPI.GetWalkPath(UTVisualizer.AbilityHandler.CurrentCharacter.Id, Id);
            UTVisualizer.PreviewMove(UTVisualizer.TileHandler.GetTiles(path), 10);
            IsBeingTargeted();
        }
    }

    /// <summary>
    /// Delegates to TileHandler, passing this tile as the hovered target.
    /// </summary>
    public void ShowEffectTargetAbility(bool hideMove = true, TileVisualizer heroTile = null)
    {
        UTVisualizer.TileHandler.ShowEffectTargetTilesPlayer(this, hideMove, heroTile);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        UnhoverTile();
    }
    
    // Legacy
    public void OnMouseExit()
    {
        UnhoverTile();
    }

    /// <summary>
    /// The controller-change flag is ignored; any change unhovers.
    /// </summary>
    private void UnhoverTileCallback(bool required)
    {
        UnhoverTile();
    }
    /// <summary>
    /// Leave tile
    /// </summary>
    public void UnhoverTile()
    {
        HighlightSelection.SetActive(false);
        
        if(Character != null)
        {
            Character.OnMouseExit();
        }
        else if(Obstacle != null)
        {
            Obstacle.OnMouseExit();
        }
        else if(Interactable != null)
        {
            Interactable.OnMouseExit();
        }
        
        // If we are simulating a mouse tile hover (vs. in some input that doesnt rely on control scheme being in play)
        if (!UTVisualizer.TileHandler.mouseHoveringAvailable)
        {
            return;
        }
        
        if (tileType == TileType.Hidden.ToString())
        {
            return;
        }
        
        UTVisualizer.ClearMovePreview();
        
        // Keep highlight on move preview target
        if (isActive && UTVisualizer.TileHandler.MoveAction.IsActive)
        {
            EnableHighlight(3);
        }
        // Set selection highlight back onto clicked tile
        else if(isActive)
        {
            EnableHighlight(1);
        }
        
        TileInformationVisualizer.CloseTileInformation();
    }

    /// <summary>
    /// Walking step animation
    /// </summary>
    public void ShakeTile()
    {
        // Overwritten
        if (anim.GetCurrentAnimatorStateInfo(0).IsName("Tile_Walk"))
        {
            return;
        }

        if (anim.GetCurrentAnimatorStateInfo(0).IsName("Tile_ShakeSmall"))
        {
            return;
        }
        
        anim.SetTrigger("Walk");
    }

    /// <summary>
    /// Same guards as ShakeTile, so a hover does not restart an ongoing shake.
    /// </summary>
    public void ShakeSmall()
    {
        // Overwritten
        if (anim.GetCurrentAnimatorStateInfo(0).IsName("Tile_Walk"))
        {
            return;
        }

        if (anim.GetCurrentAnimatorStateInfo(0).IsName("Tile_ShakeSmall"))
        {
            return;
        }

        anim.SetTrigger("ShakeSmall");
    }

    /// <summary>
    /// Ability targeting - make tiles shake without permenant color change
    /// </summary>
    public void ShakeMassive()
    {
        // Always plays on this tile; the neighbour list is fetched on the first call and reused
        // afterwards, even if the board changes.
        anim.SetTrigger("ShakeMassive");

        // Nice little shake animation on surrounding tiles
        if (!addedSurroundingTiles)
        {
            addedSurroundingTiles = true;
            
            var neighbourTiles = UTVisualizer.GameHost.GameAPI.GetNeighbourTiles(Id);
            
            if(neighbourTiles != null && neighbourTiles.Count > 0)
            {
                surroundingTiles = UTVisualizer.TileHandler.GetTiles(neighbourTiles);
            }
        }

        if (surroundingTiles != null)
        {
            surroundingTiles.ForEach(tile => tile.ShakeTile());
        }
    }

    /// <summary>
    /// Tile Effect Update
    /// </summary>
    /// <param name="effect"></param>
    public void OnChangeTileEffect(string effect)
    {
        tileEffect = effect;
        tileEffectDescription = "";
    }

#endregion
}
