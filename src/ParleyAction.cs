/*
 * Runs a parley choice in three steps. OnEnableAction queues a parley card for the available
 * targets. A picked id of 0 is only logged; any other id starts the parley dialogue with that
 * tile's character and plays narration. SetParleyEffect records an effect, which is reset to empty
 * on each enable. ParleyDialogueCallback then reports the target, effect and used value through
 * the base Callback.
 */
using Nest.Core.Domain.Messages;
using System.Linq;
using TMPro;
using UnityEngine;

public class ParleyAction : ActionVisualizer
{
    private int parleyTarget;
    public GameObject ParleyTextObject;
    public TextMeshProUGUI ParleyText;

    private string parleyEffect;

    protected override void OnEnableAction(System.Action<object[]> callback)
    {
        parleyEffect = "";

        var data = ActionData;
        // The target ids are copied to a list before the task is queued, and that list is what the
        // card receives.
        var targets = data.AvailableTargetsIds.ToList();

        TaskList.EnqueueTask(() => {
            UTVisualizer.AbilityHandler.SpawnParleyCard(data, (id) =>
            {
                UTVisualizer.AbilityHandler.RemoveParleyCard();
                if (id == 0)
                {
                    Debug.Log("[Parley] Failed due to incorrect id");
                }
                else
                {
                    StartParleyWithTarget(id);
                    StartCoroutine(SoundController.Instance.NarrationController.PlayNarration(VoiceOverCategory.Faezin52, 0));
                }
            }, targets);
        });
    }

    public override void OnDisableAction()
    {
    }

    public void OpenParleyText()
    {
        ParleyText.text = LocalizationHandler.Localize("Choose Parley target");
        ParleyTextObject.SetActive(true);
    }

    public void StartParleyWithTarget(int targetId)
    {
        UTVisualizer.ClearSelection();

        parleyTarget = targetId;

        // Looks up the tile whose Id equals the chosen id and uses the character standing on it.
        var targetChar = UTVisualizer.TileHandler.tiles.First(t => t.Id == targetId).Character;

        UTVisualizer.ParleyCardController.SetupParley(UTVisualizer.AbilityHandler.CurrentCharacter, targetChar, UTVisualizer, 3);
        ParleyTextObject.SetActive(false);
    }

    public void SetParleyEffect(string effect)
    {
        parleyEffect = effect;
    }

    public void ParleyDialogueCallback(int parleyUsedValue)
    {
        UTVisualizer.TileHandler.DisableAllTilesAfterParley(true);
        // The effect is whatever SetParleyEffect stored last, or empty if it was never called
        // after enable.
        Callback(new object[] { parleyTarget, parleyEffect, parleyUsedValue});
    }
}
