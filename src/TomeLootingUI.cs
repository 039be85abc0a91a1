/*
 * Drives the screen for a tome: it shows the tome's name, rarity, effect and picture, plus each
 * party hero's portrait and attribute values. It lets the player either use the tome on a chosen
 * hero or salvage it for gold. The Initialize overloads select one of three modes. Plain looting
 * applies the tome through the session API, battle looting hands hero and tome Ids to a callback,
 * and vendor purchase also confirms the vendor sale. SelectHero stores the hero index that
 * ConfirmAssign and EquipSequence read. SetupItemInfo stores the data card that the prompts use.
 * Opening binds the controller confirmation button to the salvage prompt, and CloseScreen unbinds
 * it when a controller is in use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using General.Colors;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UntamedTactics.Overworld.Domain.GameDesign.Battle;
using UntamedTactics.Overworld.Domain.GameDesign.Loot;

public class TomeLootingUI : MonoBehaviour
{
    public SessionController SessionController;
    public UIShake UIShake;

    public GameObject VisualObject;

    public WorldmapNavigationController worldmapNavigation;


    /// <summary>
    /// Set only by the in-battle overload; ConfirmAssign passes it the hero Id and tome Id instead
    /// of calling the session API.
    /// </summary>
    private Action<object[]> callback;

    /// <summary>
    /// One-shot override for salvaging: when set, ConfirmSell invokes and clears it in place of
    /// awarding gold.
    /// </summary>
    private Action sellCallback;

    private bool inBattle = false;

    public bool HasLooted;

    [Header("New Item Info")] public Tome NewItem;

    private DataCard tomeDatacard;

    private int itemValue;

    public TextMeshProUGUI NameText;
    public TextMeshProUGUI RarityText;
    public TextMeshProUGUI EffectText;
    public TextMeshProUGUI FlavorText;
    public Image Image;

    private int selectedHeroNr;

    /// <summary>
    /// This order fixes the column order of each AttributeValueTexts array, from index 0 MaxHealth
    /// to index 7 Dodge, so every array needs at least eight entries.
    /// </summary>
    private string[] attributeNames =
    {
        "MaxHealth", "Attack", "Defense", "Speed", "Move", "CriticalChance",
        "CriticalDamageBonus", "Dodge"
    };

    public TextMeshProUGUI[] AttributeValueTextsFirst;

    public TextMeshProUGUI[] AttributeValueTextsSecond;

    public TextMeshProUGUI[] AttributeValueTextsThird;

    [Header("Portraits")] public Image[] Portraits;

    [Header("General Description")] public TextMeshProUGUI DescriptionText;
    public LocalisationDataCard DescriptionLocalisationCard;

    [Header("Other")] public GameObject PopupObject;
    public TextMeshProUGUI PopupText;

    private UntamedTactics.Overworld.Domain.SaveState.Party party;

    public Tooltip Tooltip;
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
    private bool isPurchasing = false;

    void Start()
    {
        anim = GetComponent<Animator>();

        DescriptionText.text = DescriptionLocalisationCard.LocalizedDescription;
    }

    public void Initialize(Tome item,VendorWorldMap vendor)
    {
        // The base Initialize resets isPurchasing and the two buttons to loot mode, so the vendor
        // settings must come after it.
        Initialize(item);
        isPurchasing = true;
        Vendor = vendor;
        SellButton.SetActive(false);
        BackToVendorButton.SetActive(true);
    }

    public void BackToVendor()
    {
        CloseScreen();
        // Vendor is set only by the vendor overload, so plain loot screens just close.
        if (Vendor != null)
        {
            if (Vendor.VendorScreen.activeInHierarchy)
            {
                Vendor.firstSelected.SellectCurrenltySellected();
            }
            
        }
    }

    public void Initialize(Tome item)
    {
        // Cleared again in CloseScreen.
        CharacterUI.Instance.AMenuIsOpen = true;
        VisualObject.SetActive(false);
        HasLooted = false;
        CancelAssign();
        SellConfirmPanel.SetActive(false);
        NewItem = item;
        itemValue = item.SellPrice.Amount;

        party = SessionController.CurrentSession.Party;

        SetupItemInfo(item);

        SetupCharacters();

        FlavorText.text = item.FlavorText;
        SalvageButtonText.text =
            $"{LocalizationHandler.Localize("Salvage for")} <color={Colors.GetHexCode(Colors.Yellow)}>{item.SellPrice.Amount} {LocalizationHandler.Localize("Gold")}</color>";

        SoundController.Instance.PlayEffect(EquipSound, 1f);
        anim.SetBool("IsOpened", true);

        // Both branches queue LootScreenLeaveInBattle; in battle, LootScreenInBattle is queued
        // before it.
        if (inBattle)
        {
            StartCoroutine(SoundController.Instance.NarrationController.PlayNarration(new List<VoiceOverCategory>{VoiceOverCategory.LootScreenInBattle, VoiceOverCategory.LootScreenLeaveInBattle }));
        }
        else
        {
            StartCoroutine(SoundController.Instance.NarrationController.PlayNarration(new List<VoiceOverCategory>{VoiceOverCategory.LootScreenLeaveInBattle }));
        }

        isPurchasing = false;
        SellButton.SetActive(true);
        
        BackToVendorButton.SetActive(false);

        GoldTextVendor.gameObject.SetActive(false);
        // Registers BindControllerKeys to hook the confirmation button to the salvage prompt, then
        // switches input to the UI action map.
        PersistentInputManager.AddToActionMap(null,BindControllerKeys());
        PersistentInputManager.ChangeActionMapToUI();
    }

    public void Initialize(Tome item, Action<object[]> callback)
    {
        // Set before the base Initialize so the narration choice already sees battle mode;
        // ConfirmAssign and CloseScreen also read it.
        inBattle = true;
        CharacterScreen.UTVisualizer.AbilityHandler.DisableAllCards();
        this.callback = callback;
        Initialize(item);
    }

    public IEnumerator BindControllerKeys()
    {
        // Each call adds one handler; RemoveControllerKeys takes it off, and CloseScreen runs that
        // only when SessionController.UsesController is true.
        PersistentInputManager.s_playerInput.actions["Confirmation Button"].performed += OpenSellConfirmationCallback;
        yield return null;
    }

    public void SetupSellCallback(Action clbck)
    {
        sellCallback = clbck;
    }

    public void ClearSellCallback()
    {
        sellCallback = null;
    }

    private void SetupItemInfo(Tome item)
    {
        // Kept in tomeDatacard because SelectHero, EquipSequence and OpenSellConfirmation build
        // their prompts from it.
        tomeDatacard = SessionController.GetDataCard(item.Name);
        NameText.text = tomeDatacard.LocalizedDisplayName;
        RarityText.text = SetRarityTextColor(item.Rarity) ?? "";
        EffectText.text = "<color=green>" + tomeDatacard.GetFormattedLocalisedDescriptionNoRange(1) + "</color>";
        Image.sprite = SessionController.GetSprite(item.Name);
        FlavorText.text = item.FlavorText;

        GoldTextVendor.text = item.SellPrice.ToString();
            
        SalvageButtonText.text =
            $"{LocalizationHandler.Localize("Salvage for")} <color={Colors.GetHexCode(Colors.Yellow)}>{item.SellPrice.Amount} {LocalizationHandler.Localize("Gold")}</color>";
    }
    
    /// <summary>
    /// Wraps the localized rarity and the word Tome in a link tag named Tome and a color tag.
    /// Common is white, Rare blue, Epic purple, Legendary orange and Elite red; any other rarity
    /// yields an empty string.
    /// </summary>
    public string SetRarityTextColor(Rarity rarity)
    {
        string rarityString = "";
        switch (rarity)
        {
            case Rarity.Common:
                rarityString = "<link=Tome><color=white>"+ LocalizationHandler.Localize("Common") +" "+ LocalizationHandler.Localize("Tome") + "</color></link>";
                break;
            case Rarity.Rare:
                rarityString = "<link=Tome><color=" + Colors.GetHexCode(Colors.Blue) + ">"+ LocalizationHandler.Localize("Rare") +" "+ LocalizationHandler.Localize("Tome") + "</color></link>";
                break;
            case Rarity.Epic:
                rarityString = "<link=Tome><color=" + Colors.GetHexCode(Colors.Purple) + ">"+ LocalizationHandler.Localize("Epic") +" "+ LocalizationHandler.Localize("Tome") + "</color></link>";
                break;
            case Rarity.Legendary:
                rarityString = "<link=Tome><color=" + Colors.GetHexCode(Colors.Orange) + ">"+ LocalizationHandler.Localize("Legendary") +" "+ LocalizationHandler.Localize("Tome") + "</color></link>";
                break;
            case Rarity.Elite:
                rarityString = "<link=Tome><color=" + Colors.GetHexCode(Colors.Red) + ">"+ LocalizationHandler.Localize("Elite") +" "+ LocalizationHandler.Localize("Tome") + "</color></link>";
                break;
        }

        return rarityString;
    }

    private void SetupCharacters()
    {
        CharacterPanels.ToList().ForEach(x => x.SetActive(false));
        // Hero i fills Portraits[i] and CharacterPanels[i], so both arrays must be at least as
        // long as the party; panels past the party size stay hidden.
        List<string> heroIds = party.Heroes.Select(h => h.Name).ToList();

        for (int i = 0; i < heroIds.Count; i++)
        {
            HeroDataCard heroDataCard = SessionController.GetDataCard(heroIds[i]) as HeroDataCard;
            Portraits[i].sprite = heroDataCard.PortraitCircle;
            CharacterPanels[i].SetActive(true);
        }

        SetupAttributes();
    }

    public string ConvertAttributeName(string attribute)
    {
        // Only the three listed names are replaced with localized labels; any other name comes
        // back unchanged and unlocalized.
        string newAttributeName = attribute;

        switch (attribute)
        {
            case "MaxHealth":
                newAttributeName = LocalizationHandler.Localize("Health");
                break;
            case "CriticalChance":
                newAttributeName = LocalizationHandler.Localize("Critical %");
                break;
            case "CriticalDamageBonus":
                newAttributeName = LocalizationHandler.Localize("Critical Damage");
                break;
        }


        return newAttributeName;
    }

    private void SetupAttributes()
    {
        // Rows follow party order and only three text arrays exist, so a fourth hero would index
        // past this list.
        List<TextMeshProUGUI[]> attributesTexts = new List<TextMeshProUGUI[]>();
        attributesTexts.Add(AttributeValueTextsFirst);
        attributesTexts.Add(AttributeValueTextsSecond);
        attributesTexts.Add(AttributeValueTextsThird);


        for (int i = 0; i < party.Heroes.Count; i++)
        {
            for (int j = 0; j < attributeNames.Length; j++)
            {
                // The key passed to ValueOf is the localized form of the attribute name, not the
                // raw entry from attributeNames.
                string attributeName = LocalizationHandler.Localize(attributeNames[j]);
                int attributeValue = party.Heroes[i].ValueOf<int>(attributeName);
                attributesTexts[i][j].text = $"{attributeValue}";
            }
        }
    }


    public void SelectHero(int heroNr)
    {
        // Read later by ConfirmAssign and EquipSequence as the index into party.Heroes.
        selectedHeroNr = heroNr;
        
        if (isPurchasing)
        {
            AssignText.text = LocalizationHandler.Localize("Do you want to purchase") + " " + tomeDatacard.LocalizedDisplayName + "?";
        }
        else
        {
            AssignText.text = LocalizationHandler.Localize("Do you want to use") + " '" + tomeDatacard.LocalizedDisplayName + "'?";   
        }
        
        
        AssignConfirmPanel.SetActive(true);
        // Hiding the sell panel keeps only one confirmation visible at a time.
        SellConfirmPanel.SetActive(false);
    }

    public void ConfirmAssign()
    {
        AssignConfirmPanel.SetActive(false);
        HasLooted = true;
        if (inBattle)
        {
            // In battle the caller applies the tome itself, receiving the hero Id first and the
            // tome Id second.
            callback.Invoke(new object[]
            {
                party.Heroes[selectedHeroNr].Id,
                NewItem.Id
            });
        }
        else
        {
            SessionController.API.LootTome(party.Heroes[selectedHeroNr].Id, NewItem);
        }

        // When buying outside battle, the tome is still applied above, and this call also
        // completes the vendor purchase.
        if (isPurchasing)
        {
            Vendor.ConfirmPurchase();
        }
        
        GetComponent<AudioSource>().Play();
        UIShake.ShakeScreen();
        StartCoroutine(EquipSequence());
    }

    private IEnumerator EquipSequence()
    {
        // Example result: the hero's display name, the word gained, then the tome description, all
        // in green.
        PopupText.text =
            "<color=green>" +
            LocalizationHandler.Instance.GetSODisplayName(
                SessionController.GetDataCard(party.Heroes[selectedHeroNr].Name)) +
            " " + LocalizationHandler.Localize("gained") + " " +
            tomeDatacard.GetFormattedLocalisedDescriptionNoRange(1) + "</color>";
        PopupObject.SetActive(true);
        // Refreshes the stat columns so the new values show during the one-second pause before
        // closing.
        SetupAttributes();
        yield return new WaitForSeconds(1f);
        CloseScreen();
    }

    public void CancelAssign()
    {
        AssignConfirmPanel.SetActive(false);
        SoundController.Instance.PlayEffect(SoundController.Instance.PressButtonSound, 1f);
    }

    private void OpenSellConfirmationCallback(UnityEngine.InputSystem.InputAction.CallbackContext context) 
    {
        OpenSellConfirmation();
    }
    
    public void OpenSellConfirmation()
    {
        // The price shown here is the same SellPrice amount that ConfirmSell awards when no
        // override is set.
        SellText.text =
            $"{LocalizationHandler.Localize("Do you want to salvage")} {tomeDatacard.LocalizedDisplayName} {LocalizationHandler.Localize("for")} <color={Colors.GetHexCode(Colors.Yellow)}>{NewItem.SellPrice.Amount}</color>?";
        SellConfirmPanel.SetActive(true);
        AssignConfirmPanel.SetActive(false);
    }

    public void ConfirmSell()
    {
        SellConfirmPanel.SetActive(false);
        HasLooted = true;
        SoundController.Instance.PlayEffect(DestroySound, 1f);
        UIShake.ShakeScreen();
        // BackToVendor closes the screen and, if the vendor screen is still active, reselects the
        // vendor's first item.
        BackToVendor();
        // A set sellCallback replaces the gold award and is cleared, so it applies to a single
        // salvage only.
        if (sellCallback != null)
        {
            sellCallback?.Invoke();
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
        SoundController.Instance.PlayEffect(SoundController.Instance.PressButtonSound, 1f);
    }

    public void OpenCharacterScreen(int charNumber)
    {
        CharacterScreen.OpenCharacterScreen();
    }

    public void CloseScreen()
    {
        // Unity's overloaded equality reports a destroyed object as null, so a call after
        // destruction does nothing.
        if(gameObject == null)
        {
            return;
        }

        // In-battle results go through the callback, so the session is saved only outside battle.
        if (!inBattle)
        {
            SessionController.SaveSession();
        }
        
        // anim is assigned in Start, so this guard covers a close that happens before Start ran.
        if (anim) anim.SetBool("IsOpened", false);


        CharacterUI.Instance.AMenuIsOpen = false;

        if (SessionController.UsesController)
        {
            PersistentInputManager.RemoveFromActionMap(null, RemoveControllerKeys());
        }

        if (worldmapNavigation != null)
        {
            worldmapNavigation.currentSelected = null;
        }
    }

    public IEnumerator RemoveControllerKeys()
    {
        // Undoes the subscription made in BindControllerKeys, so the confirmation button stops
        // opening the salvage prompt.
        PersistentInputManager.s_playerInput.actions["Confirmation Button"].performed -= OpenSellConfirmationCallback;
        yield return null;
    }
}
