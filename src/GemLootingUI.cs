/*
 * Shows one gem, offered as loot, as a battle reward or at a vendor, and lets the player either
 * set it into a compatible ability of a party hero or salvage it. Every Initialize overload ends
 * in the single-gem version, which fills the gem info, rebuilds one column of ability buttons per
 * hero, wires explicit controller navigation and binds the Confirmation Button to the salvage
 * prompt. The battle overload sets inBattle and callback before that call, and the vendor overload
 * switches to purchase mode after it. Each confirm path sets HasLooted and routes the result to
 * the battle callback, the vendor, or the session API. CloseScreen then saves outside battle,
 * plays the close animation and unbinds the controller action.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using General.Colors;
using Nest.Core.Domain.Data;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UntamedTactics.Domain.Ability;
using UntamedTactics.Overworld.Domain.GameDesign;
using UntamedTactics.Overworld.Domain.GameDesign.Battle;
using UntamedTactics.Overworld.Domain.GameDesign.Loot;
using UntamedTactics.Overworld.Domain.SaveState;
using TMPro;


public class GemLootingUI : MonoBehaviour
{
    public SessionController SessionController;
    public UIShake UIShake;

    public GameObject GemLootingUIObject;
    /// <summary>
    /// Set in Initialize and used when assigning; currentGem holds the same gem, set in
    /// SetupGemInfo, and is used for the salvage prompt and price.
    /// </summary>
    public Gem CurrentGem;

    public WorldmapNavigationController worldmapNavigation;
    
    [Header("Gem Info")] 
    private string gemName;

    public TextMeshProUGUI NameText;
    public Image GemImage;
    public TextMeshProUGUI RarityText;
    public TextMeshProUGUI EffectText;
    public TextMeshProUGUI FlavorText;

    
    [Header("Ability Info")]
    private AbilityGemUIObject selectedAbility;
    /// <summary>
    /// Every button instantiated for the current gem; SetupCharacters destroys them all before
    /// building new ones.
    /// </summary>
    List<AbilityGemUIObject> AbilityGemUIObjects = new List<AbilityGemUIObject>();
    /// <summary>
    /// Keyed by party index, each list holds that hero's non-passive ability buttons in ability
    /// order. SetupNavigation reads keys 0, 1 and 2 directly, so it expects three heroes, each with
    /// at least one non-passive ability.
    /// </summary>
    public Dictionary<int, List<AbilityGemUIObject>> AbilitiesPerRow = new Dictionary<int, List<AbilityGemUIObject>>();

    public GameObject AbilityGemUIObjectPrefab;
    public Transform[] CharacterAbilityParents;
    
    [Header("Portraits")]
    public Image[] Portraits;
    
    [Header("Other")]
    private Party party;

    public Tooltip Tooltip;
    public CardUpgradeTooltip CardUpgradeTooltip;
    public CharacterScreen CharacterScreen;
    
    public GameObject[] CharacterPanels;
    public GameObject GemSellConfirmPanel;
    public TextMeshProUGUI GemSellText;

    public GameObject GemAssignConfirmPanel;
    public TextMeshProUGUI GemAssignText;
    public TextMeshProUGUI SalvageButtonText;

    public TextMeshProUGUI UnlockedRecipeText;
    
    [Header("General Description")]
    public TextMeshProUGUI DescriptionText;
    public LocalisationDataCard DescriptionLocalisationCard;

    [Space]
    public Button SellButton;
    public Button BackToVendorButton;
    public TextMeshProUGUI GoldTextVendor;
    
    private Gem currentGem;

    public AudioClip DestroySound;
    
    public AudioClip EquipSound;
    private Animator anim;

    /// <summary>
    /// Chooses between the battle callback and SessionController.API when a gem is assigned, and
    /// also decides which narration plays and whether closing saves the session.
    /// </summary>
    private bool inBattle;
    /// <summary>
    /// Receives the hero id and the ability Name when a gem is assigned in battle.
    /// </summary>
    private Action<object[]> callback;
    
    /// <summary>
    /// When set, salvaging invokes this once instead of awarding the sell price.
    /// </summary>
    private Action sellCallback;
    
    public bool HasLooted;
    
    private VendorWorldMap Vendor;

    public FirstSelectedUIComponent firstSelected;

    /// <summary>
    /// Purchase mode changes the assign prompt wording and makes confirming also call
    /// Vendor.ConfirmPurchase.
    /// </summary>
    private bool isPurchasing = false;

    private void Start()
    {
        anim = GetComponent<Animator>();

        DescriptionText.text = DescriptionLocalisationCard.LocalizedDescription;
    }

    /// <summary>
    /// The base Initialize must run first, because it resets isPurchasing to false and restores the
    /// sell button; this overload then overrides both for the vendor.
    /// </summary>
    public void Initialize(Gem gem, VendorWorldMap vendor)
    {
        Initialize(gem);
        
        isPurchasing = true;
        Vendor = vendor;
        SellButton.gameObject.SetActive(false);
        BackToVendorButton.gameObject.SetActive(true);
    }

    /// <summary>
    /// After closing, controller focus goes back to the vendor screen, but only while that screen
    /// is still active.
    /// </summary>
    public void BackToVendor()
    {
        CloseScreen();
        if (Vendor != null && Vendor.VendorScreen.activeInHierarchy)
        { 
            Vendor.firstSelected.SellectCurrenltySellected();
        }
    }
    
    public void Initialize(Gem gem)
    {
        // Marks a menu as open; CloseScreen clears this flag.
        CharacterUI.Instance.AMenuIsOpen = true;
        
        GemLootingUIObject.SetActive(true);
        // Hides any leftover assign prompt; this also plays the button-press sound on each open.
        CancelGemAssign();
        GemSellConfirmPanel.SetActive(false);

        CurrentGem = gem;

        HasLooted = false;

        // The localized name is cached for the assign and purchase prompts.
        gemName = SessionController.GetDataCard(gem.Name).LocalizedDisplayName;

        party = SessionController.CurrentSession.Party;

        selectedAbility = null;
        
        SetupGemInfo(gem);
        
        SetupCharacters();
        
        SoundController.Instance.PlayEffect(EquipSound);

        if (anim != null)
        {
            anim.SetBool("IsOpened", true);
        }

        // In battle, both equip and sell narration categories are passed; otherwise only sell is
        // passed.
        if (inBattle)
        {
            StartCoroutine(SoundController.Instance.NarrationController.PlayNarration(new List<VoiceOverCategory>
            {
                VoiceOverCategory.EquipItem, VoiceOverCategory.SellItem
            }));
        }
        else
        {
            StartCoroutine(SoundController.Instance.NarrationController.PlayNarration(new List<VoiceOverCategory>
            {
                VoiceOverCategory.SellItem
            }));
        }

        // Defaults to loot mode; the vendor overload sets purchase mode again after this returns.
        isPurchasing = false;
        SellButton.gameObject.SetActive(true);
        BackToVendorButton.gameObject.SetActive(false);
        GoldTextVendor.gameObject.SetActive(false);
        
        var alreadyUnlocked = SessionController.API.UnlockCraftingRecipe(gem);
        // The recipe note is shown only when UnlockCraftingRecipe returns true.
        UnlockedRecipeText.gameObject.SetActive(alreadyUnlocked);
        
        PersistentInputManager.AddToActionMap(null, BindControllerKeys());
    }

    /// <summary>
    /// Each call adds one subscription to the action's performed event, and RemoveControllerKeys
    /// removes one; the registration runs as a coroutine handed to PersistentInputManager.
    /// </summary>
    public IEnumerator BindControllerKeys()
    {
        PersistentInputManager.s_playerInput.actions["Confirmation Button"].performed += OpenSellGemConfirmationCallback;
        yield return null;
    }

    /// <summary>
    /// inBattle and callback are set before the base Initialize so that its narration choice
    /// already sees battle mode.
    /// </summary>
    public void Initialize(Gem gem, Action<object[]> callback)
    {
        inBattle = true;
        CharacterScreen.UTVisualizer.AbilityHandler.DisableAllCards();
        this.callback = callback;
        
        Initialize(gem);
    }

    public void SetupSellCallback(Action clbck)
    {
        sellCallback = clbck;
    }
    
    public void ClearSellCallback()
    {
        sellCallback = null;
    }

    void SetupGemInfo(Gem gem)
    {
        NameText.text = gemName ?? "";
        GemImage.sprite = SessionController.GetSprite(gem.Name);
        RarityText.text = SetRarityTextColor(gem.Rarity);
        // The effect text is wrapped in green and the salvage button shows the sell price in
        // yellow.
        EffectText.text = "<color=green>" + LocalizationHandler.Instance.GetSODescription(SessionController.GetDataCard(gem.Name)) + "</color>";
        FlavorText.text = SessionController.GetDataCard(gem.Name).LocalizedFlavorText;
        SalvageButtonText.text =
            $"{LocalizationHandler.Localize("Salvage for")} <color={Colors.GetHexCode(Colors.Yellow)}>{gem.SellPrice.Amount} {LocalizationHandler.Localize("Gold")}</color>";
        
        currentGem = gem;
    }

    /// <summary>
    /// Returns a rich-text label wrapped in a Rune link, for example Rarity.Rare gives the
    /// localized "Rare Gem" in Colors.Blue. A rarity with no case returns an empty string.
    /// </summary>
    public string SetRarityTextColor(Rarity rarity)
    {
        string text = "";

        switch (rarity)
        {
            case Rarity.Common:
                text = $"<link=Rune><color=white>{LocalizationHandler.Localize("Common")} {LocalizationHandler.Localize("Gem")}</color></link>";
                break;
            case Rarity.Rare:
                text = $"<link=Rune><color={Colors.GetHexCode(Colors.Blue)}>{LocalizationHandler.Localize("Rare")} {LocalizationHandler.Localize("Gem")}</color></link>";
                break;
            case Rarity.Epic:
                text = $"<link=Rune><color={Colors.GetHexCode(Colors.Purple)}>{LocalizationHandler.Localize("Epic")} {LocalizationHandler.Localize("Gem")}</color></link>";
                break;
            case Rarity.Legendary:
                text = $"<link=Rune><color={Colors.GetHexCode(Colors.Orange)}>{LocalizationHandler.Localize("Legendary")} {LocalizationHandler.Localize("Gem")}</color></link>";
                break;
            case Rarity.Elite:
                text = $"<link=Rune><color={Colors.GetHexCode(Colors.Red)}>{LocalizationHandler.Localize("Elite")} {LocalizationHandler.Localize("Gem")}</color></link>";
                break;
            default:
                break;
        }

        return text;
    }

    void SetupCharacters()
    {
        // All panels are hidden first and re-enabled one per hero, so panels beyond the party size
        // stay hidden.
        CharacterPanels.ToList().ForEach(x => x.SetActive(false));

        foreach (var ab in AbilityGemUIObjects)
        {
            Destroy(ab.gameObject);
        }
        AbilityGemUIObjects.Clear();
        AbilitiesPerRow.Clear();

        // Index i ties party.Heroes to Portraits, CharacterPanels and CharacterAbilityParents, so
        // those arrays need at least as many entries as there are heroes.
        List<string> heroNames = party.Heroes.Select(h => h.Name).ToList();
        
        for (int i = 0; i < heroNames.Count; i++)
        {
            var heroData = SessionController.GetDataCard(heroNames[i]) as HeroDataCard;
            Portraits[i].sprite = heroData.PortraitCircle;
            
            var allAbilities = party.Heroes[i].Abilities;
            // The gem's compatibility is checked against each ability's AbilityTags attribute.
            var compatibleAbilities = allAbilities.Where(a => CurrentGem.CanApplyOnAbility(a.ValueOf<List<string>>(Attr.AbilityTags.ToString()))).ToList();
            
            // SetupAbilities gets both lists so that every non-passive ability gets a button,
            // flagged by whether it is in the compatible subset.
            SetupAbilities(allAbilities, compatibleAbilities, i, party.Heroes[i].Id);
            CharacterPanels[i].SetActive(true);
        }

        SetupNavigation();
        
        PersistentInputManager.ChangeActionMapToUI();
    }
    
    /// <summary>
    /// Abilities whose IsPassive attribute equals 1 are skipped and get no button. For each
    /// remaining ability, the last argument passed to SetupAbilityGemUIObject is whether that
    /// ability is in validAbilities.
    /// </summary>
    void SetupAbilities(List<AbilityData> allAbilities, List<AbilityData> validAbilities, int character, int heroId)
    {
        for (int i = 0; i < allAbilities.Count; i++)
        {
            if (allAbilities[i].ValueOf<int>(Attr.IsPassive.ToString()) == 1)
                continue;

            AbilityGemUIObject ab = Instantiate(AbilityGemUIObjectPrefab, CharacterAbilityParents[character]).GetComponent<AbilityGemUIObject>();
            
            AbilityGemUIObjects.Add(ab);
            // A key is created only when a hero gets its first button, so a hero with only passive
            // abilities has no entry.
            if (AbilitiesPerRow.ContainsKey(character) == false)
            {
                AbilitiesPerRow.Add(character, new List<AbilityGemUIObject>());
            }
            AbilitiesPerRow[character].Add(ab);

            ab.GemLootingUI = this;
            ab.SetupAbilityGemUIObject(allAbilities[i], heroId, character, validAbilities.Contains(allAbilities[i]));
        }
    }

    /// <summary>
    /// Columns are heroes 0 to 2 and each list is read top to bottom. Up and down go to the nearest
    /// gemmable button in the same column. Right and left try the same index in the neighbouring
    /// column, then two columns over, then any gemmable button in the neighbour.
    /// </summary>
    private void SetupNavigation()
    {
        for (int i = 0; i < 3; i++)
        {
            // A column with no gemmable button is skipped entirely, so its buttons keep their
            // existing navigation.
            if ((from x in AbilitiesPerRow[i] where x.canBeGemmed select x).ToList().Count > 0)
            {
                for (int j = 0; j < AbilitiesPerRow[i].Count; j++)
                {
                    Navigation nav = new Navigation();
                    nav.mode = Navigation.Mode.Explicit;

                    if (j > 0)
                    {
                        // This scans upward for the nearest gemmable button; setting k to 0 ends
                        // the loop after the decrement. For example, with j=3, k=2 not gemmable
                        // and k=1 gemmable, up goes to index 1.
                        for (int k = j - 1; k >= 0; k--)
                        {
                            if (AbilitiesPerRow[i][k].canBeGemmed)
                            {
                                nav.selectOnUp = AbilitiesPerRow[i][k].button;
                                k = 0;
                            }
                        }
                    }

                    if (j + 1 < AbilitiesPerRow[i].Count)
                    {
                        // This scans downward in the same way; setting k to Count ends the loop on
                        // the next check.
                        for (int k = j + 1; k < AbilitiesPerRow[i].Count; k++)
                        {
                            if (AbilitiesPerRow[i][k].canBeGemmed)
                            {
                                nav.selectOnDown = AbilitiesPerRow[i][k].button;
                                k = AbilitiesPerRow[i].Count;
                            }
                        }
                    }

                    // Only columns 0 and 1 have a column to their right.
                    if (i + 1 < 3)
                    {
                        if (j < AbilitiesPerRow[i + 1].Count)
                        {
                            if (AbilitiesPerRow[i + 1][j].canBeGemmed)
                            {
                                nav.selectOnRight = AbilitiesPerRow[i + 1][j].button;
                            }
                            else if (i + 2 < AbilitiesPerRow.Count && j < AbilitiesPerRow[i + 2].Count)
                            {
                                if (AbilitiesPerRow[i + 2][j].canBeGemmed)
                                {
                                    nav.selectOnRight = AbilitiesPerRow[i + 2][j].button;
                                }
                            }
                        }

                        // The fallback loops have no break, so they pick the last gemmable button
                        // in the column. For example, if column 1 is gemmable at indices 0 and 2,
                        // right goes to index 2.
                        if (nav.selectOnRight == null)
                        {
                            foreach (var element in AbilitiesPerRow[i + 1])
                            {
                                if (element.canBeGemmed)
                                {
                                    nav.selectOnRight = element.button;
                                }
                            }
                            
                            if (nav.selectOnRight == null && i + 2 < AbilitiesPerRow.Count)
                            {
                                foreach (var element in AbilitiesPerRow[i + 2])
                                {
                                    if (element.canBeGemmed)
                                    {
                                        nav.selectOnRight = element.button;
                                    }
                                }
                            }
                        }
                    }

                    if (i > 0)
                    {
                        if (j < AbilitiesPerRow[i - 1].Count)
                        {
                            if (AbilitiesPerRow[i - 1][j].canBeGemmed)
                            {
                                nav.selectOnLeft = AbilitiesPerRow[i - 1][j].button;
                            }
                            else if (i - 2 > 0 && j < AbilitiesPerRow[i - 2].Count)
                            {
                                if (AbilitiesPerRow[i - 2][j].canBeGemmed)
                                {
                                    nav.selectOnLeft = AbilitiesPerRow[i - 2][j].button;
                                }
                            }
                        }

                        // Same fallback on the left: the last gemmable button in column i-1, then
                        // in column i-2.
                        if (nav.selectOnLeft == null && AbilitiesPerRow.Count > 0)
                        {
                            if (i - 1 >= 0)
                            {
                                foreach (var element in AbilitiesPerRow[i - 1])
                                {
                                    if (element.canBeGemmed)
                                    {
                                        nav.selectOnLeft = element.button;
                                    }
                                }
                            }
                            
                            if (i - 2 >= 0 && nav.selectOnLeft == null && i - 2 < AbilitiesPerRow.Count)
                            {
                                foreach (var element in AbilitiesPerRow[i - 2])
                                {
                                    if (element.canBeGemmed)
                                    {
                                        nav.selectOnLeft = element.button;
                                    }
                                }
                            }
                        }
                    }

                    // Only gemmable buttons get the explicit navigation, so others cannot become
                    // navigation targets through these links.
                    if (AbilitiesPerRow[i][j].canBeGemmed)
                    {
                        AbilitiesPerRow[i][j].button.navigation = nav;
                    }
                }
            }
        }
        StartCoroutine(FirstSellectedWait());
    }
    
    /// <summary>
    /// With a controller active, this waits 0.1 seconds and then focuses the first gemmable button
    /// in creation order; mouse users get no automatic selection.
    /// </summary>
    private IEnumerator FirstSellectedWait()
    {
        if (PersistentInputManager.IsControllerActive)
        {
            yield return new WaitForSeconds(0.1f);
            firstSelected.SetCurrenltySellected(AbilityGemUIObjects.Where(x => x.canBeGemmed).FirstOrDefault().button.gameObject, false);
        }
    }
    
    /// <summary>
    /// The clicked ability is stored for ConfirmGemAssign. Opening the assign prompt hides the
    /// salvage prompt, so only one confirmation is visible.
    /// </summary>
    public void SelectAbilityToAssignGem(AbilityGemUIObject ability)
    {
        selectedAbility = ability;

        if (isPurchasing)
        {
            GemAssignText.text = LocalizationHandler.Localize("Do you want to purchase") + " " + gemName + " " +
                                 LocalizationHandler.Localize("for") + " " + LocalizationHandler.Instance.GetSODisplayName(SessionController.GetDataCard(ability.Ability.Name)) + "?";            
        }
        else
        {
            GemAssignText.text = LocalizationHandler.Localize("Do you want to assign") + " " + gemName + " " +
                                 LocalizationHandler.Localize("to") + " " + LocalizationHandler.Instance.GetSODisplayName(SessionController.GetDataCard(ability.Ability.Name)) + "?";
        }
        GemAssignConfirmPanel.SetActive(true);
        GemSellConfirmPanel.SetActive(false);
    }

    /// <summary>
    /// In purchase mode, the vendor purchase runs before the gem is applied. The battle path passes
    /// the ability Name, while the session API receives its DisplayName.
    /// </summary>
    public void ConfirmGemAssign()
    {
        GemAssignConfirmPanel.SetActive(false);
        
        SoundController.Instance.PlayEffect(SoundController.Instance.PressButtonSound);

        if (isPurchasing)
        {
            Vendor.ConfirmPurchase();
        }
        
        if (inBattle)
        {
            callback(new object[] {selectedAbility.HeroId, selectedAbility.Ability.Name});
        }
        else
        {
            SessionController.API.EquipGem(CurrentGem, selectedAbility.HeroId, selectedAbility.Ability.DisplayName);
        }
        
        // HasLooted is set before the 0.5 second close delay in EquipSequence, which lets the
        // sound and shake play on screen.
        HasLooted = true;
        
        GetComponent<AudioSource>().Play();
        UIShake.ShakeScreen();

        StartCoroutine(EquipSequence());
    }

    private IEnumerator EquipSequence()
    {
        yield return new WaitForSeconds(.5f);
        
        CloseScreen();
    }

    public void CancelGemAssign()
    {
        GemAssignConfirmPanel.SetActive(false);
        
        SoundController.Instance.PlayEffect(SoundController.Instance.PressButtonSound);
    }

    void OpenSellGemConfirmationCallback(InputAction.CallbackContext context)
    {
        OpenSellGemConfirmation();
    }
    
    /// <summary>
    /// Reached from the Salvage button or from the Confirmation Button binding; the price comes
    /// from currentGem.
    /// </summary>
    public void OpenSellGemConfirmation()
    {
        GemAssignText.text = $"{LocalizationHandler.Localize("Do you want to salvage")} {SessionController.GetDataCard(currentGem.Name).LocalizedDisplayName} {LocalizationHandler.Localize("for")} <color={Colors.GetHexCode(Colors.Yellow)}>{currentGem.SellPrice.Amount}</color>?";
        GemSellConfirmPanel.SetActive(true);
        GemAssignConfirmPanel.SetActive(false);
    }
    
    /// <summary>
    /// BackToVendor closes the screen, and outside battle that also saves, before any callback runs
    /// or gold is awarded. When sellCallback is set it replaces the gold award and is cleared so it
    /// fires once.
    /// </summary>
    public void ConfirmSellGem()
    {
        GemSellConfirmPanel.SetActive(false);
        
        HasLooted = true;
        
        SoundController.Instance.PlayEffect(DestroySound);
        UIShake.ShakeScreen();
        BackToVendor();
        
        if (sellCallback != null)
        {
            sellCallback?.Invoke();
            sellCallback = null;
        }
        else
        { 
            SessionController.API.AwardCurrencyNoModifiers(currentGem.SellPrice);
        }
    }

    public void CancelSellGem()
    {
        GemSellConfirmPanel.SetActive(false);
        
        SoundController.Instance.PlayEffect(SoundController.Instance.PressButtonSound);
    }

    public void OpenCharacterScreen(int charNumber)
    {
        CharacterScreen.OpenCharacterScreen();
    }
    
    /// <summary>
    /// The close path sets the animator flag, clears the open-menu flag and the world map
    /// selection, and unbinds the confirmation action only when SessionController.UsesController is
    /// true.
    /// </summary>
    public void CloseScreen()
    {
        // Unity's overloaded null check returns true once the object has been destroyed, which
        // makes a delayed call after teardown a no-op.
        if (gameObject == null)
        {
            return;
        }

        // Outside battle, the session is saved here so an equip or salvage is persisted; in battle
        // the callback owner handles the result.
        if (inBattle == false)
        {
            SessionController.SaveSession();
        }

        if (anim)
        {
            anim.SetBool("IsOpened", false);
        }
        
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

    /// <summary>
    /// Removes the handler that BindControllerKeys added to the same action.
    /// </summary>
    public IEnumerator RemoveControllerKeys()
    {
        PersistentInputManager.s_playerInput.actions["Confirmation Button"].performed -= OpenSellGemConfirmationCallback;
        yield return null;
    }
}
