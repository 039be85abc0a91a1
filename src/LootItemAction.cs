/*
 * Shows a looted item. It reads the item from the action data and blocks interaction with the
 * overlay. A queued task then removes the overlay and opens the item looting UI, passing the base
 * class's Callback.
 */
using UnityEngine;
using UntamedTactics.Overworld.Domain.GameDesign.Loot;
using Nest.Core.Domain.Messages;

public class LootItemAction : ActionVisualizer
{
    public ItemLootingUI ItemLootingUI;

    protected override void OnEnableAction(System.Action<object[]> callback)
    {
        var LootItem = ActionData.ValueOf<Item>("Item");
        Debug.Log("[Loot] Looted Item " + LootItem.DisplayName);
        // Cleared only inside the queued task, so input stays blocked until that task's turn in
        // the queue.
        Nest.GameVisualizer.MainUI.InteractionPreventionOverlay.SetActive(true);
        Nest.TaskList.EnqueueTask(() => {
            Nest.GameVisualizer.MainUI.InteractionPreventionOverlay.SetActive(false);
            ItemLootingUI.Initialize(LootItem, Callback);
        });
    }

    public override void OnDisableAction()
    {
    }
}
