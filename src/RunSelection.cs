/*
 * Runs the hub scene between runs: it lays out the canvases, sets the difficulty, corrects the
 * account's chapter unlock count, and picks which adventure-mode button or notice to show. If the
 * last session finished, it plays the reward and mirror steps beside one of four completion
 * screens, then starts a fresh session. Most panels are opened by Toggle methods that first call
 * CloseAllScreens(false), move the camera and hide the fire. CloseAllScreens restores the base
 * canvases and, when zooming, resets the camera and relights the fire. Controller handlers are
 * added as panels open and removed in CloseAllScreens and ExitScene, while currentSelectedChapter
 * is copied into the campaign's CurrentChapterIndex.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Nightmare;
using I2.Loc;
using TMPro;
using UntamedTactics.Overworld.Domain.GameDesign;
using UntamedTactics.Overworld.Domain.SaveState;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Manages switching between day, run menus and night.
/// Handles buttons pressed.
/// </summary>
public class RunSelection : MonoBehaviour
{
    #region Inspector


    /// <summary>
    /// Gives access to the account, the campaign API and the current session; almost every method
    /// reads or writes through it.
    /// </summary>
    public SessionController SessionController;
    public GameDesignDataCard GameDesign;
    public FirstSelectedUIComponent firstSelected;


    /// <summary>
    /// Difficulty index used by SelectDifficulty, where 0–3 pick a sprite set and label.
    /// SetInitialState replaces the inspector default with the account's saved DifficultyMode.
    /// </summary>
    [Header("Adventure")]
    public int Difficulty = 1;
    [Header("Difficulty")]
    public Sprite Normal;
    public Sprite NormalGlow;
    public Sprite Hard;
    public Sprite HardGlow;
    public Sprite Expert;
    public Sprite ExpertGlow;
    public Sprite Tactician;
    public Sprite TacticianGlow;
    public RoomHighlightableObject DifficultyVisual;
    public UIShake UIShakeDifficulty;
    public TextMeshProUGUI DifficultyModeSelectionText;
    public TextMeshProUGUI CurrentDifficultyText;


    [Header("Campaign")]
    public TextMeshProUGUI ChapterSummary;
    public Image ChapterImage;
    public TextMeshProUGUI ChapterCompleteText;

    public Button StartCampaignButton;

    [Space]
    public Button BackButton;
    public Button ChangeDificultyButton;

    [Space]
    public GameObject ChapterSelectionObject;
    /// <summary>
    /// LoadChapter indexes this array by chapter number and shows only the matching entry, so it
    /// needs an entry for each chapter that can be loaded.
    /// </summary>
    public GameObject[] ChapterSelectEnabledObjects;

    /// <summary>
    /// ToggleStartRunConfirmation turns on the first two, three or four of these, depending on the
    /// highest unlocked chapter. The controller left/right handlers cycle only through the entries
    /// that are active in the hierarchy.
    /// </summary>
    public List<ButtonSellectionVisual> chapterButtons = new();

    public Image SelectedDifficultyButton;
    /// <summary>
    /// SelectDifficulty indexes this by the difficulty number, so it needs an entry for each value
    /// passed in.
    /// </summary>
    public Image[] DifficultyButtons;
    public TextMeshProUGUI DifficultyDescription;

    public LocalisationDataCard tellStoryLocalisationCard;

    public TextMeshProUGUI NameText;
    public TextMeshProUGUI QuoteText;
    public TextMeshProUGUI DescriptionText;
    public RoomHighlightableObject GreycoatVisual;
    public Button AdventureModeStartButton;
    public GameObject AdventureModeDisabledText;
    public GameObject AdventureModeDisabledCampaignText;


    [Space] public OverworldCamera CameraMover;
    public GameObject ImpenetrableForeground;

    [Header("Environment")]
    public RunCycleEnvironment Environment;

    [Header("Day & Night")]
    public GameObject FireObject;
    public Animator DayAnimator;

    public Sprite GreycoatAwake;
    public Sprite GreycoatSleeping;

    [Header("Canvases")]
    public GameObject MirrorCanvas;
    public GameObject RunCanvas;
    public GameObject GreycoatCanvas;
    public GameObject CharacterSelectionCanvas;
    public GameObject TrophyCanvas;
    public GameObject FadingScreen;
    public GameObject RunEndCTAScreen;
    public GiftTrackUI GiftTrackUI;
    public RewardUI RewardUI;

    public GameObject DifficultyObject;
    public GameObject MementosObject;

    [Header("Sound")]
    public AudioClip SelectSound;
    public AudioClip Music;
    public AudioClip StartGameSound;
    public AudioClip SelectBannerSound;
    public AudioClip OpenMirrorSound;
    public AudioClip StoryStartNarration;
    public AudioClip DifficultyNarration;
    public AudioClip MirrorNarration;
    public AudioClip NightAmbience;
    public AudioClip RoosterCrow;

    public TextMeshProUGUI InfoTitle;
    public TextMeshProUGUI InfoDescription;
    public GameObject InfoPanel;

    public GameObject CloseButtonObject;
    public GameObject StartRunConfirmation;
    public Transform DifficultyCamera;
    public Transform StoryCamera;
    public Transform MirrorCamera;

    /// <summary>
    /// Stays false until the first SelectDifficulty call ends, so the call from SetInitialState
    /// sets visuals without sound, shake, voice-over or an account save.
    /// </summary>
    private bool firstTimeDone;
    /// <summary>
    /// Set by the reward screen's accept callback; RewardSequence waits on it before saving and
    /// opening the mirror.
    /// </summary>
    private bool playerHasReceivedReward;
    /// <summary>
    /// Set by InteractedWithMirrorUI; the last wait in RewardSequence ends once it is true.
    /// </summary>
    private bool playerInteractedWithMirror;
    #endregion

    #region Campaign
    public GameObject CampaignCompleteUI;
    public GameObject ChapterCompleteUI;
    public GameObject NextChapterObject;
    public GameObject AdventureCompleteUI;

    #endregion

    [Header("Debug")]
    public GameObject CTAButtons;
    /// <summary>
    /// Chapter index shared by the selection handlers, LoadChapter and CampaignOpenCharacterSelect.
    /// It is usually copied into the campaign's CurrentChapterIndex when it changes, but the
    /// left/right handlers leave that copy alone.
    /// </summary>
    private int currentSelectedChapter = 0;
    public IEnumerator Start()
    {
        // ExitScene unhooks the input and localisation handlers when a scene load begins, so this
        // subscription must come first.
        SceneLoader.onSceneLoading += ExitScene;
        // Lays out canvases, camera and difficulty before the one-frame wait, so the first visible
        // frame is already in its base state.
        SetInitialState();
        yield return null;

        SessionController.SelectPGRun();
        DayAnimator.SetTrigger("Show");


        CTAButtons.SetActive(!SessionController.IsFullVersion);

        // Handle edge case of partial save file
        if (SessionController.API.Campaign.IsComplete
            && SessionController.Account.Progression.CampaignChaptersUnlocked < SessionController.API.Campaign.Chapters.Count)
        {
            // Example: with 4 chapters and a complete campaign but 3 unlocks saved, unlocks become
            // 4. That matches the chapter count, which the Nightmare check below needs before it
            // shows the adventure start button.
            SessionController.Account.Progression.CampaignChaptersUnlocked = SessionController.API.Campaign.Chapters.Count;
            SessionController.SaveAccount();
        }

        // Done before any later code reads ActiveChapter or CurrentChapterIndex for the completion
        // screens.
        SessionController.API.Campaign.LoadFirstIncompleteChapter();

        // All three are hidden first, and then each branch below turns on at most one of them.
        AdventureModeStartButton.gameObject.SetActive(false);
        AdventureModeDisabledText.SetActive(false);
        AdventureModeDisabledCampaignText.SetActive(false);

        // Non-Nightmare versions show the disabled notice. Nightmare shows the start button once
        // every chapter is unlocked, or in a debug build, and otherwise shows the notice asking
        // for the campaign first.
        if (SessionController.GameVersion != GameVersion.Nightmare)
        {
            AdventureModeStartButton.gameObject.SetActive(false);
            AdventureModeDisabledText.SetActive(true);
            AdventureModeDisabledCampaignText.SetActive(false);
        }
        else if (SessionController.Account.Progression.CampaignChaptersUnlocked == SessionController.API.Campaign.Chapters.Count
                 || Debug.isDebugBuild)
        {
            AdventureModeStartButton.gameObject.SetActive(true);
            AdventureModeDisabledText.SetActive(false);
            AdventureModeDisabledCampaignText.SetActive(false);
        }
        else
        {
            AdventureModeStartButton.gameObject.SetActive(false);
            AdventureModeDisabledText.SetActive(false);
            AdventureModeDisabledCampaignText.SetActive(true);
        }

        // With no session there is nothing to reward or report, so a new session starts at once.
        if (!SessionController.HasSession())
        {
            Debug.Log("No session found.");
            yield return Startup();
            yield break;
        }

        Session session = SessionController.CurrentSession;
        // Returns whenever the session is not complete. The unfinished session is kept and Startup
        // is not called.
        if (!session.IsComplete || (!session.IsComplete && !session.HasStarted))
        {
            Debug.Log(string.Format("Previous session not complete. Finished: {0}. Started: {1}", session.IsComplete, session.HasStarted));
            yield break;
        }

        // Example: unlocks saved as 1 while CurrentChapterIndex is 2 gives 2 unlocks, saved at
        // once. The branch tests below read the raised value.
        if (SessionController.Account.Progression.CampaignChaptersUnlocked < SessionController.API.Campaign.CurrentChapterIndex)
        {
            Debug.Log(string.Format("Setting Chapter Unlocks to {0}", SessionController.API.Campaign.CurrentChapterIndex));
            SessionController.Account.Progression.CampaignChaptersUnlocked = SessionController.API.Campaign.CurrentChapterIndex;
            SessionController.SaveAccount();
        }

        // The finished run's reward plays beside the completion screen; it reads the finished
        // session at once, before Startup below replaces it.
        StartCoroutine(RewardSequence());
        SessionController.API.CheckForAllCampaignCompletionAchievements();
        // Demo builds, and non-full builds that have two or more unlocks or a non-campaign
        // session, get the call-to-action screen. Full builds with a campaign session and four or
        // more unlocks get the campaign screen. Campaign sessions below four unlocks outside the
        // demo get the chapter screen, and anything else gets the adventure screen. Example: full
        // version, campaign, 2 unlocks gives the chapter screen.
        if (SessionController.IsDemo || (!SessionController.IsFullVersion && (SessionController.Account.Progression.CampaignChaptersUnlocked >= 2 || !session.IsCampaign)))
        {
            yield return PrologueCompleteSequence(); // really bad name for this because it's going to be demo complete sequence now... cringe.
        }
        else if (session.IsCampaign && SessionController.Account.Progression.CampaignChaptersUnlocked >= 4 && SessionController.IsFullVersion)
        {
            yield return CampaignCompleteSequence();
        }
        else
            if (session.IsCampaign && SessionController.Account.Progression.CampaignChaptersUnlocked < 4 && !SessionController.IsDemo)
            {
            yield return ChapterCompleteSequence();
        }
        else
        {
            yield return AdventureCompleteSequence();
        }

        Debug.Log("Starting new session sequence.");
        // Each completion sequence only turns its UI on and yields one frame, so the new session
        // starts while that screen is still showing. CloseCampaignCompleteUI hides it later.
        yield return Startup();
    }
    /// <summary>
    /// Handed to PersistentInputManager.AddToActionMap by ToggleStartRunConfirmation and undone by
    /// RemoveControllerKeys. C# events keep one subscription per +=, so each run of this adds
    /// another handler.
    /// </summary>
    public IEnumerator BindControllerKeys()
    {
        PersistentInputManager.s_playerInput.actions["Back"].performed += CloseAllScreenInputCallback;

        PersistentInputManager.s_playerInput.actions["RunScene Chapter Sellection Left"].performed += ToggleSellectedChapterLeft;
        PersistentInputManager.s_playerInput.actions["RunScene Chapter Sellection Right"].performed += ToggleSellectedChapterRight;

        yield return null;
    }

    /// <summary>
    /// Unsubscribed in ExitScene rather than in OnDisable.
    /// </summary>
    private void OnEnable()
    {
        LocalizationManager.OnUpdateLocalization += UpdateLocalisation;
    }

    void ExitScene()
    {
        SceneLoader.onSceneLoading -= ExitScene;

        // The controller handlers are removed only when a controller is in use, matching the
        // condition under which they were added.
        if (SessionController.UsesController)
        {
            PersistentInputManager.RemoveFromActionMap(null, RemoveControllerKeys());
            PersistentInputManager.RemoveFromActionMap(null, RemoveDifficultyControllerKeys());
        }

        LocalizationManager.OnUpdateLocalization -= UpdateLocalisation;
    }


    /// <summary>
    /// Removes one subscription of each handler that BindControllerKeys adds. CloseAllScreens and
    /// ExitScene both call it through RemoveFromActionMap.
    /// </summary>
    public IEnumerator RemoveControllerKeys()
    {
        PersistentInputManager.s_playerInput.actions["Back"].performed -= CloseAllScreenInputCallback;

        PersistentInputManager.s_playerInput.actions["RunScene Chapter Sellection Left"].performed -= ToggleSellectedChapterLeft;
        PersistentInputManager.s_playerInput.actions["RunScene Chapter Sellection Right"].performed -= ToggleSellectedChapterRight;

        yield return null;
    }

    /// <summary>
    /// Only the difficulty label and description are rebuilt on a language change. Other localised
    /// texts keep the language they were set in.
    /// </summary>
    private void UpdateLocalisation()
    {
        SetDificultyText(Difficulty);
    }

    /// <summary>
    /// Steps to the next active chapter button and wraps around. Example: with 3 active buttons and
    /// index 2, it goes to 3 and wraps to 0. Every active button is deselected first, so only one
    /// stays highlighted.
    /// </summary>
    private void ToggleSellectedChapterRight(UnityEngine.InputSystem.InputAction.CallbackContext c)
    {
        currentSelectedChapter++;

        List<ButtonSellectionVisual> currentlyActiveButtons = chapterButtons.Where(x => x.gameObject.activeInHierarchy).ToList();
        currentlyActiveButtons.ForEach(x => x.SetDeSellected());

        // With no active buttons it returns after the increment, so the index is left one higher.
        if (currentlyActiveButtons == null || currentlyActiveButtons.Count == 0)
        {
            return;
        }

        if (currentSelectedChapter >= currentlyActiveButtons.Count())
        {
            currentSelectedChapter = 0;
        }

        currentlyActiveButtons[currentSelectedChapter].SetSellected();
    }

    /// <summary>
    /// Mirror of the right handler. Example: index 0 becomes -1 and wraps to the last active
    /// button, which is 2 when three are shown.
    /// </summary>
    private void ToggleSellectedChapterLeft(UnityEngine.InputSystem.InputAction.CallbackContext c)
    {
        currentSelectedChapter--;

        List<ButtonSellectionVisual> currentlyActiveButtons = chapterButtons.Where(x => x.gameObject.activeInHierarchy).ToList();
        currentlyActiveButtons.ForEach(x => x.SetDeSellected());

        if (currentlyActiveButtons == null || currentlyActiveButtons.Count == 0)
        {
            return;
        }

        if (currentSelectedChapter < 0)
        {
            currentSelectedChapter = currentlyActiveButtons.Count() - 1;
        }

        currentlyActiveButtons[currentSelectedChapter].SetSellected();
    }

    /// <summary>
    /// Shows Greycoat awake, sets the account's run state to Start, plays the morning dialogue and
    /// starts a non-campaign session. It passes 999, the same argument StartGameAdventure and
    /// RestartRunButton use.
    /// </summary>
    IEnumerator Startup()
    {
        SetGreycoatVisual(false);

        DayAnimator.SetTrigger("Show");

        // Prepare session state
        SessionController.Account.RunState = RunState.Start;

        // Prepare environment state
        Environment.ShowMorningDialogueSequence();

        SessionController.SelectPGRun();
        SessionController.StartNewSession(999);

        yield break;
    }

    /// <summary>
    /// The first toggle loads the highest unlocked chapter and leaves the confirmation panel
    /// active, so the second returns at once. LoadChapter then applies the chosen index before the
    /// campaign session starts.
    /// </summary>
    public void PressNextCampaignButton()
    {
        ToggleStartRunConfirmation();
        ToggleStartRunConfirmation();
        LoadChapter(currentSelectedChapter);
        CampaignOpenCharacterSelect();
    }

    /// <summary>
    /// isCampaign is set before StartNewSession, and the chapter index is passed to it. Gold and
    /// starting difficulty are then written into the session StartNewSession produced.
    /// </summary>
    public void CampaignOpenCharacterSelect()
    {
        SessionController.SelectPGRun();
        SessionController.isCampaign = true;

        SessionController.StartNewSession(currentSelectedChapter);
        SessionController.API.Campaign.CurrentChapterIndex = currentSelectedChapter;
        // Example: chapter index 2 or 3 sets gold to 100, while indices 0 and 1 keep whatever gold
        // StartNewSession gave.
        if (currentSelectedChapter > 1)
        {
            SessionController.CurrentSession.Party.Gold = 100;
        }
        SessionController.CurrentSession.StartingDifficulty = Difficulty;

        StartCoroutine(SoundController.Instance.NarrationController.PlayNarration(VoiceOverCategory.BeginCampaign));
        MirrorCanvas.SetActive(false);
        RunCanvas.SetActive(false);
        // artificial AF screen darkening. Much better than unloading the scene.
        FadingScreen.SetActive(true);
        TrophyCanvas.SetActive(false);
        // The Greycoat canvas is hidden after the 0.35 s delay in CloseCountdown, not in this
        // frame.
        StartCoroutine(CloseCountdown());
    }

    /// <summary>
    /// Adventure run: not a campaign, 150 starting gold and the currently selected difficulty, then
    /// the same fade-out as the campaign start.
    /// </summary>
    public void StartGameAdventure()
    {
        SessionController.SelectPGRun();
        SessionController.isCampaign = false;
        SessionController.StartNewSession(999);
        SessionController.CurrentSession.Party.Gold = 150;
        SessionController.CurrentSession.StartingDifficulty = Difficulty;
        SoundController.Instance.PlayEffect(StartGameSound);
        MirrorCanvas.SetActive(false);
        RunCanvas.SetActive(false);
        // artificial AF screen darkening. Much better than unloading the scene.
        FadingScreen.SetActive(true);
        TrophyCanvas.SetActive(false);
        StartCoroutine(CloseCountdown());
    }

    /// <summary>
    /// Builds explicit left/right links. If the adventure button is shown, the order is Back,
    /// Campaign, Adventure, Difficulty; if not, it is Back, Campaign, Difficulty. Directions left
    /// unset in Explicit mode lead nowhere, so up and down do nothing on these buttons.
    /// </summary>
    private void SetupStartButtonNavigation()
    {
        // backbutton right, if adventure start then startcampagin right
        // if start bckbutton, if adventure start then startcampaign left
        // adventure start if startcampagin right up then difficulty left up


        if (AdventureModeStartButton.gameObject.activeInHierarchy)
        {
            Navigation navigationCampaign = new Navigation { mode = Navigation.Mode.Explicit };
            navigationCampaign.selectOnRight = AdventureModeStartButton;
            navigationCampaign.selectOnLeft = BackButton;
            StartCampaignButton.navigation = navigationCampaign;

            Navigation navigationAdventure = new Navigation { mode = Navigation.Mode.Explicit };
            navigationAdventure.selectOnLeft = StartCampaignButton;
            navigationAdventure.selectOnRight = ChangeDificultyButton;
            AdventureModeStartButton.navigation = navigationAdventure;
            Navigation navigation = new Navigation { mode = Navigation.Mode.Explicit };
            navigation.selectOnLeft = AdventureModeStartButton;
            ChangeDificultyButton.navigation = navigation;
        }
        else
        {
            Navigation navigationCampaign = new Navigation { mode = Navigation.Mode.Explicit };
            navigationCampaign.selectOnRight = ChangeDificultyButton;
            navigationCampaign.selectOnLeft = BackButton;
            StartCampaignButton.navigation = navigationCampaign;
            Navigation navigation2 = new Navigation { mode = Navigation.Mode.Explicit };
            navigation2.selectOnLeft = StartCampaignButton;
            ChangeDificultyButton.navigation = navigation2;
        }
        // Gives controller focus to the campaign start button once the links are in place.
        PersistentInputManager.SetFirstSelected(StartCampaignButton.gameObject);
    }

    private IEnumerator CloseCountdown() // there's something weird with greycoatcanvas being ready to enable until a restart
    {
        // WaitForSeconds uses scaled time, so the delay stretches or stops with Time.timeScale.
        yield return new WaitForSeconds(0.35f);
        GreycoatCanvas.SetActive(false);
    }

    IEnumerator ChapterCompleteSequence()
    {
        NextChapterObject.SetActive(false);
        SessionController.SaveAccount(); // fix: account saved after chapter complete not all story chapters complete.

        // The title shows the raw CurrentChapterIndex value, and the same value becomes the
        // selected chapter and the unlock floor.
        int currentChapter = SessionController.API.Campaign.CurrentChapterIndex;
        string ChapterCompleteTitle = $"You've completed Chapter {currentChapter}!";
        Debug.Log(ChapterCompleteTitle);
        Debug.Log($"Chapters completed: {SessionController.Account.Progression.CampaignChaptersUnlocked}");
        currentSelectedChapter = currentChapter;
        SessionController.API.Campaign.CurrentChapterIndex = currentSelectedChapter;
        if (SessionController.Account.Progression.CampaignChaptersUnlocked < SessionController.API.Campaign.CurrentChapterIndex)
        {
            SessionController.Account.Progression.CampaignChaptersUnlocked = currentChapter;
            SessionController.SaveAccount();
        }

        // The full version names the next chapter below four unlocks, and the non-full branch
        // below does the same below two unlocks. Each pair has an else branch, so one title is
        // always built and the unlocalised first string only reaches the log. Example: full
        // version, 2 unlocks, an active chapter gives a title with that chapter's localised name,
        // and the next-chapter button shows.
        if (SessionController.IsFullVersion && SessionController.API.Campaign.ActiveChapter != null && SessionController.Account.Progression.CampaignChaptersUnlocked < 4)
        {
            // Looks up the ActiveChapter's design card by name to get its localised display name.
            ChapterDataCard card = GameDesign.GetDataCard(SessionController.API.Campaign.ActiveChapter.Name) as ChapterDataCard;
            ChapterCompleteTitle = $"{LocalizationHandler.Localize("You've completed Chapter")} {currentChapter}!\n{LocalizationHandler.Localize("Continue Greycoat's quest in")} {card.LocalizedDisplayName}!";
            NextChapterObject.SetActive(true);
        }
        else if (SessionController.IsFullVersion)
        {
            ChapterCompleteTitle = $"{LocalizationHandler.Localize("You've completed Chapter")} {currentChapter}!";
            NextChapterObject.SetActive(false);
        }

        if (!SessionController.IsFullVersion && SessionController.API.Campaign.ActiveChapter != null && SessionController.Account.Progression.CampaignChaptersUnlocked < 2)
        {
            ChapterDataCard card = GameDesign.GetDataCard(SessionController.API.Campaign.ActiveChapter.Name) as ChapterDataCard;
            ChapterCompleteTitle = $"{LocalizationHandler.Localize("You've completed Chapter")} {currentChapter}!\n{LocalizationHandler.Localize("Continue Greycoat's quest in")} {card.LocalizedDisplayName}!";
            NextChapterObject.SetActive(true);
        }
        else if (!SessionController.IsFullVersion)
        {
            ChapterCompleteTitle = $"{LocalizationHandler.Localize("You've completed Chapter")} {currentChapter}!";
            NextChapterObject.SetActive(false);
        }

        StartCoroutine(SoundController.Instance.NarrationController.PlayNarration(VoiceOverCategory.ChapterCompleted));


        ChapterCompleteText.text = ChapterCompleteTitle;
        Debug.Log($"CHAPTER IS COMPLETE YAY!");
        ChapterCompleteUI.SetActive(true);
        yield return null;
    }

    IEnumerator CampaignCompleteSequence()
    {
        SessionController.SaveAccount();

        StartCoroutine(SoundController.Instance.NarrationController.PlayNarration(VoiceOverCategory.ChapterCompleted));
        Debug.Log($"CAMPAIGN IS COMPLETE YAY!");
        CampaignCompleteUI.SetActive(true);
        yield return null;
    }
    IEnumerator AdventureCompleteSequence()
    {
        // The adventure completion count goes up before the save, so the new count is written to
        // the account.
        SessionController.Account.Progression.AdventureModeCompletions += 1;

        SessionController.SaveAccount();

        StartCoroutine(SoundController.Instance.NarrationController.PlayNarration(VoiceOverCategory.ChapterCompleted));
        Debug.Log($"ADVENTURE IS COMPLETE YAY!");
        AdventureCompleteUI.SetActive(true);
        yield return null;
    }

    IEnumerator PrologueCompleteSequence() // really bad name for this because it's going to be demo complete sequence now... cringe.
    {
        SessionController.SaveAccount();

        StartCoroutine(SoundController.Instance.NarrationController.PlayNarration(VoiceOverCategory.ChapterCompleted));
        Debug.Log($"PROLOGUE IS COMPLETE YAY!");
        // The call-to-action buttons are turned on here even in builds where Start hid them.
        RunEndCTAScreen.SetActive(true);
        CTAButtons.SetActive(true);
        yield return null;
    }

    /// <summary>
    /// Hides all four completion screens at once, whichever one was shown.
    /// </summary>
    public void CloseCampaignCompleteUI()
    {
        RunEndCTAScreen.SetActive(false);
        ChapterCompleteUI.SetActive(false);
        CampaignCompleteUI.SetActive(false);
        AdventureCompleteUI.SetActive(false);
    }

    IEnumerator RewardSequence()
    {
        Debug.Log("Reward sequence");

        // Start reaches this only after finding the session complete, but the check here keeps a
        // direct call from showing a reward for an unfinished run.
        if (!SessionController.CurrentSession.IsComplete)
        {
            Debug.Log("Previous session was not finished.");
            yield break;
        }

        // Both flags are reset so waits left over from an earlier reward cannot end this one
        // early.
        playerHasReceivedReward = false;
        playerInteractedWithMirror = false;

        yield return ShowReward();
        // The reward screen's acceptRewardCallback sets the flag that releases this wait, and the
        // account is only saved once the reward is shown.
        yield return new WaitUntil(() => playerHasReceivedReward == true);

        SessionController.SaveAccount();
        // OpenMirror only swaps the run canvas for the mirror canvas; it neither closes other
        // screens nor moves the camera.
        OpenMirror();
        yield return new WaitUntil(() => playerInteractedWithMirror == true);
    }

    /// <summary>
    /// Called by the mirror UI to end RewardSequence's last wait.
    /// </summary>
    public void InteractedWithMirrorUI()
    {
        playerInteractedWithMirror = true;
    }

    public IEnumerator ShowReward()
    {
        Debug.Log("Showing reward");
        Session previousSession = SessionController.CurrentSession;
        UntamedTactics.Overworld.Domain.OverworldAPI api = SessionController.API;
        // The total is the sum of the breakdown's second values. Example: entries worth 10 and 25
        // give 35.
        yield return RewardUI.ShowSync(previousSession.ScoreBreakdown, previousSession.ScoreBreakdown.Sum(t => t.Item2),
            acceptRewardCallback: () =>
            {
                playerHasReceivedReward = true;
            });
    }

    /// <summary>
    /// Only swaps the sprite on GreycoatVisual's image; whether the visual is enabled is managed
    /// elsewhere.
    /// </summary>
    public void SetGreycoatVisual(bool isSleeping)
    {
        GreycoatVisual.Image.sprite = isSleeping ? GreycoatSleeping : GreycoatAwake;
    }

    /// <summary>
    /// The canvases are reset before CloseAllScreens, which resets the camera and relights the
    /// fire. The saved difficulty is applied last, while firstTimeDone is still false, so it makes
    /// no sound and no save.
    /// </summary>
    private void SetInitialState()
    {
        ReturnFromCharacterSelection();
        HideInfo();
        CloseAllScreens();
        SoundController.Instance.PlayMusic(Music, 1.5f);
        SelectDifficulty(SessionController.Account.Progression.DifficultyMode);
    }

    public void ShowInfo(string title, string description)
    {
        InfoTitle.text = title;
        // Two trailing newlines are added to every description.
        InfoDescription.text = description + "\n\n";
        InfoPanel?.SetActive(true);
    }

    public void HideInfo()
    {
        if (InfoPanel != null)
        {
            InfoPanel.SetActive(false);
        }
    }

    /// <summary>
    /// Returns if the panel is already open. The Greycoat visual is hidden here, and
    /// SelectDifficulty turns it back on when a difficulty is chosen.
    /// </summary>
    public void ToggleDifficulty()
    {
        if (DifficultyObject.activeSelf == true)
        {
            return;
        }

        GreycoatVisual.enabled = false;

        if (SessionController.UsesController)
        {
            // Binding before CloseAllScreens is fine: that call removes the difficulty binding
            // only while DifficultyObject is active, and the early return above rules that out.
            PersistentInputManager.AddToActionMap(null, BindDifficultyControllerKeys());
        }

        SoundController.Instance.PlayEffect(SelectBannerSound);
        // Passing false keeps the camera from resetting and the fire from relighting, since the
        // camera moves to the difficulty view next.
        CloseAllScreens(false);
        CameraMover.CameraToRoomObject(DifficultyCamera);
        FireObject.SetActive(false);

        DifficultyObject.SetActive(true);
        CloseButtonObject.SetActive(true);

        // Gives controller focus to the panel's current selection after it becomes active.
        DifficultyObject.GetComponent<FirstSelectedUIComponent>().SellectCurrenltySellected();

    }

    public IEnumerator BindDifficultyControllerKeys()
    {
        // Ties the Back action to closing the difficulty panel. Opening the panel again adds
        // another subscription.
        PersistentInputManager.s_playerInput.actions["Back"].performed += InvokeDifficultyClose;

        yield return null;
    }

    /// <summary>
    /// This is called when closing this window to switch input modes
    /// </summary>
    public IEnumerator RemoveDifficultyControllerKeys()
    {
        PersistentInputManager.s_playerInput.actions["Back"].performed -= InvokeDifficultyClose;

        yield return null;
    }

    /// <summary>
    /// Ignored while the settings menu is open, so Back closes settings first. It removes its own
    /// binding and then closes everything with a camera reset.
    /// </summary>
    public void InvokeDifficultyClose(UnityEngine.InputSystem.InputAction.CallbackContext c)
    {
        if (MenuSettings.settingsOpend)
        {
            return;
        }

        if (SessionController.UsesController)
        {
            PersistentInputManager.RemoveFromActionMap(null, RemoveDifficultyControllerKeys());
        }

        CloseAllScreens();
    }

    /// <summary>
    /// Returns if the mirror is already open. Otherwise it plays the open sound and narration,
    /// closes other screens without zooming, and frames the mirror camera.
    /// </summary>
    public void ToggleMirror()
    {
        if (MirrorCanvas.activeSelf == true)
        {
            return;
        }

        SoundController.Instance.PlayEffect(OpenMirrorSound);
        SoundController.Instance.PlayVoiceTrack(MirrorNarration);

        CloseAllScreens(false);
        CameraMover.CameraToRoomObject(MirrorCamera);
        FireObject.SetActive(false);

        MirrorCanvas.SetActive(true);
        CloseButtonObject.SetActive(true);
    }

    /// <summary>
    /// Returns if the panel is already open. Otherwise it binds the controller handlers and shows
    /// the highest unlocked chapter. The first N chapter buttons appear, and the selection and
    /// CurrentChapterIndex point at that chapter.
    /// </summary>
    public void ToggleStartRunConfirmation()
    {
        if (StartRunConfirmation.activeSelf == true)
        {
            return;
        }

        StartCoroutine(SoundController.Instance.NarrationController.PlayNarration(VoiceOverCategory.BeginCampaign));
        CloseAllScreens(false);
        CameraMover.CameraToRoomObject(StoryCamera);
        FireObject.SetActive(false);

        if (SessionController.UsesController)
        {
            PersistentInputManager.AddToActionMap(null, BindControllerKeys());
        }

        int unlockedChapter = SessionController.Account.Progression.CampaignChaptersUnlocked;
        if (unlockedChapter >= SessionController.API.Campaign.Chapters.Count) // account chapters is off by one
        {
            // Example: 4 chapters with 4 unlocks gives index 3, the last chapter, which keeps the
            // list index in range.
            unlockedChapter = SessionController.API.Campaign.Chapters.Count - 1;
        }
        ChapterDataCard card = SessionController.GetDataCard(SessionController.API.Campaign.Chapters[unlockedChapter].Name) as ChapterDataCard;
        ChapterImage.sprite = card.Sprite;
        ChapterSummary.text = $"<b>{card.LocalizedDisplayName}</b>\n\n{card.GetFormattedLocalisedDescriptionNoRange(1)}\n";


        foreach (var item in chapterButtons)
        {
            item.gameObject.SetActive(false);
        }

        ChapterSelectionObject.SetActive(false);

        // Matches the card's unlocalised DisplayName. The first chapter leaves the selector
        // hidden; the second to fourth chapters show that many buttons and select the last one.
        // Any other name falls back to index 0 with no buttons.
        switch (card.DisplayName)
        {
            case "Chapter I: A Strange Land":
                currentSelectedChapter = 0;
                break;
            case "Chapter II: The Merchant King":
                currentSelectedChapter = 1;
                for (int i = 0; i < 2; i++)
                {
                    chapterButtons[i].gameObject.SetActive(true);
                }
                ChapterSelectionObject.SetActive(true);
                break;
            case "Chapter III: Uncivil War":
                currentSelectedChapter = 2;
                for (int i = 0; i < 3; i++)
                {
                    chapterButtons[i].gameObject.SetActive(true);
                }
                ChapterSelectionObject.SetActive(true);
                break;
            case "Chapter IV: Vengeance":
                currentSelectedChapter = 3;
                for (int i = 0; i < 4; i++)
                {
                    chapterButtons[i].gameObject.SetActive(true);
                }
                ChapterSelectionObject.SetActive(true);

                break;
            default:
                currentSelectedChapter = 0;
                break;
        }

        SessionController.API.Campaign.CurrentChapterIndex = currentSelectedChapter;


        StartRunConfirmation.SetActive(true);
        CloseButtonObject.SetActive(true);

        // A button is highlighted only when the controller is the active input, so mouse users see
        // no preselected chapter.
        if (SessionController.UsesController && PersistentInputManager.controlerSupportActivated && PersistentInputManager.IsControllerActive)
        {
            chapterButtons[currentSelectedChapter].SetSellected();
        }
        SetupStartButtonNavigation();
    }

    /// <summary>
    /// Same wrap-around step as ToggleSellectedChapterRight, but it also writes the new index into
    /// CurrentChapterIndex. It has no check for an empty button list.
    /// </summary>
    private void ToggleSellectedChapter(UnityEngine.InputSystem.InputAction.CallbackContext c)
    {
        currentSelectedChapter++;

        List<ButtonSellectionVisual> currentlyActiveButtons = chapterButtons.Where(x => x.gameObject.activeInHierarchy).ToList();
        currentlyActiveButtons.ForEach(x => x.SetDeSellected());

        if (currentSelectedChapter >= currentlyActiveButtons.Count())
        {
            currentSelectedChapter = 0;
        }

        SessionController.API.Campaign.CurrentChapterIndex = currentSelectedChapter;

        currentlyActiveButtons[currentSelectedChapter].SetSellected();
    }

    /// <summary>
    /// Acts only while the Greycoat canvas is active, so Back does nothing once CloseCountdown has
    /// hidden it after a run starts.
    /// </summary>
    public void CloseAllScreenInputCallback(UnityEngine.InputSystem.InputAction.CallbackContext c)
    {
        if (GreycoatCanvas.activeInHierarchy)
        {
            CloseAllScreens();
        }
    }

    public void CloseAllScreens(bool zoom = true)
    {
        // Read before anything is hidden, so the focus reset at the end reflects whether a panel
        // was open on entry.
        var screenOpend = IsAnyScreenOpenend();


        if (SessionController.UsesController)
        {
            // Run-panel handlers are removed on every close when a controller is used. The
            // difficulty handler is removed only while that panel is still open, matching when
            // ToggleDifficulty added it.
            PersistentInputManager.RemoveFromActionMap(null, RemoveControllerKeys());
            if (DifficultyObject.activeSelf)
            {
                PersistentInputManager.RemoveFromActionMap(null, RemoveDifficultyControllerKeys());
            }
        }

        if (GreycoatCanvas.activeInHierarchy == false)
        {
            GreycoatCanvas.SetActive(true);
        }

        if (RunCanvas.activeInHierarchy == false)
        {
            RunCanvas.SetActive(true);
        }


        DifficultyObject.SetActive(false);
        MementosObject.SetActive(false);
        TrophyCanvas.SetActive(false);
        MirrorCanvas.SetActive(false);
        CharacterSelectionCanvas.SetActive(false);

        CloseButtonObject.SetActive(false);

        StartRunConfirmation.SetActive(false);

        // The reward screen is hidden too, even if RewardSequence is still waiting on it.
        RewardUI.Hide();

        if (zoom)
        {
            CameraMover.ResetWorldCamera();

            // Stops any pending relight so repeated closes within 0.3 s leave only one waiting
            // coroutine.
            if (fireMove != null)
            {
                StopCoroutine(fireMove);
            }

            fireMove = StartCoroutine(ActivateFire());
        }

        if (screenOpend)
        {
            firstSelected.SetCurrenltySellected(null, false);
        }
    }

    /// <summary>
    /// Holds the pending ActivateFire coroutine so CloseAllScreens can cancel it.
    /// </summary>
    Coroutine fireMove;
    private IEnumerator ActivateFire()
    {
        yield return new WaitForSeconds(0.3f);
        FireObject.SetActive(true);
    }

    /// <summary>
    /// Checks only these six panels. The info panel, reward screen and completion screens do not
    /// count as open.
    /// </summary>
    bool IsAnyScreenOpenend()
    {
        if (DifficultyObject != null && DifficultyObject.activeInHierarchy == true)
        {
            return true;
        }
        if (MementosObject != null && MementosObject.activeInHierarchy == true)
        {
            return true;
        }
        if (TrophyCanvas != null && TrophyCanvas.activeInHierarchy == true)
        {
            return true;
        }
        if (MirrorCanvas != null && MirrorCanvas.activeInHierarchy == true)
        {
            return true;
        }
        if (CharacterSelectionCanvas != null && CharacterSelectionCanvas.activeInHierarchy == true)
        {
            return true;
        }
        if (StartRunConfirmation != null && StartRunConfirmation.activeInHierarchy == true)
        {
            return true;
        }
        return false;
    }

    public void RestartRunButton()
    {
        SessionController.StartNewSession(999);
    }

    /// <summary>
    /// Every call stores the choice in PlayerPrefs and updates the visuals. Only calls after the
    /// first also play sounds, shake the banner, save DifficultyMode and play the voice-over line
    /// indexed by nr.
    /// </summary>
    public void SelectDifficulty(int nr)
    {
        if (firstTimeDone == true)
        {
            SoundController.Instance.PlayEffect(SelectSound);
            SoundController.Instance.PlayEffect(SelectBannerSound);

            UIShakeDifficulty.ShakeScreen();

            SessionController.Account.Progression.DifficultyMode = nr;
            SessionController.SaveAccount();

            if (SoundController.Instance.VoiceOverController.CanGetVoiceOver(new List<VoiceOverCategory> { VoiceOverCategory.SelectDifficultyBegun }))
            {
                var vo = SoundController.Instance.VoiceOverController.GetVoiceOverDataCard(new List<VoiceOverCategory> { VoiceOverCategory.SelectDifficultyBegun });
                SoundController.Instance.PlayVoiceOverById(vo, nr);
            }
        }

        PlayerPrefs.SetInt("Difficulty", nr);

        Difficulty = nr;
        // Throws if nr is outside the DifficultyButtons array, before any visuals are updated.
        SelectedDifficultyButton = DifficultyButtons[nr];
        SetDificultyText(nr);

        string currentText = LocalizationHandler.Localize("Current");
        // Values other than 0 to 3 leave the sprites and current-difficulty text unchanged.
        switch (nr)
        {
            case 0:
                DifficultyVisual.HoverSpriteDay = NormalGlow;
                DifficultyVisual.NeutralSpriteDay = Normal;
                DifficultyVisual.Image.sprite = Normal;
                CurrentDifficultyText.text = $"{currentText}: {LocalizationHandler.Localize("Beginner")}";
                break;
            case 1:
                DifficultyVisual.HoverSpriteDay = HardGlow;
                DifficultyVisual.NeutralSpriteDay = Hard;
                DifficultyVisual.Image.sprite = Hard;
                CurrentDifficultyText.text = $"{currentText}: {LocalizationHandler.Localize("Adventurer")}";
                break;
            case 2:
                DifficultyVisual.HoverSpriteDay = ExpertGlow;
                DifficultyVisual.NeutralSpriteDay = Expert;
                DifficultyVisual.Image.sprite = Expert;
                CurrentDifficultyText.text = $"{currentText}: {LocalizationHandler.Localize("Expert")}";

                break;
            case 3:
                DifficultyVisual.HoverSpriteDay = TacticianGlow;
                DifficultyVisual.NeutralSpriteDay = Tactician;
                DifficultyVisual.Image.sprite = Tactician;
                CurrentDifficultyText.text = $"{currentText}: {LocalizationHandler.Localize("Tactician")}";


                break;
        }

        // Every later call now counts as a player choice.
        firstTimeDone = true;

        // Turns the Greycoat visual back on after ToggleDifficulty hid it.
        GreycoatVisual.enabled = true;
    }

    /// <summary>
    /// Builds the difficulty label and fills the description from that difficulty's run data card.
    /// A null description becomes an empty string, and values other than 0 to 3 change neither
    /// text.
    /// </summary>
    void SetDificultyText(int nr)
    {
        switch (nr)
        {
            case 0:
                DifficultyModeSelectionText.text = $"{LocalizationHandler.Localize("Difficulty")}: {LocalizationHandler.Localize("Beginner")}";
                DifficultyDescription.text = LocalizationHandler.Instance.GetSODescription(GameDesign.GetDataCard("Beginner_run")) ?? "";
                break;
            case 1:
                DifficultyModeSelectionText.text = $"{LocalizationHandler.Localize("Difficulty")}: {LocalizationHandler.Localize("Adventurer")}";
                DifficultyDescription.text = LocalizationHandler.Instance.GetSODescription(GameDesign.GetDataCard("Adventurer_run")) ?? "";
                break;
            case 2:
                DifficultyModeSelectionText.text = $"{LocalizationHandler.Localize("Difficulty")}: {LocalizationHandler.Localize("Expert")}";
                DifficultyDescription.text = LocalizationHandler.Instance.GetSODescription(GameDesign.GetDataCard("Expert_run")) ?? "";
                break;
            case 3:
                DifficultyModeSelectionText.text = $"{LocalizationHandler.Localize("Difficulty")}: {LocalizationHandler.Localize("Tactician")}";
                DifficultyDescription.text = LocalizationHandler.Instance.GetSODescription(GameDesign.GetDataCard("Tactician_run")) ?? "";
                break;
        }
    }

    /// <summary>
    /// Used by RewardSequence; unlike ToggleMirror it leaves the camera, fire and other screens as
    /// they are.
    /// </summary>
    public void OpenMirror()
    {
        SoundController.Instance.PlayEffect(SelectSound);
        MirrorCanvas.SetActive(true);
        RunCanvas.SetActive(false);
    }

    public void CloseMirror()
    {
        SoundController.Instance.PlayEffect(SelectSound);
        MirrorCanvas.SetActive(false);
        RunCanvas.SetActive(true);
    }

    /// <summary>
    /// Puts back the base layout of run, Greycoat and hidden mirror and character-selection
    /// canvases. SetInitialState also uses it.
    /// </summary>
    public void ReturnFromCharacterSelection()
    {
        MirrorCanvas.SetActive(false);
        RunCanvas.SetActive(true);
        GreycoatCanvas.SetActive(true);
        CharacterSelectionCanvas.SetActive(false);
    }

    public void ReturnToMainMenu()
    {
        SceneLoader.Instance.LoadLevel(Level.TitleScreen);
    }

    public void PlayCloseSound()
    {
        SoundController.Instance.PlayEffect(SelectSound);
    }

    public void OpenGiftTrack()
    {
        GiftTrackUI.gameObject.SetActive(true);
        // The object is activated before Setup runs.
        GiftTrackUI.Setup();
    }

    public void LoadChapter(int chapterNr)
    {
        // Indexes Chapters directly, so chapterNr must be a valid chapter index. A non-chapter
        // card returns before anything changes.
        ChapterDataCard cardChapter = SessionController.GetDataCard(SessionController.API.Campaign.Chapters[chapterNr].Name) as ChapterDataCard;
        if (cardChapter == null)
            return;

        currentSelectedChapter = chapterNr;
        SessionController.API.Campaign.CurrentChapterIndex = currentSelectedChapter;

        ChapterImage.sprite = cardChapter.Sprite;
        // Uses the card's plain LocalizedDescription, while ToggleStartRunConfirmation uses the
        // formatted description.
        ChapterSummary.text = $"<b>{cardChapter.LocalizedDisplayName}</b>\n\n{cardChapter.LocalizedDescription}\n";

        // All entries are hidden, then only the chosen chapter's entry is shown.
        foreach (var item in ChapterSelectEnabledObjects)
        {
            item.SetActive(false);
        }

        ChapterSelectEnabledObjects[chapterNr].SetActive(true);
    }



}
