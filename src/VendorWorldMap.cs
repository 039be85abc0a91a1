/*
 * Runs a vendor shop screen: it picks the vendor portrait and tab text, builds the stock grid,
 * handles purchases and controller bindings, and closes the screen. SetupVendor is the entry
 * point; it may refresh stock, swaps in a fresh portrait instance and plays greeting audio on
 * first opening. It then calls SetupShopContent, which rebuilds the item buttons, wires their grid
 * navigation and shows the screen. Buying goes through TryPurchase and then ConfirmPurchase or
 * CancelPurchase, which share currentShopItem; TryEquipItem skips the window and hands the item
 * straight to a looting screen. On the world map a purchase sets saveOnReturnToMenu, which OnExit
 * reads when a scene loads, while CloseVendorScreen completes the encounter directly.
 */
using Spine.Unity;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UntamedTactics.Overworld.Domain.GameDesign.Camp;
using UntamedTactics.Overworld.Domain.GameDesign.Loot;
using System.Linq;
using System;
using UnityEngine.InputSystem;
using Image = UnityEngine.UI.Image;

public class VendorWorldMap : MonoBehaviour
{
    public SessionController SessionController;
    /// <summary>
    /// When true, closing the shop completes the current encounter and purchases mark it finished
    /// on the next scene load; otherwise neither happens.
    /// </summary>
    public bool IsOnWorldMap;
    public RuneLootingUI RuneLootingUI;
    public GemLootingUI GemLootingUI;
    public ItemLootingUI ItemLootingUI;
    public TomeLootingUI TomeLootingUI;
    public QuestRewardUI QuestRewardUI;
    public CampNavigationController campNavigation;

    [Header("Vendors")]
    public GameObject VendorScreen;
    public TextMeshProUGUI VendorName;
    public TextMeshProUGUI VendorTabName;
    public Image VendorImage;
    public Transform ShopContent;
    public GameObject ShopItemPrefab;
    public GameObject CloseButtonObject;
    /// <summary>
    /// Set by SavePurchased, cleared by CancelPurchase and CloseVendorScreen, and read in OnExit.
    /// </summary>
    bool saveOnReturnToMenu;
    public GameObject PurchaseConfirmationWindow;
    [HideInInspector]
    public ShopItemVisual currentShopItem;
    public TextMeshProUGUI GoldTextVendor;

    [Header("Sound")]
    public AudioClip PurchaseSound;
    public AudioClip VendorMusic;
    public AudioClip[] VendorGreetingSound;
    public AudioClip LeaveVendorSound;
    public AudioClip ClickSound;

    [Header("UI Elements")]
    public GameObject Runesmith;
    public GameObject RunesmithMap;
    public GameObject SecretShop;
    public GameObject Merchant;
    public GameObject Gambler;
    /// <summary>
    /// The portrait instance under VendorImage; it is kept so the next SetupVendor can destroy it
    /// and ConfirmPurchase can animate it.
    /// </summary>
    GameObject vendorObjectTemp;

    public FirstSelectedUIComponent firstSelected;

    public void SetupVendor(VendorDataCard vendor)
    {
        SetupVendor(vendor.DataObject as Vendor);
    }

    public void SetupVendor(Vendor vendor)
    {
        // OnExit removes itself when it runs, so this subscription lasts until the next scene
        // load.
        SceneLoader.onSceneLoading += OnExit;

        CharacterUI.Instance.AMenuIsOpen = true;
        // refresh stock
        if (SessionController.API.ActiveParty.Location == UntamedTactics.Overworld.Domain.GameDesign.PartyLocation.Map)
        {
            // Stock is rerolled only while the party is on the map; otherwise the vendor's current
            // items are shown as they are.
            vendor.RefreshStock(SessionController.API.LootController, 0, 0, 0, 0, 0);
        }
        // visual
        GameObject objectToUse = new GameObject();
        VendorName.text = SessionController.GetDataCard(vendor.Name).LocalizedDisplayName;
        // The vendor's display name picks the portrait prefab and the tab caption. A name matching
        // none of the five leaves objectToUse as the empty GameObject created above, and that
        // object is what gets instantiated as the portrait.
        if (vendor.DisplayName == "Merchant Dorian")
        {
            objectToUse = Merchant;
            VendorTabName.text = LocalizationHandler.Localize("Buy Gems & Potions");
        }
        else if (vendor.DisplayName == "Runesmith Lorraine")
        {
            objectToUse = Runesmith;
            VendorTabName.text = LocalizationHandler.Localize("Buy Runes & Tomes");
        }
        else if (vendor.DisplayName == "Runesmith Salazar")
        {
            objectToUse = RunesmithMap;
            VendorTabName.text = LocalizationHandler.Localize("Buy Runes & Tomes");
        }
        else if (vendor.DisplayName == "Heretical Hans")
        {
            objectToUse = SecretShop;
            VendorTabName.text = LocalizationHandler.Localize("Buy Forbidden Artifacts");
        }
        else if (vendor.DisplayName == "Kork the Gambler")
        {
            objectToUse = Gambler;
            VendorTabName.text = LocalizationHandler.Localize("Gamble For Powerful Loot");
        }

        //remove old ones
        if (vendorObjectTemp)
        {
            Destroy(vendorObjectTemp);
        }
        vendorObjectTemp = Instantiate(objectToUse, VendorImage.GetComponent<RectTransform>());
        vendorObjectTemp.GetComponent<RectTransform>().anchoredPosition = Vector3.zero;
        vendorObjectTemp.GetComponent<RectTransform>().localScale = new Vector3(1.1f, 1.1f, 1);

        SoundController.Instance.PlayMusic(VendorMusic, 1.5f);
        // VendorScreen is still inactive only on first opening, because SetupShopContent below
        // activates it, so rebuilding an open shop skips the greeting and the delayed narration.
        if (!VendorScreen.activeSelf)
        {
            SoundController.Instance.PlayEffect(GetVendorGreetings(vendor.DisplayName), 1);
            StartCoroutine(PlayVendorNarrationDelay(vendor.DisplayName));
        }
        // ui elements
        SetupShopContent(vendor);


        // Controller users get the tab keys for the character screen and the skip key for closing
        // bound here; the action map is switched to UI in every case.
        if (SessionController.UsesController)
        {
            PersistentInputManager.AddToActionMap(null, BindControllerKeys());
        }

        PersistentInputManager.ChangeActionMapToUI();
    }

    public IEnumerator BindControllerKeys()
    {
        // Any earlier binding is dropped first, so rebuilding an open screen binds each key once.
        PersistentInputManager.s_playerInput.actions["Move Tab Right_UI"].performed -= ConnectCharacterScreen;
        PersistentInputManager.s_playerInput.actions["Move Tab Left_UI"].performed -= ConnectCharacterScreen;
        PersistentInputManager.s_playerInput.actions["Skip Button"].performed -= CloseVendorScreenCallback;

        //ConnectCharacterScreen
        PersistentInputManager.s_playerInput.actions["Move Tab Right_UI"].performed += ConnectCharacterScreen;
        PersistentInputManager.s_playerInput.actions["Move Tab Left_UI"].performed += ConnectCharacterScreen;

        //CloseVendorScreenCallback
        PersistentInputManager.s_playerInput.actions["Skip Button"].performed += CloseVendorScreenCallback;

        yield return null;
    }

    /// <summary>
    /// Undoes BindControllerKeys; CloseVendorScreen queues it through RemoveFromActionMap.
    /// </summary>
    public IEnumerator RemoveControllerKeys()
    {
        PersistentInputManager.s_playerInput.actions["Move Tab Right_UI"].performed -= ConnectCharacterScreen;
        PersistentInputManager.s_playerInput.actions["Move Tab Left_UI"].performed -= ConnectCharacterScreen;

        //CloseVendorScreenCallback
        PersistentInputManager.s_playerInput.actions["Skip Button"].performed -= CloseVendorScreenCallback;
        yield return null;
    }

    /// <summary>
    /// Item buttons currently in the grid, in stock order. SetupNavigation indexes into this list,
    /// so purchases must remove their entry here before navigation is rebuilt.
    /// </summary>
    List<ShopItemVisual> shopItems = new List<ShopItemVisual>();
    private void SetupShopContent(Vendor vendor)
    {
        // Old buttons are destroyed before new ones are made, so calling this again for an open
        // shop replaces the grid rather than adding to it.
        foreach (ShopItemVisual item in shopItems)
        {
            Destroy(item.gameObject);
        }
        shopItems.Clear();

        List<string> DefaultItemsInVendor = vendor.Items.ToList();
        Debug.Log($"[Vendor] Vendor has {DefaultItemsInVendor.Count} items to sell.");
        for (int i = 0; i < DefaultItemsInVendor.Count; i++)
        {
            var go = Instantiate(ShopItemPrefab, ShopContent).GetComponent<ShopItemVisual>();
            var default_item = SessionController.GetDefaultLoot(DefaultItemsInVendor[i]);
            go.Vendor = this;
            // Each button keeps a reference back to this screen and receives the vendor plus the
            // default loot looked up from the stock entry's string.
            go.SetupItem(vendor, default_item);
            shopItems.Add(go);
        }
        SetupNavigation();

        CharacterUI.Instance.RefreshGold();
        PurchaseConfirmationWindow.SetActive(false);

        // The first entry starts non-interactable and is re-enabled after 0.1 s. This keeps the
        // press that opened the screen from also activating it. An empty stock list selects the
        // close button instead.
        if (shopItems.Count > 0)
        {
            shopItems[0].button.interactable = false;

            firstSelected.SetCurrenltySellected(shopItems[0].gameObject, false);
        }
        else
        {
            firstSelected.SetCurrenltySellected(CloseButtonObject, false);
        }
        VendorScreen.SetActive(true);

        PersistentInputManager.ChangeActionMapToUI();
        StartCoroutine(ButtonActivationWait());
    }

    IEnumerator ButtonActivationWait()
    {

        yield return new WaitForSeconds(0.1f);

        if (shopItems.Count > 0)
        {
            shopItems[0].button.interactable = true;
        }
        // Applies the selection that SetupShopContent stored, now that the first button is
        // interactable again.
        firstSelected.SellectCurrenltySellected();
    }


    /// <summary>
    /// Lays the buttons out as two rows of ceil(count / 2) with explicit links, so a missing
    /// neighbour gets no link at all. With 5 items, half is 3: row one holds ids 0 to 2 and row two
    /// holds ids 3 and 4. Id 1 links left to 0, right to 2 and down to 4. Id 2 has no right and no
    /// down link because id 5 doesn't exist. Id 3 links up to 0 and right to 4, and id 4 links left
    /// to 3 and up to 1. With no items nothing is linked.
    /// </summary>
    public void SetupNavigation()
    {
        var shopCountHalf = Mathf.CeilToInt(shopItems.Count() / 2f);

        int id = 0;
        for (int j = 0; j < 2; j++)
        {
            for (int i = 0; i < shopCountHalf; i++)
            {
                var navigation = new Navigation();
                navigation.mode = Navigation.Mode.Explicit;

                if (i > 0)
                {
                    navigation.selectOnLeft = shopItems[id - 1].button;
                }
                if (i < shopCountHalf - 1 && (id + 1) < shopItems.Count)
                {
                    navigation.selectOnRight = shopItems[id + 1].button;
                }
                if (j > 0)
                {
                    navigation.selectOnUp = shopItems[id - shopCountHalf].button;
                }
                if (j < shopCountHalf && (id + shopCountHalf) < shopItems.Count)
                {
                    navigation.selectOnDown = shopItems[id + shopCountHalf].button;
                }

                shopItems[id].button.navigation = navigation;

                id++;
                if (id >= shopItems.Count)
                {
                    return;
                }
            }
        }
    }

    public void CloseVendorScreenCallback(InputAction.CallbackContext context)
    {
        CloseVendorScreen();
    }

    public void CloseVendorScreen()
    {
        print("Closing");
        // The save flag is cleared before any guard, so even a call that returns early discards a
        // pending purchase mark.
        saveOnReturnToMenu = false;

        if (gameObject == null || !VendorScreen)
            return;

        if (VendorScreen && !VendorScreen.activeInHierarchy)
        {
            return;
        }
        // Closing is refused while the purchase confirmation window is open, so the skip key
        // cannot close the shop around an unanswered prompt.
        if (PurchaseConfirmationWindow.activeInHierarchy)
        {
            return;
        }

        print("Actually closing");

        if (SessionController.UsesController)
        {
            PersistentInputManager.RemoveFromActionMap(null, RemoveControllerKeys());
        }

        if (SessionController.UsesController)
        {
            PersistentInputManager.SetFirstSelected(null);
        }

        if (SoundController.Instance)
        {
            SoundController.Instance.PlayEffect(LeaveVendorSound);
        }

        if (VendorScreen)
        {
            // The screen is hidden through the animator's Close trigger rather than by
            // deactivating it here.
            VendorScreen.GetComponent<Animator>().SetTrigger("Close");
        }
        if (CharacterUI.Instance != null)
        {
            CharacterUI.Instance.AMenuIsOpen = false;
        }
        if (CharacterUI.Instance != null)
        {
            CharacterUI.Instance.CloseAllLootingScreens();
        }

        if (SoundController.Instance)
        {
            SoundController.Instance.PlayAmbient(3, 2);
        }
        if (IsOnWorldMap)
        {
            // On the world map, leaving the shop is what finishes the encounter: the event fires,
            // then the session marks the encounter complete.
            EventHandler.Instance.Trigger<EventHandler.OnFinishEncounter>();
            SessionController.CompleteCurrentEncounter();
        }
    }

    /// <summary>
    /// Takes effect only on the world map. Because CloseVendorScreen clears the flag, OnExit acts
    /// on it only if a scene starts loading before the screen is closed.
    /// </summary>
    void SavePurchased()
    {
        if (IsOnWorldMap)
        {
            saveOnReturnToMenu = true;
        }
    }

    private void OnExit()
    {
        SceneLoader.onSceneLoading -= OnExit;
        if (saveOnReturnToMenu)
        {
            Debug.Log("Vendor set to completed when returning to menu after buying an item in the shop");
            EventHandler.Instance.Trigger<EventHandler.OnFinishEncounter>();
        }
    }

    /// <summary>
    /// Skips the confirmation window, sends the item straight to the matching looting screen, and
    /// then marks the purchase for saving.
    /// </summary>
    public void TryEquipItem(ShopItemVisual item)
    {
        currentShopItem = item;
        LootItem();
        SavePurchased();
    }

    public void TryPurchase(ShopItemVisual item)
    {
        currentShopItem = item;
        PurchaseConfirmationWindow.SetActive(true);
    }

    /// <summary>
    /// Removing the item from shopItems before destroying it keeps SetupNavigation below from
    /// linking a destroyed button, and selection falls back to the close button. The unpurchaseable
    /// icon is then recomputed for every remaining item against the new gold total. For example,
    /// with 40 gold left, an item priced 50 shows the icon and one priced 40 does not.
    /// </summary>
    public void ConfirmPurchase()
    {
        PurchaseConfirmationWindow.SetActive(false);
        if (SessionController.API.BuyItem(currentShopItem.CurrentVendor, currentShopItem.CurrentItem))
        {
            CharacterUI.Instance.RefreshGold();
            shopItems.Remove(currentShopItem);
            firstSelected.SetCurrenltySellected(CloseButtonObject, false);
            SoundController.Instance?.PlayEffect(PurchaseSound);

            int gold = SessionController.API.GetGold();
            shopItems.ForEach(x => { if (x != null) x.UnpurchaseableIcon.SetActive(x.CurrentItem.BuyPrice.Amount > gold); });

            Debug.Log("Bought " + currentShopItem.NameText.text);
            Destroy(currentShopItem.gameObject);

            if (vendorObjectTemp != null)
            {
                // The portrait plays Attack once on track 0, and Idle is queued to loop after it.
                SkeletonGraphic graph = vendorObjectTemp.GetComponentInChildren<SkeletonGraphic>();
                graph.AnimationState.SetAnimation(0, "Attack", false);
                graph.AnimationState.AddAnimation(0, "Idle", true, 0);
            }
        }
        SavePurchased();
        SetupNavigation();
    }

    void LootItem()
    {
        // Types are tested in order and the first match wins; a null item, or an item of none of
        // these types, does nothing.
        LootItem item = currentShopItem.CurrentItem;
        if (item == null)
            return;
        Item eq_item = item as Item;
        if (eq_item != null)
        {
            ItemLootingUI.gameObject.SetActive(true);
            ItemLootingUI.Initialize(eq_item, this);
            return;
        }
        Rune rune = item as Rune;
        if (rune != null)
        {
            RuneLootingUI.gameObject.SetActive(true);
            RuneLootingUI.Initialize(rune, this);
            return;
        }
        Gem gem = item as Gem;
        if (gem != null)
        {
            GemLootingUI.gameObject.SetActive(true);
            GemLootingUI.Initialize(gem, this);
            return;
        }
        Tome tome = item as Tome;
        if (tome != null)
        {
            TomeLootingUI.gameObject.SetActive(true);
            TomeLootingUI.Initialize(tome, this);
            return;
        }
        Artefact artefact = item as Artefact;
        if (artefact != null)
        {
            // Artefacts go to the quest reward screen, which is not activated here the way the
            // other looting screens are.
            QuestRewardUI.LootItem(artefact, this);
            return;
        }
    }

    // Buttons
    public void CancelPurchase()
    {
        if (SoundController.Instance)
        {
            SoundController.Instance.PlayEffect(ClickSound);
        }

        // Clearing currentShopItem and the save flag means a cancelled choice leaves nothing
        // pending for ConfirmPurchase or OnExit.
        PurchaseConfirmationWindow.SetActive(false);
        currentShopItem = null;
        saveOnReturnToMenu = false;
    }

    /// <summary>
    /// Starts the arrival narration one second after opening, and only for the two vendors listed;
    /// other vendors get none.
    /// </summary>
    IEnumerator PlayVendorNarrationDelay(string vendorName)
    {
        yield return new WaitForSeconds(1);
        switch (vendorName)
        {
            case ("Merchant Dorian"):
                StartCoroutine(SoundController.Instance.NarrationController.PlayNarration(VoiceOverCategory.MerchantArrive));
                break;
            case ("Runesmith Lorraine"):
                StartCoroutine(SoundController.Instance.NarrationController.PlayNarration(VoiceOverCategory.RunesmithArrive));
                break;
        }
    }

    /// <summary>
    ///  Get the vendor greeting sound
    /// </summary>
    /// <param name="vendorName">The name of said vendor</param>
    /// <returns>The clip as audioclip</returns>
    private AudioClip GetVendorGreetings(string vendorName)
    {
        // Index 0 serves the first vendor and every unlisted vendor, and index 1 serves the
        // second, so VendorGreetingSound needs at least two clips; the two listed vendors also
        // start their narration here.
        switch (vendorName)
        {
            case "Merchant Dorian":
                StartCoroutine(SoundController.Instance.NarrationController.PlayNarration(VoiceOverCategory.MerchantArrive));
                return VendorGreetingSound[0];
            case "Runesmith Lorraine":
                StartCoroutine(SoundController.Instance.NarrationController.PlayNarration(VoiceOverCategory.RunesmithArrive));
                return VendorGreetingSound[1];
            default:
                return VendorGreetingSound[0];
        }
    }

    /// <summary>
    /// Hides the shop and opens the character screen. For controllers, the tab keys are unbound and
    /// Cancel is bound to CloseCharacterScreenCallback, which reverses both swaps and shows the
    /// shop again.
    /// </summary>
    public void ConnectCharacterScreen(InputAction.CallbackContext context)
    {
        VendorScreen.SetActive(false);
        FindObjectOfType<CharacterScreen>().OpenCharacterScreen();

        if (SessionController.UsesController)
        {
            PersistentInputManager.AddToActionMap(null, AddControllerCancelKey());
            PersistentInputManager.RemoveFromActionMap(null, RemoveControllerTABKeys());
        }
    }

    public void CloseCharacterScreenCallback(InputAction.CallbackContext context)
    {
        VendorScreen.SetActive(true);

        if (SessionController.UsesController)
        {
            PersistentInputManager.RemoveFromActionMap(null, RemoveControllerCancelKey());
            PersistentInputManager.AddToActionMap(null, AddControllerTABKeys());
        }
    }


    public IEnumerator AddControllerTABKeys()
    {
        PersistentInputManager.s_playerInput.actions["Move Tab Right_UI"].performed += ConnectCharacterScreen;
        PersistentInputManager.s_playerInput.actions["Move Tab Left_UI"].performed += ConnectCharacterScreen;
        yield return null;
    }

    public IEnumerator AddControllerCancelKey()
    {
        PersistentInputManager.s_playerInput.actions["Cancel"].performed += CloseCharacterScreenCallback;
        yield return null;
    }

    public IEnumerator RemoveControllerTABKeys()
    {
        PersistentInputManager.s_playerInput.actions["Move Tab Right_UI"].performed -= ConnectCharacterScreen;
        PersistentInputManager.s_playerInput.actions["Move Tab Left_UI"].performed -= ConnectCharacterScreen;
        yield return null;
    }

    public IEnumerator RemoveControllerCancelKey()
    {
        PersistentInputManager.s_playerInput.actions["Cancel"].performed -= CloseCharacterScreenCallback;
        yield return null;
    }
}
