/*
 * Builds a paged list of gift-track entries from GiftTrack's status, opening on the page that
 * holds the last unlocked gift. SetupPage rebuilds Content for currentPage and gives each
 * available gift an unlock callback that updates and saves the account. Paging wraps around at
 * both ends.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UntamedTactics.Overworld.Domain.GameDesign.Loot;

public class GiftTrackUI : MonoBehaviour {
	public SessionController SessionController;
	public GiftTrackHandler GiftTrack;
	public GameObject GiftTrackItemPrefab;
	public Button PreviousButton, NextButton;
	public TMP_Text PageText, LevelText;
	public RectTransform Content;
	public int ItemsPerPage = 5;
	public UIShake UIShake;
	public GameObject ExitButtonObject;
	public Image ExperienceBarFill;

	[Header("Popup")]
    public TMPro.TextMeshProUGUI PopupText;
    public GameObject PopupObject;

	private List<GiftTrackHandler.GiftData> giftData;
	private int currentPage, totalPages;

	public void RefreshUI() {
		currentPage = 0;
		giftData = GiftTrack.GetGiftStatus;
		// Ceiling division: 12 gifts at 5 per page give 12 / 5 = 2, plus one for the remainder, so
		// 3 pages.
		totalPages = giftData.Count / ItemsPerPage;
		if(giftData.Count % ItemsPerPage != 0) {
			totalPages++;
		}

		LevelText.text = $"{LocalizationHandler.Localize("Level")} {SessionController.Account.Progression.GiftTrackLevels}";

        ExperienceBarFill.fillAmount = SessionController.Account.Progression.GiftTrackXpProgress / 100f;

		// Ends as the index of the last unlocked gift, not a count; it stays 0 when none is
		// unlocked.
		int unlockedGifts = 0;
		for(int i = 0; i < giftData.Count; i++) {
			if(giftData[i].IsUnlocked) {
				unlockedGifts = i;
			}
		}

		// Advances one page each time i + 1 reaches a page boundary. With 5 per page and a last
		// unlocked index of 7, i = 4 moves to page 1, which holds indices 5 to 9.
		for(int i = 0; i < unlockedGifts; i++) {
			if(i+1 == ItemsPerPage * (currentPage + 1)) {
				currentPage++;				
			}
		}
		SetupPage();
	}

	public void Setup() {
		ExitButtonObject.SetActive(true);
		RefreshUI();
	}

	private void SetupPage() {
		// Clear existing gift items
		foreach(Transform t in Content) {
			Destroy(t.gameObject);
		}

		PreviousButton.interactable = currentPage > 0;
		NextButton.interactable = currentPage < totalPages - 1;
		PageText.text = string.Format("{0} / {1}", currentPage + 1, totalPages);

		// The count is clamped to what remains, so the last page of 12 gifts starts at 10 and
		// takes min(5, 2) = 2 items.
		foreach(GiftTrackHandler.GiftData gift in giftData.GetRange(ItemsPerPage * currentPage, Math.Min(ItemsPerPage, giftData.Count - ItemsPerPage * currentPage))) {
			RewardUIGift ui = Instantiate(GiftTrackItemPrefab, Content).GetComponent<RewardUIGift>();
			ui.GiftTrackUI = this;
			ui.Setup(gift);
			if(gift.IsAvailable) {
				ui.EnableForUnlock(() => {
					Debug.Log("[Gift] Unlocked [" + gift.Gift.Name + "](" + gift.Gift.LocalizedDisplayName + ")");
					// Upgrade loot is awarded by amount through the API, and any other gift is
					// unlocked by name. The gift's level is then recorded and the account saved.
					if(gift.Gift.DataObject is UpgradeLoot loot) {
						SessionController.API.AwardUpgrades(loot.Amount);
					} else {
						SessionController.Account.Unlock(gift.Gift.Name);
					}
					SessionController.Account.Progression.UnlockedGifts.Add(gift.Level);
					SessionController.SaveAccount();
					giftData.TrueForAll(g => g.IsUnlocked);
					giftData = GiftTrack.GetGiftStatus;
				});
			}
		}
	}

	public void NextPage() {
		currentPage = (currentPage + 1) % totalPages;
		SetupPage();
	}

	public void PreviousPage() {
		currentPage--;
		if(currentPage < 0) {
			currentPage = totalPages - 1;
		}
		SetupPage();
	}

	public void SpawnPopup(string val) {
        // Restart the popup animation
        PopupObject.SetActive(false);
        PopupText.text = val;
        PopupObject.SetActive(true);
    }

	public void CloseGiftTrack() {
		gameObject.SetActive(false);
	}
}
