/*
 * Turns gamepad input into cursor movement and ability selection on a battle grid. Start registers
 * input-binding coroutines with PersistentInputManager, and OnExit removes them when a scene
 * starts loading. Stick input is stored by UpdateTileSelectionValue and polled in Update. It is
 * turned into one of eight directions, applied as a coordinate offset to the current tile, and
 * throttled by a cooldown coroutine. Shoulder actions step through AbilityHandler.abilities with
 * the move action as an extra entry at both ends, tracked by SelectedAbilityObject,
 * AbilitySelectNumber and HasMoveSelected. controllerActive switches between this mode and
 * keyboard play.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Nest.Components.Grid;
using UnityEngine.Serialization;
using System;
using System.Collections;
using System.Linq;
using UnityEngine.InputSystem;

public class ControllerMouse : MonoBehaviour
{
    [Header("Settings")]
    [SerializeField]
    private float moveCooldownTime = 0.25f;

	
	//SETTINGS FOR MOVEMENT 
	
    [SerializeField]
    private float StickDeadzone = 0.95f;
	
    /// <summary>
    /// Eight 45-degree stick sectors; GetGridDirection never returns None.
    /// </summary>
    private enum GridDirection
    {
        None,
        Up,
        UpRight,
        Right,
        DownRight,
        Down,
        DownLeft,
        Left,
        UpLeft
    }
	
    [Header("Connected Components")]
    [SerializeField]
    private UTVisualizer UTVisualizer;
    [SerializeField]
    private ControlsUI ControlsUI;

    // Stick selection values
    private Vector2 TileSelectionValue;

    [Header("Abilaty")]
    [SerializeField]
    private AbilityObjectMove MoveSelectionObject;


    /// <summary>
    /// Kept so that a new shoulder press can stop the running debounce timer before starting a
    /// fresh one.
    /// </summary>
    private Coroutine AbilitySelectionRoutine;
    private AbilityObject SelectedAbilityObject;
    /// <summary>
    /// Index into AbilityHandler.abilities; it is only meaningful while SelectedAbilityObject is
    /// set.
    /// </summary>
    private int AbilitySelectNumber = 0;

    /// <summary>
    /// Set when a step is taken and cleared by MoveCooldown.
    /// </summary>
    private bool moveIsOnCooldown;
    private bool DpadIsOnCooldown;
    /// <summary>
    /// True while the move action, rather than an ability, is the active choice.
    /// </summary>
    private bool HasMoveSelected = false;

    public bool CanShowGamepadMove()
    {
        return HasMoveSelected;
    }

    private void Start()
    {
        // Calling the iterator methods runs none of their bodies; the subscriptions happen only
        // when the manager iterates them.
        PersistentInputManager.AddToActionMap(BindKeyboardKeys(), BindControllerKeys());
        PersistentInputManager.onControllerChange += controllerActive;
        SceneLoader.onSceneLoading += OnExit;
    }

    public IEnumerator BindKeyboardKeys()
    {
        // The keyboard map only gets the two camera actions; confirm, cancel and the selection
        // actions are bound on the controller map.
        PersistentInputManager.s_playerInputKeyboard.actions["View Selected Tile"].performed += OnViewSelectedTile;
        PersistentInputManager.s_playerInputKeyboard.actions["View Selected Hero"].performed += OnViewSelectedHero;

        yield return null;
    }
    public IEnumerator BindControllerKeys()
    {
        PersistentInputManager.s_playerInput.actions["Confirm"].performed += OnConfirm;
        PersistentInputManager.s_playerInput.actions["View Selected Tile"].performed += OnViewSelectedTile;
        PersistentInputManager.s_playerInput.actions["View Selected Hero"].performed += OnViewSelectedHero;
        PersistentInputManager.s_playerInput.actions["Cancel"].performed += BackToBattleScene;
        PersistentInputManager.s_playerInput.actions["Move through Abilities Left"].performed += AbilitySelectionUp;
        PersistentInputManager.s_playerInput.actions["Move through Abilities Right"].performed += AbilitySelectionDown;
        PersistentInputManager.s_playerInput.actions["Desellect Ability"].performed += ReSellectMove;
        // Move is hooked on started, performed and canceled, so releasing the stick writes a zero
        // vector and stops the cursor.
        PersistentInputManager.s_playerInput.actions["Move"].started += UpdateTileSelectionValue;
        PersistentInputManager.s_playerInput.actions["Move"].performed += UpdateTileSelectionValue;
        PersistentInputManager.s_playerInput.actions["Move"].canceled += UpdateTileSelectionValue;

        yield return null;
    }
    public IEnumerator RemoveKeyboardKeys()
    {
        PersistentInputManager.s_playerInputKeyboard.actions["View Selected Tile"].performed -= OnViewSelectedTile;
        PersistentInputManager.s_playerInputKeyboard.actions["View Selected Hero"].performed -= OnViewSelectedHero;

        yield return null;
    }
    /// <summary>
    /// Must mirror BindControllerKeys exactly, because -= only removes a delegate that matches one
    /// added earlier.
    /// </summary>
    public IEnumerator RemoveControllerKeys()
    {
        PersistentInputManager.s_playerInput.actions["Confirm"].performed -= OnConfirm;
        PersistentInputManager.s_playerInput.actions["View Selected Tile"].performed -= OnViewSelectedTile;
        PersistentInputManager.s_playerInput.actions["View Selected Hero"].performed -= OnViewSelectedHero;
        PersistentInputManager.s_playerInput.actions["Cancel"].performed -= BackToBattleScene;
        PersistentInputManager.s_playerInput.actions["Move through Abilities Left"].performed -= AbilitySelectionUp;
        PersistentInputManager.s_playerInput.actions["Move through Abilities Right"].performed -= AbilitySelectionDown;
        PersistentInputManager.s_playerInput.actions["Desellect Ability"].performed -= ReSellectMove;
        PersistentInputManager.s_playerInput.actions["Move"].started -= UpdateTileSelectionValue;
        PersistentInputManager.s_playerInput.actions["Move"].performed -= UpdateTileSelectionValue;
        PersistentInputManager.s_playerInput.actions["Move"].canceled -= UpdateTileSelectionValue;

        yield return null;
    }

    private void OnConfirm(InputAction.CallbackContext occurred) => ConfirmButtonPressed();
    private void OnViewSelectedTile(InputAction.CallbackContext occurred) => FocusOnCurrentTile();
    private void OnViewSelectedHero(InputAction.CallbackContext occurred) => FocusOnCurrentHero();

    /// <summary>
    /// Called when you exit battle
    /// </summary>
    private void OnExit()
    {
        // The handler unsubscribes itself, so the teardown runs once per scene exit.
        SceneLoader.onSceneLoading -= OnExit;
        PersistentInputManager.onControllerChange -= controllerActive;
        PersistentInputManager.RemoveFromActionMap(RemoveKeyboardKeys(), RemoveControllerKeys());
    }

    /// <summary>
    /// called when the player presses confirm
    /// </summary>
    public void ConfirmButtonPressed()
    {
        // The Unity bool conversion on UTVisualizer also covers a destroyed object.
        if (UTVisualizer && UTVisualizer.TileHandler.CurrentTile != null && UTVisualizer.IsPlayerTurn)
            UTVisualizer.TileHandler.CurrentTile.ClickTile();
    }

    private void Update()
    {
        // Polling here, with the cooldown flag, turns a held stick into one step per
        // moveCooldownTime instead of one per frame.
        if (PersistentInputManager.IsControllerActive && !moveIsOnCooldown && TileSelectionValue != Vector2.zero)
            SelectNextTile();
    }


    // Update stick selection value
    public void UpdateTileSelectionValue(InputAction.CallbackContext value)
    {
        // Input that arrives outside the player's turn or while the keyboard is active is dropped,
        // and the stored value is cleared, so a stick released meanwhile leaves no stale direction.
        if (!PersistentInputManager.IsControllerActive || !UTVisualizer.IsPlayerTurn)
        {
            TileSelectionValue = Vector2.zero;
            return;
        }
        TileSelectionValue = value.ReadValue<Vector2>();
    }

    /// <summary>
    /// Timer
    /// </summary>
    /// <returns></returns>
    private IEnumerator MoveCooldown()
    {
        // Once the wait ends, the next Update may step again.
        yield return new WaitForSeconds(
            moveCooldownTime);
        moveIsOnCooldown = false;
    }

    // Get direction of stick input in relation to center, in 8 directions.
    private GridDirection GetGridDirection()
    {
        // Atan2 gives -180 to 180 degrees; negatives are shifted into 0 to 360, so (0, -1) gives
        // -90, then 270, which is Down.
        float angle = Mathf.Atan2(TileSelectionValue.y, TileSelectionValue.x) * Mathf.Rad2Deg;

        if (angle < 0)
        {
            angle += 360f;
        }
        // The Right sector wraps across 0 degrees, so it needs an OR, unlike the other sectors.
        if (angle >= 337.5f || angle < 22.5f)
        {
            return GridDirection.Right;
        }
        else if (angle >= 22.5f && angle < 67.5f)
        {
            return GridDirection.UpRight;
        }
        else if (angle >= 67.5f && angle < 112.5f)
        {
            return GridDirection.Up;
        }
        else if (angle >= 112.5f && angle < 157.5f)
        {
            return GridDirection.UpLeft;
        }
        else if (angle >= 157.5f && angle < 202.5f)
        {
            return GridDirection.Left;
        }
        else if (angle >= 202.5f && angle < 247.5f)
        {
            return GridDirection.DownLeft;
        }
        else if (angle >= 247.5f && angle < 292.5f)
        {
            return GridDirection.Down;
        }
        else
        {
            return GridDirection.DownRight;
        }
    }

    public void SelectNextTile()
    {
        // Below the deadzone no step and no cooldown happen, so Update keeps checking every frame
        // until the tilt is strong enough.
        if (TileSelectionValue.magnitude >= StickDeadzone)
        {
            moveIsOnCooldown = true;
            
            // The grid axes run diagonally to the stick: straight up gives angle 90, Up, and
            // offset (1, 1), while straight right gives (1, -1).
            switch (GetGridDirection())
            {            	
                case GridDirection.Up:
                    // x1 y1
                    UpdateCoordinates(1,1);
                    break;
                case GridDirection.UpRight:
                    // x1 y0
                    UpdateCoordinates(1, 0);
                    break;
                case GridDirection.Right:
                    // x1 y-1
                    UpdateCoordinates(1, -1);
                    break;
                case GridDirection.DownRight:
                    // x0 y-1
                    UpdateCoordinates(0, -1);
                    break;
                case GridDirection.Down:
                    // x-1 y-1
                    UpdateCoordinates(-1, -1);
                    break;
                case GridDirection.DownLeft:
                    // x-1 y0
                    UpdateCoordinates(-1, 0);
                    break;
                case GridDirection.Left:
                    // x-1 y1
                    UpdateCoordinates(-1, 1);
                    break;
                case GridDirection.UpLeft:
                    // x0 y1
                    UpdateCoordinates(0, 1);
                    break;
            }

            // Started after the step so the flag set above is cleared after moveCooldownTime
            // seconds.
            StartCoroutine(MoveCooldown());
        }
    }

    /// <summary>
    /// Sends signal to <see cref="TileHandler"/> to change selected tile
    /// </summary>
    /// <param name="x"></param>
    /// <param name="y"></param>
    private void UpdateCoordinates(int x, int y)
    {
        // With no tile selected, the step is measured from the tile of the character that
        // InformationVisualizer reports.
        TileVisualizer currentTile = UTVisualizer.TileHandler.CurrentTile;
        if (currentTile == null)
            currentTile = UTVisualizer.InformationVisualizer.CurrentCharacter.currentTile;

        // The target is not checked here; whether those coordinates lead to a tile is left to the
        // tile handler.
        Coordinates cordinates = new Coordinates();
        cordinates.X = currentTile.TileCoordinates.X + x;
        cordinates.Y = currentTile.TileCoordinates.Y + y;
        UTVisualizer.TileHandler.TrySelectTileBasedOnCoordinates(cordinates);
    }

    /// <summary>
    /// viewport on current selectred tile
    /// </summary>
    private void FocusOnCurrentTile()
    {
        // The camera only moves during the player's turn and when a tile is selected.
        if (UTVisualizer.IsPlayerTurn && UTVisualizer.TileHandler != null &&
            UTVisualizer.TileHandler.CurrentTile != null)
        {
            UTVisualizer.Camera.MoveToTarget(UTVisualizer.TileHandler.CurrentTile.transform); 
        }
    }

    /// <summary>
    /// viewport on current selectred hero
    /// </summary>
    private void FocusOnCurrentHero()
    {
        // Both the character and its tile must exist before the camera can target the tile's
        // transform.
        if (UTVisualizer.IsPlayerTurn && !(UTVisualizer.AbilityHandler.CurrentCharacter == null))
        {
            if (UTVisualizer.AbilityHandler.CurrentCharacter?.currentTile != null)
            {
                UTVisualizer.Camera.MoveToTarget(UTVisualizer.AbilityHandler.CurrentCharacter.currentTile
                    .transform);
            }
        }
    }

    /// <summary>
    /// Triggers when player's turn begins
    /// </summary>
    public void StartControllerTurn()
    {
        // Only controller users get the move action preselected at turn start.
        if(!PersistentInputManager.IsControllerActive) return;
       
        
        HasMoveSelected = true;
        MoveSelectionObject.gameObject.SetActive(true);
        MoveSelectionObject.ShowVisual();
        MoveSelectionObject.Select();
    }

    public void HideMoveVisual()
    {
        MoveSelectionObject.HideVisual();
    }
    #region Ability Selection

    /// <summary>
    /// Runs only on performed during the player's turn. DpadIsOnCooldown drops repeat presses
    /// within 0.1 seconds.
    /// </summary>
    public void AbilitySelectionUp(InputAction.CallbackContext value)
    {
        if (value.performed && UTVisualizer.IsPlayerTurn)
        {
            if (DpadIsOnCooldown) { return; }
            DpadIsOnCooldown = true;
            // Stops the earlier timer so two coroutines never race to clear the flag.
            if (AbilitySelectionRoutine != null) { StopCoroutine(AbilitySelectionRoutine); }
            AbilitySelectionRoutine = StartCoroutine(AbilitySelectionCooldown());
            SelectAbilityUp();
        }
    }
    public void AbilitySelectionDown(InputAction.CallbackContext value)
    {
        if (value.performed && UTVisualizer.IsPlayerTurn)
        {
            if (DpadIsOnCooldown) { return; }
            DpadIsOnCooldown = true;
            if (AbilitySelectionRoutine != null) { StopCoroutine(AbilitySelectionRoutine); }
            AbilitySelectionRoutine = StartCoroutine(AbilitySelectionCooldown());
            SelectAbilityDown();
        }
    }

    /// <summary>
    /// Triggers when pressing move ability after being in selectable mode
    /// </summary>
    public void ReSellectMove()
    {
        // Runs the same steps as SellectMovement, but only during the player's turn with the
        // controller active.
        if (UTVisualizer.IsPlayerTurn && PersistentInputManager.IsControllerActive)
        {
            HasMoveSelected = true;
            DeselectAbility();
            MoveSelectionObject.Select();
            UTVisualizer.TileHandler.MoveAction.Show();
        }
    }
    /// <summary>
    /// Triggers when pressing move ability after being in selectable mode
    /// </summary>
    public void ReSellectMove(InputAction.CallbackContext value)
    {
        // Bound to the deselect action. It makes move the active choice again and shows its tiles.
        HasMoveSelected = true;
        DeselectAbility();
        MoveSelectionObject.Select();
        UTVisualizer.TileHandler.MoveAction.Show();
    }


    private void SelectAbilityUp()
    {
        // From move, or from no selection, Up jumps to the last ability and then counts down. With
        // three abilities the order is move, 2, 1, 0, then move again.
        if (SelectedAbilityObject == null || HasMoveSelected == true)
        {
            HideMovement();
            AbilitySelectNumber = UTVisualizer.AbilityHandler.abilities.Count - 1;
            DeselectAbility();
            SelectAbility();
        }
        else if (AbilitySelectNumber > 0)
        {
            HideMovement();
            AbilitySelectNumber--;
            DeselectAbility();
            SelectAbility();
        }
        else if (HasMoveSelected == false)
        {
            HasMoveSelected = true;
            DeselectAbility();
            MoveSelectionObject.Select();
            UTVisualizer.TileHandler.MoveAction.Show();
        }
    }
    private void SelectAbilityDown()
    {
        // Down runs the other way: move, 0, 1, 2, then back to move through SellectMovement.
        if (SelectedAbilityObject == null || HasMoveSelected == true)
        {
            HideMovement();
            AbilitySelectNumber = 0;
            DeselectAbility();
            SelectAbility();
        }
        else if (AbilitySelectNumber < UTVisualizer.AbilityHandler.abilities.Count - 1)
        {
            HideMovement();
            AbilitySelectNumber++;
            DeselectAbility();
            SelectAbility();
        }
        else if (HasMoveSelected == false)
        {
            SellectMovement();
        }
    }

    #endregion

    #region setup

    /// <summary>
    /// Triggers when "PersistentInputManager.OnControllerChange"
    /// is invoked. Which happens when you press any key on a controller.
    /// <param name="isActive">
    /// if the last key pressed was associated with a controller or keyboard.
    /// </param>
    /// </summary>
    private void controllerActive(bool isActive)
    {
        if (UTVisualizer == null )
            return;
        
        // Switching to the controller during the player's turn rebuilds the controller state, with
        // a cursor tile, move preselected and no UI selection.
        if (UTVisualizer.IsPlayerTurn & isActive)
        {
            // The cursor starts on the selected tile, else on the hero's.
            if (!UTVisualizer.TileHandler.CurrentTile)
            {
                UTVisualizer.TileHandler.ControllerSelectTile(UTVisualizer.AbilityHandler.CurrentCharacter.currentTile);
            }

            PersistentInputManager.SetFirstSelected(null);
            StartControllerTurn();
            // An ability chosen before the switch stays selected; move is shown only when nothing
            // was chosen.
            if (SelectedAbilityObject == null)
            {
                SellectMovement();
            }
        }
        else if(!isActive)
        {
            DeselectAbility();
            HideMoveVisual();
            HideMovement();
        }
    }

    public void BackToBattleScene(InputAction.CallbackContext context)
    {
        // Cancel only acts while no ability is selected. It then resets to move by hiding movement
        // and running the turn-start selection again.
        if (!context.performed ||
            !PersistentInputManager.IsControllerActive ||
            !UTVisualizer.IsPlayerTurn ||
			SelectedAbilityObject != null) 
        {return;}
        
        HideMovement();
        StartControllerTurn();
    }

    #endregion

  
    #region cooldowns

    private IEnumerator AbilitySelectionCooldown()
    {
        // A short fixed debounce for the shoulder actions, separate from moveCooldownTime.
        yield return new WaitForSeconds(0.1f);
        DpadIsOnCooldown = false;
    }
    #endregion

    #region Ability logic

    /// <summary>
    /// Called when selecting an ability
    /// </summary>
    private void SelectAbility()
    {
        // An empty ability list leaves the current selection as it is.
        if (UTVisualizer.AbilityHandler.abilities.Count() == 0 ||
            AbilitySelectNumber > UTVisualizer.AbilityHandler.abilities.Count()) { return; }

        // The chosen card is both selected and clicked, so its targeting starts right away.
        SelectedAbilityObject = UTVisualizer.AbilityHandler.abilities[AbilitySelectNumber];
        SelectedAbilityObject.Select();
        SelectedAbilityObject.ClickOnCard();
        
        // Unhovering and then hovering the current tile again refreshes its highlight for the new
        // ability.
        if (UTVisualizer.TileHandler.CurrentTile)
        {
            UTVisualizer.TileHandler.CurrentTile.UnhoverTile();
            UTVisualizer.TileHandler.CurrentTile.HoverTile();
        }
    }


    /// <summary>
    /// Cancels ability
    /// </summary>
    private void DeselectAbility()
    {
    
        // Card targeting is cancelled only when an ability was active. The tile reset below runs
        // every time, even when nothing was selected.
        if (SelectedAbilityObject != null)
        {
            SelectedAbilityObject.Deselect();
            SelectedAbilityObject = null;
            UTVisualizer.AbilityHandler.CancelCardTargeting();

        }
        UTVisualizer.TileHandler.ResetAllTiles();
    }

    /// <summary>
    /// Same steps as the ReSellectMove methods, used when the selection cycle wraps or the
    /// controller becomes active.
    /// </summary>
    private void SellectMovement()
    {
        HasMoveSelected = true;
        DeselectAbility();
        MoveSelectionObject.Select();
        UTVisualizer.TileHandler.MoveAction.Show();
    }

    /// <summary>
    /// Clears the move choice only; SelectedAbilityObject is not touched, so callers deselect or
    /// select abilities themselves.
    /// </summary>
    private void HideMovement()
    {
        HasMoveSelected = false;
        UTVisualizer.TileHandler.MoveAction.Hide();
        MoveSelectionObject.Deselect();

    }

    #endregion
}
