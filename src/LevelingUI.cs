/*
 * Runs the level-up screen after play: a coroutine steps through each party hero, shows their
 * animated visual or portrait, gets the level-up from the session API and displays the stat gains.
 * It then offers three rune, reaction or ability choices, depending on the hero's level. The
 * coroutine waits on the characterLeveledup flag, which the selection, replacement and skip
 * handlers set. It then resets the panels and moves to the next hero. When a hero's slots are
 * full, a replacement view opens so a current ability or rune can be picked for swapping, with a
 * Back binding to cancel. After the last hero the session is saved and the object deactivates
 * itself, and OnDisable then removes the skip binding.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Nest.Core.Domain.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UntamedTactics.Overworld.Domain.GameDesign;
using UntamedTactics.Overworld.Domain.GameDesign.Battle;
using UntamedTactics.Overworld.Domain.GameDesign.Loot;
using UntamedTactics.Overworld.Domain.SaveState;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.SceneManagement;
using Spine.Unity;


public class LevelingUI : MonoBehaviour
{
    public SessionController SessionController;
    public CharacterScreen CharacterScreen;
    public UIShake UIShake;
    public CharacterDetails CharacterDetails;

    public TextMeshProUGUI TitleText;
    public TextMeshProUGUI MessageText;
    public TextMeshProUGUI MessageText2;

    public GameObject AbilitiesPanel;
    public AbilityUILevelup[] AbilityUIObjects;

    public GameObject RunesPanel;
    public RuneUILevelUp[] RuneUIObjects;

    public GameObject VisualObject;
    public Image Portrait;
    public GameObject PCTempVisualObject;

    /// <summary>
    /// Set by Initialize and read at the start of LevelupSequence, so Initialize has to run before
    /// the coroutine starts.
    /// </summary>
    Party party;
    public Tooltip Tooltip;
    public Button SkipButtonObject;

    private string currentCharacterName;
    private Hero currentCharacter;
    private int currentCharacterNumber;
    /// <summary>
    /// Handshake between the coroutine and the input handlers: handlers set it true, the coroutine
    /// waits for it and clears it. While it is true the Select methods return early, so a second
    /// click for the same hero does nothing.
    /// </summary>
    private bool characterLeveledup;

    public TextMeshProUGUI[] AttributeOriginalValueTexts;
    public TextMeshProUGUI[] AttributeNewValueTexts;
    public List<GameObject> IncreaseIcons;

    private AudioSource audioSource;
    public AudioClip SelectUpgradeSound;

    /// <summary>
    /// The index order here is shared with AttributeOriginalValueTexts, AttributeNewValueTexts and
    /// IncreaseIcons, so each of those needs at least eight entries in the same order.
    /// </summary>
    private string[] attributeNames = new string[]
    {
        "MaxHealth", "Attack", "Defense", "Speed", "Move", "CriticalChance", "CriticalDamageBonus", "Dodge"
    };
    [Header("Ability Selection")]
    [HideInInspector]
    public AbilityData SelectedAbility;
    [HideInInspector]
    public Rune SelectedRune;
    [HideInInspector]
    public AbilityData SelectedReaction;
    public GameObject AbilityReplacementUI;
    public GameObject ReactionReplacementUI;
    public GameObject RuneReplacementUI;
    public GameObject RuneReplaceHighlight;
    public TextMeshProUGUI ReplaceText;
    public RuneUILevelUp RunePreview;
    public AbilityUILevelup AbilityPreview;
    [Header("Hero current data")]
    public RuneObjectUI[] Runes;
    public AbilityObjectUI[] Abilities;
    public AbilityUILevelup Reaction;

    public GameObject RuneDisplayObject;
    public GameObject AbilitiesDisplayObject;
    public GameObject ReactionDisplayObject;

    [Header("Localisation Cards")]
    public LocalisationDataCard ChooseRune;
    public LocalisationDataCard ChooseReaction;
    public LocalisationDataCard ChooseAbility;

    [Header("Title Text Objects")]
    public TextMeshProUGUI ReactionCurrentTitleText;
    public TextMeshProUGUI RuneCurrentTitleText;
    public TextMeshProUGUI AbilitiesCurrentTitleText;

    [Header("Controller Support")]
    public FirstSelectedUIComponent firstSelectedAbility;
    public FirstSelectedUIComponent firstSelectedCurrentAbilities;
    public FirstSelectedUIComponent firstSelectedRune;
    public FirstSelectedUIComponent firstSelectedCurrentRunes;

    /// <summary>
    /// Records whether the skip binding and the scene-loading handler are registered, so that
    /// OnExit unregisters them only once.
    /// </summary>
    bool connectedToOnExit = false;

    /// <summary>
    /// Hides all panels, caches the AudioSource and takes the current party; LevelupSequence relies
    /// on both cached values.
    /// </summary>
    public void Initialize()
    {        
        ResetScreens();
        audioSource = GetComponent<AudioSource>();
        party = SessionController.CurrentSession.Party;
    }

    private void Start()
    {
        // The titles are wrapped in TextMeshPro link tags named Reaction, Runes and Abilities; the
        // null checks let the prefab leave any title out.
        if(ReactionCurrentTitleText != null)
        {
            ReactionCurrentTitleText.text = "<link=Reaction>" + LocalizationHandler.Localize("Current Reaction") + "</link>";
        }

        if (RuneCurrentTitleText != null)
        {
            RuneCurrentTitleText.text = "<link=Runes>" + LocalizationHandler.Localize("Current Runes") + "</link>";
        }
        
        if (AbilitiesCurrentTitleText != null)
        {
            AbilitiesCurrentTitleText.text = "<link=Abilities>" + LocalizationHandler.Localize("Current Abilities") + "</link>";
        }
    }

    /// <summary>
    /// Hides every display, replacement, preview and choice panel; used on initialize, on disable
    /// and between heroes.
    /// </summary>
    void ResetScreens()
    {
        RuneDisplayObject.SetActive(false);
        AbilitiesDisplayObject.SetActive(false);
        ReactionDisplayObject.SetActive(false);

        AbilityReplacementUI.SetActive(false);
        RuneReplacementUI.SetActive(false);
        RuneReplaceHighlight.SetActive(false);
        ReactionReplacementUI.SetActive(false);

        RunePreview.gameObject.SetActive(false);
        AbilityPreview.gameObject.SetActive(false);

        RunesPanel.SetActive(false);
        AbilitiesPanel.SetActive(false);
        VisualObject.SetActive(false);
    }

    /// <summary>
    /// LevelupSequence deactivates the object when it ends, so this also runs at the normal end and
    /// tears down the skip binding.
    /// </summary>
    private void OnDisable()
    {
        OnExit();
        ResetScreens();
    }

    void OnExit()
    {
        // OnExit is also subscribed to SceneLoader.onSceneLoading, so a scene change during the
        // sequence unbinds the skip key too; the flag stops a second removal.
        if (connectedToOnExit)
        {
            connectedToOnExit = false;
            SceneLoader.onSceneLoading -= OnExit;
            PersistentInputManager.RemoveFromActionMap(null, RemoveControllerKeys());
        }
    }

    public IEnumerator LevelupSequence()
    {
        // Waits for any scene load to finish before reading the party or playing audio.
        while (SceneLoader.Instance.isLoadingScene)
        {
            yield return new WaitForEndOfFrame();
        }

        // Copies the heroes into a list so the loop has a fixed count and index while the API
        // changes heroes.
        List<Hero> characters = party.Heroes.ToList();
        audioSource.Play();

        for (var i = 0; i < characters.Count; i++)
        {
            // The skip binding is added only once for the whole sequence, matching the single
            // removal in OnExit.
            if (!connectedToOnExit)
            {
                PersistentInputManager.AddToActionMap(null, BindControllerKeys());
                connectedToOnExit = true;
                SceneLoader.onSceneLoading += OnExit;
            }


            if (PCTempVisualObject != null)
            {
                // Removes the previous hero's visual before the next one is created under the
                // portrait.
                Destroy(PCTempVisualObject);
            }

            VisualObject.SetActive(true);
            var datacard = SessionController.GetDataCard(characters[i].Name) as HeroDataCard;
            // The hero object is looked up again by display name; First throws if no party hero
            // has that name.
            var dat = SessionController.CurrentSession.Party.Heroes.Where(x => x.DisplayName == datacard.DisplayName).First();
            currentCharacterNumber = i;
            currentCharacter = characters[i];
            currentCharacterName = datacard.LocalizedDisplayName;
            if (CharacterDetails != null)
            {
                CharacterDetails.LoadCharacterInformation(dat);
            }

            //Visual
            if (datacard.UIVisualPrefab)
            {

                // FirstOrDefault() returns null when no kit has this name, and the null check that
                // follows then falls back to the data card prefab.
                var kit = datacard.HeroKits.Where(k => k.Name == dat.HeroKit).FirstOrDefault();
                if (kit != null && kit.UIVisualPrefab != null)
                {
                    // A visual from the hero's current kit is preferred over the data card's
                    // default visual.
                    PCTempVisualObject = Instantiate(kit.UIVisualPrefab, Portrait.GetComponent<RectTransform>());
                }
                else
                {
                    PCTempVisualObject = Instantiate(datacard.UIVisualPrefab, Portrait.GetComponent<RectTransform>());
                }
                

                // The animated visual is parented under the portrait, so the static image is
                // hidden to keep it from showing behind.
                Portrait.enabled = false;

                PCTempVisualObject.GetComponent<RectTransform>().anchoredPosition = Vector3.zero;
                var skel = PCTempVisualObject.GetComponentInChildren<SkeletonGraphic>();
                // Plays Attack once and queues Idle to loop after it on the same track.
                skel.AnimationState.SetAnimation(0, "Attack", false);
                skel.AnimationState.AddAnimation(0, "Idle", true, 0);
            }
            else
            {
                Portrait.sprite = datacard.Portrait;
                Portrait.enabled = true;
            }

            // Stat Upgrades //
            var gains = datacard.AttributeGainsOnLevelup.AttributeGains;

            TitleText.text = $"{currentCharacterName} {LocalizationHandler.Localize("has grown stronger!")}";
            IncreaseIcons.ForEach(x => x.SetActive(false));
            // Returns a map from attribute name to increase. The display treats the value read
            // afterwards as already including the gain: Attack 12 with an increase of 2 shows 10
            // and a green +2. Attributes missing from the map show their plain value and no icon.
            var attributeIncreases = SessionController.API.LevelUpHeroSequence(currentCharacter.Id);

            for (var a = 0; a < attributeNames.Length; a++)
            {
                var attName = attributeNames[a];
                var stat = characters[i].ValueOf<int>(attName);

                if (attributeIncreases.ContainsKey(attributeNames[a]))
                {
                    AttributeOriginalValueTexts[a].text = $"{stat - attributeIncreases[attName]}";
                    AttributeNewValueTexts[a].text = $"<color=green>+{attributeIncreases[attName]}</color>";
                    IncreaseIcons[a].SetActive(true);
                }
                else
                {
                    AttributeOriginalValueTexts[a].text = $"{stat}";
                    AttributeNewValueTexts[a].text = "";
                    IncreaseIcons[a].SetActive(false);
                }
            }


            // All four focus components are switched off, so that only the one enabled for this
            // level's choice takes the selection.
            firstSelectedRune.enabled = false;
            firstSelectedAbility.enabled = false;
            firstSelectedCurrentAbilities.enabled = false;
            firstSelectedCurrentRunes.enabled = false;

            // if character has reached level where they need to get a rune
            switch (characters[i].Level)
            {
                case 1:
                case 2:
                case 4:
                case 10:
                case 16:
                case 22:
                case 28:
                    //get options

                    var runeList = SessionController.API.GetHeroRuneChoices(characters[i].Id);
                    // SetupRuneChoices reads the first three entries, so the API list must hold at
                    // least three runes.
                    SetupRuneChoices(runeList);
                    MessageText.text = ChooseRune.LocalizedDescription;
                    MessageText2.text = ChooseRune.LocalizedDescription;

                    SetupRunes(characters[i].Runes);
                    RuneDisplayObject.SetActive(true);
                    firstSelectedRune.enabled = true;
                    firstSelectedRune.SellectCurrenltySellected();
                    break;
                case 5:
                    var reactionList = SessionController.API.GetHeroReactionChoices(characters[i].Id);
                    SetupAbilityChoices(reactionList, true);
                    MessageText.text = ChooseReaction.LocalizedDescription;
                    MessageText2.text = ChooseReaction.LocalizedDescription;

                    SetupReaction(characters[i].ReactAbility);
                    ReactionDisplayObject.SetActive(true);
                    firstSelectedAbility.enabled = true;
                    firstSelectedAbility.SellectCurrenltySellected();
                    break;
                default:
                    // Three ability choices are requested to fill the three choice slots.
                    var abilityList = SessionController.API.GetHeroAbilityChoices(characters[i].Id, 3);
                    SetupAbilityChoices(abilityList);
                    MessageText.text = ChooseAbility.LocalizedDescription;
                    MessageText2.text = ChooseAbility.LocalizedDescription;

                    SetupAbilities(characters[i].Abilities);
                    AbilitiesDisplayObject.SetActive(true);
                    firstSelectedAbility.enabled = true;
                    firstSelectedAbility.SellectCurrenltySellected();

                    break;
            }

            // Blocks until a select, replace or skip handler sets the flag; clearing it at once
            // makes the next hero wait again.
            yield return new WaitUntil(() => characterLeveledup);
            characterLeveledup = false;

            ResetScreens();
            SoundController.Instance.PlayEffect(SelectUpgradeSound, 1f);
            // Plays the confirm sound, then pauses for half a second before showing the next hero.
            yield return new WaitForSeconds(0.5f);
        }
        // Saves once after all heroes. Deactivating the object triggers OnDisable, which runs
        // OnExit.
        SessionController.SaveSession();
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Handed to PersistentInputManager.AddToActionMap as a coroutine. It subscribes the Skip
    /// Button action to close any replacement view and end the current hero's choice.
    /// </summary>
    public IEnumerator BindControllerKeys()
    {
        PersistentInputManager.s_playerInput.actions["Skip Button"].performed += CloseReplacementScreenCallback;
        yield return null;
    }

    /// <summary>
    /// Maps internal attribute names to display labels. Two are localized, two get fixed percent
    /// labels, and any other name is returned unchanged: "Attack" stays "Attack".
    /// </summary>
    public string ConvertAttributeName(string attribute)
    {
        string readableName = attribute;

        switch (attribute)
        {
            case "MaxHealth":
                readableName = LocalizationHandler.Localize("Health");
                break;
            case "CriticalChance":
                readableName = $"Critical Hit %";
                break;
            case "CriticalDamageBonus":
                readableName = LocalizationHandler.Localize("Critical Damage");
                break;
            case "Dodge":
                readableName = $"Dodge %";
                break;
            default:
                break;
        }

        return readableName;
    }


    #region ability and rune setup

    /// <summary>
    /// Switches to the rune panel and fills exactly three choice slots, giving each a back
    /// reference to this component.
    /// </summary>
    void SetupRuneChoices(List<Rune> runes)
    {
        AbilitiesPanel.SetActive(false);
        RunesPanel.SetActive(true);
        for (int i = 0; i < 3; i++)
        {
            RuneUIObjects[i].LevelingUI = this;
            RuneUIObjects[i].Setup(runes[i]);
        }
    }
    /// <summary>
    /// The isReaction flag is passed on so the same slot UI can render reactions as well as
    /// abilities.
    /// </summary>
    void SetupAbilityChoices(List<AbilityData> abilities, bool isReaction = false)
    {
        AbilitiesPanel.SetActive(true);
        RunesPanel.SetActive(false);
        for (int i = 0; i < 3; i++)
        {
            AbilityUIObjects[i].LevelingUI = this;
            AbilityUIObjects[i].Setup(abilities[i], isReaction);
        }
    }


    public void OpenCharacterScreen()
    {
        CharacterScreen.OpenCharacterScreen();
    }
    #endregion

    /// <summary>
    /// Clears every current-ability slot and disables its button. A slot is locked when its index
    /// is above 3 plus the account's bonus: with bonus 0, slots 0 to 3 stay open and slot 4 onward
    /// are locked.
    /// </summary>
    void SetupAbilities(List<AbilityData> abilities)
    {
        int i = 0;
        foreach (var ability in Abilities)
        {
            ability.SetEmpty();
            ability.gameObject.GetComponent<Button>().interactable = false;
            if (i > 3 + SessionController.Account.Progression.AbilitySlotBonus)
            {
                ability.SetLocked();
            }
            i++;
        }
        for (int i1 = 0; i1 < abilities.Count; i1++)
        {
            // Abilities beyond the number of slot objects are reported and left out of the
            // display.
            if (i1 >= Abilities.Length)
            {
                print("Too many abilities to show.");
                break;
            }
            Abilities[i1].Tooltip = this.Tooltip;
            Abilities[i1].SetupAbilityObject(abilities[i1], null);
        }

        // Up and down navigation links only the unlocked slots.
        setupCurrentWindowNavigation(Abilities.Where(x => !x.isLocked).ToList().Select(b => b.button).ToList());
    }


    /// <summary>
    /// Same layout as SetupAbilities, but the lock limit is 1 plus the rune bonus: with bonus 0,
    /// only slots 0 and 1 are open.
    /// </summary>
    void SetupRunes(List<Rune> runes)
    {
        int i = 0;
        foreach (var rune in Runes)
        {
            rune.SetEmpty();
            rune.gameObject.GetComponent<Button>().interactable = false;
            if (i > 1 + SessionController.Account.Progression.RuneSlotBonus)
            {
                rune.SetLocked();
            }
            i++;
        }
        for (int i1 = 0; i1 < runes.Count; i1++)
        {
            if (i1 >= Runes.Length)
            {
                print("Too many Runes to show.");
                break;
            }
            Runes[i1].Tooltip = this.Tooltip;
            Runes[i1].SetupRuneObject(runes[i1]);
        }
        setupCurrentWindowNavigation(Runes.Where(x => !x.isLocked).ToList().Select(b => b.button).ToList());

    }

    void SetupReaction(AbilityData reaction)
    {
        // Without a current reaction nothing is shown. Otherwise, pressing right on the third
        // choice moves to the current reaction, so AbilityUIObjects needs an index 2.
        if (reaction == null)
            return;
        Reaction.Setup(reaction, true);
        var navigation = AbilityUIObjects[2].button.navigation;
        navigation.selectOnRight = Reaction.button;
        AbilityUIObjects[2].button.navigation = navigation;
    }


    // Select Levelup Ability //
    public void SelectLevelupAbility(AbilityData ability)
    {
        // The slot test matches SetupAbilities: with bonus 0, a hero that already has four
        // abilities gets the replacement view. A hero with fewer gets the ability added at once,
        // and the current hero is finished.
        if (characterLeveledup) return;
        if (currentCharacter.Abilities.Count > 3 + SessionController.Account.Progression.AbilitySlotBonus)
        {
            SelectedAbility = ability;
            ReplaceAbilitySequence();
        }
        else
        {
            UIShake.ShakeScreen();
            SessionController.API.AddAbilityOnHero(ability, currentCharacter.Id);
            characterLeveledup = true;
        }
    }

    // Select LevelUp Rune //
    public void SelectRuneOnHero(Rune rune)
    {
        if (characterLeveledup) return;
        // With bonus 0, a hero with two runes must replace one. Otherwise the rune is equipped
        // directly and the hero is finished.
        if (currentCharacter.Runes.Count > 1 + SessionController.Account.Progression.RuneSlotBonus)
        {
            SelectedRune = rune;
            ReplaceRuneSequence();
        }
        else
        {
            UIShake.ShakeScreen();
            SessionController.API.EquipRune(rune, currentCharacter.Id);
            characterLeveledup = true;
        }
    }

    public void SelectReactionAbility(AbilityData ability)
    {
        if (characterLeveledup) return;
        // The API is called only when the hero has no reaction or a differently named one. Picking
        // the current reaction still finishes the hero without a change.
        if (currentCharacter.ReactAbility == null || ability.DisplayName != currentCharacter.ReactAbility.DisplayName)
        {
            print(ability.DisplayName);
            SessionController.API.MakeReactionSelectionOnHero(currentCharacter.Id, ability.Id);
        }

        // gotoNext
        characterLeveledup = true;
        UIShake.ShakeScreen();
        // Undoes the right-navigation link that SetupReaction placed on the third choice slot.
        var navigation = AbilityUIObjects[2].button.navigation;
        navigation.selectOnRight = null;
        AbilityUIObjects[2].button.navigation = navigation;
    }



    /// <summary>
    /// Shows the chosen ability as a preview and makes unlocked current slots clickable. Focus
    /// moves from the choice list to the current abilities; ReplaceAbility then receives the slot
    /// index.
    /// </summary>
    private void ReplaceAbilitySequence()
    {
        ReplaceText.text = LocalizationHandler.Localize("Choose an Ability to replace");
        RunePreview.gameObject.SetActive(false);
        AbilityPreview.gameObject.SetActive(true);
        AbilityPreview.Setup(SelectedAbility, false);
        foreach (var ability in Abilities)
        {
            if (!ability.isLocked)
            {
                ability.gameObject.GetComponent<Button>().interactable = true;
            }
        }
        AbilityReplacementUI.SetActive(true);
        firstSelectedAbility.enabled = false;
        firstSelectedCurrentAbilities.enabled = true;
        firstSelectedCurrentAbilities.SellectCurrenltySellected();

        setupCurrentWindowNavigation(Abilities.Where(x => !x.isLocked).ToList().Select(b => b.button).ToList());

        // A Back binding is added each time the view opens. ReplaceAbility, ReplaceRune or
        // CancelReplace removes it again.
        PersistentInputManager.AddToActionMap(null, BindCancelControllerKeys());
    }

    /// <summary>
    /// The rune counterpart of ReplaceAbilitySequence, which also shows the rune highlight and
    /// leads to ReplaceRune.
    /// </summary>
    private void ReplaceRuneSequence()
    {
        ReplaceText.text = LocalizationHandler.Localize("Choose a Rune to replace");
        RunePreview.gameObject.SetActive(true);
        AbilityPreview.gameObject.SetActive(false);
        RunePreview.Setup(SelectedRune);
        foreach (var rune in Runes)
        {
            if (!rune.isLocked)
            {
                rune.gameObject.GetComponent<Button>().interactable = true;
            }
        }

        RuneReplacementUI.SetActive(true);
        RuneReplaceHighlight.SetActive(true);

        firstSelectedRune.enabled = false;
        firstSelectedCurrentRunes.enabled = true;
        firstSelectedCurrentRunes.SellectCurrenltySellected();

        setupCurrentWindowNavigation(Runes.Where(x => !x.isLocked).ToList().Select(b => b.button).ToList());

        PersistentInputManager.AddToActionMap(null, BindCancelControllerKeys());
    }

    /// <summary>
    /// Previews the pending reaction and makes the current reaction button clickable, leading to
    /// ReplaceReaction; it adds no Back binding.
    /// </summary>
    private void ReplaceReactionSequence()
    {
        ReplaceText.text = LocalizationHandler.Localize("Choose a Reaction to replace");
        RunePreview.gameObject.SetActive(false);
        AbilityPreview.gameObject.SetActive(true);
        AbilityPreview.Setup(SelectedReaction, true);
        Reaction.gameObject.GetComponent<Button>().interactable = true;
        ReactionReplacementUI.SetActive(true);
    }


    /// <summary>
    /// nr indexes both the slot UI array and the hero's ability list, which are filled in the same
    /// order. A click on a locked slot is ignored and leaves the replacement view open.
    /// </summary>
    public void ReplaceAbility(int nr)
    {
        if (Abilities[nr].isLocked)
            return;
        var ability = currentCharacter.Abilities[nr];
        // Swaps SelectedAbility in for the ability at that slot, then disables all slot buttons
        // and finishes the hero.
        SessionController.API.ReplaceAbilityOnHero(SelectedAbility, ability, currentCharacter.Id);
        AbilityReplacementUI.SetActive(false);
        foreach (var ab in Abilities)
        {
            ab.gameObject.GetComponent<Button>().interactable = false;
        }
        UIShake.ShakeScreen();
        characterLeveledup = true;

        PersistentInputManager.RemoveFromActionMap(null, RemoveCancelControllerKeys());
    }


    /// <summary>
    /// Same flow as ReplaceAbility for runes. The rune replacement panel and highlight are hidden
    /// by ResetScreens once the coroutine resumes.
    /// </summary>
    public void ReplaceRune(int nr)
    {
        if (Runes[nr].isLocked)
            return;
        var rune = currentCharacter.Runes[nr];
        SessionController.API.ReplaceRune(SelectedRune, rune, currentCharacter.Id);
        AbilityReplacementUI.SetActive(false);

        foreach (var ab in Runes)
        {
            ab.gameObject.GetComponent<Button>().interactable = false;
        }
        UIShake.ShakeScreen();
        characterLeveledup = true;

        PersistentInputManager.RemoveFromActionMap(null, RemoveCancelControllerKeys());
    }

    /// <summary>
    /// Applies SelectedReaction through the same API call used for a first reaction choice, then
    /// locks the reaction button and finishes the hero.
    /// </summary>
    public void ReplaceReaction()
    {
        var oldReaction = currentCharacter.ReactAbility;
        SessionController.API.MakeReactionSelectionOnHero(currentCharacter.Id, SelectedReaction.Id);
        ReactionReplacementUI.SetActive(false);
        Reaction.gameObject.GetComponent<Button>().interactable = false;
        UIShake.ShakeScreen();
        characterLeveledup = true;
    }

    // Form Controller

    public IEnumerator BindCancelControllerKeys()
    {
        // Runs as a coroutine through AddToActionMap; the yield only makes the method an iterator.
        PersistentInputManager.s_playerInput.actions["Back"].performed += CancelReplace;

        yield return null;
    }

    public IEnumerator RemoveCancelControllerKeys()
    {
        // Removing a handler that is not subscribed leaves the event unchanged, so extra removals
        // do no harm.
        PersistentInputManager.s_playerInput.actions["Back"].performed -= CancelReplace;
        yield return null;

    }

    void CancelReplace(InputAction.CallbackContext value)
    {

        // Focus goes back to the choice list of whichever preview is visible. The replacement
        // panel stays open and no choice is made, so the player can pick a different option.
        if (RunePreview.gameObject.activeInHierarchy)
        {
            firstSelectedRune.enabled = true;
            firstSelectedCurrentRunes.enabled = false;

            firstSelectedRune.SetCurrenltySellected(null, false);
        }

        if (AbilityPreview.gameObject.activeInHierarchy)
        {
            firstSelectedAbility.enabled = true;
            firstSelectedCurrentAbilities.enabled = false;

            firstSelectedAbility.SetCurrenltySellected(null, false);
        }

        // The handler removes its own binding, so Back cancels only once for each replacement view
        // opened.
        PersistentInputManager.RemoveFromActionMap(null, RemoveCancelControllerKeys());
    }
    /// <summary>
    /// Adapts the input callback signature to CloseReplacementScreen.
    /// </summary>
    public void CloseReplacementScreenCallback(InputAction.CallbackContext context)
    {
        CloseReplacementScreen();
    }

    public void CloseReplacementScreen ()
    {
        // Hides all replacement panels and sets the flag, so the coroutine moves on without
        // applying a pending replacement.
        AbilityReplacementUI.SetActive(false);
        RuneReplacementUI.SetActive(false);
        RuneReplaceHighlight.SetActive(false);
        ReactionReplacementUI.SetActive(false);
        characterLeveledup = true;
    }

    public IEnumerator RemoveControllerKeys()
    {
        // Counterpart of BindControllerKeys, run through OnExit.
        PersistentInputManager.s_playerInput.actions["Skip Button"].performed -= CloseReplacementScreenCallback;
        yield return null;
    }

    void setupCurrentWindowNavigation(List<Button> buttonsList)
    {
        // Builds explicit vertical wrap-around navigation. With buttons A, B and C, up from A goes
        // to C and down from C goes to A. A single button links to itself, and an empty list
        // changes nothing.
        for (int buttonCounter = 0; buttonCounter < buttonsList.Count; buttonCounter++)
        {
            Navigation modeChangeSecond;
            modeChangeSecond = new Navigation();
            // Explicit mode with only up and down set leaves these buttons with no left or right
            // navigation.
            modeChangeSecond.mode = Navigation.Mode.Explicit;


            if (buttonCounter > 0)
            {
                modeChangeSecond.selectOnUp = buttonsList[buttonCounter - 1];
            }
            else
            {
                modeChangeSecond.selectOnUp = buttonsList[buttonsList.Count() -1];
            }

            

            if (buttonCounter < buttonsList.Count - 1)
            {
                modeChangeSecond.selectOnDown = buttonsList[buttonCounter + 1];
            }
            else { 
                modeChangeSecond.selectOnDown = buttonsList[0];
            } 

            buttonsList[buttonCounter].navigation = modeChangeSecond;
        }

    }
}
