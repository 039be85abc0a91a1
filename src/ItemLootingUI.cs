/*
 * Shows one item to the player and lets them put it into a party hero's item slot or salvage it
 * for gold. Initialize fills the item panel and one slot row per hero, opens the animator, binds
 * the controller confirmation button to the salvage prompt and switches input to the UI map. Slot
 * objects call SelectItemToAssign, which records the target slot and asks for confirmation;
 * ConfirmAssign then goes through the vendor purchase and either the battle callback or the
 * session API. The vendor and battle overloads set flags that change this routing, and CloseScreen
 * saves outside battle, clears the battle flag and unbinds the controller key.
 */
using General.Colors;
using Nest.Core.Domain.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using UntamedTactics.Overworld.Domain.GameDesign;
using UntamedTactics.Overworld.Domain.GameDesign.Battle;
using UntamedTactics.Overworld.Domain.GameDesign.Loot;
using UntamedTactics.Overworld.Domain.SaveState;

public class ItemLootingUI : MonoBehaviour
{
    public SessionController SessionController;
    public UIShake UIShake;
    public GameObject VisualObject;
    public WorldmapNavigationController worldmapNavigation;

    private AbilityItemLootingUIObject currentItemObject;
    private AbilityDataCard itemAbilityDataCard;
    private DataCard itemDataCard;
    private bool isReplacingItem;
    /// <summary>
    /// Set only by the battle overload; ConfirmAssign invokes it with the hero id, plus the
    /// replaced item's id when a slot was occupied.
    /// </summary>
    private Action<object[]> callback;
    /// <summary>
    /// When set, ConfirmSell calls this once instead of awarding the sell price itself, then clears
    /// it.
    /// </summary>
    private Action sellCallback;
    private bool inBattle;
    /// <summary>
    /// Reset to false on each Initialize and set to true by either ConfirmAssign or ConfirmSell.
    /// </summary>
    public bool HasLooted = false;
    /// <summary>
    /// Index i holds the slot row for hero i, matching the order of party.Heroes in
    /// SetupCharacters.
    /// </summary>
    private List<AbilityItemLootingUIObject[]> itemUIObjects = new List<AbilityItemLootingUIObject[]>();

    // New Item Info

    [Header("New Item Info")]
    public Item NewItem;
    private int itemValue;
    public TextMeshProUGUI NameText;
    public TextMeshProUGUI EffectText;
    public TextMeshProUGUI RarityText;
    public TextMeshProUGUI FlavorText;
    public Image Icon;

    // Assigned Item Info

    [Header("Assigned Item Info")]
    private Item assignedItem;
    public AbilityItemLootingUIObject[] Character1ItemUIObjects;
    public AbilityItemLootingUIObject[] Character2ItemUIObjects;
    public AbilityItemLootingUIObject[] Character3ItemUIObjects;

    [Header("Portraits")]
    public Image[] Portraits;

    // General Description Window

    [Header("General Description")]
    public TextMeshProUGUI DescriptionText;

    public LocalisationDataCard DescriptionLocalisationCard;

    // Other

    [Header("Other")]
    public Tooltip Tooltip;

    private Party party;
    public CharacterScreen CharacterScreen;
    public GameObject[] CharacterPanels;
    public GameObject SellConfirmPanel;
    public TextMeshProUGUI SellText;
    public GameObject AssignConfirmPanel;
    public TextMeshProUGUI AssignText;
    public TextMeshProUGUI SalvageButtonText;
    public GameObject SellButton;
    public GameObject BackToVendorButton;
    public TextMeshProUGUI GoldTextVendor;
    private Animator anim;
    public AudioClip DestroySound;
    public AudioClip EquipSound;
    private VendorWorldMap Vendor;
    public FirstSelectedUIComponent firstSelected;
    /// <summary>
    /// True only after the vendor overload; it switches prompts to purchase wording and makes
    /// ConfirmAssign call the vendor.
    /// </summary>
    private bool isPurchasing;

    private void Start()
    {
        anim = GetComponent<Animator>();
        DescriptionText.text = DescriptionLocalisationCard.LocalizedDescription;
    }

    /// <summary>
    /// The shared Initialize resets isPurchasing and the two buttons, so the vendor settings must
    /// be applied after that call, not before.
    /// </summary>
    public void Initialize(Item item, VendorWorldMap vendor)
    {
        Initialize(item);
        isPurchasing = true;
        Vendor = vendor;
        SellButton.SetActive(false);
        BackToVendorButton.SetActive(true);
    }

    /// <summary>
    /// Closes the screen, then gives selection back to the vendor only if a vendor was set and its
    /// screen is still active.
    /// </summary>
    public void BackToVendor()
    {
        CloseScreen();
        if (Vendor != null && Vendor.VendorScreen.activeInHierarchy)
        {
            Vendor.firstSelected.SellectCurrenltySellected();
        }        
    }

    /// <summary>
    /// Shared setup for every overload; the battle and vendor overloads wrap it and adjust flags
    /// around it.
    /// </summary>
    public void Initialize(Item item)
    {
        CharacterUI.Instance.AMenuIsOpen = true;

        VisualObject.SetActive(false);

        HasLooted = false;

        // Rows are appended in hero order, so entries 0 to 2 line up with heroes 1 to 3.
        itemUIObjects.Add(Character1ItemUIObjects);
        itemUIObjects.Add(Character2ItemUIObjects);
        itemUIObjects.Add(Character3ItemUIObjects);

        // Hides any assign prompt left over from an earlier opening.
        CancelAssign();
        SellConfirmPanel.SetActive(false);
        isReplacingItem = false;
        currentItemObject = null;
        assignedItem = null;

        NewItem = item;
        itemDataCard = SessionController.GetDataCard(NewItem.Name);
        // The name line and effect text come from the item's ability card, while the icon and
        // flavor text come from the item's own card.
        itemAbilityDataCard = SessionController.GetDataCard(NewItem.AbilityData.Name) as AbilityDataCard;
        itemValue = NewItem.SellPrice.Amount;

        party = SessionController.CurrentSession.Party;

        SetupItemInfo(item);
        SetupCharacters();

        FlavorText.text = SessionController.GetDataCard(item.Name).GetFormattedLocalisedDescriptionNoRange();
        SalvageButtonText.text = $"{LocalizationHandler.Localize("Salvage for")} <color={Colors.GetHexCode(Colors.Yellow)}>{NewItem.SellPrice.Amount} {LocalizationHandler.Localize("Gold")}</color>";

        SoundController.Instance.PlayEffect(EquipSound);

        anim.SetBool("IsOpened", true);

        // inBattle is set by the battle overload before it calls this method, so battle openings
        // add the Continue line ahead of the slot prompt.
        if (inBattle)
        {
            StartCoroutine(SoundController.Instance.NarrationController.PlayNarration(new List<VoiceOverCategory> { VoiceOverCategory.Continue, VoiceOverCategory.ChooseAllyItemSlotToEquip }));
        }
        else
        {
            StartCoroutine(SoundController.Instance.NarrationController.PlayNarration(new List<VoiceOverCategory> { VoiceOverCategory.ChooseAllyItemSlotToEquip }));
        }
        isPurchasing = false;
        SellButton.SetActive(true);
        BackToVendorButton.SetActive(false);
        GoldTextVendor.gameObject.SetActive(false);

        // The confirmation button is bound through a coroutine here and unbound by
        // RemoveControllerKeys in CloseScreen.
        PersistentInputManager.AddToActionMap(null, BindControllerKeys());
        PersistentInputManager.ChangeActionMapToUI();

        StartCoroutine(FirstSellectedWait());
    }

    /// <summary>
    /// Selection is set only when a controller is active, and then after a 0.1 second wait.
    /// </summary>
    private IEnumerator FirstSellectedWait()
    {
        if (PersistentInputManager.IsControllerActive)
        {
            yield return new WaitForSeconds(0.1f);
            firstSelected.SetCurrenltySellected();
        }

    }

    /// <summary>
    /// Subscribes the named handler so that RemoveControllerKeys can unsubscribe the same delegate.
    /// </summary>
    public IEnumerator BindControllerKeys()
    {
        PersistentInputManager.s_playerInput.actions["Confirmation Button"].performed += OpenSellConfirmationCallback;
        yield return null;
    }

    /// <summary>
    /// inBattle must be set before the shared Initialize runs, because that method picks the
    /// narration from it.
    /// </summary>
    public void Initialize(Item item, Action<object[]> callback)
    {
        inBattle = true;

        CharacterScreen.UTVisualizer.AbilityHandler.DisableAllCards();

        this.callback = callback;

        Initialize(item);
    }

    public void SetupSellCallback(Action clbck)
    {
        sellCallback = clbck;
    }

    public void ClearSellCallback()
    {
        sellCallback = null;
    }

    private void SetupItemInfo(Item item)
    {
        if (item == null)
        {
            return;
        }

        NameText.text = itemAbilityDataCard.LocalizedDisplayName ?? "";
        EffectText.text = itemAbilityDataCard.LocalizedDescription ?? "";
        RarityText.text = SetRarityTextColor(item.Rarity);
        Icon.sprite = itemDataCard.Sprite;
        // The formatted description replaces the plain one set two lines above, so EffectText ends
        // with this value.
        EffectText.text = itemAbilityDataCard.GetFormattedLocalisedDescription();
    }

    /// <summary>
    /// Builds rich text with a Rune link and a rarity colour around the localised rarity name and
    /// the word Potion; for example, Rarity.Rare gives the localised "Rare Potion" in Colors.Blue.
    /// A rarity not listed returns an empty string.
    /// </summary>
    public string SetRarityTextColor(Rarity rarity)
    {
        string rarityText = "";

        switch (rarity)
        {
            case Rarity.Common:
                rarityText = "<link=Rune><color=white>" + LocalizationHandler.Localize("Common") + " " + LocalizationHandler.Localize("Potion") + "</color></link>";
                break;
            case Rarity.Rare:
                rarityText = "<link=Rune><color=" + Colors.GetHexCode(Colors.Blue) + ">" + LocalizationHandler.Localize("Rare") + " " + LocalizationHandler.Localize("Potion") + "</color></link>";
                break;
            case Rarity.Epic:
                rarityText = "<link=Rune><color=" + Colors.GetHexCode(Colors.Purple) + ">" + LocalizationHandler.Localize("Epic") + " " + LocalizationHandler.Localize("Potion") + "</color></link>";
                break;
            case Rarity.Legendary:
                rarityText = "<link=Rune><color=" + Colors.GetHexCode(Colors.Orange) + ">" + LocalizationHandler.Localize("Legendary") + " " + LocalizationHandler.Localize("Potion") + "</color></link>";
                break;
            case Rarity.Elite:
                rarityText = "<link=Rune><color=" + Colors.GetHexCode(Colors.Red) + ">" + LocalizationHandler.Localize("Elite") + " " + LocalizationHandler.Localize("Potion") + "</color></link>";
                break;
        }

        return rarityText;
    }

    /// <summary>
    /// All panels are hidden first and one is shown per hero, so with two heroes panels 0 and 1
    /// appear and panel 2 stays hidden. Portraits, CharacterPanels and itemUIObjects need at least
    /// as many entries as there are heroes.
    /// </summary>
    private void SetupCharacters()
    {
        CharacterPanels.ToList().ForEach(x => x.SetActive(false));

        var characters = party.Heroes.Select(h => h.Name).ToList();
        for (var i = 0; i < characters.Count; i++)
        {
            var heroDataCard = SessionController.GetDataCard(characters[i]) as HeroDataCard;
            Portraits[i].sprite = heroDataCard.PortraitCircle;

            SetupItems(party.Heroes[i].Items, itemUIObjects[i], i);

            CharacterPanels[i].SetActive(true);
        }
    }

    /// <summary>
    /// Slot i shows items[i] when the hero has that many items and is cleared otherwise; with three
    /// slots and one item, slot 0 is filled and slots 1 and 2 are cleared. Each slot gets a back
    /// reference to this screen and the hero's Id.
    /// </summary>
    private void SetupItems(List<Item> items, AbilityItemLootingUIObject[] abilityUIObjects, int character)
    {
        var characterId = party.Heroes[character].Id;
        for (var i = 0; i < abilityUIObjects.Length; i++)
        {
            abilityUIObjects[i].ItemLootingUI = this;

            if (items.Count == 0 || i >= items.Count)
            {
                abilityUIObjects[i].ClearSlot(characterId);
                continue;
            }
                        
            abilityUIObjects[i].SetupAbilityObject(items[i], characterId);
        }
    }

    /// <summary>
    /// Called by a slot object. It records the slot and its current item, picks equip, purchase or
    /// replace wording, and shows the assign prompt. ConfirmAssign depends on the state set here.
    /// </summary>
    public void SelectItemToAssign(AbilityItemLootingUIObject itemUIObject)
    {
        SellConfirmPanel.SetActive(false);

        itemDataCard = SessionController.GetDataCard(NewItem.Name);

        // With no data card for the new item, the prompt is not shown and the previous selection
        // is kept.
        if (itemDataCard == null)
        {
            return;
        }

        currentItemObject = itemUIObject;
        assignedItem = itemUIObject.Item;

        // An empty slot means a plain equip, so ConfirmAssign takes the non-replacing path.
        if (assignedItem == null)
        {
            isReplacingItem = false;
            if (isPurchasing)
            {
                AssignText.text = LocalizationHandler.Localize("Do you want to purchase") + " " + itemDataCard.LocalizedDisplayName + "?";
            }
            else
            {
                AssignText.text = LocalizationHandler.Localize("Do you want to equip") + " " + itemDataCard.LocalizedDisplayName + " " + LocalizationHandler.Localize("in this slot?");
            }            
        }
        else
        {
            isReplacingItem = true;
            var replacedItemCard = SessionController.GetDataCard(currentItemObject.Item.Name) as ItemDataCard;

            // Falls back to the item's own DisplayName when the replaced item has no card or its
            // card is not an ItemDataCard.
            if (replacedItemCard == null)
            {
                if (isPurchasing)
                {
                    AssignText.text = LocalizationHandler.Localize("Do you want to replace") + " " + currentItemObject.Item.DisplayName + " " + LocalizationHandler.Localize("by buying") + " " + itemDataCard.LocalizedDisplayName + "?";
                }
                else
                {
                    AssignText.text = LocalizationHandler.Localize("Do you want to replace") + " " + currentItemObject.Item.DisplayName + " " + LocalizationHandler.Localize("with") + " " + itemDataCard.LocalizedDisplayName + "?";
                }                
            }
            else
            {
                if (isPurchasing)
                {
                    AssignText.text = LocalizationHandler.Localize("Do you want to replace") + " " + replacedItemCard.LocalizedDisplayName + " " + LocalizationHandler.Localize("by buying") + " " + itemDataCard.LocalizedDisplayName + "?";
                }
                else
                {
                    AssignText.text = LocalizationHandler.Localize("Do you want to replace") + " " + replacedItemCard.LocalizedDisplayName + " " + LocalizationHandler.Localize("with") + " " + itemDataCard.LocalizedDisplayName + "?";
                }                
            }
        }

        AssignConfirmPanel.SetActive(true);
    }

    /// <summary>
    /// The purchase and the equip are separate steps: a vendor purchase is confirmed first, and
    /// then the item is equipped or swapped in like any loot.
    /// </summary>
    public void ConfirmAssign()
    {
        AssignConfirmPanel.SetActive(false);
        HasLooted = true;        

        if (isPurchasing)
        {            
            Vendor.ConfirmPurchase();            
        }
        if (isReplacingItem)
        {
            // In battle only ids are passed on and the callback's owner applies the change;
            // outside battle the session API receives the new item directly.
            if (inBattle)
            {                
                callback(new object[] { currentItemObject.CharacterId, assignedItem.Id });

                if (CharacterScreen.UTVisualizer)
                {
                    CharacterScreen.UTVisualizer.AbilityHandler.RefreshItemCard();
                }

            }
            else
            {
                SessionController.API.ReplaceItem(NewItem, assignedItem, currentItemObject.CharacterId);
            }
        }
        else
        {
            if (inBattle)
            {
                callback(new object[] { currentItemObject.CharacterId });
            }
            else
            {
                SessionController.API.EquipItem(NewItem, currentItemObject.CharacterId);
            }
        }

        GetComponent<AudioSource>().Play();

        UIShake.ShakeScreen();

        // Shows the new item in the chosen slot right away, before the screen closes.
        currentItemObject.SetupAbilityObject(NewItem, currentItemObject.CharacterId);

        StartCoroutine(EquipSequence());
    }

    /// <summary>
    /// Leaves the equip effects visible for 0.5 seconds before closing.
    /// </summary>
    IEnumerator EquipSequence()
    {
        yield return new WaitForSeconds(0.5f);
        CloseScreen();
    }

    public void CancelAssign()
    {
        AssignConfirmPanel.SetActive(false);
        SoundController.Instance.PlayEffect(SoundController.Instance.PressButtonSound);
    }

    /// <summary>
    /// Adapts the input action signature so the button can open the same prompt as the UI button.
    /// </summary>
    private void OpenSellConfirmationCallback(InputAction.CallbackContext context)
    {
        OpenSellConfirmation();
    }

    public void OpenSellConfirmation()
    {
        // Hides the assign prompt so only one confirmation panel is open at a time.
        AssignConfirmPanel.SetActive(false);

        SellText.text = $"{LocalizationHandler.Localize("Do you want to salvage")} {itemDataCard.LocalizedDisplayName} {LocalizationHandler.Localize("for")} <color={Colors.GetHexCode(Colors.Yellow)}>{NewItem.SellPrice.Amount} {LocalizationHandler.Localize("gold")}</color>?";

        SellConfirmPanel.SetActive(true);
    }


    /// <summary>
    /// BackToVendor closes the screen before the payout. A registered sellCallback takes the place
    /// of the direct gold award and runs only once, because it is cleared straight after.
    /// </summary>
    public void ConfirmSell()
    {
        SellConfirmPanel.SetActive(false);
        HasLooted = true;

        SoundController.Instance.PlayEffect(DestroySound);

        UIShake.ShakeScreen();

        BackToVendor();

        if (sellCallback != null)
        {
            sellCallback();
            sellCallback = null;
        }
        else
        {
            SessionController.API.AwardCurrencyNoModifiers(NewItem.SellPrice);
        }
    }

    public void CancelSell()
    {
        SellConfirmPanel.SetActive(false);
        SoundController.Instance.PlayEffect(SoundController.Instance.PressButtonSound);
    }

    public void OpenCharacterScreen(int charNumber)
    {
        CharacterScreen.OpenCharacterScreen();
    }

    /// <summary>
    /// Guards against being called after the Unity object is destroyed.
    /// </summary>
    public void CloseScreen()
    {
        if(gameObject == null)
        {
            return;
        }
        // Saving is skipped in battle. inBattle is then cleared, so a later Initialize without a
        // callback counts as outside battle.
        if (!inBattle)
        {
            SessionController.SaveSession();
        }
        inBattle = false;

        if (anim && anim.GetBool("IsOpened"))
        {
            anim?.SetBool("IsOpened", false);
        }

        CharacterUI.Instance.AMenuIsOpen = false;
        
        // The key is unbound only when the session reports controller use, while
        // BindControllerKeys binds it on every Initialize.
        if (SessionController.UsesController)
        {
            PersistentInputManager.RemoveFromActionMap(null, RemoveControllerKeys());
        }
        
        if (worldmapNavigation != null)
        {
            worldmapNavigation.currentSelected = null;
        }
    }

    /// <summary>
    /// Unsubscribes the handler added in BindControllerKeys.
    /// </summary>
    public IEnumerator RemoveControllerKeys()
    {
        PersistentInputManager.s_playerInput.actions["Confirmation Button"].performed -= OpenSellConfirmationCallback;
        yield return null;
    }
}
