/*
 * Drives a three-slot party selection screen. Hero portraits are built from the content pool and
 * locked or unlocked by campaign progress, and picking one fills the current party slot and moves
 * to the next. Showing a hero through LoadCharacterSelection fills the stats, kit dropdown,
 * abilities, rune, reaction and parley cards, and records the shown kit in SelectedHeroKits at
 * that hero's party index. Once three slots hold heroes, the picker is hidden and Ready and Reset
 * appear; StartNightmareRun then applies the kits, stores the party, sets tutorial flags and loads
 * the next scene. Controller handlers are swapped in and out through PersistentInputManager as the
 * screen moves between picking, parley and completed states, and ExitScene removes them all when a
 * scene load begins.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Nest.Core;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CharacterSelection : MonoBehaviour
{
    public SessionController SessionController;
    public RunSelection RunSelection;

    public GameDesignDataCard GameDesign;

    public TextMeshProUGUI CharacterName;
    public TextMeshProUGUI CharacterSubtitle;
    public TextMeshProUGUI PartyTitleText;
    public Image PortraitTop;

    public TextMeshProUGUI HealthText;
    public TextMeshProUGUI AttackText;
    public TextMeshProUGUI DefenseText;
    public TextMeshProUGUI SpeedText;
    public TextMeshProUGUI MoveText;
    public TextMeshProUGUI CriticalHitText;
    public TextMeshProUGUI CriticalDamageText;
    public TextMeshProUGUI DodgeText;

    public TextMeshProUGUI Description;

    public AbilityObjectUI[] Abilities;
    public AbilityObjectUI Reaction;
    public RuneObjectUI Rune;

    public Tooltip Tooltip;

    /// <summary>
    /// Names of locked heroes that campaign progress makes selectable. UnlockHeroes rebuilds it on
    /// each Initialize, and SetupSelectionPortraits merges it with the pool's unlocked heroes.
    /// </summary>
    private List<string> UnlockableHeroes = new List<string>();

    /// <summary>
    /// Party slot the next picked hero goes into, from 0 to 2. SelectCharacter advances it but
    /// stops at 2, so later picks replace the hero in the last slot.
    /// </summary>
    public int currentPartySlot = 0;

    /// <summary>
    /// Kit per party slot, indexed like PartyMemberSlots. A slot stays null until its hero has been
    /// shown with LoadCharacterSelection; StartNightmareRun then leaves that hero's kit as it is.
    /// </summary>
    public HeroKitDataCard[] SelectedHeroKits = new HeroKitDataCard[3];

    public List<PartyMemberSlot> PartyMemberSlots;
    public SelectionPortrait[] SelectionPortraits;

    public Image Background;

    public GameObject CharacterDetails;
    public GameObject SelectableCharacters;

    public Button ReadyButton;
    public Button ResetButton;

    public AudioClip SelectSound;
    public AudioClip Music;

    public AudioClip StartNightmareSound;

    /// <summary>
    /// LoadCharacterSelection returns early for the same hero with no kit, so Initialize sets this
    /// to null to force a full reload.
    /// </summary>
    private HeroDataCard heroCurrent = null;
    private HeroKitDataCard heroKitCurrent = null;

    public TMP_Dropdown Dropdown;

    public GameObject UnlockTextObject;

    public GameObject CTAButtons;

    [Header("Parley")]
    public Button parleyButton;
    public GameObject ParleyPanel;

    public ParleyCardObject[] ParleyCardObjects;

    [Header("Controller Navigation Objects")]
    public FirstSelectedUIComponent firstSelected;

    /// <summary>
    /// Index into the filtered list of unlocked portraits, not into SelectionPortraits. Controller
    /// left and right move it and wrap it at both ends.
    /// </summary>
    private int currentSellectedCharaterIndex = 0;

    void OnEnable()
    {
        Initialize();
    }

    public void Initialize()
    {
        // The order below matters. SetupSelectionPortraits must assign heroes and lock flags
        // before LoadCharacterSelection reads SelectionPortraits[0].Hero, and before
        // SellectFirstCharacter filters portraits by IsLocked.
        SelectedHeroKits = new HeroKitDataCard[3];
        currentPartySlot = 0;
        heroCurrent = null;
        heroKitCurrent = null;

        ClearPartySlots();
        ResetCharacterSelection();
        UnlockHeroes();
        SetupSelectionPortraits();

        SelectableCharacters.SetActive(true);
        ReadyButton.gameObject.SetActive(false);
        ResetButton.gameObject.SetActive(false);
        ParleyPanel.SetActive(false);

        PartyTitleText.text = $"{LocalizationHandler.Localize("Choose your Heroes")}";

        PartyMemberSlots[currentPartySlot].SelectPortrait();

        if (CTAButtons) CTAButtons.SetActive(false);

        LoadCharacterSelection(SelectionPortraits[0].Hero);

        SoundController.Instance.PlayMusic(Music, 1.5f);

        // AddToActionMap gets the BindControllerKeys iterator. Those handlers come off again in
        // ExitScene, in AllSlotsFilled, or when the parley panel opens.
        PersistentInputManager.AddToActionMap(null, BindControllerKeys());

        // These two subscriptions are undone in ExitScene.
        PersistentInputManager.onControllerChange += SellectFirstCharacter;
        SceneLoader.onSceneLoading += ExitScene;

        SellectFirstCharacter(PersistentInputManager.IsControllerActive);
        firstSelected.SellectCurrenltySellected();
    }

    private void ExitScene()
    {
        // ExitScene unsubscribes itself first, so it runs once per load. It then removes all three
        // handler sets, whichever state the screen was in.
        SceneLoader.onSceneLoading -= ExitScene;
        PersistentInputManager.onControllerChange -= SellectFirstCharacter;

        PersistentInputManager.RemoveFromActionMap(null, RemoveSellectionCompletedControllerKeys());
        PersistentInputManager.RemoveFromActionMap(null, RemoveControllerKeys());
        PersistentInputManager.RemoveFromActionMap(null, RemoveParleyControllerKeys());
    }

    public void ResetButtonClick()
    {
        // The completed-state Start and Reset handlers are removed before Initialize binds the
        // picking handlers, so the two sets are not active together.
        PersistentInputManager.RemoveFromActionMap(null, RemoveSellectionCompletedControllerKeys());

        Initialize();
    }

    public void SetClass(string charClass)
    {
        // The kit is matched by DisplayName. An unknown name leaves the screen unchanged.
        var heroKit = heroCurrent.HeroKits.Where(x => x.DisplayName == charClass).FirstOrDefault();

        if (heroKit != null)
            LoadCharacterSelection(heroCurrent, heroKit);
    }

    private void UnlockHeroes()
    {
        // At most two locked heroes become selectable by progress. The first locked hero needs at
        // least one unlocked chapter. The second needs more than two unlocked chapters and at
        // least three chapters in the campaign. Example: 3 of 5 chapters unlocked with 4 locked
        // heroes gives LockedHeroes[0] and [1]; 1 unlocked chapter gives only [0].
        int numOfCampaignChapters = SessionController.Account.Campaign.Chapters.Count;

        UnlockableHeroes.Clear();

        if (numOfCampaignChapters > 0 && SessionController.Account.Progression.CampaignChaptersUnlocked > 0 && SessionController.ContentPool.LockedHeroes.Count() > 0)
        {
            UnlockableHeroes.Add(SessionController.ContentPool.LockedHeroes[0]);
        }

        if (numOfCampaignChapters > 2 && SessionController.Account.Progression.CampaignChaptersUnlocked > 2 && SessionController.ContentPool.LockedHeroes.Count() > 1)
        {
            UnlockableHeroes.Add(SessionController.ContentPool.LockedHeroes[1]);
        }
    }

    public void SetupSelectionPortraits()
    {
        // Cards are ordered unlocked heroes first, then locked ones, with duplicates dropped by
        // Union. Portrait i gets card i, so there must be at least as many cards as portraits.
        var heroDataCards = SessionController.ContentPool.UnlockedHeroes.Union(SessionController.ContentPool.LockedHeroes).Select(h => SessionController.GetDataCard(h) as HeroDataCard).ToList();

        var unlockedHeroes = new List<string>();

        // Selectable names are the pool's unlocked heroes plus those from UnlockHeroes, so
        // UnlockHeroes must run first.
        unlockedHeroes = SessionController.ContentPool.UnlockedHeroes.Union(UnlockableHeroes).ToList();

        // In campaign mode the list is replaced, not merged: only the active chapter's first
        // quest's required characters can be picked.
        if (SessionController.isCampaign)
        {
            unlockedHeroes = SessionController.API.Campaign.ActiveChapter.Quests[0].RequiredCharacters;
        }

        for (var i = 0; i < SelectionPortraits.Length; i++)
        {
            SelectionPortraits[i].HighlightedBackground.SetActive(false);
            SelectionPortraits[i].SelectedBackground.SetActive(false);
            SelectionPortraits[i].Hero = heroDataCards[i];

            // Each portrait's lock is recomputed, so no lock state carries over from a previous
            // Initialize.
            SelectionPortraits[i].IsLocked = false;

            if (!unlockedHeroes.Contains(heroDataCards[i].Name))
            {
                SelectionPortraits[i].IsLocked = true;
            }

            SelectionPortraits[i].SetupPortrait();
        }

        UnlockTextObject.SetActive(false);
    }

    public void ClearPartySlots()
    {
        foreach (PartyMemberSlot slot in PartyMemberSlots)
        {
            slot.ClearSlot();
        }
    }

    public void SetCurrentPartySlot(int slot)
    {
        // The old slot's highlight is cleared before the index moves, so only one slot shows as
        // selected.
        PartyMemberSlots[currentPartySlot].DeselectPortrait();
        currentPartySlot = slot;
        PartyMemberSlots[currentPartySlot].SelectPortrait();

        SoundController.Instance.PlayEffect(SelectSound);
    }

    public void SelectCharacter(HeroDataCard hero, SelectionPortrait portraitSelect)
    {
        var repeatingChaeacter = false;

        // A hero whose DisplayName is already in any slot is flagged as repeating and passed to
        // SetupSlot. The pick is not refused here.
        if (PartyMemberSlots.Exists(p => p.Hero != null && p.Hero.DisplayName == hero.DisplayName))
        {
            repeatingChaeacter = true;
        }

        // If the current slot already holds a different hero, the clicked portrait is deselected.
        if (PartyMemberSlots[currentPartySlot].Hero != null && PartyMemberSlots[currentPartySlot].Hero != hero)
        {
            portraitSelect.DeselectPortrait();
        }

        PartyMemberSlots.ForEach(x => x.DeActivatedControllerSupport());

        // Records which slot this portrait now fills.
        portraitSelect.CurrentPosition = currentPartySlot;
        PartyMemberSlots[currentPartySlot].SetupSlot(hero, repeatingChaeacter);

        // Only slots 0 and 1 advance. From slot 2 the index stays, so the next pick replaces slot
        // 2's hero.
        if (currentPartySlot < 2)
        {
            PartyMemberSlots[currentPartySlot].DeselectPortrait();
            currentPartySlot++;
            PartyMemberSlots[currentPartySlot].SelectPortrait();
        }

        PartyTitleText.text = $"{LocalizationHandler.Localize("Choose Your Class")}";

        var numHeroesSetup = 0;

        // Filled slots are counted directly rather than read from currentPartySlot, because
        // SetCurrentPartySlot lets slots be filled in any order. A count of 3 completes the
        // selection.
        for (var i = 0; i < PartyMemberSlots.Count; i++)
        {
            if (PartyMemberSlots[i].Hero != null)
                numHeroesSetup++;
        }

        if (numHeroesSetup == 3)
        {
            AllSlotsFilled();
        }
    }

    private void AllSlotsFilled()
    {
        // Enters the completed state. The picker is hidden and Ready and Reset are shown. Handlers
        // are swapped so the Start and Reset actions work, while portrait navigation and the
        // parley toggle stop.
        ReadyButton.gameObject.SetActive(true);
        ResetButton.gameObject.SetActive(true);
        SelectableCharacters.SetActive(false);

        PartyTitleText.text = $"{LocalizationHandler.Localize("Choose Your Class")}";

        PersistentInputManager.RemoveFromActionMap(null, RemoveParleyControllerKeys());
        PersistentInputManager.RemoveFromActionMap(null, RemoveControllerKeys());
        PersistentInputManager.AddToActionMap(null, BindSellectionCompletedControllerKeys());
    }

    /// <summary>
    /// Returns the slot index holding this exact card (compared by reference), or 999 when the hero
    /// is not in the party. Callers test for 999 before indexing SelectedHeroKits.
    /// </summary>
    private int GetHeroPosition(HeroDataCard hero)
    {
        for (var i = 0; i < PartyMemberSlots.Count; i++)
        {
            if (PartyMemberSlots[i].Hero != null && PartyMemberSlots[i].Hero == hero) { return i; }
        }

        return 999;
    }

    /// <summary>
    /// Searches the hero's kits by DisplayName in the same order the dropdown options are added, so
    /// the index equals the dropdown value. Returns 999 when no kit matches.
    /// </summary>
    private int GetHeroKitPosition(HeroDataCard hero, HeroKitDataCard kit)
    {
        for (var i = 0; i < hero.HeroKits.Count; i++)
        {
            if (hero.HeroKits[i].DisplayName == kit.DisplayName) return i;
        }

        return 999;
    }

    public void LoadCharacterSelection(HeroDataCard hero, HeroKitDataCard kit = null)
    {
        // Showing the current hero again with no kit is skipped. This keeps a kit already picked
        // from being replaced by the default.
        if (heroCurrent == hero && kit == null) { return; }

        heroCurrent = hero;

        CharacterDetails.SetActive(true);

        CharacterName.text = $"<link=Character>{hero.LocalizedDisplayName}</link>";

        SetupStats(heroCurrent.Hero);

        /// kits
        Dropdown.ClearOptions();

        var options = new List<string>();
        for (int i = 0; i < hero.HeroKits.Count; i++)
        {
            var KitName = hero.HeroKits[i].DisplayName;
            options.Add(KitName);
        }

        Dropdown.AddOptions(options);

        // Old listeners are cleared first, so repeated loads do not stack handlers and call
        // ChangeKitsDropdown several times per change.
        Dropdown.onValueChanged.RemoveAllListeners();

        Dropdown.onValueChanged.AddListener(delegate
        {
            ChangeKitsDropdown();
        });

        // The kit is chosen in three cases. With no kit given, a hero outside the party, or one
        // whose slot has no saved kit, gets its first kit. A kit passed in is used as given.
        // Otherwise the kit saved for the hero's slot is restored. Example: viewing slot 1's hero
        // again after picking its second kit shows SelectedHeroKits[1].
        if (kit == null && (GetHeroPosition(hero) == 999 || SelectedHeroKits[GetHeroPosition(hero)] == null))
        {
            CharacterSubtitle.text = $"{LocalizationHandler.Localize("Class")}: <link={hero.HeroKits.First().DisplayName}>{hero.HeroKits.First().LocalizedDisplayName}</link>";
            SetupKit(hero.HeroKits.First(), heroCurrent.Hero);
        }
        else if (kit != null)
        {
            CharacterSubtitle.text = $"{LocalizationHandler.Localize("Class")}: <link={kit.DisplayName}>{kit.LocalizedDisplayName}</link>";
            SetupKit(kit, heroCurrent.Hero);
        }
        else
        {
            var pos = GetHeroPosition(hero);
            CharacterSubtitle.text = $"{LocalizationHandler.Localize("Class")}: <link={SelectedHeroKits[pos].DisplayName}>{SelectedHeroKits[pos].LocalizedDisplayName}</link>";
            SetupKit(SelectedHeroKits[pos], heroCurrent.Hero);
        }

        // SetupKit has just set heroKitCurrent. It is stored at the slot holding this hero so
        // StartNightmareRun applies it; heroes not in the party store nothing.
        for (var i = 0; i < PartyMemberSlots.Count; i++)
        {
            if (PartyMemberSlots[i].Hero != null && PartyMemberSlots[i].Hero == hero)
            {
                SelectedHeroKits[i] = heroKitCurrent;
                break;
            }

        }

        // Setting the value without notify avoids firing onValueChanged, which would reload the
        // selection again.
        Dropdown.SetValueWithoutNotify(GetHeroKitPosition(hero, heroKitCurrent));

        // These run last, after heroCurrent is set and the kit's ability, rune and reaction
        // widgets are set up.
        LoadParleyCards();
        SetupNavigation();
    }

    public void ChangeKitsDropdown()
    {
        // Options hold kit DisplayNames in list order, so the selected option's text maps back to
        // its kit.
        var dropdownVal = Dropdown.value;
        var heroKit = heroCurrent.HeroKits.Where(x => x.DisplayName == Dropdown.options[dropdownVal].text).First();

        if (heroKit != null)
        {
            LoadCharacterSelection(heroCurrent, heroKit);
        }
    }

    public void ResetCharacterSelection()
    {
        // Hides the details and locks every ability, rune and reaction widget. SetupPassives and
        // SetupReaction unlock the rune and reaction again when a kit has them.
        CharacterDetails.SetActive(false);

        foreach (SelectionPortrait portrait in SelectionPortraits)
        {
            portrait.DeselectPortrait();
        }

        foreach (AbilityObjectUI ability in Abilities)
        {
            ability.gameObject.SetActive(false);
            ability.isLocked = true;
        }

        Reaction.gameObject.SetActive(false);

        Rune.isLocked = true;
        Reaction.isLocked = true;
    }

    public void SellectCharacterLeft(UnityEngine.InputSystem.InputAction.CallbackContext c)
    {
        // Navigation covers unlocked portraits only. Hover is cleared on all of them, then moves
        // one step left, wrapping from the first to the last. Example: with 4 unlocked, index 0
        // becomes 3.
        var unlockedCharaters = SelectionPortraits.Where(x => !x.IsLocked).ToList();
        unlockedCharaters.ForEach(b => b.ExitHover());

        currentSellectedCharaterIndex--;

        if (currentSellectedCharaterIndex < 0) currentSellectedCharaterIndex = unlockedCharaters.Count - 1;

        unlockedCharaters[currentSellectedCharaterIndex].OnHover();
        PersistentInputManager.ResellectSellected();
    }

    public void SellectCharacterRight(UnityEngine.InputSystem.InputAction.CallbackContext c)
    {
        var unlockedCharaters = SelectionPortraits.Where(x => !x.IsLocked).ToList();
        unlockedCharaters.ForEach(b => b.ExitHover());

        // Wraps from the last to the first. Example: with 4 unlocked, index 3 becomes 0.
        currentSellectedCharaterIndex++;

        if (currentSellectedCharaterIndex >= unlockedCharaters.Count) currentSellectedCharaterIndex = 0;

        unlockedCharaters[currentSellectedCharaterIndex].OnHover();
        PersistentInputManager.ResellectSellected();
    }

    /// <summary>
    /// Receives whether a controller is active, both on controller change and from Initialize. When
    /// true, hover goes back to the first unlocked portrait; when false, hover is only cleared.
    /// </summary>
    public void SellectFirstCharacter(bool inputChanged)
    {
        var unlockedCharaters = SelectionPortraits.Where(x => !x.IsLocked).ToList();
        unlockedCharaters.ForEach(b => b.ExitHover());

        if (inputChanged)
        {
            currentSellectedCharaterIndex = 0;
            unlockedCharaters[currentSellectedCharaterIndex].OnHover();
        }

        firstSelected.SellectCurrenltySellected();
    }

    public void ActivateCharacter(UnityEngine.InputSystem.InputAction.CallbackContext c)
    {
        // The index refers to the filtered list. The portrait's button click is invoked, so
        // controller picks take the same path as mouse clicks.
        var unlockedCharaters = SelectionPortraits.Where(x => !x.IsLocked).ToList();

        if (!unlockedCharaters[currentSellectedCharaterIndex].IsLocked)
            unlockedCharaters[currentSellectedCharaterIndex].button.onClick.Invoke();
    }

    private void SetupStats(UntamedTactics.Overworld.Domain.GameDesign.Battle.Hero character)
    {
        // Each attribute is read as an int under its UnitAttr member name. It is shown wrapped in
        // white rich-text color tags.
        var health = character.ValueOf<int>(UntamedTactics.Domain.Unit.UnitAttr.MaxHealth.ToString());
        var attack = character.ValueOf<int>(UntamedTactics.Domain.Unit.UnitAttr.Attack.ToString());
        var defense = character.ValueOf<int>(UntamedTactics.Domain.Unit.UnitAttr.Defense.ToString());
        var spd = character.ValueOf<int>(UntamedTactics.Domain.Unit.UnitAttr.Speed.ToString());
        var move = character.ValueOf<int>(UntamedTactics.Domain.Unit.UnitAttr.Move.ToString());
        var critChance = character.ValueOf<int>(UntamedTactics.Domain.Unit.UnitAttr.CriticalChance.ToString());
        var critPower = character.ValueOf<int>(UntamedTactics.Domain.Unit.UnitAttr.CriticalDamageBonus.ToString());
        var dodge = character.ValueOf<int>(UntamedTactics.Domain.Unit.UnitAttr.Dodge.ToString());

        HealthText.text = string.Format("<color=white>{0}</color>", health);
        AttackText.text = string.Format("<color=white>{0}</color>", attack);
        DefenseText.text = string.Format("<color=white>{0}</color>", defense);
        SpeedText.text = string.Format("<color=white>{0}</color>", spd);
        MoveText.text = string.Format("<color=white>{0}</color>", move);
        CriticalHitText.text = string.Format("<color=white>{0}</color>", critChance);
        CriticalDamageText.text = string.Format("<color=white>{0}</color>", critPower);
        DodgeText.text = string.Format("<color=white>{0}</color>", dodge);
    }

    private void SetupKit(HeroKitDataCard heroKit, UntamedTactics.Overworld.Domain.GameDesign.Battle.Hero character)
    {
        // heroKitCurrent is set first because LoadCharacterSelection reads it afterwards to store
        // the kit and set the dropdown value. The rune goes in as a one-element list that may hold
        // null.
        heroKitCurrent = heroKit;
        Description.text = heroKitCurrent.LocalizedDescription;

        if (heroKitCurrent.Portrait != null)
        {
            PortraitTop.sprite = heroKitCurrent.PortraitCircle;
        }
        else
        {
            PortraitTop.sprite = heroCurrent.PortraitCircle;
        }

        SetupAbilities(heroKit.Abilities, character);
        SetupPassives(new List<RuneDataCard>() { heroKit.Rune });
        SetupReaction(heroKit.Reaction, character);
    }

    private void SetupAbilities(List<AbilityDataCard> abilities, UntamedTactics.Overworld.Domain.GameDesign.Battle.Hero character)
    {
        // All ability widgets are hidden first, so those past the kit's ability count stay hidden.
        // A kit can have no more abilities than the Abilities array holds.
        foreach (AbilityObjectUI ability in Abilities)
        {
            ability.gameObject.SetActive(false);
        }

        for (var i = 0; i < abilities.Count; i++)
        {
            Abilities[i].gameObject.SetActive(true);

            Abilities[i].Tooltip = Tooltip;

            Abilities[i].SetupAbilityObject(abilities[i], character);
        }
    }

    private void SetupPassives(List<RuneDataCard> passives)
    {
        Rune.gameObject.SetActive(false);

        // An empty list or a null rune leaves the rune widget hidden.
        if (passives.Count == 0 || passives[0] == null) { return; }

        Rune.gameObject.SetActive(true);
        Rune.isLocked = false;

        Rune.Tooltip = Tooltip;

        Rune.SetupRuneObject(passives[0].DataObject as UntamedTactics.Overworld.Domain.GameDesign.Loot.Rune);
    }

    private void SetupReaction(AbilityDataCard reaction, UntamedTactics.Overworld.Domain.GameDesign.Battle.Hero character)
    {
        Reaction.gameObject.SetActive(false);

        // A kit with no reaction leaves the reaction widget hidden.
        if (reaction == null) return;

        Reaction.isLocked = false;
        Reaction.gameObject.SetActive(true);

        Reaction.Tooltip = Tooltip;

        Reaction.SetupAbilityObjectReaction(reaction, character);
    }

    private void StartNightmareRun(UnityEngine.InputSystem.InputAction.CallbackContext c)
    {
        // The controller action starts the run only while the Ready button is showing, which is
        // only after all three slots are filled.
        if(ReadyButton.gameObject.activeInHierarchy) StartNightmareRun();
    }

    public void StartNightmareRun()
    {
        // The party is built in slot order, so every slot must hold a hero. A saved kit is applied
        // only if the hero's data lists a kit with the same Name; otherwise the hero keeps its
        // current kit.
        var heroes = new List<UntamedTactics.Overworld.Domain.GameDesign.Battle.Hero>();

        for (var i = 0; i < PartyMemberSlots.Count; i++)
        {
            heroes.Add(PartyMemberSlots[i].Hero.DataObject as UntamedTactics.Overworld.Domain.GameDesign.Battle.Hero);

            if (SelectedHeroKits[i] != null)
            {
                if (heroes[i].Kits.Exists(k => k.Name == SelectedHeroKits[i].Name))
                {
                    heroes[i].ApplyKit(SelectedHeroKits[i].Name);
                }
            }
        }

        SessionController.CurrentSession.Party.Heroes = heroes;

        // The three tutorial flags are set together. They are true once any chapter is unlocked or
        // the campaign is past its first chapter, and all false otherwise.
        if (SessionController.Account.Progression.CampaignChaptersUnlocked > 0 || SessionController.API.Campaign.CurrentChapterIndex > 0)
        {
            SessionController.Account.Progression.CompletedTutorial = true;
            SessionController.Account.Progression.CompletedTutorialMap = true;
            SessionController.Account.Progression.CompletedTutorialCamp = true;
        }
        else
        {
            SessionController.Account.Progression.CompletedTutorial = false;
            SessionController.Account.Progression.CompletedTutorialMap = false;
            SessionController.Account.Progression.CompletedTutorialCamp = false;
        }

        // The session is marked started and the party stored before the scene load is requested.
        SessionController.CurrentSession.HasStarted = true;

        SoundController.Instance.PlayEffect(StartNightmareSound);

        SceneLoader.Instance.LoadCinematicOrLevel();
    }

    private void LoadParleyCards()
    {
        // All cards are hidden, then one card is shown per parley card of the hero. The hero may
        // have no more parley cards than ParleyCardObjects holds.
        ParleyCardObjects.ToList().ForEach(card => card.gameObject.SetActive(false));

        for (int i = 0; i < heroCurrent.ParleyCards.Count; i++)
        {
            ParleyCardObjects[i].gameObject.SetActive(true);
            ParleyCardObjects[i].SetupCard(heroCurrent.ParleyCards[i], false);
        }
    }

    private void ToggleParleyPanel(UnityEngine.InputSystem.InputAction.CallbackContext c) => ToggleParleyPanel();

    public void ToggleParleyPanel()
    {
        // Opening the panel swaps the picking handlers for a Back handler that closes it. Closing
        // clears the first-selected entry and restores the picking handlers.
        ParleyPanel.SetActive(!ParleyPanel.activeSelf);

        if (ParleyPanel.activeInHierarchy)
        {
            PersistentInputManager.AddToActionMap(null, BindParleyControllerKeys());
            PersistentInputManager.RemoveFromActionMap(null, RemoveControllerKeys());
        }
        else
        {
            firstSelected.SetCurrenltySellected(null);
            PersistentInputManager.RemoveFromActionMap(null, RemoveParleyControllerKeys());
            PersistentInputManager.AddToActionMap(null, BindControllerKeys());
        }
    }

    private void SetupNavigation()
    {
        // Builds an explicit up and down loop through the unlocked ability buttons, then the
        // reaction and rune buttons, which are added even if hidden. The first button's up goes to
        // the last, and the last's down goes to the first. Example: 2 abilities give A1, A2,
        // Reaction, Rune, with Rune down leading to A1.
        var activeButtons = new List<Button>();
        Abilities.Where(x => !x.isLocked).ToList().ForEach(b => activeButtons.Add(b.button));
        activeButtons.Add(Reaction.button);
        activeButtons.Add(Rune.button);

        for (var i = 0; i < activeButtons.Count; i++)
        {
            Navigation newNav = new Navigation();
            newNav.mode = Navigation.Mode.Explicit;
            if (i > 0)
            {
                newNav.selectOnUp = activeButtons[i - 1];
            }
            else
            {
                newNav.selectOnUp = activeButtons[activeButtons.Count() - 1];
            }

            if (i < activeButtons.Count() - 1)
            {
                newNav.selectOnDown = activeButtons[i + 1];
            }
            else
            {
                newNav.selectOnDown = activeButtons[0];
            }

            activeButtons[i].navigation = newNav;
        }
    }

    /// <summary>
    /// Each of these iterators does its work on the first MoveNext, then yields once, so nothing
    /// happens until PersistentInputManager runs it. The action names must exist in the player's
    /// input actions.
    /// </summary>
    public IEnumerator BindControllerKeys()
    {
        PersistentInputManager.s_playerInput.actions["Character Sellection Left"].performed += SellectCharacterLeft;
        PersistentInputManager.s_playerInput.actions["Character Sellection Right"].performed += SellectCharacterRight;
        PersistentInputManager.s_playerInput.actions["Character Sellect"].performed += ActivateCharacter;

        PersistentInputManager.s_playerInput.actions["Character Toggle Parley"].performed += ToggleParleyPanel;

        yield return null;
    }

    /// <summary>
    /// Mirrors BindControllerKeys. Removing a delegate that was never added leaves the event
    /// unchanged, so this can run in any state.
    /// </summary>
    public IEnumerator RemoveControllerKeys()
    {
        PersistentInputManager.s_playerInput.actions["Character Sellection Left"].performed -= SellectCharacterLeft;
        PersistentInputManager.s_playerInput.actions["Character Sellection Right"].performed -= SellectCharacterRight;
        PersistentInputManager.s_playerInput.actions["Character Sellect"].performed -= ActivateCharacter;

        PersistentInputManager.s_playerInput.actions["Character Toggle Parley"].performed -= ToggleParleyPanel;

        yield return null;
    }

    public IEnumerator BindParleyControllerKeys()
    {
        // While the parley panel is open, Back closes it through ToggleParleyPanel.
        PersistentInputManager.s_playerInput.actions["Back"].performed += ToggleParleyPanel;

        yield return null;
    }

    public IEnumerator RemoveParleyControllerKeys()
    {
        PersistentInputManager.s_playerInput.actions["Back"].performed -= ToggleParleyPanel;

        yield return null;
    }

    public IEnumerator BindSellectionCompletedControllerKeys()
    {
        // Start and Reset forward to the buttons' onClick, so controller and mouse share one path.
        PersistentInputManager.s_playerInput.actions["Character StartGame"].performed += ReadyButtonClick;
        PersistentInputManager.s_playerInput.actions["Character Reset"].performed += ResetButtonClick;

        yield return null;
    }

    public IEnumerator RemoveSellectionCompletedControllerKeys()
    {
        PersistentInputManager.s_playerInput.actions["Character StartGame"].performed -= ReadyButtonClick;
        PersistentInputManager.s_playerInput.actions["Character Reset"].performed -= ResetButtonClick;

        yield return null;
    }

    private void ReadyButtonClick(UnityEngine.InputSystem.InputAction.CallbackContext c)
    {
        ReadyButton.onClick.Invoke();
    }

    private void ResetButtonClick(UnityEngine.InputSystem.InputAction.CallbackContext c)
    {
        // The button's handler runs first, then controller support is turned off on every slot.
        ResetButton.onClick.Invoke();
        PartyMemberSlots.ForEach(x => x.DeActivatedControllerSupport());
    }
}
