/*
 * Shows a looted resource in the quest reward UI. The overlay blocks interaction until the queued
 * task runs. That task removes the overlay, hands the loot and the base class's Callback to the
 * reward UI, then disables every ability card.
 */
using UnityEngine;
using UntamedTactics.Overworld.Domain.GameDesign.Loot;
using Nest.Core.Domain.Messages;

public class LootResourceAction : ActionVisualizer
{
    public QuestRewardUI RewardUI;

    protected override void OnEnableAction(System.Action<object[]> callback)
    {
        var LootItem = ActionData.ValueOf<LootItem>("LootItem");
        Debug.Log("[Loot] Looted Item " + LootItem.DisplayName);
        Nest.GameVisualizer.MainUI.InteractionPreventionOverlay.SetActive(true);
        Nest.TaskList.EnqueueTask(() => {
            Nest.GameVisualizer.MainUI.InteractionPreventionOverlay.SetActive(false);
            RewardUI.LootItem(LootItem, Callback);
            UTVisualizer.AbilityHandler.DisableAllCards();;
        });
    }

    public override void OnDisableAction()
    {
    }
}
