/*
 * Displays one gift-track entry as unlocked, ready to unlock, or locked, and runs a stored
 * callback when it is unlocked. Every state change goes through RefreshUI.
 */
using Coffee.UIEffects;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

public class GiftTrackItemUI : MonoBehaviour {
	public Image Icon;
	public TMP_Text LevelText;
	public GameObject ActivePanel;
	public UIShiny ShineEffect;
	public Color ActiveColor = Color.yellow;
	public Color UnlockedColor = Color.white;
	public Color LockedColor = Color.gray;
	public Button UnlockButton;

	public DataCard Gift { get; private set; }
	private Action callback;
	private bool active, unlocked;
	private int level;

	public void Setup(GiftTrackHandler.GiftData gift) {
		active = false;
		unlocked = gift.IsUnlocked;
		level = gift.Level;
		Gift = gift.Gift;	
		
		RefreshUI();
	}

	/// <summary>
	/// Resets the panel, button and shine first, then applies one state, with unlocked taking
	/// precedence over active.
	/// </summary>
	public void RefreshUI() {

		Icon.sprite = Gift.Sprite;
		LevelText.text = level.ToString();
		ActivePanel.SetActive(false);
		UnlockButton.interactable = active;
		ShineEffect.Stop(true);
		ShineEffect.effectFactor = 0f;

		if(unlocked) {
			Icon.color = UnlockedColor;
		} else if(active) {
			Icon.color = ActiveColor;
			ActivePanel.SetActive(true);
			ShineEffect.Play(true);
		} else {
			Icon.color = LockedColor;
		}
	}

	public void EnableForUnlock(Action callback) {
		this.callback = callback;
		active = true;
		RefreshUI();
	}

	public void Unlock() {
		// The callback runs before the item is marked unlocked. Without an earlier EnableForUnlock
		// it is null, and the item still becomes unlocked.
		callback?.Invoke();
		unlocked = true;
		active = false;
		RefreshUI();
	}
}
