/*
 * One purchasable entry in a vendor's shop list. SetupItem must run first: it stores the item and
 * vendor and records the starting scale. It fills the name, icon, rarity label and effect text by
 * checking the item's concrete type, then shows the purchase-blocked icon when the account cannot
 * cover the price. BuyItem plays a click and passes this entry to the VendorWorldMap, confirming
 * at once for artefacts. Pointer and selection events enlarge the entry and restore the recorded
 * scale, so mouse and gamepad navigation get the same highlight.
 */
using UnityEngine;
using UnityEngine.UI;
using UntamedTactics.Overworld.Domain.GameDesign.Loot;
using Nest.Core.Domain.Data;
using TMPro;
using UnityEngine.EventSystems;
using UntamedTactics.Overworld.Domain.GameDesign.Camp;
using UnityEngine.InputSystem.UI;
using UnityEngine.SceneManagement;

public class ShopItemVisual : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
{
    public SessionController SessionController;
    public Image ItemImage;
    public Button button;
    public TextMeshProUGUI NameText;
    public TextMeshProUGUI CostText;
    public TextMeshProUGUI RarityText;
    public TextMeshProUGUI EffectText;
	public GameObject ItemVisual;

    public GameObject UnpurchaseableIcon;

    private Animator animator;

    public VendorWorldMap Vendor;
    public AudioClip HoverSound;
    public AudioClip ClickSound;
    /// <summary>
    /// Captured in SetupItem and restored by the exit and deselect handlers.
    /// </summary>
    private Vector3 originalScale;

    public LootItem CurrentItem { get; private set; }
    public Vendor CurrentVendor { get; private set; }


    public void SetupItem(Vendor vendor, LootItem item)
    {
        CurrentItem = item;
        CurrentVendor = vendor;	

        // Only the amount is shown; the currency type of BuyPrice is not part of the text.
        CostText.text = string.Format("{0}", item.BuyPrice.Amount);
		originalScale = transform.localScale;
        animator = GetComponent<Animator>();

		if (item is Item)
		{
            NameText.text = SessionController.GetDataCard(item.Name).LocalizedDisplayName;
            ItemImage.sprite = SessionController.GetSprite(item.Name);
            RarityText.text = SetRarityTextColor(item);
            // Potions describe their ability with its value range; an empty string replaces a null
            // description.
            EffectText.text = SessionController.GameDesignCard.GetFormattedDescriptionRange((item as Item).AbilityData.Name) ?? "";
		}
		else if (item is Rune)
		{
            NameText.text = SessionController.GetDataCard(item.Name).LocalizedDisplayName;
            ItemImage.sprite = SessionController.GetSprite(item.Name);
            RarityText.text = SetRarityTextColor(item);
            // Runes use the no-range description at level 1, wrapped in the same bold green
            // rich-text tags as the other non-potion types.
            EffectText.text = "<b><color=green>" + SessionController.GetDataCard(CurrentItem.Name).GetFormattedLocalisedDescriptionNoRange(1) + "</color></b>";
		}
        else if (item is Gem)
		{
            NameText.text = SessionController.GetDataCard(item.Name).LocalizedDisplayName;
            ItemImage.sprite = SessionController.GetSprite(item.Name);
            RarityText.text = SetRarityTextColor(item);
            EffectText.text = "<b><color=green>" + SessionController.GameDesignCard.GetFormattedDescription(CurrentItem.Name) + "</color></b>";
		}
		else if (item is Tome)
		{
            NameText.text = SessionController.GetDataCard(item.Name).LocalizedDisplayName;
            ItemImage.sprite = SessionController.GetSprite(item.Name);
            RarityText.text = SetRarityTextColor(item);
            EffectText.text = "<b><color=green>" + SessionController.GameDesignCard.GetFormattedDescription(CurrentItem.Name) + "</color></b>";
		}
        else if (item is Artefact)
        {
            // Artefacts show a generic localized label instead of a per-item display name.
            NameText.text = LocalizationHandler.Localize("Artefact");
            ItemImage.sprite = SessionController.GetSprite(item.Name);
            RarityText.text = SetRarityTextColor(item);
            EffectText.text = "<b><color=green>" + SessionController.GameDesignCard.GetFormattedDescription(CurrentItem.Name) + "</color></b>";
        }

		ItemVisual.SetActive(true);
        // Purchase status is checked only here, so the blocked icon reflects the currency held at
        // setup time.
        UpdatePurchaseStatus();
    }

    private void UpdatePurchaseStatus()
    {
		UnpurchaseableIcon.SetActive(!IsPurchasable);
    }


    /// <summary>
    /// Asks the session API whether current currency covers BuyPrice. It reads CurrentItem, so
    /// SetupItem must have run first.
    /// </summary>
    private bool IsPurchasable => SessionController.API.HasCurrency(CurrentItem.BuyPrice);


    /// <summary>
    /// Builds a rich-text rarity label: a link tag named after the localized type, wrapped around a
    /// colored string. Example: an Epic rune gives the localized words "Epic" and "Rune" in the
    /// purple hex color. Unknown types, and rarities outside the five cases, return an empty
    /// string.
    /// </summary>
    public string SetRarityTextColor(LootItem loot)
    {
        string rarityString = "";
		string type = "";
		// Default value used only by the Other branch, which returns before the switch.
		Rarity rarity = new Rarity();

        if (loot as Item != null)
        {
            type = "Potion";
            rarity = (loot as Item).Rarity;
        }
        else if (loot as Rune != null)
        {
            type = "Rune";
            rarity = (loot as Rune).Rarity;
        }
        else if (loot as Gem != null)
        {
            type = "Gem";
            rarity = (loot as Gem).Rarity;
        }
        else if (loot as Tome != null)
        {
            type = "Tome";
            rarity = (loot as Tome).Rarity;
        }
        else if (loot as Artefact != null)
        {
            type = "Artefact";
            rarity = (loot as Artefact).Rarity;
        }
        else
        {
            type = "Other";
        }

		if (type == "Other") { return ""; }

		type = LocalizationHandler.Localize(type);

        switch (rarity)
		{
			case Rarity.Common:
				// Common items show only the type, in white, with no rarity word.
				rarityString = "<link=" + type + "><color=white>" + type + "</color></link>";
				break;

			case Rarity.Rare:
				rarityString = "<link=" + type + "><color=" + General.Colors.Colors.GetHexCode(General.Colors.Colors.Blue) + ">" + LocalizationHandler.Localize("Rare") + " " + type + "</color></link>";
				break;

			case Rarity.Epic:
				rarityString = "<link=" + type + "><color=" + General.Colors.Colors.GetHexCode(General.Colors.Colors.Purple) + ">" + LocalizationHandler.Localize("Epic") + " " + type + "</color></link>";
				break;

			case Rarity.Legendary:
				rarityString = "<link=" + type + "><color=" + General.Colors.Colors.GetHexCode(General.Colors.Colors.Orange) + ">" + LocalizationHandler.Localize("Legendary") + " " + type + "</color></link>";
				break;

			case Rarity.Elite:
				rarityString = "<link=" + type + "><color=" + General.Colors.Colors.GetHexCode(General.Colors.Colors.Red) + ">" + LocalizationHandler.Localize("Elite") + " " + type + "</color></link>";
				break;
                
            default:
                break;
		}

        return rarityString;
	}

    public void BuyItem()
    {
        if (!IsPurchasable)
        {
            return;
        }

        if (IsPurchasable)
        {
            if(SoundController.Instance)
            {
                SoundController.Instance.PlayEffect(ClickSound, 1f);
            }
            // Only artefacts are confirmed straight after being passed on; other types stop after
            // TryEquipItem.
            Vendor.TryEquipItem(this);

            if (CurrentItem is Artefact)
            {
                Vendor.ConfirmPurchase();
            }
        }
    }
    

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Sets the scale to exactly 1.1 on x and y instead of multiplying originalScale.
        transform.localScale = new Vector3(1.1f, 1.1f, 1f);
    }

    public void OnSelect(BaseEventData eventData)
    {
        transform.localScale = new Vector3(1.1f, 1.1f, 1f);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        transform.localScale = originalScale;
    }

    public void OnDeselect(BaseEventData eventData)
    {
        transform.localScale = originalScale;
    }
}
