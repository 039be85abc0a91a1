/*
 * Connects a player actor to the scene. Action requests and enabled actions go to an action
 * visualizer, together with a handler that passes the action id and the chosen parameters to the
 * inherited Callback. Results go one by one to a result visualizer.
 */
using Nest.Core.Domain;
using Nest.Core.Domain.Messages;

using System;
using System.Collections.Generic;
using UnityEngine;

public class UnityClientActor : PlayerActor {
    readonly IActionVisualizer  actionVisualizer;
    readonly IResultVisualizer  resultVisualizer;

    #region Implementation
    public UnityClientActor(Context context, Player player, IActionVisualizer actionVisualizer, IResultVisualizer resultVisualizer) : base(context, player) {
        this.actionVisualizer = actionVisualizer;
        this.resultVisualizer = resultVisualizer;
    }

    /// <summary>
    /// Called when receiving a new action request
    /// </summary>
    /// <param name="actions">List of actions</param>
    public override void OnRequestAction(List<PlayerAction> actions) {
        // Disable earlier action visualizations
        actionVisualizer.DisableTemporaryActions();

        // Every offered action is shown as non-persistent (false) once the temporary ones are
        // cleared. An exception from Callback is logged as a warning rather than thrown back into
        // the visualizer.
        actions.ForEach(a => actionVisualizer.VisualizeAction(a, param => {
            try {
                Callback(a.Id, param);
            } catch (Exception e) {
                Debug.LogWarning("Action failed: " + e);
            }
        }, false));
    }

    /// <summary>
    /// Called when receiving a new result
    /// </summary>
    /// <param name="results">List of results</param>
    public override void ReceiveResults(List<Result> results) {
        results.ForEach(result => resultVisualizer.Visualize(result));
    }



    /// <summary>
    /// Enabled actions are shown as persistent (true) and are removed by their type, not by id, in
    /// OnDisableAction.
    /// </summary>
    public override void OnEnableAction(PlayerAction action) {
        actionVisualizer.VisualizeAction(action, objects => {
            try {
                Callback(action.Id, objects);
            }
            catch (Exception e) {
                Debug.LogWarning("Action failed: " + e);
            }
        }, true);
    }

    public override void OnDisableAction(PlayerAction action) {
        actionVisualizer.DisablePersistentAction(action.Type);
    }

    #endregion
}
