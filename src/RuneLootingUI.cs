/*
 * Runs the screen shown when a rune is found, bought or dropped in battle: it shows the new rune,
 * lays out each hero's rune slots, and lets the player equip the rune into a slot, replace an
 * existing rune or salvage it for gold. One of three Initialize overloads opens the screen; the
 * vendor and battle overloads set isPurchasing, inBattle and the callback around a call to the
 * base overload. A slot click arrives through SelectRuneToAssign, which fills the confirm panel.
 * ConfirmAssign or ConfirmSell then applies the result through the session API, a battle callback
 * or a sell callback, and closes the screen. When a controller is used, the confirmation action is
 * bound on open and unbound in CloseScreen.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using General;
using General.Colors;
using Nest.Components.Grid;
using Nest.Core.Domain.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UntamedTactics.Overworld;
using UntamedTactics.Overworld.Domain.GameDesign;
using UntamedTactics.Overworld.Domain.GameDesign.Battle;
using UntamedTactics.Overworld.Domain.GameDesign.Loot;
using UntamedTactics.Overworld.Domain.SaveState;
using UnityEngine.InputSystem;

public class RuneLootingUI : MonoBehaviour
{
    private static RuneLootingUI instance;
    
    public SessionController SessionController;
    public UIShake UIShake;
    public GameObject VisualObject;

    public WorldmapNavigationController worldmapNavigation;
    
    /// <summary>
    /// The slot picked in SelectRuneToAssign; ConfirmAssign reads its CharacterId and redraws it
    /// with NewRune.
    /// </summary>
    private RuneLootUIObject currentRuneObject;
    /// <summary>
    /// True when the chosen slot already held a rune, which makes ConfirmAssign replace rather than
    /// equip.
    /// </summary>
    private bool isReplacingRune;
    /// <summary>
    /// Battle result handler from the callback overload; it receives the character id and the
    /// replaced rune's id, or 0 for an empty slot.
    /// </summary>
    private System.Action<object[]> callback;

    /// <summary>
    /// When set, ConfirmSell invokes this instead of awarding gold, then clears it.
    /// </summary>
    private System.Action sellCallback;

    /// <summary>
    /// Set only by the callback overload; it routes ConfirmAssign through callback, adds win
    /// narration and skips saving in CloseScreen.
    /// </summary>
    private bool inBattle;
    /// <summary>
    /// Becomes true once the rune is equipped or salvaged; from then on, slots stop showing the
    /// replacement tooltip.
    /// </summary>
    public bool HasLooted;

    [Header("New Rune Info")] 
    public Rune NewRune;
    private int runeValue;
    private string runeEffects;
    public TextMeshProUGUI NameText;
    public Image RuneImage;
    public TextMeshProUGUI RarityText;
    public TextMeshProUGUI EffectText;
    public TextMeshProUGUI FlavorText;
    public TextMeshProUGUI GoldValueText;
    public TextMeshProUGUI UnlockedRecipeText;

    [Header("Assigned Rune Info")] 
    private Rune assignedRune;
    public RuneLootUIObject[] Character1RuneUIObjects;
    public RuneLootUIObject[] Character2RuneUIObjects;
    public RuneLootUIObject[] Character3RuneUIObjects;
    /// <summary>
    /// Filled in Initialize with the three per-hero arrays; SetupCharacters indexes it by party
    /// position.
    /// </summary>
    private List<RuneLootUIObject[]> runeUIObjects = new List<RuneLootUIObject[]>();

    [Header("General Description")]
    public TextMeshProUGUI DescriptionText; //Linked General Rune Description
    public LocalisationDataCard DescriptionLocalisationCard;
    
    [Header("Portraits")]
    public Image[] Portraits;

    [Header("Other")] private Party party;
    public Tooltip Tooltip;

    public ReplaceLootTooltip ReplaceLootTooltip;
    public CharacterScreen CharacterScreen;
    public GameObject[] CharacterPanels;
    
    public GameObject SellConfirmPanel;
    public TextMeshProUGUI SellText;
    
    public GameObject AssignConfirmPanel;
    public TextMeshProUGUI AssignText;
    public TextMeshProUGUI SalvageButtonText;

    public Button SellButton;
    
    public GameObject BackToVendorButton;
    public TextMeshProUGUI GoldTextVendor;

    private Animator anim;

    public AudioClip DestroySound;

    public AudioClip EquipSound;

    private VendorWorldMap Vendor;

    public FirstSelectedUIComponent firstSelected;

    /// <summary>
    /// Slots in row-major order, three per row, built by SetupNavigation; FirstSellectedWait
    /// selects the first entry.
    /// </summary>
    private List<RuneLootUIObject> AllUIObjectsInOrder = new List<RuneLootUIObject>();

    private void Awake()
    {
        if (instance != null)
        {
            instance = this;
        }
    }
    
    private void OnDestroy()
    {
        instance = null;
    }

    void Start()
    {
        // anim is assigned only here, and Initialize calls anim.SetBool without a check, so Start
        // must run before Initialize.
        anim = GetComponent<Animator>();
        DescriptionText.text = DescriptionLocalisationCard.LocalizedDescription;
    }

    /// <summary>
    /// True only while the screen is opened from a vendor; it changes the prompt texts and makes
    /// ConfirmAssign finalize the purchase.
    /// </summary>
    private bool isPurchasing;
    public void Initialize(Rune rune, VendorWorldMap vendor)
    {
        // The base overload resets isPurchasing to false and shows the sell button, so the vendor
        // state is applied after it returns.
        Initialize(rune);

        isPurchasing = true;
        
        Vendor = vendor;
        SellButton.gameObject.SetActive(false);

        if (BackToVendorButton)
        {
            BackToVendorButton.SetActive(true);
        }
    }

    public void BackToVendor()
    {
        CloseScreen();
        
        // Selection returns to the vendor only while its screen is still active, so a controller
        // keeps a focused element.
        if (Vendor != null && Vendor.VendorScreen.activeInHierarchy)
        {
            Vendor.firstSelected.SellectCurrenltySellected();
        }
    }

    public void Initialize(Rune rune)
    {
        CharacterUI.Instance.AMenuIsOpen = true;

        VisualObject.SetActive(false);
        
        HasLooted = false;
        runeUIObjects.Add(Character1RuneUIObjects);
        runeUIObjects.Add(Character2RuneUIObjects);
        runeUIObjects.Add(Character3RuneUIObjects);
        
        // Closes any assign panel left open from an earlier showing; this also plays the button
        // sound each time the screen opens.
        CancelAssign();
        SellConfirmPanel.SetActive(false);

        isReplacingRune = false;

        currentRuneObject = null;
        assignedRune = null;

        NewRune = rune;
        runeValue = NewRune.SellPrice.Amount;
        
        party = SessionController.CurrentSession.Party;
        SetupRuneInfo();
        SetupCharacters();
        SoundController.Instance.PlayEffect(EquipSound, 1f);
        anim.SetBool("IsOpened", true);
        // Battle drops add the win narration before the rune-found line.
        if (inBattle)
        {
            StartCoroutine(SoundController.Instance.NarrationController.PlayNarration(new List<VoiceOverCategory>()
            {
                VoiceOverCategory.OverworldWin, VoiceOverCategory.RuneIsFound
            }, 0f));
        }
        else
        {
            StartCoroutine(SoundController.Instance.NarrationController.PlayNarration(new List<VoiceOverCategory>()
            {
                VoiceOverCategory.RuneIsFound
            }, 0f));
        }

        // Restores the non-vendor defaults; the vendor overload overrides them after this returns.
        isPurchasing = false;
        SellButton.gameObject.SetActive(true);

        if (BackToVendorButton)
        {
            BackToVendorButton.SetActive(false);
        }

        if (GoldTextVendor)
        {
            GoldTextVendor.gameObject.SetActive(false);
        }

        // The API reports whether this rune unlocked a new crafting recipe, and the notice is
        // shown only in that case.
        bool unlockedNewRecipe = SessionController.API.UnlockCraftingRecipe(rune);
        
        UnlockedRecipeText.gameObject.SetActive(unlockedNewRecipe);

        // With a controller, the first slot is selected after a short wait, and the confirmation
        // button is bound to open the salvage prompt.
        if (this.SessionController.UsesController)
        {
            StartCoroutine(FirstSellectedWait());
            PersistentInputManager.AddToActionMap(null, BindControllerKeys());
        }
    }
    IEnumerator FirstSellectedWait()
    {
        if (PersistentInputManager.IsControllerActive)
        {
            // The short wait lets the panel open first; AllUIObjectsInOrder is already filled
            // because SetupCharacters runs SetupNavigation earlier in Initialize.
            yield return new UnityEngine.WaitForSeconds(0.1f);
            firstSelected.SetCurrenltySellected(AllUIObjectsInOrder[0].button.gameObject, false);
        }
    }
    public IEnumerator BindControllerKeys()
    {
        // Each bind adds one handler, and RemoveControllerKeys takes the same method back off, so
        // opens and closes must pair to keep a single handler attached.
        PersistentInputManager.s_playerInput.actions["Confirmation Button"].performed += OpenSellConfirmationCallback;
        yield return null;
    }

    public void Initialize(Rune rune, System.Action<object[]> callback)
    {
        // inBattle is set before the base overload runs, because that overload chooses the
        // narration from it.
        inBattle = true;
        this.CharacterScreen.UTVisualizer.AbilityHandler.DisableAllCards();
        this.callback = callback;
        Initialize(rune);
    }

    public void SetupSellCallback(System.Action clbck)
    {
        this.sellCallback = clbck;
    }
    
    public void ClearSellCallback()
    {
        this.sellCallback = null;
    }

    private void SetupRuneInfo()
    {
        NameText.text = SessionController.GetDataCard(NewRune.Name).LocalizedDisplayName;
        RarityText.text = SetRarityTextColor(NewRune.Rarity) ?? "";

        runeEffects = GetRuneEffect(NewRune);
        EffectText.text = "<color=green>" + runeEffects + "</color>";
        RuneImage.sprite = SessionController.GetSprite(NewRune.Name);
        FlavorText.text = LocalizationHandler.Instance.GetSOFlavorText(SessionController.GetDataCard(NewRune.Name));
        GoldValueText.text = NewRune.SellPrice.ToString();

        // Example: a sell price of 50 gives the localized "Salvage for" followed by "50 Gold" in
        // yellow.
        SalvageButtonText.text = string.Format("{0} <color={1}>{2} {3}</color>", LocalizationHandler.Localize("Salvage for"),
            Colors.GetHexCode(Colors.Yellow), NewRune.SellPrice.Amount, LocalizationHandler.Localize("Gold"));
    }

    public string GetRuneEffect(Rune rune)
    {
        return SessionController.GetDataCard(rune.Name).GetFormattedLocalisedDescriptionNoRange(1);
    }

    public string GetRuneName(Rune rune)
    {
        return SessionController.GetDataCard(rune.Name).LocalizedDisplayName;
    }

    /// <summary>
    /// Wraps the localized rarity and the word Rune in a link=Rune tag and a colour tag for
    /// TextMeshPro; Boss is shown as Elite in red, and any rarity not listed yields an empty
    /// string.
    /// </summary>
    public static string SetRarityTextColor(Rarity rarity)
    {
        string rarityName = "";

        switch (rarity)
        {
            case Rarity.Common:
                rarityName = "<link=Rune><color=white>" + LocalizationHandler.Localize("Common") + " " + LocalizationHandler.Localize("Rune") + "</color></link>";
                break;
            case Rarity.Rare:
                rarityName = "<link=Rune><color=" + Colors.GetHexCode(Colors.Blue) + ">" + LocalizationHandler.Localize("Rare") + " " + LocalizationHandler.Localize("Rune") + "</color></link>";
                break;
            case Rarity.Epic:
                rarityName = "<link=Rune><color=" + Colors.GetHexCode(Colors.Purple) + ">" + LocalizationHandler.Localize("Epic") + " " + LocalizationHandler.Localize("Rune") + "</color></link>";
                break;
            case Rarity.Legendary:
                rarityName = "<link=Rune><color=" + Colors.GetHexCode(Colors.Orange) + ">" + LocalizationHandler.Localize("Legendary") + " " + LocalizationHandler.Localize("Rune") + "</color></link>";
                break;
            case Rarity.Boss: 
                rarityName = "<link=Rune><color=" + Colors.GetHexCode(Colors.Red) + ">" + LocalizationHandler.Localize("Elite") + " " + LocalizationHandler.Localize("Rune") + "</color></link>";
                break;
        }

        return rarityName;
    }

    /// <summary>
    /// Like SetRarityTextColor but without the word Rune or the link, except for Boss, which keeps
    /// the full Elite Rune link form.
    /// </summary>
    public static string SetRarityTextColorOnlyRarity(Rarity rarity)
    {
        string rarityName = "";

        switch (rarity)
        {
            case Rarity.Common:
                rarityName = "<color=white>" + LocalizationHandler.Localize("Common") + "</color>";
                break;
            case Rarity.Rare:
                rarityName = "<color=" + Colors.GetHexCode(Colors.Blue) + ">" + LocalizationHandler.Localize("Rare") + "</color>";
                break;
            case Rarity.Epic:
                rarityName = "<color=" + Colors.GetHexCode(Colors.Purple) + ">" + LocalizationHandler.Localize("Epic") + "</color>";
                break;
            case Rarity.Legendary:
                rarityName = "<color=" + Colors.GetHexCode(Colors.Orange) + ">" + LocalizationHandler.Localize("Legendary") + "</color>";
                break;
            case Rarity.Boss:
                rarityName = "<link=Rune><color=" + Colors.GetHexCode(Colors.Red) + ">" + LocalizationHandler.Localize("Elite") + " " + LocalizationHandler.Localize("Rune") + "</color></link>";
                break;
        }

        return rarityName;
    }
    
    /// <summary>
    /// Returns only an opening colour tag for callers to prefix to a name; unlisted rarities give
    /// an empty string, which leaves the name uncoloured.
    /// </summary>
    public static string GetRarityColor(Rarity rarity)
    {
        string rarityName = "";

        switch (rarity)
        {
            case Rarity.Common:
                rarityName = "<color=white>";
                break;
            case Rarity.Rare:
                rarityName = "<color=" + Colors.GetHexCode(Colors.Blue) + ">";
                break;
            case Rarity.Epic:
                rarityName = "<color=" + Colors.GetHexCode(Colors.Purple) + ">";
                break;
            case Rarity.Legendary:
                rarityName = "<color=" + Colors.GetHexCode(Colors.Orange) + ">";
                break;
        }

        return rarityName;
    }
    
    /// <summary>
    /// Unlisted rarities fall back to Color.clear, which is fully transparent; the Color result
    /// converts implicitly to Color32.
    /// </summary>
    public static Color32 GetRarityNonhexColor(Rarity rarity)
    {
        Color rarityColor = Color.clear;

        switch (rarity)
        {
            case Rarity.Common:
                rarityColor = Color.white;
                break;
            case Rarity.Rare:
                rarityColor = Colors.Blue;
                break;
            case Rarity.Epic:
                rarityColor = Colors.Purple;
                break;
            case Rarity.Legendary:
                rarityColor = Colors.Orange;
                break;
        }

        return rarityColor;
    }

    private void SetupCharacters()
    {
        // All panels are hidden first, so only the panels for heroes in the party are shown.
        CharacterPanels.ToList().ForEach(x => x.SetActive(false));

        var IdList = party.Heroes.Select(h => h.Name).ToList();
        
        // Hero i uses Portraits[i], runeUIObjects[i] and CharacterPanels[i], so the party can hold
        // at most as many heroes as those arrays have entries.
        for (int i = 0; i < IdList.Count; i++)
        {
            HeroDataCard d = SessionController.GetDataCard(IdList[i]) as HeroDataCard;
            Portraits[i].sprite = d.PortraitCircle;
            SetupRunes(party.Heroes[i].Runes, runeUIObjects[i], i);
            CharacterPanels[i].SetActive(true);
        }

        // Navigation is built only after every slot has its state; the input map then switches to
        // UI controls.
        SetupNavigation();
        PersistentInputManager.ChangeActionMapToUI();
    }

    private void SetupRunes(List<Rune> runes, RuneLootUIObject[] characterRuneUIObjects, int character)
    {
        int id = party.Heroes[character].Id;
        
        for (int i = 0; i < characterRuneUIObjects.Length; i++)
        {
            // Each slot gets this screen as its owner before setup, because SetupRuneUIObject
            // calls back into it.
            characterRuneUIObjects[i].RuneLootingUI = this;
            
            // Slots above 1 + RuneSlotBonus are locked: with a bonus of 0, slots 0 and 1 are open
            // and slots 2 and 3 are locked; with a bonus of 1, slot 2 also opens.
            if (i > 1 + SessionController.Account.Progression.RuneSlotBonus)
            {
                characterRuneUIObjects[i].LockRune(id);
            }
            else if (runes.Count == 0 || i >= runes.Count)
            {
                characterRuneUIObjects[i].ClearRune(id);
            }
            else
            {
                characterRuneUIObjects[i].SetupRuneUIObject(runes[i], id);
            }
        }
    }

    public void SelectRuneToAssign(RuneLootUIObject runeUIObject)
    {
        currentRuneObject = runeUIObject;
        assignedRune = runeUIObject.Rune;
        
        // An empty slot means equip and a filled slot means replace; each case also has its own
        // wording when buying.
        if (assignedRune == null)
        {
            isReplacingRune = false;
            if (isPurchasing)
            {
                AssignText.text = LocalizationHandler.Localize("Do you want to purchase") + " " +
                                  GetRuneName(NewRune) +
                                  "?";
            }
            else
            {
                AssignText.text = LocalizationHandler.Localize("Do you want to equip") + " " +
                                  GetRuneName(NewRune) +
                                  " " + LocalizationHandler.Localize("in this slot?");
            }
        }
        else
        {
            isReplacingRune = true;

            if (isPurchasing)
            {
                AssignText.text = LocalizationHandler.Localize("Do you want to replace") + " " +
                                  GetRuneName(assignedRune) +
                                  " " +
                                  LocalizationHandler.Localize("by buying") + " " +
                                  GetRuneName(NewRune) +
                                  "?";
            }
            else
            {
                AssignText.text = LocalizationHandler.Localize("Do you want to replace") + " " +
                                  GetRuneName(assignedRune) +
                                  " " +
                                  LocalizationHandler.Localize("with") + " " +
                                  GetRuneName(NewRune) +
                                  "?";
            }
        }

        // Showing the assign prompt hides the sell prompt, so only one confirmation is open at a
        // time.
        AssignConfirmPanel.SetActive(true);
        SellConfirmPanel.SetActive(false);
    }

    //Sets up an array for all un UI navigable objects, so it's easier to do a navigation on them
    public void SetupNavigation()
    {
        // Clearing first lets this run on every Initialize without duplicating entries.
        AllUIObjectsInOrder.Clear();
        
        for (int i = 0; i < 4; i++) //Add all objects in an array in an order, checks one rown first then goes to next. i for rows
        {
            // Each of the three slot arrays needs at least four entries, or this indexing throws.
            AllUIObjectsInOrder.Add(Character1RuneUIObjects[i]);
            AllUIObjectsInOrder.Add(Character2RuneUIObjects[i]);
            AllUIObjectsInOrder.Add(Character3RuneUIObjects[i]);
        }
        
        int index = 0; //Vars
        
        // The index equals row*3 + column; for index 4 (row 1, column 1), left is 3, right is 5,
        // up is 1 and down is 7.
        for (int i = 0; i < 4; i++) //check rows
        {
            for (int p = 0; p < 3; p++) // check columns
            {
                
                Navigation newNavigation = new Navigation();
                newNavigation.mode = Navigation.Mode.Explicit;

                if (p > 0) //Selected Left
                {
                    newNavigation.selectOnLeft = AllUIObjectsInOrder[index - 1].button;
                }

                // Only the list end is checked, so a slot in the last column links right to the
                // first slot of the next row; index 2 links right to 3.
                if (p < 3 && index + 1 < AllUIObjectsInOrder.Count) //Select Right
                {
                    newNavigation.selectOnRight = AllUIObjectsInOrder[index + 1].button;
                }

                if (i > 0) //Select up
                {
                    newNavigation.selectOnUp = AllUIObjectsInOrder[index - 3].button;
                }

                // The bottom row, indices 9 to 11, gets no down link.
                if (index + 3 < AllUIObjectsInOrder.Count) //Select down
                {
                    newNavigation.selectOnDown = AllUIObjectsInOrder[index + 3].button;
                }

                AllUIObjectsInOrder[index].button.navigation = newNavigation;
                index++;
                
                if (index > AllUIObjectsInOrder.Count)
                {
                    break;
                }
            }
        }
    }

    public void ConfirmAssign()
    {
        AssignConfirmPanel.SetActive(false);
        HasLooted = true;

        // A purchase is finalized through the vendor before the rune is placed.
        if (isPurchasing)
        {
            Vendor.ConfirmPurchase();
        }

        if (isReplacingRune)
        {
            if (inBattle)
            {
                // In battle, the handler receives the hero id and the id of the rune being
                // replaced.
                callback(new object[] {currentRuneObject.CharacterId, assignedRune.Id});
            }
            else
            {
                // Outside battle, the session API swaps the old rune for the new one on that hero.
                SessionController.API.ReplaceRune(NewRune, assignedRune, currentRuneObject.CharacterId);
            }
        }
        else
        {
            if (inBattle)
            {
                // 0 in place of a rune id tells the battle handler that the slot was empty.
                callback(new object[] {currentRuneObject.CharacterId, 0});
            }
            else
            {
                SessionController.API.EquipRune(NewRune, currentRuneObject.CharacterId);
            }
        }

        GetComponent<AudioSource>().Play();
        this.UIShake.ShakeScreen();
        
        // Redraws the chosen slot with the new rune at once, so it is visible during the half
        // second before the screen closes.
        currentRuneObject.SetupRuneUIObject(NewRune, currentRuneObject.CharacterId);
        
        StartCoroutine(EquipSequence());
    }

    IEnumerator EquipSequence()
    {
        yield return new WaitForSeconds(0.5f);
        CloseScreen();
    }

    public void CancelAssign()
    {
        AssignConfirmPanel.SetActive(false);
        SoundController.Instance.PlayEffect(SoundController.Instance.PressButtonSound, 1f);
    }

    private void OpenSellConfirmationCallback(InputAction.CallbackContext context)
    {
        OpenSellConfirmation();
    }
    
    /// <summary>
    /// Reached from the sell button or the controller confirmation action; it hides the assign
    /// prompt so only one prompt is open.
    /// </summary>
    public void OpenSellConfirmation()
    {
        SellText.text = LocalizationHandler.Localize("Do you want to salvage") + " " + GetRuneName(NewRune) +
                        " " + string.Format("{0} <color={1}>{2}</color>?", LocalizationHandler.Localize("for"),
                            Colors.GetHexCode(Colors.Yellow), NewRune.SellPrice.Amount);
        SellConfirmPanel.SetActive(true);
        AssignConfirmPanel.SetActive(false);
    }
    
    public void ConfirmSell()
    {
        SellConfirmPanel.SetActive(false);
        AssignConfirmPanel.SetActive(false);
        HasLooted = true;
        SoundController.Instance.PlayEffect(DestroySound, 1f);
        this.UIShake.ShakeScreen();

        // BackToVendor closes the screen, saving the session outside battle, and hands selection
        // back to an open vendor.
        BackToVendor();
        
        // A sell callback takes the place of the gold award and is cleared afterwards, so a later
        // sale awards gold normally.
        if (this.sellCallback != null)
        {
            this.sellCallback?.Invoke();
            this.sellCallback = null;
        }
        else
        {
            SessionController.API.AwardCurrencyNoModifiers(NewRune.SellPrice);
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
        if (gameObject == null)
        {
            return;
        }

        // Battle results go through callback, so the session is saved here only outside battle.
        if (!inBattle)
        {
            SessionController.SaveSession();
        }

        if (anim)
        {
            anim.SetBool("IsOpened", false);
        }
        
        CharacterUI.Instance.AMenuIsOpen = false;

        if (this.SessionController.UsesController)
        {
            // Unbinds the confirmation handler that BindControllerKeys added when the screen
            // opened.
            PersistentInputManager.RemoveFromActionMap(null, RemoveControllerKeys());
        }
        //If it's nested menu and gets closed, current selected resets to null so controller can be reactivated
        if (worldmapNavigation != null && this.SessionController.UsesController)
        {
            worldmapNavigation.currentSelected = null;
        }
    }
    
    public IEnumerator RemoveControllerKeys()
    {
        PersistentInputManager.s_playerInput.actions["Confirmation Button"].performed -= OpenSellConfirmationCallback;
        yield return null;
    }
}
