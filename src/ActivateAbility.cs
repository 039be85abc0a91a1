/*
 * Offers the player an ability when the task queue reaches it. The Move ability hands its target
 * ids to the move action, and any other ability spawns its card and lets the ability handler
 * gather the choice.
 */
using UnityEngine;
using UntamedTactics.Domain;
using System.Collections.Generic;
using System.Linq;
using Nest.Core.Domain.Messages;

public class ActivateAbility : ActionVisualizer
{

    #region Variables
    public MoveAction MoveAction;
    #endregion


    protected override void OnEnableAction(System.Action<object[]> callback)
    {

        var data = ActionData;

        var abilityData = data.ValueOf<AbilityData>("abilitydata");

        // The player's choice comes back through the task queue, so the callback runs after any
        // visuals already queued ahead of it.
        System.Action<object[]> clbckSync = (data) =>
        {
            TaskList.EnqueueTask(() => { callback(data); });
        };

        List<int> targets = data.AvailableTargetsIds.ToList();

        TaskList.EnqueueTask(() =>
        {
            if (abilityData.AbilityId != "Move")
            {
                UTVisualizer.AbilityHandler.SpawnCard(abilityData);

                UTVisualizer.AbilityHandler.ActivateAbilities(data, clbckSync, targets);
            }
            else
                MoveAction.Enable(targets, clbckSync);

            UTVisualizer.InformationVisualizer.Refresh();
        });

        UTVisualizer.InformationVisualizer.Refresh();
    }
    public override void OnDisableAction()
    {
        MoveAction.Disable();
    }
}
