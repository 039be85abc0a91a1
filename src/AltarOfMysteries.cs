/*
 * Runs a crafting screen where artefacts are spent on unlocked rune and gem recipes. Open
 * refreshes the artefact and recipe-count texts, rebuilds one button per unlocked recipe, returns
 * to the view with the two menu openers and hooks controller and settings events; Close hides the
 * screen and unhooks the controller events. CraftRune or CraftGem stores the chosen item in
 * currentCraftable and shows a confirmation prompt when it is affordable. ConfirmCraft then spends
 * the cost from GetRarityCost, passes the item to the character loot UI and rebuilds the buttons.
 * The Back input steps back one level, from submenu to prompt to camp.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class AltarOfMysteries : MonoBehaviour
{
	public SessionController SessionController;
    public CampNavigationController campNavigationController;

    public int ArtefactsRequiredForCraftingNormal = 2;
    public int ArtefactsRequiredForCraftingRare = 3;
    public int ArtefactsRequiredForCraftingEpic = 4;
    public int RuneArtefactCostModifier = 1;

	/// <summary>
	/// Read live from the API on every access, so the text refresh after SpendArtefacts in
	/// ConfirmCraft shows the reduced count.
	/// </summary>
	public int currentArtefacts
    {
		get
        {
			return SessionController.API.GetArtefacts();
		}
	}
	[Space]
	public GameObject VisualObject;
	public Image LootImage;
	public Sprite ArtefactIcon;
	public TextMeshProUGUI ArtefactText;
	public TextMeshProUGUI RecipesText;
	public TextMeshProUGUI LootDescription;
	public TextMeshProUGUI ClickText;
	public GameObject ClickTextObject;
	public GameObject CraftButtonPrefab;


    public Transform RuneButtonTransform;
    public Transform GemButtonTransform;


    /// <summary>
    /// The public lists hold the instantiated buttons and the private lists hold the recipes
    /// deduplicated by DisplayName; SpawnCraftingButtons clears all four before rebuilding them.
    /// </summary>
    public List<CraftLootButton> spawnedGemButtonObjects = new List<CraftLootButton>();
    public List<CraftLootButton> spawnedRuneButtonObjects = new List<CraftLootButton>();
    private List<UntamedTactics.Overworld.Domain.GameDesign.Loot.Gem> spawnedGemButtons = new List<UntamedTactics.Overworld.Domain.GameDesign.Loot.Gem>();
    private List<UntamedTactics.Overworld.Domain.GameDesign.Loot.Rune> spawnedRuneButtons = new List<UntamedTactics.Overworld.Domain.GameDesign.Loot.Rune>();



	public GameObject CraftingConfirmationObject;
	public TextMeshProUGUI CraftingConfirmationText;

	public GameObject RuneMenu;
	public Button OpenRuneMenuButton;

	public GameObject GemMenu;
	public Button OpenGemMenuButton;
	public Button BackButtonObject;


	/// <summary>
	/// Set by CraftRune or CraftGem and read by ConfirmCraft; Open resets it to null so a prompt
	/// from an earlier visit cannot be confirmed.
	/// </summary>
	private UntamedTactics.Overworld.Domain.GameDesign.Loot.LootItem currentCraftable;
	private bool isCrafting = false;

	public AudioClip OpenCraftMenu;
	public AudioClip CraftCompleteSound;
	public AudioClip OpenArcaneForge;


    /// <summary>
    /// Also called from Open, so each visit starts with both submenus hidden and only their opener
    /// buttons shown.
    /// </summary>
    public void BackButton()
    {
        RuneMenu.SetActive(false);
        OpenRuneMenuButton.gameObject.SetActive(true) ;

        GemMenu.SetActive(false);
        OpenGemMenuButton.gameObject.SetActive(true);

        BackButtonObject.gameObject.SetActive(false);
		GemMenuOpen = false;
		RuneMenuOpen = false;

        if (SessionController.UsesController)
		{
			PersistentInputManager.SetFirstSelected(null);
		}
	}
	

	private void OpenCraftingMenu()
	{
		RuneMenu.SetActive(false);
		GemMenu.SetActive(false);

		OpenRuneMenuButton.gameObject.SetActive(false);
		OpenGemMenuButton.gameObject.SetActive(false);

        BackButtonObject.gameObject.SetActive(true);

		SoundController.Instance.PlayEffect(OpenCraftMenu, 1f);
    }

	/// <summary>
	/// ControllerConnected reads the two submenu flags to choose what to focus; SettingsMenuOpen is
	/// set through MenuSettings.onMenuActive and makes Back do nothing.
	/// </summary>
	private bool RuneMenuOpen = false;
	private bool GemMenuOpen = false;
	private bool SettingsMenuOpen = false;
	public void OpenRuneMenu()
	{
		RuneMenuOpen = true;
		OpenCraftingMenu();
		RuneMenu.SetActive(true);
        if (SessionController.UsesController && PersistentInputManager.IsControllerActive && spawnedRuneButtonObjects.Count > 0)
		{
            // Skipped when no rune recipe is unlocked, as there is then no first button to select.
            spawnedRuneButtonObjects[0].Button.Select();
            RuneMenu.GetComponentInChildren<FirstSelectedUIComponent>().SetCurrenltySellected(spawnedRuneButtonObjects[0].gameObject, false);
        }
        if (SessionController.UsesController)
		{
            var backNavigation = BackButtonObject.navigation;
            // Pressing right from the back button moves to the first rune button, or goes nowhere
            // when no rune recipe is unlocked.
            backNavigation.selectOnRight = spawnedRuneButtonObjects.Count > 0 ? spawnedRuneButtonObjects[0].Button : null;
            BackButtonObject.navigation = backNavigation;
        }
    }

	public void OpenGemMenu()
	{
		GemMenuOpen = true;
		OpenCraftingMenu();
		GemMenu.SetActive(true);
        if (SessionController.UsesController && PersistentInputManager.IsControllerActive && spawnedGemButtonObjects.Count > 0)
		{
            spawnedGemButtonObjects[0].Button.Select();
            GemMenu.GetComponentInChildren<FirstSelectedUIComponent>().SetCurrenltySellected(spawnedGemButtonObjects[0].gameObject, false);
        }
        if (SessionController.UsesController)
		{
            var backNavigation = BackButtonObject.navigation;
            backNavigation.selectOnRight = spawnedGemButtonObjects.Count > 0 ? spawnedGemButtonObjects[0].Button : null;
            BackButtonObject.navigation = backNavigation;
        }
    }

	
	public void Open()
	{
		SoundController.Instance.PlayEffect(OpenArcaneForge, 1f);
		isCrafting = false;
		currentCraftable = null;
		CraftingConfirmationObject.SetActive(false);
		ArtefactText.text = string.Format(
			"{0}: {1}",
			LocalizationHandler.Localize("Artefacts Remaining"),
			currentArtefacts
		);
		// The discovered counts test each unlocked recipe's type and do not drop repeated names,
		// unlike the buttons; for example three unlocked runes out of ten gives "3 / 10".
		var runeCount = SessionController.ContentPool.RunePool.Count;
		var unlockedRuneCount = SessionController.ContentPool.UnlockedCraftingRecipes.Where(r => r is UntamedTactics.Overworld.Domain.GameDesign.Loot.Rune).ToList().Count;
		var gemCount = SessionController.ContentPool.GemPool.Count;
		var unlockedGemCount = SessionController.ContentPool.UnlockedCraftingRecipes.Where(r => r is UntamedTactics.Overworld.Domain.GameDesign.Loot.Gem).ToList().Count;

		RecipesText.text = string.Format(
			"{0}: {1} / {2}\n{3}: {4} / {5}",
			LocalizationHandler.Localize("Rune Recipes Discovered"),
			unlockedRuneCount,
			runeCount,
			LocalizationHandler.Localize("Gem Recipes Discovered"),
			unlockedGemCount,
			gemCount
		);

		// Buttons are rebuilt before BackButton runs, so the menu openers refer to an up-to-date
		// button set.
		SpawnCraftingButtons();

		VisualObject.SetActive(true);

        BackButton();
		PersistentInputManager.ChangeActionMapToUI();
    
		if (SessionController.UsesController)
		{
			PersistentInputManager.onControllerChange += ControllerConnected;
		}

        MenuSettings.onMenuActive += MenuOpened;
        if (SessionController.UsesController && PersistentInputManager.controlerSupportActivated)
        {
            // The manager receives the BindControllerKeys coroutine, which attaches Back to the
            // "Back" action; Close removes it through RemoveControllerKeys.
            PersistentInputManager.AddToActionMap(null, BindControllerKeys());
        }
    }

    private void MenuOpened(bool menuOpen)
    {
        SettingsMenuOpen = menuOpen;
    }
    public IEnumerator BindControllerKeys()
    {
        PersistentInputManager.s_playerInput.actions["Back"].performed += Back;
        yield return null;
    }

    public void Close()
	{
		VisualObject.SetActive(false);
		if (SessionController.UsesController)
		{
			PersistentInputManager.onControllerChange -= ControllerConnected;
		}
        if (SessionController.UsesController)
        {
            PersistentInputManager.RemoveFromActionMap(null, RemoveControllerKeys());
        }
    }

    public IEnumerator RemoveControllerKeys()
    {
        PersistentInputManager.s_playerInput.actions["Back"].performed -= Back;
        yield return null;
    }

    /// <summary>
    /// On connect, focus goes nowhere while the prompt shows, otherwise to the first button of the
    /// open submenu, otherwise to the gem menu opener; a disconnect changes nothing.
    /// </summary>
    void ControllerConnected(bool controllerConnected)
	{
		if (controllerConnected)
		{
			if (CraftingConfirmationObject.activeInHierarchy)
			{
				return;
			}
			if (GemMenuOpen)
			{
				if (spawnedGemButtonObjects.Count > 0)
				{
					spawnedGemButtonObjects[0].Button.Select();
				}
				return;
			}
			else if (RuneMenuOpen)
			{
				if (spawnedRuneButtonObjects.Count > 0)
				{
					spawnedRuneButtonObjects[0].Button.Select();
				}
				return;
			}
			else if (!GemMenuOpen && !RuneMenuOpen)
			{
				OpenGemMenuButton.Select();
			}
			
		}
	}

	public void SpawnCraftingButtons()
	{
		// Old buttons are destroyed first, otherwise every Open or finished craft would stack
		// another copy of each button.
		spawnedRuneButtonObjects.ForEach(x => Destroy(x.gameObject));
		spawnedGemButtonObjects.ForEach(x => Destroy(x.gameObject));

		spawnedRuneButtonObjects.Clear();
		spawnedGemButtonObjects.Clear();
		spawnedRuneButtons.Clear();
		spawnedGemButtons.Clear();

		// OrderBy is stable, so with the name check below the lowest-rarity recipe of each name is
		// kept; for example a Normal and a Rare recipe both named X give one button for the Normal
		// one.
		var sortedRecipes = SessionController.ContentPool.UnlockedCraftingRecipes
			.OrderBy(x => x.Rarity)
			.ToList();

		for (int i = 0; i < sortedRecipes.Count; ++i)
		{
			// Recipes that are neither runes nor gems get no button.
			if (sortedRecipes[i] is UntamedTactics.Overworld.Domain.GameDesign.Loot.Rune)
			{
				if (!spawnedRuneButtons.Exists(r => r.DisplayName == sortedRecipes[i].DisplayName))
				{
					spawnedRuneButtons.Add(sortedRecipes[i] as UntamedTactics.Overworld.Domain.GameDesign.Loot.Rune);
				}

			}
			else if (sortedRecipes[i] is UntamedTactics.Overworld.Domain.GameDesign.Loot.Gem)
			{
				if (!spawnedGemButtons.Exists(r => r.DisplayName == sortedRecipes[i].DisplayName))
				{
					spawnedGemButtons.Add(sortedRecipes[i] as UntamedTactics.Overworld.Domain.GameDesign.Loot.Gem);
				}
			}
		}

		SetupButtons();
	}


    private void SetupButtons()
    {
        // Each list is ordered by Category; since OrderBy is stable, the rarity order from
        // SpawnCraftingButtons is kept within a category.
        spawnedGemButtons.OrderBy(g => g.Category).ToList().ForEach(g =>
        {
            var gemButton = Instantiate(CraftButtonPrefab, GemButtonTransform).GetComponent<CraftLootButton>();
            spawnedGemButtonObjects.Add(gemButton);
            // Each button gets a reference back to this altar.
            gemButton.AltarOfMysteries = this;
            gemButton.SetupButton(g);
		});

		spawnedRuneButtons.OrderBy(g => g.Category).ToList().ForEach(r =>
		{
			var runeButton = Instantiate(CraftButtonPrefab, RuneButtonTransform).GetComponent<CraftLootButton>();
			spawnedRuneButtonObjects.Add(runeButton);
			runeButton.AltarOfMysteries = this;
			runeButton.SetupButton(r);
		});

        SetupButtonNavigation(spawnedGemButtonObjects);
        SetupButtonNavigation(spawnedRuneButtonObjects);
	}

    /// <summary>
    /// Links the buttons into an explicit vertical chain with left leading to the back button; with
    /// three buttons, 0 goes down to 1, 1 goes up to 0 and down to 2, and 2 goes up to 1.
    /// </summary>
    private void SetupButtonNavigation(List<CraftLootButton> buttonList)
    {
		if (buttonList.Count == 0)
		{
			return;
		}
        for (int i = 0; i < buttonList.Count; i++)
        {
            Navigation nav = new Navigation
            {
                mode = Navigation.Mode.Explicit
            };

            if (i > 0)
            {
                nav.selectOnUp = buttonList[i - 1].Button;
            }
            if (i + 1 < buttonList.Count)
            {
                nav.selectOnDown = buttonList[i + 1].Button;
            }
            nav.selectOnLeft = BackButtonObject;

            buttonList[i].Button.navigation = nav;
        }
    }


	/// <summary>
	/// Only opens the confirmation prompt and spends nothing; when the rune is unaffordable the
	/// call has no visible effect.
	/// </summary>
	public void CraftRune(UntamedTactics.Overworld.Domain.GameDesign.Loot.Rune rune)
	{
        Debug.Log("CraftRune");
		if (isCrafting || rune == null)
		{
			return;
		}
		int cost = GetRarityCost(rune);
		if (currentArtefacts >= cost)
		{
			currentCraftable = rune;
			CraftingConfirmationText.text = String.Format("{0} {1} {2} {3} {4}?",
				LocalizationHandler.Localize("Do you wish to craft"),
				currentCraftable.DisplayName,
				LocalizationHandler.Localize("for"),
				cost,
				LocalizationHandler.Localize("Artefacts"));
			CraftingConfirmationObject.SetActive(true);
		}
	}


	/// <summary>
	/// Same flow as CraftRune, using the gem cost, which has no rune modifier.
	/// </summary>
	public void CraftGem(UntamedTactics.Overworld.Domain.GameDesign.Loot.Gem gem)
	{
		if (isCrafting || gem == null)
		{
			return;
		}
		int cost = GetRarityCost(gem);
		if (currentArtefacts >= cost)
		{
			currentCraftable = gem;
			CraftingConfirmationText.text = String.Format("{0} {1} {2} {3} {4}?",
				LocalizationHandler.Localize("Do you wish to craft"), 
				currentCraftable.DisplayName,
				LocalizationHandler.Localize("for"), 
				cost, 
				LocalizationHandler.Localize("Artefacts"));
			CraftingConfirmationObject.SetActive(true);
		}
	}

	public void ConfirmCraft()
	{
		if (isCrafting || currentCraftable == null)
		{
			return;
		}
		isCrafting = true;
		// The cost is recomputed from currentCraftable and spent before the loot UI receives the
		// item.
		int cost = GetRarityCost(currentCraftable);
		SessionController.API.SpendArtefacts(cost);

		if (currentCraftable is UntamedTactics.Overworld.Domain.GameDesign.Loot.Gem)
		{
			CharacterUI.Instance.GemLootingUI.Initialize(currentCraftable as UntamedTactics.Overworld.Domain.GameDesign.Loot.Gem);
		}
		else if (currentCraftable is UntamedTactics.Overworld.Domain.GameDesign.Loot.Rune)
		{
			CharacterUI.Instance.RuneLootingUI.Initialize(currentCraftable as UntamedTactics.Overworld.Domain.GameDesign.Loot.Rune);
		}

		isCrafting = false;
		CraftingConfirmationObject.SetActive(false);
		SoundController.Instance.PlayEffect(CraftCompleteSound, 1f);
		SoundController.Instance.PlayVoiceOver(VoiceOverCategory.ArcaneForgeVO, 0f);
		ArtefactText.text = string.Format(
			"{0}: {1}",
			LocalizationHandler.Localize("Artefacts Remaining"),
			currentArtefacts
		);
		// The buttons are rebuilt so they match the unlocked recipes after the craft.
		SpawnCraftingButtons();
	}

	/// <summary>
	/// Hides the prompt but keeps currentCraftable; with a controller, focus returns to the first
	/// button of whichever submenu is active.
	/// </summary>
	public void CancelCraft()
	{
		isCrafting = false;
		CraftingConfirmationObject.SetActive(false);

		if (PersistentInputManager.IsControllerActive)
		{
			if (RuneMenu.activeInHierarchy)
			{
                spawnedRuneButtonObjects[0].Button.Select();
            }
			if (GemMenu.activeInHierarchy)
			{
                spawnedGemButtonObjects[0].Button.Select();
			}
        }
	}




	/// <summary>
	/// With the default values, Normal costs 2, Rare 3, and both Epic and Legendary 4, and runes
	/// add RuneArtefactCostModifier, so a Rare rune costs 3 + 1 = 4; a rarity not listed has a base
	/// cost of 0.
	/// </summary>
	public int GetRarityCost(UntamedTactics.Overworld.Domain.GameDesign.Loot.LootItem loot)
	{
		int cost = 0;
		switch (loot.Rarity)
		{
			case UntamedTactics.Overworld.Domain.GameDesign.Loot.Rarity.Normal:
				cost = ArtefactsRequiredForCraftingNormal;
				break;
			case UntamedTactics.Overworld.Domain.GameDesign.Loot.Rarity.Rare:
				cost += ArtefactsRequiredForCraftingRare;
				break;
			case UntamedTactics.Overworld.Domain.GameDesign.Loot.Rarity.Epic:
				cost += ArtefactsRequiredForCraftingEpic;
				break;
			case UntamedTactics.Overworld.Domain.GameDesign.Loot.Rarity.Legendary:
                cost += ArtefactsRequiredForCraftingEpic;
                break;
		}
		if (loot is UntamedTactics.Overworld.Domain.GameDesign.Loot.Rune)
		{
			cost += RuneArtefactCostModifier;
		}
		return cost;
	}


    /// <summary>
    /// The checks run in a fixed order: a visible back button means a submenu is open, so it is
    /// closed; otherwise a visible prompt is cancelled; otherwise the player returns to camp and
    /// the altar closes, which also unbinds this handler.
    /// </summary>
    private void Back(InputAction.CallbackContext context)
    {
        if (!SettingsMenuOpen)
        {
            if (BackButtonObject.gameObject.activeInHierarchy)
            {
                BackButton();
            }
            else if (CraftingConfirmationObject.gameObject.activeInHierarchy)
            {
                CancelCraft();
            }
            else
            {
                campNavigationController.BackToCamp(context);
                Close();
            }
        }
    }
}
