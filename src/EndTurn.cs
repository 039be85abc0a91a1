/*
 * Lets the player end their turn with the on-screen button or an End Turn input. Enabling binds
 * that input for keyboard and controller and adds the base callback and PressButtonEndTurn to the
 * button. Keyboard input clicks the button at once. Controller input instead opens a confirmation
 * window and binds confirm and cancel actions. Confirming clicks the button, closes the window and
 * disables the action. Disabling, whether through the action or when the component is deactivated,
 * unbinds both sets of inputs. All binding and unbinding is passed to PersistentInputManager as
 * coroutines.
 */
using UnityEngine;
using NestVisualizer = NestVisualizer;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System;
using Nest.Core.Domain.Messages;
using UnityEngine.InputSystem;
using UntamedTactics.Overworld.Domain.GameDesign;

public class EndTurn : ActionVisualizer
{

    #region Variables

    public Button EndTurnButton;
    public AudioClip ClickSound;

    public GameObject EndTurnConformationWindow;
    /// <summary>
    /// Set when the controller confirmation window opens, so a later button press also closes that
    /// window.
    /// </summary>
    private bool controlerWasActive;

    #endregion
    protected override void OnEnableAction(System.Action<object[]> callback)
    {
        PersistentInputManager.AddToActionMap(BindKeyboardKeys(), BindControllerKeys());

        // The base Callback is added first, so on each click it runs before PressButtonEndTurn
        // hides the button.
        EndTurnButton.onClick.AddListener(Callback);
        EndTurnButton.onClick.AddListener(PressButtonEndTurn);

        // Showing the button waits its turn in the task queue, but it becomes interactable at
        // once.
        Nest.TaskList.EnqueueTask(() =>
        {
            EndTurnButton.gameObject.SetActive(true);
        });

        EndTurnButton.interactable = true;
    }

    public override void OnDisableAction()
    {
        // Any confirmation bindings are removed too, so a confirmation left open does not keep its
        // handlers after the action ends.
        PersistentInputManager.RemoveFromActionMap(RemoveKeyboardKey(), RemoveControllerKey());
        PersistentInputManager.RemoveFromActionMap(null, RemoveControllerKeysConformation());
        // Both listeners added on enable go here, so enabling again does not stack duplicate
        // clicks.
        EndTurnButton.onClick.RemoveAllListeners();
        EndTurnButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Runs when the component or its object deactivates, so handlers do not stay attached to the
    /// shared input actions.
    /// </summary>
    void OnDisable()
    {
        PersistentInputManager.RemoveFromActionMap(RemoveKeyboardKey(), RemoveControllerKey());
        PersistentInputManager.RemoveFromActionMap(null, RemoveControllerKeysConformation());
    }
    /// <summary>
    /// Keyboard and controller each have their own End Turn action, so both are bound. The += runs
    /// when the manager first advances this coroutine.
    /// </summary>
    public IEnumerator BindKeyboardKeys()
    {
        PersistentInputManager.s_playerInputKeyboard.actions["End Turn"].performed += EndTurnHandeling;
        yield return null;
    }
    public IEnumerator BindControllerKeys()
    {
        PersistentInputManager.s_playerInput.actions["End Turn"].performed += EndTurnHandeling;
        yield return null;
    }
    public IEnumerator RemoveKeyboardKey()
    {
        PersistentInputManager.s_playerInputKeyboard.actions["End Turn"].performed -= EndTurnHandeling;
        yield return null;
    }
    public IEnumerator RemoveControllerKey()
    {
        PersistentInputManager.s_playerInput.actions["End Turn"].performed -= EndTurnHandeling;
        yield return null;
    }
    public void PressButtonEndTurn()
    {
        EndTurnButton.interactable = false;
        EndTurnButton.gameObject.SetActive(false);
        SoundController.Instance.PlayEffect(ClickSound, 1f);
        UTVisualizer.TileHandler.UntargetAllTiles(true);
        UTVisualizer.ChangeMouseCursor();
        // A default CallbackContext is passed because the close handler does not read it.
        if (controlerWasActive)
            CloseEndTurnConformation(new InputAction.CallbackContext());
    }
    public void EndTurnHandeling(InputAction.CallbackContext context)
    {
        if (UTVisualizer.GameStarted == false) return;

        if (!UTVisualizer.BattleSetupDone) return;

        if (!UTVisualizer.IsPlayerTurn) return;

        // With a controller, the key only opens the confirmation, and the turn ends when the
        // confirm action runs submitEndTurn.
        if (PersistentInputManager.IsControllerActive)
        {
            PersistentInputManager.AddToActionMap(null, BindControllerKeysConformation());
            return;
        }

        // Invoking the event runs the same listeners as a mouse click.
        EndTurnButton.onClick.Invoke();
    }

    /// <summary>
    /// Cancel and menu toggle both close the window. Each subscription made here is undone in
    /// RemoveControllerKeysConformation.
    /// </summary>
    public IEnumerator BindControllerKeysConformation()
    {
        controlerWasActive = true;
        EndTurnConformationWindow.SetActive(true);
        PersistentInputManager.s_playerInput.actions["End Turn Conformation"].performed += submitEndTurn;
        PersistentInputManager.controllerInputActionsMap.UI.MenuToggle_UI.performed += CloseEndTurnConformation;
        PersistentInputManager.s_playerInput.actions["Cancel"].performed += CloseEndTurnConformation;
        yield return null;
    }
    public void CloseButtonPress()
    {
        CloseEndTurnConformation(new InputAction.CallbackContext());
    }
    public void CloseEndTurnConformation(InputAction.CallbackContext context)
    {
        EndTurnConformationWindow.SetActive(false);
        PersistentInputManager.RemoveFromActionMap(null, RemoveControllerKeysConformation());
    }
    public IEnumerator RemoveControllerKeysConformation()
    {
        PersistentInputManager.s_playerInput.actions["End Turn Conformation"].performed -= submitEndTurn;
        PersistentInputManager.controllerInputActionsMap.UI.MenuToggle_UI.performed -= CloseEndTurnConformation;
        PersistentInputManager.s_playerInput.actions["Cancel"].performed -= CloseEndTurnConformation;
        yield return null;
    }

    /// <summary>
    /// Order matters here. The click listeners report and hide the button first, then the window
    /// closes, then OnDisableAction removes every binding and listener.
    /// </summary>
    public void submitEndTurn(InputAction.CallbackContext context)
    {

        EndTurnButton.onClick.Invoke();
        CloseEndTurnConformation(new InputAction.CallbackContext());
        OnDisableAction();

        // After the turn ends, the hovered tile is unhovered and the controller move preview is
        // hidden.
        if (this.UTVisualizer == null) return;

        if (UTVisualizer.TileHandler?.CurrentTile != null)
        {
            UTVisualizer.TileHandler.CurrentTile.UnhoverTile();
        }


        UTVisualizer.ControllerMouse.HideMoveVisual();
    }
}
