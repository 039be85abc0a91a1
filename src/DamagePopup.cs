/*
 * Fills in a combat feedback popup with text, colour and an icon sprite, and places it on a
 * target's canvas. The spawn methods follow one sequence: set the label and icon, set the
 * Animator's "Ready" flag when an Animator is present and enabled, reparent under the target's
 * Canvas with a fixed local transform, then activate PopupObject. With no canvas, the unit
 * overloads and the obstacle immune overload destroy the popup. SpawnDamagePopupOther never
 * reparents and leaves the popup where it already is.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class DamagePopup : MonoBehaviour {
	public TextMeshProUGUI Text;
	public GameObject PopupObject;
	public Sprite DamageSprite;
	public Sprite ImmuneSprite;
	public Sprite HealSprite;
	public Image PopupIcon;

	/// <summary>
	/// Local scale applied after reparenting, so every popup has the same size relative to its
	/// canvas, whatever scale it had before.
	/// </summary>
	private Vector3 size = new Vector3(2f, 2f, 2f);

	public void SpawnHealingPopup(UnitVisualizer target, string effect, Color32 color) {
		Text.text = effect;
		PopupIcon.sprite = HealSprite;
		Text.color = color;
		Animator animator = GetComponent<Animator>();
		if(animator != null && animator.enabled) {
			animator.SetBool("Ready", true);
		}
		// With no canvas there is nowhere to show the popup, so the object is destroyed instead of
		// staying unparented. The Animator flag has already been set by this point.
		if(target.Canvas == null) {
			Destroy(gameObject);
			return;
		}
		// SetParent keeps the world transform by default, so the next three assignments reset
		// scale, rotation and position to put the popup at the canvas origin at the fixed size.
		transform.SetParent(target.Canvas.transform);
		GetComponent<RectTransform>().localScale = size;
		GetComponent<RectTransform>().localRotation = Quaternion.identity;
		GetComponent<RectTransform>().localPosition = Vector3.zero;
		PopupObject.SetActive(true);
	}

	public void SpawnImmunePopup(ObstacleVisualizer target, string effect, Color32 color) {
		Text.text = effect;
		PopupIcon.sprite = ImmuneSprite;
		Text.color = color;
		Animator animator = GetComponent<Animator>();
		if(animator != null && animator.enabled) {
			animator.SetBool("Ready", true);
		}
		if(target.Canvas == null) {
			Destroy(gameObject);
			return;
		}
		transform.SetParent(target.Canvas.transform);
		GetComponent<RectTransform>().localScale = size;
		GetComponent<RectTransform>().localRotation = Quaternion.identity;
		GetComponent<RectTransform>().localPosition = Vector3.zero;
		PopupObject.SetActive(true);
	}

	public void SpawnImmunePopup(UnitVisualizer target, string effect, Color32 color) {
		Text.text = effect;
		PopupIcon.sprite = ImmuneSprite;
		Text.color = color;
		Animator animator = GetComponent<Animator>();
		if(animator != null && animator.enabled) {
			animator.SetBool("Ready", true);
		}
		if(target.Canvas == null) {
			Destroy(gameObject);
			return;
		}
		transform.SetParent(target.Canvas.transform);
		GetComponent<RectTransform>().localScale = size;
		GetComponent<RectTransform>().localRotation = Quaternion.identity;
		GetComponent<RectTransform>().localPosition = Vector3.zero;
		PopupObject.SetActive(true);
	}

	public void SpawnDamagePopupOther(string effect, Color32 color) {
		Text.text = effect;
		// The icon is checked here, unlike in the other spawn methods, and hidden rather than
		// given a sprite, so this popup shows text only.
		if(PopupIcon) {
			PopupIcon.gameObject.SetActive(false);
		}
		Text.color = color;
		Animator animator = GetComponent<Animator>();
		if(animator != null && animator.enabled) {
			animator.SetBool("Ready", true);
		}
		PopupObject.SetActive(true);
	}

	public void SpawnSimpleTextPopup(UnitVisualizer target, string effect, Color32 color) {
		Text.text = effect;
		PopupIcon.gameObject.SetActive(false);
		Text.color = color;
		Animator animator = GetComponent<Animator>();
		if(animator != null && animator.enabled) {
			animator.SetBool("Ready", true);
		}
		if(target.Canvas == null) {
			Destroy(gameObject);
			return;
		}
		transform.SetParent(target.Canvas.transform);
		GetComponent<RectTransform>().localScale = size;
		GetComponent<RectTransform>().localRotation = Quaternion.identity;
		GetComponent<RectTransform>().localPosition = Vector3.zero;
		PopupObject.SetActive(true);
	}

	public void SpawnDamagePopup(UnitVisualizer target, string effect, Color32 color, bool hasWeakness = false, bool hasResistance = false, bool hasImmunity = false) {
		Text.text = effect;
		PopupIcon.sprite = DamageSprite;
		// Only one modifier is applied, in the order weakness, resistance, immunity. For example,
		// effect "12" with both weakness and resistance set becomes "12 (Weak!)" with the
		// localized word. Immunity replaces the text entirely and swaps in the immune icon.
		if(hasWeakness) {
			Text.text += " (" + LocalizationHandler.Localize("Weak") + "!)";
		} else if(hasResistance) {
			Text.text += " (" + LocalizationHandler.Localize("Strong") + "!)";
		} else if(hasImmunity) {
			PopupIcon.sprite = ImmuneSprite;
			Text.text = LocalizationHandler.Localize("Immune") + "!";
		}
		Text.color = color;
		Animator animator = GetComponent<Animator>();
		if(animator != null && animator.enabled) {
			animator.SetBool("Ready", true);
		}
		if(target.Canvas == null) {
			Destroy(gameObject);
			return;
		}
		transform.SetParent(target.Canvas.transform);
		GetComponent<RectTransform>().localScale = size;
		GetComponent<RectTransform>().localRotation = Quaternion.identity;
		GetComponent<RectTransform>().localPosition = Vector3.zero;
		PopupObject.SetActive(true);
	}

	public void SpawnDamagePopup(ObstacleVisualizer target, string effect, Color32 color) {
		Text.text = effect;
		PopupIcon.sprite = HealSprite;
		Text.color = color;
		Animator animator = GetComponent<Animator>();
		if(animator != null && animator.enabled) {
			animator.SetBool("Ready", true);
		}
		// Unlike the unit overloads, a missing canvas here returns without destroying the object
		// or activating PopupObject.
		if(target.Canvas == null) {
			return;
		}
		// Replaces the sprite set above, so a popup that gets this far shows DamageSprite.
		PopupIcon.sprite = DamageSprite;
		transform.SetParent(target.Canvas.transform);
		GetComponent<RectTransform>().localScale = size;
		GetComponent<RectTransform>().localRotation = Quaternion.identity;
		GetComponent<RectTransform>().localPosition = Vector3.zero;
		PopupObject.SetActive(true);
	}

	public void DestroyThis() {
		Destroy(gameObject);
	}
}
