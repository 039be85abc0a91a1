/*
 * While the action is enabled, each of the four looting UIs holds a sell callback that completes
 * the action with an empty result. Disabling clears all four, so a sell made after disable no
 * longer reaches this action's callback.
 */
using UnityEngine;
using UntamedTactics.Overworld.Domain.GameDesign.Loot;
using Nest.Core.Domain.Messages;

public class SellLootAction : ActionVisualizer
{
    public GemLootingUI GemLootingUI;
    public ItemLootingUI ItemLootingUI;
    public RuneLootingUI RuneLootingUI;
    public TomeLootingUI TomeLootingUI;

    protected override void OnEnableAction(System.Action<object[]> callback)
    {
        GemLootingUI.SetupSellCallback(() => {
            callback?.Invoke(new object[0]);
        });

        ItemLootingUI.SetupSellCallback(() => {
            callback?.Invoke(new object[0]);
        });
        RuneLootingUI.SetupSellCallback(() => {
            callback?.Invoke(new object[0]);
        });
        TomeLootingUI.SetupSellCallback(() => {
            callback?.Invoke(new object[0]);
        });
    }

    public override void OnDisableAction()
    {
        GemLootingUI.ClearSellCallback();
        ItemLootingUI.ClearSellCallback();
        RuneLootingUI.ClearSellCallback();
        TomeLootingUI.ClearSellCallback();
    }
}
