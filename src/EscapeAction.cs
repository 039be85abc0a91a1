/*
 * Offers the current hero an escape. When the task queue reaches it, an escape card is spawned for
 * the target ids. Picking it removes the card and reports an empty result.
 */
using UnityEngine;
using NestVisualizer = NestVisualizer;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Linq;
using System;

public class EscapeAction : ActionVisualizer
{
    protected override void OnEnableAction(System.Action<object[]> callback)
    {

        var data = ActionData;

        Debug.Log("Current hero can escape");


        var targets = data.AvailableTargetsIds.ToList();

        TaskList.EnqueueTask(() =>
        {

            UTVisualizer.AbilityHandler.SpawnEscapeCard(data, (int id) =>
            {
                UTVisualizer.AbilityHandler.RemoveEscapeCard();
                callback(new object[0]);
            }, targets);
        });
    }

    /// <summary>
    /// Removes the card when the action ends without a choice.
    /// </summary>
    public override void OnDisableAction()
    {
        UTVisualizer.AbilityHandler.RemoveEscapeCard();
    }
}
