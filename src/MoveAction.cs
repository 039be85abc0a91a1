/*
 * Stores the tiles a unit may move to and the callback for the choice. Show asks UTVisualizer for
 * a target among them and passes the chosen id back as a one-element array. Hide clears only the
 * instruction text and keeps the targets, so Show can run again. Disable drops the targets and
 * deselects every tile.
 */
using Nest.Core.Domain.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UntamedTactics.Domain;
using UnityEngine.UI;
using UntamedTactics.Overworld.Domain.GameDesign;

//HAVING 2 MOVE ACTION VISUALIZER is covered in this class directly
public class MoveAction : MonoBehaviour
{
    public UTVisualizer UTVisualizer;

    public List<int> targets;
    private Action<object[]> callback;
    public bool IsActive { get; private set; }

    #region Callbacks
    public void Enable(List<int> availableTiles, Action<object[]> callback)
    {
        this.callback = callback;
        this.targets = availableTiles;
        Show();
    }

    public void Show()
    {
        // A null or empty target list makes Show a no-op, and IsActive keeps its earlier value.
        if (targets == null || !targets.Any())
        {
            return;
        }

        IsActive = true;

        UTVisualizer.RequestTarget(targets, (i) =>
        {
            callback?.Invoke(new object[] { i });
        });

        // The instruction is queued only if neither the move nor the ability-targeting text is
        // already showing. The flag is set inside the queued task.
        if (!UTVisualizer.MainUI.AbilityTargetingTextShowing && !UTVisualizer.MainUI.MoveTextShowing)
        {
            UTVisualizer.Nest.TaskList.EnqueueTask(() =>
          {
              UTVisualizer.MainUI.SetInstructionText(UTVisualizer.MainUI.MoveInstruction.LocalizedDescription);
              UTVisualizer.MainUI.MoveTextShowing = true;
          });
        }
    }

    public void Hide()
    {
        UTVisualizer.MainUI.MoveTextShowing = false;
        UTVisualizer.MainUI.DisableInstructionText();
        IsActive = false;
    }

    public void Disable()
    {
        targets = null;
        IsActive = false;
        UTVisualizer.TileHandler.DeselectAllTiles(true);
    }
    #endregion
}
