/*
 * Shows a looted tome. It reads the tome from the action data and raises the interaction-blocking
 * overlay. A queued task then clears it and opens the tome looting UI with the base class's
 * Callback.
 */
using UnityEngine;
using UntamedTactics.Overworld.Domain.GameDesign.Loot;
using Nest.Core.Domain.Messages;

public class LootTomeAction : ActionVisualizer
{
    public TomeLootingUI TomeLootingUI;

    protected override void OnEnableAction(System.Action<object[]> callback)
    {
        var Tome = ActionData.ValueOf<Tome>("Tome");
        Debug.Log("[Loot] Looted tome " + Tome.DisplayName);
        // The overlay covers the wait until the queued task runs.
        Nest.GameVisualizer.MainUI.InteractionPreventionOverlay.SetActive(true);
        Nest.TaskList.EnqueueTask(() => {
            Nest.GameVisualizer.MainUI.InteractionPreventionOverlay.SetActive(false);
            TomeLootingUI.Initialize(Tome, Callback);
        });
    }

    public override void OnDisableAction()
    {
    }
}
