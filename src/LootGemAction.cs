/*
 * Shows a looted gem. It reads the gem from the action data and raises the interaction-blocking
 * overlay, then queues a task that drops the overlay and opens the gem looting UI with the base
 * class's Callback.
 */
using UnityEngine;
using UntamedTactics.Overworld.Domain.GameDesign.Loot;
using Nest.Core.Domain.Messages;

public class LootGemAction : ActionVisualizer
{
    public GemLootingUI GemLootingUI;

    protected override void OnEnableAction(System.Action<object[]> callback)
    {
        var Gem = ActionData.ValueOf<Gem>("Gem");
        Debug.Log("[Loot] Looted Gem " + Gem.DisplayName);
        // The overlay stays up until the queued task runs, blocking input while earlier queued
        // visuals play.
        Nest.GameVisualizer.MainUI.InteractionPreventionOverlay.SetActive(true);
        Nest.TaskList.EnqueueTask(() => {
            Nest.GameVisualizer.MainUI.InteractionPreventionOverlay.SetActive(false);
            GemLootingUI.Initialize(Gem, Callback);
        });
    }

    public override void OnDisableAction()
    {
    }
}
