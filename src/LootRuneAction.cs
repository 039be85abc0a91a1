/*
 * Shows a looted rune. It reads the rune from the action data and blocks interaction with the
 * overlay. A queued task then drops the overlay and opens the rune looting UI with the base
 * class's Callback.
 */
using UnityEngine;
using UntamedTactics.Overworld.Domain.GameDesign.Loot;
using Nest.Core.Domain.Messages;

public class LootRuneAction : ActionVisualizer
{
    public RuneLootingUI RuneLootingUI;

    protected override void OnEnableAction(System.Action<object[]> callback)
    {
        var Rune = ActionData.ValueOf<Rune>("Rune");
        Debug.Log("[Loot] Looted rune " + Rune.DisplayName);
        // Input stays blocked until the queued task reaches its turn.
        Nest.GameVisualizer.MainUI.InteractionPreventionOverlay.SetActive(true);
        Nest.TaskList.EnqueueTask(() => {
            Nest.GameVisualizer.MainUI.InteractionPreventionOverlay.SetActive(false);
            RuneLootingUI.Initialize(Rune, Callback);
        });
    }

    public override void OnDisableAction()
    {
    }
}
