/*
 * Shows the session's gold total in a label and reacts to gold changes raised by the session API.
 * Each change plays a gain or loss sound, flashes a signed popup and writes the new total.
 * Hovering toggles an info box, and in debug builds a click awards gold and saves the session.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


public class GoldUI: MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler {
    public SessionController SessionController;

    public TextMeshProUGUI GoldText;
    public GameObject GoldInfoBox;

    public AudioClip GainGoldSound;
    public AudioClip LoseGoldSound;

    [Header("Popup")]
    public TextMeshProUGUI PopupText;
    public GameObject PopupObject;

    private void OnEnable() {
        SessionController.API.OnGainGold += (i, j) => RefreshGold(i, j);
        RefreshGold();
    }

    private void OnDisable() {
        SessionController.API.OnGainGold -= (i, j) => RefreshGold(i, j);
        SessionController.API.OnGainGold = null;
    }

    public void RefreshGold() {
        GoldText.text = $"{SessionController.API.GetGold()}";
    }

    /// <summary>
    /// A gain of zero takes the else branch, so it plays the gain sound and shows "+0". Negative
    /// amounts already carry their sign, e.g. -15 shows "-15".
    /// </summary>
    public void RefreshGold(int gainedGold, int totalGold) {
        if (gainedGold < 0){
            SoundController.Instance.PlayEffect(LoseGoldSound);
            SpawnPopup($"{gainedGold}");
        }
        else{
            SoundController.Instance.PlayEffect(GainGoldSound);
            SpawnPopup($"+{gainedGold}");
        }
        GoldText.text = $"{totalGold}";
    }

    public void OnPointerClick(PointerEventData eventData) {
        if (Debug.isDebugBuild) {
            this.SessionController.API.AwardGold(9999, true);
            this.SessionController.SaveSession();
        }
    }

    public void OnPointerEnter(PointerEventData eventData) {
        GoldInfoBox.SetActive(true);
    }

    public void OnPointerExit(PointerEventData eventData) {
        GoldInfoBox.SetActive(false);
    }

    /// <summary>
    /// Deactivating before reactivating makes whatever the popup does on enable start over, even
    /// when it is still showing from the previous change.
    /// </summary>
    public void SpawnPopup(string val) {
        PopupObject.SetActive(false);
        PopupText.text = val;
        PopupObject.SetActive(true);
    }
}
