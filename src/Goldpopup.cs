/*
 * Shows an animated counter when the player receives gold, upgrades or artefacts. Three handlers
 * subscribe to the same game-event type, and each ignores triggers other than its own. Each one
 * recolours and relabels the popup, then queues ReceiveGold on the nest's task list with the
 * amount and new total read from the trigger parameters. ReceiveGold plays a sound and restarts
 * the counting coroutine, which shows the old total, waits half a second and counts up to the new
 * total over Duration seconds.
 */
using System.Collections;
using Nest.Core.Domain.Messages;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class Goldpopup : MonoBehaviour {

    public UTVisualizer UTVisualizer;
    public TMP_Text NewGold; 
    public TMP_Text GoldStash;
    public Image GoldIcon;
    public TMP_Text GoldText;
    public Animator GoldpopupAnimator;
    public AudioClip GoldSound;

    [Range(0.1f, 5f)]
    public float Duration;

    private void Start() {
        Events.Instance.Subscribe<NestVisualizer.OnGameEvent>(OnReceiveGold);
        Events.Instance.Subscribe<NestVisualizer.OnGameEvent>(OnReceiveUpgrades);
        Events.Instance.Subscribe<NestVisualizer.OnGameEvent>(OnReceiveArtefacts);
    }

    /// <summary>
    /// Removes the same three handlers so the event hub no longer calls into this object once it is
    /// destroyed.
    /// </summary>
    private void OnDestroy() {
        Events.Instance.Unsubscribe<NestVisualizer.OnGameEvent>(OnReceiveGold);
        Events.Instance.Unsubscribe<NestVisualizer.OnGameEvent>(OnReceiveUpgrades);
        Events.Instance.Unsubscribe<NestVisualizer.OnGameEvent>(OnReceiveArtefacts);
    }

    private void OnReceiveUpgrades(TriggerData data) {
        if(data.TriggerType != nameof(TriggerType.OnPlayerReceiveUpgrades)) {
            return;
        }

        int newGold = (int)data.Parameters[1];
        int newTotal = (int)data.Parameters[2];

        // Colours and label are applied when the event arrives, while the count itself runs later
        // from the queued task.
        NewGold.color = General.Colors.Colors.Upgrades;
        GoldStash.color = General.Colors.Colors.Upgrades;
        GoldIcon.color = General.Colors.Colors.Upgrades;
        GoldText.color = General.Colors.Colors.Upgrades;
        GoldText.text = LocalizationHandler.Localize("Wisdom");

        UTVisualizer.Nest.TaskList.EnqueueTask(() => {
            ReceiveGold(newGold, newTotal);
        }, 1);
    }

    private void OnReceiveGold(TriggerData data) {
        if(data.TriggerType != nameof(TriggerType.OnPlayerReceiveGold)) {
            return;
        }

        int newGold = (int)data.Parameters[1];
        int newTotal = (int)data.Parameters[2];

        NewGold.color = General.Colors.Colors.Gold;
        GoldStash.color = General.Colors.Colors.Gold;
        GoldIcon.color = General.Colors.Colors.Gold;
        GoldText.color = General.Colors.Colors.Gold;
        GoldText.text = LocalizationHandler.Localize("Gold");

        UTVisualizer.Nest.TaskList.EnqueueTask(() => {
            ReceiveGold(newGold, newTotal);
        }, 1);
    }

    private void OnReceiveArtefacts(TriggerData data) {
        if(data.TriggerType != nameof(TriggerType.OnPlayerReceiveArtefacts)) {
            return;
        }

        int newGold = (int)data.Parameters[1];
        int newTotal = (int)data.Parameters[2];

        NewGold.color = General.Colors.Colors.Artefacts;
        GoldStash.color = General.Colors.Colors.Artefacts;
        GoldIcon.color = General.Colors.Colors.Artefacts;
        GoldText.color = General.Colors.Colors.Artefacts;
        GoldText.text = LocalizationHandler.Localize("Artefact");
        
        UTVisualizer.Nest.TaskList.EnqueueTask(() => {
            ReceiveGold(newGold, newTotal);
        }, 1);
    }

    public void ReceiveGold(int newGoldReceived, int newTotal) {
        if(SoundController.Instance) 
            SoundController.Instance.PlayEffect(GoldSound);

        // Stopping any running count first means a new receipt restarts the display, instead of
        // two coroutines writing the same text.
        StopAllCoroutines();
        StartCoroutine(GoldAnimationHandler(newGoldReceived, newTotal));
    }

    private IEnumerator GoldAnimationHandler(int newGoldReceived, int newTotal) {
        float timePassed = 0f;
        // The starting value is derived: receiving 50 with a new total of 150 starts the display
        // at 100.
        int oldGold = newTotal - newGoldReceived;
        Debug.Log($"Old resource {oldGold}. New resource {newGoldReceived}. New total {newTotal}");
        // Only positive amounts get a "+". A negative amount already carries its minus sign, and
        // zero shows as "0".
        NewGold.text = (newGoldReceived > 0 ? "+" : "" ) + newGoldReceived;
        GoldStash.text = oldGold + "";
        GoldpopupAnimator?.SetTrigger("Popup");
        yield return new WaitForSeconds(0.5f);
        while(timePassed < Duration) {
            float complete = timePassed / Duration;
            // Linear interpolation truncated to int: halfway through, 100 to 150 shows 100 +
            // (int)(50 × 0.5) = 125.
            GoldStash.text = (oldGold + (int)((newTotal - oldGold) * complete)) + "";
            yield return null;
            timePassed += Time.deltaTime;
        }
        // The loop exits before complete reaches 1, so the exact total is written here.
        GoldStash.text = newTotal + "";

    }
}
