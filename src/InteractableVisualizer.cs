/*
 * Shows a map interactable, such as a chest or another object, in the scene and keeps it in step
 * with its game-side values. OnVisualize reads the interactable id, tile id and loot. It resolves
 * a data card through OnInteractableIdUpdate and defers spawning the card's prefab through the
 * TaskList, while listeners rerun these steps on later changes. An OnGameEvent carrying
 * "OnInteract" with this object's Id queues DoInteract, which either reveals chest loot or plays
 * the object's activation, tile shake and dialogue. Enable arms a one-shot callback that
 * OnMouseDown fires on click, and the hover handlers preview the interactable's ability on tiles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Nest.Core.Domain.Data;
using Nest.Core.Domain.Messages;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UntamedTactics;
using UntamedTactics.Domain;
using UntamedTactics.Domain.Unit;
using UntamedTactics.Domain.Ability;
using UntamedTactics.Generation;
using UntamedTactics.Overworld.Domain.GameDesign;
using UntamedTactics.Overworld.Domain.GameDesign.Loot;
using Attr = UntamedTactics.Domain.Ability.Attr;
using Nest.Components.Grid;
using static NestVisualizer;

public class InteractableVisualizer : NestObjectVisualizer
{
    public GameDesignDataCard GameDesign;

    public InteractableDataCard[] LootChestSO;

    public InteractableDataCard SO { get; private set; }
    public Transform Visual;

    public bool movable;
    public InteractableVisual InteractableVisual;
    private bool hasSpawnedVisually = false;
    private TileVisualizer currentTile;
    public ObjectVisualHandler VisualHandler;
    public GameObject QuestItemIndicator;
    public bool Enabled;
    
    private Action activateCallback;
    private string id;

    public override void OnVisualize()
    {
        // Handle the current value once, then listen so later changes rerun the same card
        // resolution and visual setup.
        string id = Value<string>("interactableid");
        OnInteractableIdUpdate(id);
        AddValueListener<string>("interactableid", OnInteractableIdUpdate);

        int tileId = Value<int>("TileId");
        AddValueListener<int>("TileId", OnTileIdUpdate);

        movable = Value<bool>("Movable");

        // If this tile has no registered visualizer yet, the object stays where it is until a
        // later TileId update places it.
        OnTileIdUpdate(tileId);

        // This registration and the OnGameEvent subscription below are both undone in OnRemove.
        UTVisualizer.TurnHandler.AddInteractable(this);

        Events.Instance.Subscribe<OnGameEvent>(OnInteract);

        SetLoot(Value<List<LootItem>>("loot"));
        AddValueListener<List<LootItem>>("loot", SetLoot);

        // The indicator is switched on from the current value and by the listener below, but
        // neither path switches it off.
        if (Value<bool>("isobjectiverelevant"))
        {
            QuestItemIndicator.SetActive(true);
        }

        AddValueListener<bool>("isobjectiverelevant", b => {
            if (b)
            {
                QuestItemIndicator.SetActive(true);
            }
        });
    }

    public LootItem Loot;

    /// <summary>
    /// Only the first entry is kept, e.g. a list of [Gold, Upgrade] stores Gold; a null or empty
    /// list leaves any previously stored Loot unchanged.
    /// </summary>
    private void SetLoot(List<LootItem> loot)
    {
        if (loot == null || loot.Count == 0) return;

        Debug.Log($"[Loot Chest] {loot[0].DisplayName} was added to a Chest");

        Loot = loot[0];
    }
    
    protected override void OnRemove()
    {
        Events.Instance.Unsubscribe<OnGameEvent>(OnInteract);

        UTVisualizer.TurnHandler.RemoveInteractable(this);

        // Chests are destroyed by DestroyTimer after a two-second wait, while other objects are
        // destroyed by a queued task with no wait.
        if(InteractableVisual.IdVisual == "Chest"){
            Debug.Log("[Loot Chest] Chest is being destroyed");
            TaskList.EnqueueTask(DestroyTimer(), 1);
            if(Loot != null && (Loot.DisplayName == "Gold" || Loot.DisplayName == "Artefact" || Loot.DisplayName == "Upgrade"))
            {
                Debug.Log("Disabling interactionprevention");
                return;
            }
        }else{
            TaskList.EnqueueTask(() => Destroy(gameObject), 1);
        }
    }

    private void OnInteract(TriggerData data)
    {
        // Every subscriber receives each event, so the handler filters on the trigger type and
        // compares Parameters[0] with this object's Id as strings.
        if (data.TriggerType != "OnInteract" || data.Parameters[0].ToString() != Id.ToString()) return;

        Debug.Log("[Loot Chest] Possible Chest is being interacted with");

        // Activation and card disabling happen at once; the loot reveal or dialogue is queued
        // through the TaskList.
        InteractableVisual.Activate();
        UTVisualizer.AbilityHandler.DisableAllCards();
        TaskList.EnqueueTask(() => DoInteract(), 1);
    }

    /// <summary>
    /// Used for chests so the visual activates 1.5 seconds after the loot sprite has been set.
    /// </summary>
    private IEnumerator ActivateTimer()
    {
        yield return new WaitForSeconds(1.5f);

        InteractableVisual.Activate();
    }

    private IEnumerator DestroyTimer()
    {
        yield return new WaitForSeconds(2f);

        Destroy(gameObject);
    }

    private void DoInteract()
    {
        // Nothing happens until OnInteractableIdUpdate has assigned a data card.
        if (SO == null) return;
        if(InteractableVisual.IdVisual == "Chest"){
            if(Loot != null){
                Debug.Log($"[Loot Chest] {Loot.DisplayName} found in chest");

                // The sprite is looked up by the loot item's Name, while the logs use DisplayName.
                InteractableVisual.LootSprite.sprite = GameDesign.GetSprite(Loot.Name);
            }
                StartCoroutine(ActivateTimer());
        }else{
            InteractableVisual.Activate();
            currentTile.ShakeTile();

            // One dialogue is picked at random; Random.Range with int arguments excludes the upper
            // bound, so the index stays inside TriggeredDialogue.
            if (SO.TriggeredDialogue.Length > 0)
            {
                UTVisualizer.DialogueCanvas.SetActive(true);
                UTVisualizer.DialogueController.SetupDialogue(SO.TriggeredDialogue[UnityEngine.Random.Range(0, SO.TriggeredDialogue.Length)]);
            }
        }
    }

    /// <summary>
    /// Chest aliases, compared after lowercasing, pick a random entry of LootChestSO; any other id
    /// is looked up in GameDesign, and a missing card or one that is not an InteractableDataCard
    /// falls back to a random chest. These fallbacks need LootChestSO to be non-empty, and a null
    /// id throws at ToLower.
    /// </summary>
    private void OnInteractableIdUpdate(string id)
    {
        string id_lower = id.ToLower();
        if (id_lower == "none" || id_lower == "")
        {
            Debug.LogWarning($"Interactable {id} not found in SO database.");

            SO = LootChestSO[UnityEngine.Random.Range(0, LootChestSO.Length)];
        }

        if (id_lower == "lootchest" || id_lower == "loot chest" || id_lower == "loot" || id_lower == "chest")
        {
            SO = LootChestSO[UnityEngine.Random.Range(0, LootChestSO.Length)];
        }
        else
        {
            SO = GameDesign.GetDataCard(id) as InteractableDataCard;
        }

        if (SO == null)
        {
            Debug.LogWarning($"Interactable {id} not found in SO database.");

            SO = LootChestSO[UnityEngine.Random.Range(0, LootChestSO.Length)];
        }


        // The lambda reads SO when the task runs, not when it is queued.
        TaskList.EnqueueTask(() => SetupVisual(SO.VisualPrefab), 1);
    }

    /// <summary>
    /// Spawns the prefab under Visual at its position with zero local rotation, keeps its
    /// InteractableVisual and ObjectVisualHandler, and marks the object as spawned so hover
    /// handling can start; each call creates a new instance.
    /// </summary>
    public void SetupVisual(GameObject visualPrefab)
    {
        GameObject character = Instantiate(visualPrefab);

        character.transform.SetParent(Visual);

        character.transform.position = Visual.position;

        character.transform.localEulerAngles = Vector3.zero;

        InteractableVisual = character.GetComponent<InteractableVisual>();

        InteractableVisual.ResetShrine();

        hasSpawnedVisually = true;

        VisualHandler = character.GetComponent<ObjectVisualHandler>();
    }

    public void OnTileIdUpdate(int id)
    {
        // Ids without a registered visualizer are ignored, leaving currentTile and the parent
        // unchanged.
        if (!Registry.HasVisualizer(id)) return;

        currentTile = Registry.GetNestObjectVisualizer(id) as TileVisualizer;
        
        // The object is moved onto the tile's CharacterSlot and parented to it, then registered
        // with the tile as its placeable.
        transform.position = currentTile.CharacterSlot.position;

        transform.SetParent(currentTile.CharacterSlot);

        currentTile.EnterPlaceable(this);
    }

    public bool IsAffectedByCurrentAbility()
    {
        // True only when an ability is selected and its TARGETS_INTERACTABLE attribute is set.
        if (UTVisualizer.SelectedAbility != null) return UTVisualizer.SelectedAbility.ValueOf<bool>(Attr.TARGETS_INTERACTABLE.ToString());
        
        return false;
    }

    public void OnMouseEnter()
    {
        // Hover does nothing while the object is not enabled for selection, not yet spawned, or
        // the move action is inactive.
        if (!Enabled || !hasSpawnedVisually || !UTVisualizer.TileHandler.MoveAction.IsActive) return;

        UTVisualizer.InformationVisualizer.SetupInformation(this);

        // While an ability is being targeted, only the information panel is updated, so the
        // existing targeting highlights stay.
        if (UTVisualizer.AbilityHandler.IsTargeting) return;

        UTVisualizer.TileHandler.ResetTileHighlights(false);

        AbilityData ability = null;

        // AbilityOnSelf is preferred and AbilityOnUser is used only if no self ability was
        // generated; the flag passed below reflects whether AbilityOnUser is set, whichever was
        // chosen.
        if (SO.AbilityOnSelf != null) ability = ObjectFactory.Instance.GenerateDefaultAbility(SO.AbilityOnSelf.Name);
        if (ability == null && SO.AbilityOnUser != null) ability = ObjectFactory.Instance.GenerateDefaultAbility(SO.AbilityOnUser.Name);
        
        if (ability != null)
        {
            UTVisualizer.TileHandler.CurrentAbility = ability;
            UTVisualizer.SelectedAbility = ability;
            UTVisualizer.TileHandler.ShowTargetedTilesInteractable(currentTile, ability, SO.AbilityOnUser != null, 0);
        }
    }

    public void OnMouseExit()
    {
        if (!hasSpawnedVisually) return;

        UTVisualizer.InformationVisualizer.CloseCharacterInformation();

        // While targeting, highlights and the current ability are left alone; otherwise the
        // ability is cleared only on the player's turn during the move action.
        if (UTVisualizer.AbilityHandler.IsTargeting) return;

        UTVisualizer.TileHandler.ResetTileHighlights(true);

        if (UTVisualizer.IsPlayerTurn && UTVisualizer.TileHandler.MoveAction.IsActive)
        {
            UTVisualizer.TileHandler.CurrentAbilityObject = null;
            UTVisualizer.TileHandler.CurrentAbility = null;    
        }
    }

    public void OnMouseDown()
    {
        // A click on an object not enabled for selection only shows the interactable instruction
        // text.
        if (!Enabled)
        {
            UTVisualizer.MainUI.SetInstructionText(UTVisualizer.MainUI.InteractableInstruction.LocalizedDescription);
            
            return;
        }

        // The callback runs before Disable clears it, so each Enable allows one activation.
        activateCallback?.Invoke();

        Debug.Log("[Interactable] Activated");

        Disable();
    }

    public void Enable(Action callback = null)
    {
        Debug.Log($"[Interactable] {name}#{Id} Enabled for selection");

        // Passing no callback still enables selection; a click then only disables the object
        // again.
        activateCallback = callback;
        Enabled = true;

        InteractableVisual.Highlight.SetActive(true);
    }
    
    public void Disable()
    {
        Debug.Log($"[Interactable] {name}#{Id} Disabled for selection");

        activateCallback = null;
        Enabled = false;

        InteractableVisual.Highlight.SetActive(false);
    }
}
