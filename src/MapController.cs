/*
 * Runs the world-map scene. Start sends a completed session straight to the run level. Otherwise
 * it plays map music, waits for the tutorial sequence and calls SetupRegions, which reads the
 * session API and chooses one of three map states: boss fight, inside a region, or choosing a
 * region. Choosing a region or encounter starts coroutines that walk the party portraits to a
 * point and then load a battle, open dialogue or open a vendor. Finished encounters arrive through
 * the OnFinishEncounter event and feed HighlightCurrentOptions. After a reward is shown, its
 * callback completes the region encounter and rebuilds either the whole map or the current
 * options.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Nest.Core.Util;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using Range = Nest.Core.Util.RNG;
using Dorrador.DialogueSystem.DataContainers;
using UnityEngine.InputSystem;
using UntamedTactics.Overworld.Domain.GameDesign.WorldSetup;

public class MapController : MonoBehaviour
{
    public SessionController SessionController;
    public UIShake UIShake;
    public VendorWorldMap Vendor;
    public WorldmapNavigationController navigationController;
    public GameObject GameCompletePanel;
    public QuestRewardUI QuestRewardUI;
    /// <summary>
    /// Set only by ZoomInOnRegion and ZoomRegionStartup. SetupRegionNavigation switches to the
    /// regions navigation state only while this is null, and FinishEncounter refreshes encounters
    /// through it.
    /// </summary>
    public RegionVisual currentRegionVisual { get; private set; }
    /// <summary>
    /// Compared with each hero's DisplayName in SetPartyPortraitImage so that, in campaigns, the
    /// matching hero takes the first portrait slot.
    /// </summary>
    [Header("Party")] public string PartyLeadersName = "Greycoat";

    public GameObject RegionTitle;
    public TextMeshProUGUI RegionTitleText;

    /// <summary>
    /// ResetMap uses this to play the click and zoom-out sounds only when the map is reset while a
    /// region is current.
    /// </summary>
    public bool RegionIsSelected => SessionController.CurrentRegion != null;

    public TutorialVideoUI Tutorial;

    [Header("Regions")] public RegionVisual[] regions;
    public CampRegion CampRegion;
    public BossEncounterMapVisual SelectedBossEncounter;
    public Button ReturnToCampButton;
    public Button LeaveRegionButton;

    [Header("Encounters")] public GameObject EncounterInfoPanel;
    public Image EncounterIcon;
    public TextMeshProUGUI EncounterTitle;
    public TextMeshProUGUI EncounterGoal;
    private bool hasRefreshed;

    /// <summary>
    /// Set in SelectEncounter and read by SelectEncounterCountdown and FinishEncounter, so it holds
    /// the most recently chosen encounter point.
    /// </summary>
    public EncounterMapVisual SelectedEncounterVisual { get; private set; }

    /// <summary>
    /// HighlightCurrentOptions and SelectEncounter call into this without a null check, so
    /// SetupRegions or SelectRegion must assign it first.
    /// </summary>
    public RegionVisual SelectedRegionVisual { get; private set; }

    [Header("Map Visuals")] public GameObject SeaNormal;
    public GameObject SeaBoss;

    /// <summary>
    /// In adventure mode SelectRegion picks one entry at random each time a region is entered; a
    /// null entry means no dialogue is opened.
    /// </summary>
    public DialogueContainer[] RandomRegionDialogues;

    [Header("Dialogue Encounters")] public DialogueController DialogueController;
    public GameObject DialogueCanvas;

    /// <summary>
    /// PartyPortraitObject and PartySpriteRenderer are indexed together in SetPartyPortraitImage,
    /// up to PartySpriteRenderer.Length, so this array needs at least as many entries. MoveParty
    /// also indexes slots 0, 1 and 2 directly.
    /// </summary>
    public GameObject[] PartyPortraitObject;
    public SpriteRenderer[] PartySpriteRenderer;

    [Header("Sound")] public AudioClip ZoomInSound;
    public AudioClip StartBattleSound;
    public AudioClip ZoomOutSound;
    public AudioClip ClickSound;
    public AudioClip WorldMapMusic;
    public AudioClip[] FootstepsGround;
    public AudioClip[] MusicMapHumblewood;

    public CharacterScreen CharacterScreen;
    public UntamedTactics.Overworld.Domain.OverworldAPI API => SessionController.API;
    /// <summary>
    /// Reset to false in Start and set by the first RewardWisdom call, so at most one wisdom loot
    /// is granted per map scene load.
    /// </summary>
    private bool hasLootedWisdom;

    /// <summary>
    /// Set to true by ResetMap, HighlightCurrentOptions and the end of SelectEncounterCountdown. No
    /// code in this class sets it back to false.
    /// </summary>
    public bool loadingReady = false;

    public GameObject MenuExitButton;
    public GameObject MenuLeaveButton;
    /// <summary>
    /// Filled by SetupRegionNavigation. CurrentRegionNumber indexes into it and wraps in
    /// NextRegionButton and PreviousRegionButton.
    /// </summary>
    public Button[] RegionButtons;
    public int CurrentRegionNumber;

    [Header("Debug")] public GameObject FeedbackButtonObject;

    /// <summary>
    /// Used as a duration in seconds: each portrait's lerp in MoveToTarget lasts this long, and
    /// MoveParty waits this long after starting the last portrait.
    /// </summary>
    private float movementSpeed = 1f;
    /// <summary>
    /// Keeps the PlayMovementSounds loop running; MoveParty clears it once the last portrait's walk
    /// time has passed.
    /// </summary>
    private bool partyIsMoving = false;
    /// <summary>
    /// Set during the first reward pass for a bonus region so the restarted ShowRewardRoutine
    /// grants an artefact instead of the upgrade. Cleared after the region encounter is completed.
    /// </summary>
    private bool rewardingBonusRegionArtefacts;

    /// <summary>
    /// Unity runs this Start as a coroutine, so the tutorial wait below delays region setup without
    /// blocking the frame.
    /// </summary>
    private IEnumerator Start()
    {
        //If it's a complete campaign it gets redirected
        if (SessionController.CurrentSession.IsComplete)
        {
            // A completed session closes the quest log and leaves for the run level, skipping all
            // map setup.
            CharacterUI.Instance.QuestUI.ToggleQuestLog(false);
            LoadRun();
            yield break;
        }

        hasLootedWisdom = false;
        SceneLoader.Instance.SetLevel(Level.WorldMap);

        // Humblewood DLC
        if (SessionController.DlcHumblewoodIsActive && SoundController.Instance.optionsData.HumblewoodDLCContentActive)
        {
            // Unity's integer Random.Range excludes the maximum, so any track can be picked; the
            // array must not be empty.
            SoundController.Instance.PlayMusic(MusicMapHumblewood[Random.Range(0, MusicMapHumblewood.Length)], 1.5f);
        }
        else
        {
            SoundController.Instance.PlayMusic(WorldMapMusic, 1.5f);
        }

        //Display tutorial video
        yield return StartCoroutine(Tutorial.TutorialSequence());

        //sets the first selected Region for controller
        navigationController.currentSelected = null;

        // This runs only after the tutorial sequence coroutine has finished, so the map is built
        // behind the tutorial rather than during it.
        SessionController.API.VisitMap();
        SetupRegions();
        SetPartyPortraitImage();
        CharacterUI.Instance?.QuestUI.Initialize();

        // The feedback button shows only in builds that are neither the full version nor the
        // prologue.
        FeedbackButtonObject.SetActive(!SessionController.IsFullVersion &&
                                       SessionController.GameVersion != GameVersion.Prologue);

        // Narration is delayed until the tutorial and any controller UI have closed.
        yield return StartCoroutine(StartDialogueDelay());
    }

    /// <summary>
    /// Polls every 0.25 s while the tutorial visual is active. When controller support is on and a
    /// controller is in use, it also polls until no UI is open. It then pauses 1 s and starts the
    /// overworld narration.
    /// </summary>
    private IEnumerator StartDialogueDelay()
    {
        while (Tutorial.VisualObject.activeInHierarchy)
        {
            yield return new WaitForSeconds(0.25f);
        }

        if (PersistentInputManager.controlerSupportActivated && PersistentInputManager.IsControllerActive)
        {
            while (InputControllerManager.AnyUIopen())
            {
                yield return new WaitForSeconds(0.25f);
            }
        }

        //sets the first selected Region for controller
        navigationController.currentSelected = null;
        yield return new WaitForSeconds(1f);

        // The narration coroutine is started on this MonoBehaviour, so Unity stops it if this
        // object is disabled or destroyed.
        StartCoroutine(SoundController.Instance.NarrationController.PlayNarration(VoiceOverCategory.Overworld_Map));
    }

    public void Restart()
    {
        // Restart goes to the camp level rather than reloading the map.
        LoadCamp();
    }

    public void Exit()
    {
        Application.Quit();
    }

    /// <summary>
    /// Unity calls OnEnable before Start, so SessionController and its API must already be assigned
    /// when the object is enabled. OnDisable removes the same two handlers so repeated enables do
    /// not stack subscriptions.
    /// </summary>
    private void OnEnable()
    {
        SessionController.API.OnGainUpgrades += RewardWisdom;
        EventHandler.Instance.Subscribe<EventHandler.OnFinishEncounter>(FinishEncounter);
    }

    private void OnDisable()
    {
        SessionController.API.OnGainUpgrades -= RewardWisdom;
        EventHandler.Instance.Unsubscribe<EventHandler.OnFinishEncounter>(FinishEncounter);
    }


    /// <summary>
    /// Builds the display order of the heroes and fills the portrait slots. Example: campaign
    /// heroes [A, Greycoat, B] with three renderers become [Greycoat, A, B]. With only two heroes,
    /// the third slot is hidden. Every hero named like the leader is skipped in the loop, so only
    /// the first of them is shown.
    /// </summary>
    public void SetPartyPortraitImage()
    {
        
        var reorderdList = new List<UntamedTactics.Overworld.Domain.GameDesign.Battle.Hero>();

        if (SessionController.isCampaign)
        {
            if (SessionController.CurrentSession.Party.Heroes.Exists(x => x.DisplayName == PartyLeadersName))
            {
                // Make the party leader the first hero
                reorderdList.Add(SessionController.CurrentSession.Party.Heroes.FirstOrDefault(x =>
                    x.DisplayName == PartyLeadersName));
            }

            //Add the rest of the party in no particular order but ignoring the hero added first
            SessionController.CurrentSession.Party.Heroes.ForEach(x =>
            {
                if (x.DisplayName != PartyLeadersName)
                {
                    reorderdList.Add(x);
                }
            });
        }
        else
        {
            // In adventure mode the party's own list is used as is, with no leader reordering; it
            // is only read below.
            reorderdList = SessionController.CurrentSession.Party.Heroes;
        }

        for (var i = 0; i < PartySpriteRenderer.Length; i++)
        {
            if (reorderdList.Count > i)
            {
                // The renderer's sprite is replaced only when a sprite is found; otherwise the
                // slot is shown with whatever sprite it already had.
                if (SessionController.GetSprite((reorderdList[i]).Name) != null)
                {
                    PartySpriteRenderer[i].sprite =
                        SessionController.GetSprite((reorderdList[i]).Name);
                }

                PartySpriteRenderer[i].gameObject.SetActive(true);
                PartyPortraitObject[i].gameObject.SetActive(true);
            }
            else
            {
                PartySpriteRenderer[i].gameObject.SetActive(false);
                PartyPortraitObject[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Staggers the three portraits: slot 0 starts at once, slot 1 after 0.25 s and slot 2 after
    /// 0.5 s. With movementSpeed 1, slot 2 arrives at about 1.5 s, which is when this coroutine
    /// ends, so callers that yield on it continue after the whole party has arrived. The camera
    /// follows only when movingSounds is true.
    /// </summary>
    private IEnumerator MoveParty(GameObject target, bool movingSounds = true)
    {
        partyIsMoving = true;
        if (movingSounds)
        {
            StartCoroutine(PlayMovementSounds());
        }

        StartCoroutine(MoveToTarget(PartyPortraitObject[0], target));
        if (movingSounds)
        {
            OverworldCamera.Instance.MoveCameraToPlayer(target.transform);
        }

        yield return new WaitForSeconds(0.25f);
        StartCoroutine(MoveToTarget(PartyPortraitObject[1], target));

        yield return new WaitForSeconds(0.25f);
        StartCoroutine(MoveToTarget(PartyPortraitObject[2], target));
        yield return new WaitForSeconds(movementSpeed);
        partyIsMoving = false;
    }

    /// <summary>
    /// Plays a random footstep at volume 0.6 every 0.5 s. A step already waiting when partyIsMoving
    /// clears ends the loop on its next check.
    /// </summary>
    private IEnumerator PlayMovementSounds()
    {
        while (partyIsMoving)
        {
            SoundController.Instance.PlayEffect(FootstepsGround[Random.Range(0, FootstepsGround.Length)],
                0.6f);
            yield return new WaitForSeconds(0.5f);
        }
    }

    /// <summary>
    /// Snaps every portrait onto the target with no animation; used when the map is rebuilt on
    /// load.
    /// </summary>
    private void SetPartyPosition(GameObject target)
    {
        foreach (var t in PartyPortraitObject)
        {
            t.transform.position = target.transform.position;
        }
    }

    /// <summary>
    /// Lerps from the start position toward the target's current position each frame, so it follows
    /// a target that moves. totalTime starts at one frame's deltaTime, so the first frame is
    /// already partway: with movementSpeed 1 and a 0.02 s frame, it begins at 2%. The object needs
    /// an Animator with an IsWalking bool.
    /// </summary>
    public IEnumerator MoveToTarget(GameObject party, GameObject target)
    {
        party.GetComponent<Animator>().SetBool("IsWalking", true);

        var totalTime = Time.deltaTime;
        var originalPos = party.transform.position;

        while (totalTime < movementSpeed)
        {
            var percentageComplete = Mathf.Min(totalTime / movementSpeed, 1);
            party.transform.position = Vector3.Lerp(originalPos, target.transform.position, percentageComplete);
            totalTime += Time.deltaTime;
            yield return null;
        }

        // After the loop the portrait is placed exactly on the target, covering the last frame
        // fraction that the loop never reaches.
        party.transform.position = target.transform.position;
        party.GetComponent<Animator>().SetBool("IsWalking", false);
    }

    /// <summary>
    /// SelectBossEncounter reads fields of the encounter, so API.BossEncounter must be generated
    /// before this is called.
    /// </summary>
    public void StartBossBattle()
    {
        SelectBossEncounter(SessionController.API.BossEncounter);
        if (SessionController.UsesController)
        {
            //sets the first selected Region for controller
            navigationController.currentSelected = null;
        }
    }

    /// <summary>
    /// Rebuilds the map from session state. The boss branch and the early-return cases end before
    /// the controller navigation step at the bottom, so navigation is built only for the in-region
    /// path and for the full region-choice path.
    /// </summary>
    private void SetupRegions()
    {
        PersistentInputManager.ChangeActionMapToWorldmap();

        if (MenuExitButton)
        {
            MenuExitButton.SetActive(true);
        }

        if (MenuLeaveButton)
        {
            MenuLeaveButton.SetActive(true);
        }


        // Clears old encounter visuals and rebinds every RegionVisual to its API region, so each
        // branch below starts from a clean map.
        ResetMap();

        Debug.Log("[Map] Setting up Regions.");

        if (SessionController.API.CanFightBoss())
        {
            Debug.Log("[Map] Can fight Boss.");
            navigationController.currentState = WorldmapNavigationController.worldmapState.boss;
            // While a camp visit is still allowed, only the camp is offered, and the boss is
            // neither generated nor shown until later.
            if (API.CanVisitCamp)
            {
                Debug.Log("[Map] Pre-boss Camp visit enabled.");
                EnableCampButton();
                if (SessionController.UsesController)
                {
                    //sets the first selected Region for controller
                    navigationController.currentSelected = null;
                }

                return;
            }

            Debug.Log("[Map] Player has completed regions.");

            // The boss encounter is generated only once; later setups reuse the stored one.
            if (SessionController.API.BossEncounter == null)
            {
                SessionController.API.GenerateBossEncounter();

                if (SessionController.UsesController)
                {
                    //sets the first selected Region for controller
                    navigationController.currentSelected = null;
                }
            }

            if (SessionController.API.BossEncounter == null)
            {
                Debug.Log("[Map] Boss has failed to generate.");
            }

            if (SessionController.CurrentSession.World.LastBossEncounter == null)
            {
                Debug.Log("[Map] Boss Quest also not in World.LastBossEncounter.");
            }

            // && binds tighter than ||, so a completed boss from either source ends the game and
            // loads the run level.
            if (SessionController.API.BossEncounter != null && SessionController.API.BossEncounter.IsComplete ||
                SessionController.CurrentSession.World.LastBossEncounter != null &&
                SessionController.CurrentSession.World.LastBossEncounter.IsComplete)
            {
                Debug.Log("GG WP! You win the game!");
                LoadRun();
            }
            else
            {
                Debug.Log("[Map] Boss fight available.");
                // The current region encounter is marked rewarded before RewardWisdom runs, so a
                // later setup does not grant it again. RewardWisdom ignores both arguments.
                if (SessionController.API.CurrentRegionEncounter != null &&
                    !SessionController.API.CurrentRegionEncounter.IsRewarded)
                {
                    SessionController.API.CurrentRegionEncounter.IsRewarded = true;
                    RewardWisdom(0, 0);
                }

                // The API's boss encounter is preferred, and the world's last boss encounter is
                // the fallback; with neither, no boss is enabled.
                if (SessionController.API.BossEncounter != null)
                {
                    Debug.Log("[Map] Boss enabled through API.BossEncounter.");
                    EnableBossFight(SessionController.API.BossEncounter);
                }
                else if (SessionController.CurrentSession.World.LastBossEncounter != null)
                {
                    Debug.Log("[Map] Boss enabled through World.LastBossEncounter.");
                    EnableBossFight(SessionController.CurrentSession.World.LastBossEncounter);
                }

                if (SessionController.UsesController)
                {
                    //sets the first selected Region for controller
                    navigationController.currentSelected = null;
                }
            }

            return;
        }
        else if (SessionController.CurrentRegion != null)
        {
            Debug.Log("[Map] Loading region " + SessionController.CurrentRegion.DisplayName + ".");
            // Region visuals are matched by display name, not by the region's Name. First throws
            // InvalidOperationException when no visual matches.
            SelectedRegionVisual = regions.First(r => r.RegionName == SessionController.CurrentRegion.DisplayName);
            ZoomRegionStartup(SelectedRegionVisual);
            SelectedRegionVisual.DrawEncounters();
            HighlightCurrentOptions();
            // The current region encounter's location must map to a drawn encounter visual, since
            // the party is placed on its GameObject.
            var regionEncounter = API.CurrentRegionEncounter;
            var encounterMapVisual =
                SelectedRegionVisual.GetEncounterByLocation(regionEncounter.Location);
            SetPartyPosition(encounterMapVisual.gameObject);
            navigationController.currentSelected = null;
        }
        else
        {
            // The region menu buttons are hidden on the overview map, where there is no region to
            // leave.
            if (MenuExitButton)
            {
                MenuExitButton.SetActive(false);
            }

            if (MenuLeaveButton)
            {
                MenuLeaveButton.SetActive(false);
            }

            Debug.Log("[Map] No region selected yet.");
            CampRegion.HighlightCamp();
            SetPartyPosition(CampRegion.PartyStartingPos.gameObject);

            var unfinishedRegions = new List<UntamedTactics.Overworld.Domain.GameDesign.Region.Region>();

            // Adventure mode: every incomplete region can be chosen. Campaign mode: only the
            // region named by the active quest.
            if (!SessionController.isCampaign)
            {
                // When the camp can be visited, only the camp button is enabled; no regions become
                // selectable and no controller navigation is built.
                if (API.CanVisitCamp)
                {
                    Debug.Log("[Map] Adventure Regions to be loaded.");
                    EnableCampButton();
                    return;
                }

                unfinishedRegions = SessionController.API.Regions
                    .Where(r => !r.IsComplete)
                    .ToList();

                // Makes sure a bonus region is stored before the regions are enabled.
                GenerateBonusRegion();
            }
            else
            {
                // An active quest with no region but a building points to the camp, so only the
                // camp button is offered.
                if (SessionController.API.Campaign.ActiveQuest.RegionName == "" &&
                    SessionController.API.Campaign.ActiveQuest.BuildingName != "")
                {
                    EnableCampButton();
                    return;
                }

                // Campaign regions are filtered only by the quest's region name, regardless of
                // whether they are complete.
                unfinishedRegions = SessionController.API.Regions.Where(r =>
                        r.Name == SessionController.API.Campaign.ActiveQuest.RegionName)
                    .ToList();
            }

            EnableRegionSelection(unfinishedRegions);
            Debug.Log(
                $"[Map] Enabling regions for selection ({unfinishedRegions.Count}). Regions total: {SessionController.API.Regions.Count()}.");

            // In this path the camp is offered alongside the regions rather than instead of them.
            if (API.CanVisitCamp)
            {
                EnableCampButton();
            }

            //sets the first selected Region for controller
            navigationController.currentSelected = null;
        }

        if (SessionController.UsesController)
        {
            SetupRegionNavigation();
        }
    }

    /// <summary>
    /// Orders the enabled region buttons by priorityOrder and appends the camp button last when the
    /// camp is interactable. Example: enabled regions with priority 2 and 1 plus an interactable
    /// camp give [priority 1, priority 2, camp]. At least one button is needed, because index 0 is
    /// read at once.
    /// </summary>
    private void SetupRegionNavigation()
    {
        if (!SessionController.UsesController)
        {
            return;
        }

        var enabledRegions = regions
            .Where(x => x.Enabled)
            .OrderBy(x => x.priorityOrder)
            .ToArray();

        if (CampRegion.Interactable)
        {
            var buttons = enabledRegions.Select(x => x.button).ToList();
            buttons.Add(CampRegion.button);

            RegionButtons = buttons.ToArray();
        }
        else
        {
            RegionButtons = enabledRegions.Select(x => x.button).ToArray();
        }

        CurrentRegionNumber = 0;
        navigationController.currentSelectedRegionButton = RegionButtons[CurrentRegionNumber];
        // The regions state is set only when no region is zoomed, so navigation inside a region
        // keeps its current state.
        if (currentRegionVisual == null)
        {
            navigationController.currentState =
                WorldmapNavigationController.worldmapState.regions;
        }

        navigationController.currentSelected = null;
    }

    /// <summary>
    /// Wraps past the end. With three buttons, index 2 goes to 0.
    /// </summary>
    public void NextRegionButton()
    {
        CurrentRegionNumber += 1;
        if (CurrentRegionNumber >= RegionButtons.Length)
        {
            CurrentRegionNumber = 0;
        }

        navigationController.currentSelectedRegionButton = RegionButtons[CurrentRegionNumber];
    }

    /// <summary>
    /// Wraps before the start. With three buttons, index 0 goes to 2.
    /// </summary>
    public void PreviousRegionButton()
    {
        CurrentRegionNumber -= 1;
        if (CurrentRegionNumber < 0)
        {
            CurrentRegionNumber = RegionButtons.Length - 1;
        }

        navigationController.currentSelectedRegionButton = RegionButtons[CurrentRegionNumber];
    }

    public void SetFirstSelectedRegion()
    {
        // Selection is cleared first so that Select on the same button still takes effect.
        EventSystem.current.SetSelectedGameObject(null);

        // Unlike SetupRegionNavigation, the camp is not considered here. At least one enabled
        // region must exist, or index 0 throws.
        var enabledRegions = regions
            .Where(x => x.Enabled)
            .OrderBy(x => x.priorityOrder)
            .ToArray();

        enabledRegions[0].button.Select();

        navigationController.currentSelected = enabledRegions[0].gameObject;
    }

    /// <summary>
    /// Keeps the stored bonus region while a region of that name still exists. Otherwise it takes
    /// the first region after Randomize from those not named as the previous bonus region, and
    /// saves the account. There must be at least one such region, because .Name is read from the
    /// result.
    /// </summary>
    private void GenerateBonusRegion()
    {
        var bonusRegion = SessionController.Account.Progression.CurrentBonusRegion;
        if (bonusRegion == "" || !SessionController.API.Regions.Exists(r => r.Name == bonusRegion))
        {
            SessionController.Account.Progression.CurrentBonusRegion = SessionController.API.Regions
                .Where(r => r.Name != SessionController.Account.Progression.PreviousBonusRegion).ToList().Randomize()
                .FirstOrDefault().Name;
            SessionController.SaveAccount();
        }
    }

    private void EnableBossFight(Encounter finalBossEncounter)
    {
        Debug.Log("[Quest] Enabling Boss Fight: " + finalBossEncounter.DisplayName);
        navigationController.currentState = WorldmapNavigationController.worldmapState.boss;
        // The default boss region is the Name of a randomly chosen visual that has a Region; it is
        // used only when the encounter lists no regions.
        var region = regions.Randomize().First(r => r.Region != null).Region.Name;
        if (finalBossEncounter.Regions.Count > 0)
        {
            region = finalBossEncounter.Regions.Randomize().First();
        }

        // If the data card is missing or is not a RegionDataCard, the display name stays empty and
        // only the raw region name can match below.
        var regionDataCard = SessionController.GetDataCard(region) as RegionDataCard;
        var regionName = "";
        
        if (regionDataCard != null)
        {
            regionName = regionDataCard.DisplayName;
        }

        Debug.Log("[Quest] Final boss quest available: " + finalBossEncounter.DisplayName + " in region: " + region + " / " + regionName);
        var bossLocation = regions.Randomize().First();

        // A visual matches on either its display name or the raw name. With no match, the random
        // visual chosen above hosts the boss.
        if (regions.ToList().Exists(r => r.RegionName == regionName || r.RegionName == region ))
        {
            Debug.Log("[Quest] " + regionName + " found!");
            bossLocation = regions.ToList().First(r => r.RegionName == regionName || r.RegionName == region);
        }
        else
        {
            Debug.Log("[Quest] " + regionName + " not found, using random region!");
        }


        Debug.Log("[Quest ] Boss region is " + bossLocation.RegionName + ".");
        bossLocation.EnableBossBattle();

        // Boss music comes from the chosen region's data card, and the sea is switched to its boss
        // variant.
        SoundController.Instance.PlayMusic(bossLocation.regionDataCard.GetRegionMapEnvironment(false).BackgroundMusic);
        SeaBoss.SetActive(true);
        SeaNormal.SetActive(false);
        navigationController.currentState = WorldmapNavigationController.worldmapState.boss;
    }

    /// <summary>
    /// Chooses one of three cases from the current point. If the point is not "Start" and its
    /// encounter is unfinished, that encounter is selected again. If the point is not "Start" and
    /// is neither complete nor rewarded, the reward routine runs. Otherwise the connections from
    /// the current point are highlighted. A party at "Start" always gets the third case.
    /// </summary>
    private void HighlightCurrentOptions()
    {


        // All encounters are disabled first, so only the chosen or highlighted points stay
        // interactive.
        SelectedRegionVisual.DisableEncounters();

        var currentEncounter = API.CurrentEncounter;
        var currentRegionEncounter = API.CurrentRegionEncounter;

        if (currentRegionEncounter.Location != "Start" && currentEncounter != null &&
            !currentEncounter.IsComplete)
        {
            Debug.Log("Visiting encounter at " + currentRegionEncounter.Location);
            var encounterMapVisual =
                SelectedRegionVisual.GetEncounterByLocation(currentRegionEncounter.Location);
            SelectEncounter(encounterMapVisual);
        }
        else if (currentRegionEncounter.Location != "Start" && !currentRegionEncounter.IsComplete &&
                 !currentRegionEncounter.IsRewarded)
        {
            Debug.Log("Rewarding current encounter");
            StartCoroutine(ShowRewardRoutine());
        }
        else
        {
            Debug.Log("Displaying options for first encounter");
            var options = API.CurrentRegion.GetConnections(API.CurrentRegionEncounter);
            navigationController.currentState = WorldmapNavigationController.worldmapState.insideRegion;

            // Each highlighted point calls SelectEncounter when it is chosen.
            SelectedRegionVisual.HighlightEncounters(options, SelectEncounter);
        }

        //sets the first selected Region for controller
        navigationController.currentSelected = null;

        loadingReady = true;
    }

    /// <summary>
    /// Handler for OnGainUpgrades and a direct call from SetupRegions. Both arguments are ignored.
    /// Only the first call per scene load grants an UpgradeLoot, with its amount taken from
    /// Range.Range(1, 3); later calls return at once.
    /// </summary>
    private void RewardWisdom(int amount, int total)
    {
        if (hasLootedWisdom)
        {
            return;
        }

        hasLootedWisdom = true;

        var wisdom = new UntamedTactics.Overworld.Domain.GameDesign.Loot.UpgradeLoot();
        wisdom.Amount = Range.Range(1, 3);
        QuestRewardUI.LootItem(wisdom);

        //sets the first selected Region for controller
        navigationController.currentSelected = null;
    }


    /// <summary>
    /// Puts navigation into the idle state, then polls every 0.25 s while the tutorial is done and
    /// a UI is open. The map is advanced only inside the ShowReward callback, after the reward has
    /// been shown.
    /// </summary>
    private IEnumerator ShowRewardRoutine()
    {
        navigationController.currentState = WorldmapNavigationController.worldmapState.idle;

        while (InputControllerManager.TutorialCompleted() && InputControllerManager.AnyUIopen())
        {
            yield return new WaitForSeconds(0.25f);
        }

        //sets the first selected Region for controller
        navigationController.currentSelected = null;
        yield return new WaitForSeconds(0.25f);

        QuestRewardUI.ShowReward(API.CurrentRegionEncounter, () =>
        {
            Debug.Log("[Map] You are rewarded, yay");

        // At the region's "End" point, the region-completion upgrade is granted only when not all
        // wisdom upgrades are unlocked and this is not the artefact pass. The bonus-region check
        // is nested inside this block, so it is reached only under the same conditions.
        if (API.CurrentRegionEncounter.Location == "End" && !SessionController.Account.Progression.UnlockedAllWisdomUpgrades && !rewardingBonusRegionArtefacts)

        {
            var reward = SessionController.API.LootController.GenerateEncounterReward(
                UntamedTactics.Overworld.Domain.GameDesign.Region.EncounterReward.EncounterRewardType
                    .RegionCompletionReward);

            var loot = new UntamedTactics.Overworld.Domain.GameDesign.Loot.UpgradeLoot();
            loot.Amount = reward.RewardAmount;

            QuestRewardUI.LootItem(loot);

            // For the bonus region in adventure mode, current becomes previous and current is
            // emptied and saved. The next map setup with no region therefore picks a new bonus
            // region that excludes this one.
            if(!rewardingBonusRegionArtefacts && !SessionController.isCampaign && API.CurrentRegion.Name == SessionController.Account.Progression.CurrentBonusRegion )
            { 

            SessionController.Account.Progression.PreviousBonusRegion =
                    SessionController.Account.Progression.CurrentBonusRegion;
                SessionController.Account.Progression.CurrentBonusRegion = "";

                SessionController.SaveAccount();

                rewardingBonusRegionArtefacts = true;

                // The routine restarts with the flag set, and returning here defers completion to
                // that second pass. There the block above is skipped and the artefact block below
                // runs.
                StartCoroutine(ShowRewardRoutine());

                return;
            }
        }

        // Artefact pass: the reward amount comes from the loot controller's artefact reward.
        if (!SessionController.isCampaign && API.CurrentRegionEncounter.Location == "End" && rewardingBonusRegionArtefacts)
        {
            var r2 = SessionController.API.LootController.GenerateEncounterReward(UntamedTactics.Overworld.Domain.GameDesign.Region.EncounterReward.EncounterRewardType.ArtefactReward);

            var art = new UntamedTactics.Overworld.Domain.GameDesign.Loot.Artefact();
            art.Amount = r2.RewardAmount;

            QuestRewardUI.LootItem(art);

        }

        if (SessionController.isCampaign)
        {
            Debug.Log("[Quest] Current Chapter is: " + SessionController.API.Campaign.ActiveChapter.DisplayName);
            Debug.Log(string.Format("[Quest] Number of Regions Required: {0}",
                SessionController.API.Campaign.ActiveChapter.RegionsRequired));
            Debug.Log(string.Format("[Quest] Are all Regions complete: {0}",
                SessionController.API.AreAllRegionsComplete()));
            Debug.Log(string.Format("[Quest] Can fight boss: {0}", SessionController.API.CanFightBoss()));
            Debug.Log(string.Format("[Quest] Active quest is last boss: {0}",
                SessionController.API.Campaign.ActiveQuest.IsLastBoss));
        }

        // The region encounter is completed only after any bonus artefact pass, and receives
        // whether the boss can be fought at this moment.
        API.CompleteCurrentRegionEncounter(SessionController.API.CanFightBoss());

        rewardingBonusRegionArtefacts = false;

        // When no region encounter remains, the whole map is rebuilt; otherwise only the next
        // options are shown.
        if (API.CurrentRegionEncounter == null)
        {
            SetupRegions();
            
        }
        
        else
        {
            HighlightCurrentOptions();
            
        }

        if (SessionController.UsesController)
        {
            SetupRegionNavigation();
        }
        
        });
    }

    /// <summary>
    /// Clears old listeners so repeated calls do not stack. An optional callback is added first, so
    /// it is invoked before the party walks to camp.
    /// </summary>
    public void EnableCampButton(Action callback = null)
    {
        ReturnToCampButton.gameObject.SetActive(true);
        CampRegion.SetCamp(true);
        ReturnToCampButton.onClick.RemoveAllListeners();
        if (callback != null)
        {
            ReturnToCampButton.onClick.AddListener(() => { callback(); });
        }

        ReturnToCampButton.onClick.AddListener(MovePartyToCampButton);
    }

    public void DisableCampButton()
    {
        ReturnToCampButton.gameObject.SetActive(false);
        CampRegion.SetCamp(false);
    }

    /// <summary>
    /// The leave button calls ChangeStealthLevel with a random int from 10 to 19 (the maximum is
    /// excluded), plays the zoom-out sound and rebuilds the map.
    /// </summary>
    public void EnableLeaveRegionButton()
    {
        LeaveRegionButton.gameObject.SetActive(true);
        CampRegion.SetCamp(true);
        LeaveRegionButton.onClick.RemoveAllListeners();
        LeaveRegionButton.onClick.AddListener(delegate
        {
            SessionController.API.ChangeStealthLevel(Random.Range(10, 20));
            SoundController.Instance.PlayEffect(ZoomOutSound);

            SetupRegions();
        });
    }

    public void EnableRegionSelection(List<UntamedTactics.Overworld.Domain.GameDesign.Region.Region> regions)
    {
        regions.ForEach(EnableRegionSelection);
    }

    /// <summary>
    /// Matches the visual by display name; First throws when none matches. Choosing the region
    /// reinitializes the quest UI before SelectRegion runs.
    /// </summary>
    public void EnableRegionSelection(UntamedTactics.Overworld.Domain.GameDesign.Region.Region region)
    {
        this.regions.First(r => r.RegionName == region.DisplayName).EnableForSelection(
            delegate
            {
                CharacterUI.Instance?.QuestUI?.Initialize();
                SelectRegion(region);
            }
        );
    }

    /// <summary>
    /// VisitRegion is called before encounters are drawn and highlighted, because
    /// HighlightCurrentOptions reads the API's current region state.
    /// </summary>
    public void SelectRegion(UntamedTactics.Overworld.Domain.GameDesign.Region.Region region)
    {
        CampRegion.UnhoverRegion();

        SelectedRegionVisual = regions.First(r => r.RegionName == region.DisplayName);

        ZoomInOnRegion(SelectedRegionVisual);

        SessionController.API.VisitRegion(region.Name);
        SelectedRegionVisual.SelectRegion();
        StartCoroutine(MoveParty(SelectedRegionVisual.RegionPoints.RegionEnter.gameObject));
        SelectedRegionVisual.DrawEncounters();
        HighlightCurrentOptions();

        SoundController.Instance.NarrationController.ResetNarrationAmount();

        if (MenuExitButton)
        {
            MenuExitButton.SetActive(true);
        }

        if (MenuLeaveButton)
        {
            MenuLeaveButton.SetActive(true);
        }


        // A default CallbackContext is passed because BackToMap's signature expects an input
        // callback.
        navigationController.BackToMap(new InputAction.CallbackContext());
        if (SessionController.isCampaign == false)
        {
            //Select Adventure Mode Events
            var currentDialogueContainer =
                RandomRegionDialogues[Random.Range(0, RandomRegionDialogues.Length)];

            // A null dialogue entry returns early, before the controller selection below is
            // cleared.
            if (currentDialogueContainer == null)
            {
                Debug.LogWarning("[Adventure] No dialogue or event found for random event. Not opening Dialogue.");
                return;
            }
            else
            {
                DialogueCanvas.SetActive(true);
                DialogueController.SetupDialogue(currentDialogueContainer);
            }
        }

        //sets the first selected Region for controller
        navigationController.currentSelected = null;
    }

    /// <summary>
    /// Animated entry used when a region is chosen; the camera follows the first portrait while it
    /// walks.
    /// </summary>
    private void ZoomInOnRegion(RegionVisual region)
    {
        currentRegionVisual = region;
        RegionTitleText.text = currentRegionVisual.RegionName;
        RegionTitle.SetActive(true);


        if (SoundController.Instance)
        {
            SoundController.Instance.PlayEffect(ZoomInSound);
        }

        OverworldCamera.Instance.MoveCameraToPlayer(PartyPortraitObject[0].transform);
    }

    /// <summary>
    /// Instant entry used when a saved region is restored. The camera jumps to the point named by
    /// the party's RegionLocation, or to the region entry when no point matches.
    /// </summary>
    private void ZoomRegionStartup(RegionVisual region)
    {
        currentRegionVisual = region;
        RegionTitleText.text = currentRegionVisual.RegionName;
        RegionTitle.SetActive(true);

        var encounter =
            region.RegionPoints.Points.FirstOrDefault(p => p.Point.name == API.ActiveParty.RegionLocation);

        var playerLocation = encounter?.Point.position;

        OverworldCamera.Instance.CameraToPlayerInstant(playerLocation ?? region.RegionPoints.RegionEnter.position);
        SoundController.Instance.PlayMusic(region.regionDataCard.GetRegionMapEnvironment(false).BackgroundMusic);
        SoundController.Instance?.PlayAmbience(region.SoundRegionAmbience, 2f);
    }

    /// <summary>
    /// Destroys every EncounterMapVisual that FindObjectsOfType finds; by default this includes
    /// only active objects. It then resets each RegionVisual, gives it a back-reference to this
    /// controller and rebinds it to the API region of the same name.
    /// </summary>
    public void ResetMap()
    {
        DisableCampButton();

        var encounters = FindObjectsOfType<EncounterMapVisual>();
        foreach (var encounter in encounters)
        {
            Destroy(encounter.gameObject);
        }

        LeaveRegionButton.gameObject.SetActive(false);

        OverworldCamera.Instance.ResetWorldCamera();

        if (RegionIsSelected)
        {
            if (SoundController.Instance)
            {
                SoundController.Instance.PlayEffect(ClickSound);
            }

            if (SoundController.Instance)
            {
                SoundController.Instance.PlayEffect(ZoomOutSound);
            }
        }

        RegionTitle.SetActive(false);
        EncounterInfoPanel.SetActive(false);

        foreach (var region in regions)
        {
            region.MapController = this;
            region.ResetRegion();
            region.SetRegion(SessionController.API.GetRegionByName(region.RegionName));
        }

        navigationController.currentSelected = null;

        loadingReady = true;
    }

    public void ShowRegionInfo(RegionVisual activity)
    {
        // Trailing blank lines are appended to both texts.
        EncounterTitle.text = activity.regionDataCard.LocalizedDisplayName + "\n\n";
        EncounterGoal.text = activity.regionDataCard.LocalizedDescription + "\n\n";

        EncounterInfoPanel.SetActive(true);
    }

    public void HideRegionInfo()
    {
        if (EncounterInfoPanel != null)
        {
            EncounterInfoPanel.SetActive(false);
        }
    }

    /// <summary>
    /// The encounter is selected in the session first; the countdown then walks the party to
    /// SelectedBossEncounter, zooms the camera and loads the battle scene.
    /// </summary>
    public void SelectBossEncounter(Encounter encounter)
    {
        Debug.Log(string.Format(
            "Starting encounter #{0} '{1}' of type {2}",
            encounter.Name,
            encounter.DisplayName,
            encounter.Type
        ));

        SessionController.SelectEncounter(encounter);
        StartCoroutine(SelectBossEncounterCountdown());
    }

    private IEnumerator SelectBossEncounterCountdown()
    {
        yield return StartCoroutine(MoveParty(SelectedBossEncounter.gameObject));
        OverworldCamera.Instance.QuickZoomCamera();
        SoundController.Instance.PlayEffect(StartBattleSound, 0.75f);
        SceneLoader.Instance.LoadLevel(Level.Battle);
    }

    /// <summary>
    /// A null visual is ignored. Otherwise the point is visited, all other points are disabled, the
    /// chosen one stays enabled and is recorded, and the countdown starts.
    /// </summary>
    public void SelectEncounter(EncounterMapVisual encounter)
    {
        if (encounter == null)
        {
            Debug.LogWarning("No Encounter Found! Not starting anything..");
            return;
        }
        API.VisitRegionPoint(encounter.RegionEncounter.Name);

        // Disable non-selected points
        SelectedRegionVisual.DisableEncounters();

        encounter.EnableForSelection();

        Debug.Log(string.Format(
            "Starting {0} encounter #{1} '{2}' of type {3}",
            encounter.RegionEncounter.Location,
            encounter.Encounter.Name,
            encounter.Encounter.DisplayName,
            encounter.EncounterType
        ));

        SessionController.SelectEncounter(encounter.Encounter);
        SelectedEncounterVisual = encounter;
        StartCoroutine(SelectEncounterCountdown());
    }

    private IEnumerator SelectEncounterCountdown()
    {
        // Polls every 0.2 s until the tutorial is completed. An open UI adds only one extra 0.2 s
        // wait, not a loop.
        while (!InputControllerManager.TutorialCompleted())
        {
            yield return new WaitForSeconds(0.2f);
        }

        if (InputControllerManager.AnyUIopen())
        {
            yield return new WaitForSeconds(0.2f);
        }

        // MoveParty is started but not awaited. After the 1 s wait the dispatch runs while the
        // portraits may still be walking (about 1.5 s in total).
        StartCoroutine(MoveParty(SelectedEncounterVisual.gameObject));

        yield return new WaitForSeconds(1f);

        // Encounter types without a case here do nothing, but loadingReady is still set.
        switch (SelectedEncounterVisual.EncounterType)
        {
            case Encounter.EncounterType.Battle:
                OverworldCamera.Instance.QuickZoomCamera(SelectedEncounterVisual.transform);
                SoundController.Instance.PlayEffect(StartBattleSound, 0.75f);
                SceneLoader.Instance.LoadLevel(Level.Battle);
                break;

            case Encounter.EncounterType.Event:
                var eventCard =
                    SessionController.GetDataCard(SelectedEncounterVisual.Encounter.Name) as EventEncounterDataCard;
                // A missing event card or dialogue logs a warning and opens nothing.
                if (eventCard == null || eventCard.Dialogue == null)
                {
                    Debug.LogWarning("[Event] No dialogue or event found. Not opening Dialogue.");
                }
                else
                {
                    DialogueCanvas.SetActive(true);
                    StartCoroutine(
                        SoundController.Instance.NarrationController.PlayNarrationForEvent(
                            SelectedEncounterVisual.Encounter));
                    DialogueController.SetupDialogue(eventCard);
                }

                break;

            case Encounter.EncounterType.CharacterEvent:
                DialogueCanvas.SetActive(true);
                DialogueController.SetupDialogue(
                    SessionController.GetDataCard(SelectedEncounterVisual.Encounter.Name) as
                        CharacterEventEncounterDataCard);
                break;

            case Encounter.EncounterType.Vendor:

                SelectTravellerEncounter(SessionController.GetDataCard(SelectedEncounterVisual.Encounter.Name) as
                    TravellerEncounterDataCard);
                break;
        }

        loadingReady = true;
    }

    /// <summary>
    /// The three listed travellers open the vendor and every other traveller opens dialogue. Both
    /// paths set navigation to idle.
    /// </summary>
    private void SelectTravellerEncounter(TravellerEncounterDataCard travellerDatacard)
    {
        switch (travellerDatacard.Traveller)
        {
            case Traveller.JH:
            case Traveller.GM:
            case Traveller.AH:
                navigationController.currentState = WorldmapNavigationController.worldmapState.idle;
                Vendor.SetupVendor(travellerDatacard.Vendor);
                break;

            default:
                DialogueCanvas.SetActive(true);
                navigationController.currentState = WorldmapNavigationController.worldmapState.idle;
                DialogueController.SetupDialogue(travellerDatacard.Dialogue);
                break;
        }
    }

    public void MovePartyToCampButton()
    {
        StartCoroutine(MovePartyToCamp());
    }

    private IEnumerator MovePartyToCamp()
    {
        // The camp level loads only after the whole party has reached the camp position.
        yield return StartCoroutine(MoveParty(CampRegion.PartyStartingPos.gameObject));
        SceneLoader.Instance.LoadLevel(Level.Camp);
    }

    /// <summary>
    /// Handler for OnFinishEncounter. It completes the current encounter, refreshes gold and
    /// quests, and refreshes the chosen point and the region's encounters when a point was
    /// selected. HighlightCurrentOptions then decides whether to reward, re-enter or show the next
    /// options.
    /// </summary>
    private void FinishEncounter()
    {
        if (SessionController.API.CurrentEncounter != null)
        {
            Debug.Log("Encounter complete: " + SessionController.API.CurrentEncounter.DisplayName);
        }
        else
        {
            Debug.Log("Encounter complete UNKNOWN");
        }

        SessionController.CompleteCurrentEncounter();
        CharacterUI.Instance?.RefreshGold();
        CharacterUI.Instance?.QuestUI.Initialize();
        if (SelectedEncounterVisual != null)
        {
            SelectedEncounterVisual.RefreshVisual();

            currentRegionVisual.RefreshEncounters();
        }

        HighlightCurrentOptions();
    }


    public void LoadCamp()
    {
        // The null-conditional call means nothing loads when no SceneLoader instance exists.
        SceneLoader.Instance?.LoadLevel(Level.Camp);
    }

    public void LoadRun()
    {
        SceneLoader.Instance?.LoadLevel(Level.Run);
    }
}
