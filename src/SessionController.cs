/*
 * Keeps the overworld's account and run state in one static SessionData that every instance of
 * this asset shares, and offers lookups into the game design card. Initialize picks the content
 * and campaign cards for the build's edition and checks the storefront for the DLC. It then
 * creates a local data controller and blocks while it loads the account and the session, dropping
 * a session saved by a version below MinimumVersion. The property getters call Initialize lazily
 * when nothing is loaded, so the first access from any scene triggers loading. StartNewSession
 * builds a run from the selected or default session card, and the completion methods bank play
 * time and report achievements through the Steam-backed controller defined below.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Nest.Core.SaveLoad;
using UnityEngine;
using UntamedTactics.Overworld;
using UntamedTactics.Overworld.Domain;
using UntamedTactics.Overworld.Domain.GameDesign;
using UntamedTactics.Overworld.Domain.GameDesign.Battle;
using UntamedTactics.Overworld.Domain.GameDesign.Loot;
using UntamedTactics.Overworld.Domain.GameDesign.Quests;
using UntamedTactics.Overworld.Domain.GameDesign.Region;
using UntamedTactics.Overworld.Domain.GameDesign.WorldSetup;
using UntamedTactics.Overworld.Domain.SaveState;
using Account = UntamedTactics.Overworld.Domain.SaveState.Account;
using Session = UntamedTactics.Overworld.Domain.SaveState.Session;
using Steamworks;
using Unit = UntamedTactics.Overworld.Domain.GameDesign.Unit;
using Campaign = UntamedTactics.Overworld.Domain.GameDesign.Campaign.Campaign;
using AchievementType = UntamedTactics.Overworld.Domain.Other.Achievement.AchievementType;

/// <summary>
/// Controls all overworld game logic. Acts as an access point and facade for all minigame tasks.
/// Important: Initialize() should run on overworld scene first.
/// </summary>
[CreateAssetMenu(menuName = "Untamed Tactics/Session Controller")]
public class SessionController : ScriptableObject, ISessionController, IGameDataController
{
    /// <summary>
    /// When false, the achievements controller is built with fake calls, so it makes no Steam
    /// calls. A true GOGBuild takes precedence over this flag during initialization.
    /// </summary>
    public bool SteamBuild = true;
    
    /// <summary>
    /// Compared as a decimal number against the version stored in the account settings. A saved
    /// "0.2" parses to 0.2, which is below 0.3, so that saved session is cleared.
    /// </summary>
    public string MinimumVersion = "0.3";


    #region PUBLIC

    //! SETTINGS
    [Header("Settings")]
    public SessionDataCard SelectedSession;
    /// <summary>
    /// Used by CreateNewSession whenever SelectedSession is null.
    /// </summary>
    public SessionDataCard DefaultSession;
    /// <summary>
    /// Supplies the card that SelectPGRun selects.
    /// </summary>
    public SessionCollection SessionCollection;
    public PGSessionDataCard PGDataCard;
    public GameDesignDataCard GameDesignCard;
    /// <summary>
    /// Overwritten by Initialize with the card for the current GameVersion, so a value set in the
    /// inspector does not survive initialization.
    /// </summary>
    public CampaignDataCard CampaignCard;
    public AccountProgressDataCard AccountProgressCard;
    /// <summary>
    /// Also replaced by Initialize according to GameVersion before ContentPool.Initialize is called
    /// on it.
    /// </summary>
    public ContentPoolDataCard ContentPool;
    public AchievementsHandler AchievementsHandler;

    [Header("Build Settings")]
    public bool DisableSave;
    public bool IsLocalized;
    /// <summary>
    /// Checked before SteamBuild, so a build with both flags set initializes the GOG Galaxy SDK and
    /// never calls SteamAPI.Init.
    /// </summary>
    public bool GOGBuild;
    /// <summary>
    /// The DLC flag below is recomputed on every Initialize call from the storefront query and is
    /// false when neither storefront reports the DLC.
    /// </summary>
    [HideInInspector]
    public bool DlcHumblewoodIsActive;
    public ControllerSupport ControllerSupport;
    public Platform Platform;
    public GameVersion GameVersion;
    [HideInInspector]
    public bool IsDemo => GameVersion == GameVersion.Demo;
    [HideInInspector]
    public bool IsFullVersion => GameVersion == GameVersion.Full;
    [HideInInspector]
    public bool UsesController => ControllerSupport != ControllerSupport.None;

    //! PRECONFIGURED GAME DECK
    public GameDesign GameDesign { get; private set; }

    //! DATA CONTROLLER
    private static IDataController DataController;

    /// <summary>
    /// Static and created only once, by the first Initialize call. Later calls keep the existing
    /// instance, which the API was also built with.
    /// </summary>
    public static BaseAchievementsController AchievementsController;

    /// <summary>
    ///     <para>Reference to the overworld API.</para>
    /// </summary>
    public OverworldAPI API
    {
        // Uses autoCreateSession true, so touching the API before anything is loaded may also
        // start and save a default session.
        get
        {
            if (sessionData == null)
            {
                this.Initialize(false, true);
            }

            // The API is created once per instance and receives this object twice, as both the
            // session controller and the game data controller.
            return api ?? (api = new OverworldAPI(this, this, ContentPool, PGDataCard, AchievementsController));
        }
    }

    /// <summary>
    ///     <para>The account that is currently in use or loaded.</para>
    /// </summary>
    public Account Account
    {
        // Unlike the other getters, this calls Initialize with default arguments, so the account
        // gets loaded but no session is created automatically.
        get
        {
            if (sessionData?.Account == null)
            {
                this.Initialize();
            }

            return sessionData.Account;
        }
    }

    /// <summary>
    ///     <para>The session that is currently in use or loaded.</para>
    /// </summary>
    public Session CurrentSession
    {
        get
        {
            if (sessionData == null)
            {
                this.Initialize(false, true);
            }

            return sessionData.CurrentSession;
        }
    }
    
    /// <summary>
    ///     <para>The encounter that is currently in use or loaded.</para>
    /// </summary>
    public Encounter CurrentEncounter
    {
        get
        {
            if(sessionData == null)
            {
                this.Initialize(false, true);
            }
    
            return sessionData.CurrentEncounter;
        }
    }

    public Region CurrentRegion
    {
        get
        {
            if (sessionData == null)
            {
                this.Initialize(false, true);
            }

            // Initialize finishes by reading API.Campaign. That getter sees a non-null sessionData
            // by then, so it does not call Initialize again.
            return API.CurrentRegion;
        }
    }

    public Quest CurrentQuest => API?.ActiveQuest;

    #endregion

    /// <summary>
    /// Static, so the loaded state survives across instances and scene loads. Only Initialize with
    /// forceReset replaces it.
    /// </summary>
    private static SessionData sessionData;
    /// <summary>
    /// Per-instance cache of the API, unlike the static session data.
    /// </summary>
    private OverworldAPI api;

    /// <summary>
    ///     <para>Saves the current session</para>
    /// </summary>
    public void SaveSession()
    {
        // Reading CurrentSession may initialize first. The session may be null if none is loaded
        // and none was auto-created.
        DataController.SaveSession(CurrentSession);
    }

    /// <summary>
    ///     <para>Saves the account</para>
    /// </summary>
    public void SaveAccount()
    {
        DataController.SaveAccount(Account);
    }

    /// <summary>
    ///     <para>Get if there is account saved and available</para>
    ///     <para>Returns true when there is an account data available</para>
    /// </summary>
    public bool HasSavedAccount()
    {
        // Blocks the calling thread until the data controller's check finishes.
        var task = DataController.HasAccount();
        Task.WaitAll(task);
        return task.Result;
    }

    /// <summary>
    ///     <para>Gets if there is a saved session</para>
    ///     <para>Returns true when there is session data stored</para>
    /// </summary>
    public bool HasSavedSession()
    {
        var task = DataController.HasSession();
        Task.WaitAll(task);
        return task.Result;
    }

    /// <summary>
    ///     <para>Gets if there is a session currently loaded and available</para>
    ///     <para>Returns true when there is a session data loaded</para>
    /// </summary>
    public bool HasSession()
    {
        // Only inspects memory: it neither initializes nor touches storage, unlike
        // HasSavedSession.
        return sessionData?.CurrentSession != null;
    }
    
    /// <summary>
    ///     <para>Creates a new player account if one does not exist.</para>
    /// </summary>
    private Account CreateNewAccountProgress()
    {
        Debug.Log("Creating new account progress");
        // Returns the object held by the progress card itself. The first run, and any run whose
        // saved account loads as null, starts from the card's contents.
        return AccountProgressCard.AccountProgress;
    }

    public void SelectSession(SessionDataCard card)
    {
        SelectedSession = card;
    }

    public void SelectPGRun()
    {
        // Only changes which card the next StartNewSession will use. Nothing already loaded is
        // affected.
        SelectedSession = this.SessionCollection.GetPGCard();
    }

    private Session CreateNewSession(bool isCampaign = true)
    {
        var card = SelectedSession;
        if (card == null) card = DefaultSession;
        // The session is taken directly from the card's DataObject, so setting IsCampaign below
        // writes to that object.
        var session = card.DataObject as Session;
        
        session.IsCampaign = isCampaign;
        Debug.Log($"New Session Is Campaign: {session.IsCampaign}");
        return session;
    }

    //! Timer stuff
    private float startTime;

    public void StartPlayTime()
    {
        // Time.time is in seconds since the game started. Without this call, startTime is 0 and
        // the first AddPlayTime counts from game start.
        startTime = Time.time;
    }

    public void AddPlayTime()
    {
        // With startTime 100 and Time.time 160, this adds 60 seconds and moves startTime to 160,
        // so the next call counts only time after this one.
        var currTime = Time.time - startTime;
        startTime = Time.time;

        if (CurrentSession != null)
            CurrentSession.TotalTime += currTime;
    }

    /// <summary>
    /// A chapter of 999 leaves CurrentChapterIndex untouched. Any other value also becomes the
    /// account's current chapter index.
    /// </summary>
    public Session StartNewSession(int chapter = 999)
    {
        // The game design is refreshed from the card here as well, because Initialize may have
        // returned early without setting it.
        GameDesign = GameDesignCard.GameDesign;
        // The run type comes from the isCampaign field, which Initialize restores from the last
        // saved session.
        var session = CreateNewSession(isCampaign);
        sessionData.CurrentSession = session;

        // The new session must be stored in sessionData before the API is initialized, because the
        // API reads it through this controller.
        this.API.Initialize();

        // Every new run, campaign or not, starts with the tribute loot flag cleared.
        session.Party.HasLootedTribute = false;

        if (isCampaign)
        {

            this.API.StartCampaignSession(chapter);

            this.Account.Campaign.SetStartingChapterTo(chapter);
            
            if (chapter != 999)
            {
                this.Account.Campaign.CurrentChapterIndex = chapter;
            }

            session.Party.Location = PartyLocation.Overworld;

            // In the demo, once the last quest of the last chapter is complete, the campaign is
            // reset and a fresh session replaces the one just created.
            if (IsDemo && session.Story.Campaign.Chapters.Last().Quests.Last().IsComplete)
            {
                API.ResetCampaign();
                session = CreateNewSession(true);
                this.API.StartCampaignSession(chapter);
                sessionData.CurrentSession = session;
            }

            //The default (2) chapters provided should have their quests too high level to be caught/skipped by this
            if (this.Account.Campaign.ActiveChapter != null)
            {
                
                // Both the account's campaign progress and the session's active chapter are reset,
                // so restarting a chapter replays it from its beginning.
                this.Account.Campaign.ResetCurrentChapter();
                session.Story.Campaign.ActiveChapter.Reset();
            }

            // When the first quest of the first chapter is not done and that chapter is active,
            // the tutorial flag is cleared and saved, and the party is placed directly in the
            // opening region.
            if (!session.Story.Campaign.Chapters.First().Quests.First().IsComplete && this.Account.Campaign.ActiveChapter == session.Story.Campaign.Chapters.First())
            {
                Debug.Log("[PG] Setting 1st Chapter Campaign battle");
                this.Account.Progression.CompletedTutorial = false;
                SaveAccount();


                // The opening region is matched by its display name among the world's regions.
                var firstRegion = session.World.Regions.FirstOrDefault(x => x.DisplayName == "Stranglevine Ridge");
                Debug.Log("1st region is: " + firstRegion.DisplayName);
                API.VisitRegion(firstRegion.Name);
                session.Party.Location = PartyLocation.Region;
            }
            this.API.StartCampaignSession(chapter);
            this.Account.Campaign.SetStartingChapterTo(chapter);

            if (chapter != 999)
            {
                this.Account.Campaign.CurrentChapterIndex = chapter;
            }

            
        }

        // Every new run, whether campaign or not, is persisted before it is returned.
        SaveSession();
        return session;
    }

    public SessionReport CreateReport()
    {
        return CurrentSession.GenerateSessionReport();
    }

    public void CompleteCurrentSession(bool won = true)
    {
        // Elapsed time is banked before the session is marked complete, so the final report
        // includes it.
        AddPlayTime();
        CurrentSession.CompleteSession(won);

        // Only won non-campaign runs count toward achievements. A starting difficulty outside the
        // four listed cases progresses nothing.
        if(won && !isCampaign)
        {
            switch(CurrentSession.StartingDifficulty)
            {
                case Difficulty.Easy:
                    AchievementsController.ProgressAchievement(AchievementType.PGEasy, 1);
                    break;
                case Difficulty.Normal:
                    AchievementsController.ProgressAchievement(AchievementType.PGNormal, 1);
                    break;
                case Difficulty.Hard:
                    AchievementsController.ProgressAchievement(AchievementType.PGHard, 1);
                    break;
                case Difficulty.Expert:
                    AchievementsController.ProgressAchievement(AchievementType.PGExpert, 1);
                    break;
            }
        }
    }

    public void CompleteCurrentEncounter()
    {
        // The API finishes the encounter before the reference is cleared. Clearing goes through
        // SessionData and needs a loaded session.
        this.API.CompleteCurrentEncounter();
        sessionData.CurrentEncounter = null;


        // Finishing the last encounter also completes the session, always counting it as a win.
        if (CurrentSession.IsComplete)
        {
            this.CompleteCurrentSession();
        }
    }

    public void SelectEncounter(Encounter encounter)
    {
        // Only null is rejected. Any other encounter becomes current on the loaded session.
        if (encounter == null)
            throw new InvalidOperationException("Encounter is not loaded");

        sessionData.CurrentEncounter = encounter;
    }

    /// <summary>
    /// Returns the sprite of the data card pointed at by the id.
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public Sprite GetSprite(string id)
    {
        // A missing id is only logged. The sprite lookup still runs with that id.
        if (!this.GameDesignCard.HasDataCard(id))
        {
            Debug.LogError($"[SessionController] Data card {id} is not listed in the Game Design Card");
        }

        var s = this.GameDesignCard.GetSprite(id);
        return s;
    }

    public DataCard GetDataCard(string id)
    {
        return this.GameDesignCard.GetDataCard(id);
    }

    /// <summary>
    /// Returns the data object as AbilityData, null if not found or found with a different type. Works with StaticId and DisplayName.
    /// </summary>
    /// <param name="staticId"></param>
    /// <returns></returns>
    public AbilityData GetDefaultAbility(string staticId)
    {
        // Searches only the ability list, matching either the static name or the display name, and
        // returns the first hit.
        var dataCard = GameDesignCard.Abilities.FirstOrDefault(a => a.Name == staticId || a.DisplayName == staticId);

        return dataCard?.DataObject as AbilityData;

    }

    /// <summary>
    /// Returns the data object as QuestData, null if not found or found with a different type. Works with StaticId and DisplayName.
    /// </summary>
    /// <param name="staticId"></param>
    /// <returns></returns>
    public Quest GetDefaultQuest(string staticId)
    {
        var dataCard = GameDesignCard.GetDataCard(staticId);
        // Returns null both when the id is unknown and when its object is not a quest.
        if (dataCard == null || !(dataCard.DataObject is Quest))
            return null;

        return dataCard.DataObject as Quest;
    }

    public LootItem GetDefaultLoot(string staticId)
    {
        var dataCard = this.GameDesignCard.GetDataCard(staticId);
        if (dataCard == null || !(dataCard.DataObject is LootItem))
            return null;

        return dataCard.DataObject as LootItem;
    }

    public DataObject GetDefaultBuff(string staticId)
    {
        // Checks for the card first and then looks it up again through GetDataCard. Any object
        // type is returned, with no check that it is a buff.
        if (GameDesignCard.GetDataCard(staticId) == null)
            return null;

        return GetDataCard(staticId)?.DataObject;
    }

    public bool HasData(string staticId)
    {
        return this.GameDesignCard.HasDataCard(staticId);
    }
    
    /// <summary>
    /// Returns the data object as UnitData, null if not found or found with a different type.
    /// </summary>
    /// <param name="staticId"></param>
    /// <returns></returns>
    public Unit GetDefaultUnit(string staticId)
    {

        var dataCard = GameDesignCard.GetDataCard(staticId);
        if (dataCard == null)
            return null;

        // A card of another type yields null through the as cast.
        return dataCard.DataObject as Unit;
    }

    public Obstacle GetDefaultObstacle(string staticId)
    {
        var dataCard = this.GameDesignCard.GetDataCard(staticId);
        if (dataCard == null)
            return null;

        return dataCard.DataObject as Obstacle;
    }

    public DataObject GetDefaultObject(string staticId)
    {
        var dataCard = this.GameDesignCard.GetDataCard(staticId);
        if (dataCard != null)
            return dataCard.DataObject;

        return null;
    }

    public DataObject GetDefaultObjectEncounter(string staticId)
    {
        var dataCard = this.GameDesignCard.GetDataCard(staticId);
        // When the id is unknown, falls back to the encounter named by the campaign's active
        // quest.
        if (dataCard == null)
            dataCard = GameDesignCard.GetDataCard(API.Campaign.ActiveQuest.EncounterName);

        if(dataCard != null)
            return dataCard.DataObject;

        return null;
    }

    #region GAME VERSION
    
    
    [Header("Game Version Data")]
    
    public CampaignDataCard CampaignCard_Full;
    public CampaignDataCard CampaignCard_Prologue;
    public CampaignDataCard CampaignCard_Demo;

    public ContentPoolDataCard ContentPool_Full;
    public ContentPoolDataCard ContentPool_Prologue;
    public ContentPoolDataCard ContentPool_Demo;

    #endregion



    #region ACCOUNT

    //! INITIALIZATION
    [HideInInspector]
    public bool isCampaign = true;
    #endregion

    [Header("Other")]
    public Campaign DebugCampaign;
    /// <summary>
    /// Sets up achievements (on the first call), edition content, storefront DLC state and the data
    /// controller on every call, even when a session is already loaded. Loading of account and
    /// session happens only on the first call or when forceReset is true, because sessionData is
    /// static and shared by all instances.
    /// </summary>
    public void Initialize(bool forceReset = false, bool autoCreateSession = false)
    {

        // Passing !SteamBuild makes the achievements controller skip all Steam calls on non-Steam
        // builds. Made once: AchievementsUI and the API keep the first one.
        AchievementsController ??= new SteamAchievementsController(this, AchievementsHandler, !this.SteamBuild);

        // StreamerVersion shares the prologue content. Any unlisted version falls back to the full
        // content. The chosen campaign card is also written into the account progress card.
        switch (this.GameVersion)
        {
            case GameVersion.Full:
                ContentPool = ContentPool_Full;
                CampaignCard = CampaignCard_Full;
                AccountProgressCard.Campaign = CampaignCard_Full;
                break;
            case GameVersion.Demo:
                ContentPool = ContentPool_Demo;
                CampaignCard = CampaignCard_Demo;
                AccountProgressCard.Campaign = CampaignCard_Demo;
                break;
            case GameVersion.Prologue:
            case GameVersion.StreamerVersion:
                ContentPool = ContentPool_Prologue;
                CampaignCard = CampaignCard_Prologue;
                AccountProgressCard.Campaign = CampaignCard_Prologue;
                break;
            default:
                ContentPool = ContentPool_Full;
                CampaignCard = CampaignCard_Full;
                AccountProgressCard.Campaign = CampaignCard_Full;
                break;
        }

        bool humblewoodDlc = false;
        
        // Every branch below ends with a LocalDataController, so the storefront choice only
        // affects the DLC check.
        if (GOGBuild)
        {
            Debug.Log("[GOG] GOG build detected.");

            Galaxy.Api.GalaxyInstance.Init(
                new Galaxy.Api.InitParams("YOUR_GOG_CLIENT_ID", "YOUR_GOG_CLIENT_SECRET"));
            if (Galaxy.Api.GalaxyInstance.Apps().IsDlcInstalled(0ul /* GOG DLC product id */))
            {
                Debug.Log("[GOG] DLC has been found.");
                humblewoodDlc = true;
            }

            DataController = new LocalDataController();
        }
        else if (SteamBuild)
        {
            // If Steam fails to start, the DLC stays off but local saving still works.
            if (SteamAPI.Init())
            {
                Debug.Log("[Steam] Steam successfully initialized.");
                if (SteamApps.BIsDlcInstalled(new AppId_t(0u /* Steam DLC app id */)))
                {
                    humblewoodDlc = true;
                }
                DataController = new LocalDataController();
            }
            else { 

                Debug.Log("[Steam] Steam failed to initialize.");
                DataController = new LocalDataController();
            }
            
        }
        else
        {
            DataController = new LocalDataController();
        }

        // Set before the early return below, so the DLC flag is refreshed even when a session is
        // already loaded.
        this.DlcHumblewoodIsActive = humblewoodDlc;

        Debug.Log($"Humblewood DLC active: {DlcHumblewoodIsActive}");
        //! Session is already loaded, don't load it again for this instance
        if (sessionData != null && forceReset == false)
        {
            Debug.Log("[SessionController] Session already loaded");
            return;
        }

        // A forced reset replaces the shared state, discarding any unsaved account or session
        // changes held in memory.
        sessionData = new SessionData();

        GameDesign = GameDesignCard.GameDesign;

        // The saved-account check blocks on storage, and with DisableSave set this path is
        // skipped, so a fresh account is used.
        if (HasSavedAccount() && !DisableSave)
        {
            Debug.Log("[SessionController] Loading account progress");
            var task = DataController.LoadAccount();
            Task.WaitAll(task);

            sessionData.Account = task.Result;

            // A saved account that loads as null is replaced by fresh progress, which is saved at
            // once.
            if (sessionData.Account == null)
            {
                Debug.Log("[SessionController] Creating new player save.");
                sessionData.Account = CreateNewAccountProgress();
                DataController.SaveAccount(sessionData.Account);
            }

            ContentPool.Initialize(this.Account.Progression.UnlockedContent);

            this.UpdateCampaign();
        }
        else
        {
            Debug.Log("[SessionController] Creating new account progress");
            sessionData.Account = CreateNewAccountProgress();
            // Unlocked content comes from the account, so ContentPool must already be the
            // edition's pool selected above.
            if (!DisableSave) DataController.SaveAccount(sessionData.Account);
            ContentPool.Initialize(this.Account.Progression.UnlockedContent);

        }

        // Session loading, the version check and the campaign update all run only when saving is
        // enabled.
        if (!DisableSave)
        {
            Debug.Log("[SessionController] Loading saved session");
            var task = DataController.LoadSession();
            Task.WaitAll(task);

            sessionData.CurrentSession = task.Result;

            // The run type of the restored session becomes the default for the next
            // StartNewSession.
            if (sessionData != null && sessionData.CurrentSession != null) isCampaign = sessionData.CurrentSession.IsCampaign;

            //! when game adds new features the player section will be removed from older versions if the system is expecting new data (i.e players from 18.4 don't have gamesettings)
            var version = sessionData.Account.GameSettings.Version;

            float currVersion = 0;
            var checkCurrVersion = float.TryParse(version, NumberStyles.Float, CultureInfo.InvariantCulture, out currVersion);
            float minVersion = 0;
            // When either string fails to parse, no comparison happens and the loaded session is
            // kept.
            var checkMinVersion = float.TryParse(this.MinimumVersion, NumberStyles.Float, CultureInfo.InvariantCulture, out minVersion);

            if (checkCurrVersion && checkMinVersion)
            {
                Debug.Log($"[SessionController] Comparing current Version: {version} VS. {this.MinimumVersion}..");
                // A saved version below the minimum drops the stored session but keeps the
                // account.
                if (currVersion < minVersion)
                {
                    Debug.Log("[SessionController] Old version. Creating new player save.");
                    DataController.ClearSession();
                    sessionData.CurrentSession = null;
                    DataController.SaveAccount(sessionData.Account);
                }
            }
            
            // The stored version is overwritten right after the check, so the next launch compares
            // against this build's version.
            sessionData.Account.GameSettings.Version = Application.version;
            this.SaveAccount();

            this.UpdateCampaign();
        }

        // Reached both when no session was stored and when an outdated one was cleared.
        if (sessionData.CurrentSession == null)
        {
            Debug.Log("No session found");
            if (autoCreateSession)
            {
                Debug.Log("[SessionController] Creating new default session");
                StartNewSession();
            }
        }

        // Refreshes the inspector-visible campaign on every full load.
        DebugCampaign = API.Campaign;
    }

    private void UpdateCampaign()
    {
        // The account's campaign is updated and saved only when it reports newer data from the
        // edition's campaign card.
        var cardCampaign = this.CampaignCard.DataObject as Campaign;
        if (this.Account.Campaign.HasUpdateFrom(cardCampaign))
        {
            this.Account.Campaign.Update(cardCampaign);
            this.SaveAccount();
        }
    }
}

/// <summary>
/// Plain holder for the loaded account and session. The encounter is not stored separately but read
/// from and written to the session.
/// </summary>
public class SessionData
{
    public Account Account { get; set; }

    public Session CurrentSession { get; set; }

    /// <summary>
    /// Returns null when no session is loaded.
    /// </summary>
    public Encounter CurrentEncounter { get => CurrentSession?.CurrentEncounter; 
        // Setting the encounter requires a loaded session, because the setter dereferences
        // CurrentSession.
        set => CurrentSession.CurrentEncounter = value; }


}

/// <summary>
/// Reports achievement progress to Steam user stats. When fakeCalls is set, every Steam call is
/// skipped.
/// </summary>
public class SteamAchievementsController : BaseAchievementsController
{
    private readonly AchievementsHandler achievementsHandler;
    /// <summary>
    /// Set from the inverse of SteamBuild by the session controller.
    /// </summary>
    private readonly bool fakeCalls;

    public SteamAchievementsController(ISessionController sessionController, AchievementsHandler achievementsHandler,
        bool fakeCalls = false) : base(sessionController)
    {
        this.achievementsHandler = achievementsHandler;
        this.fakeCalls = fakeCalls;
    }

    protected override void ConstructAchievements()
    {
        // Rebuilds the list from the handler, then syncs it, so repeated construction does not
        // duplicate entries.
        Achievements.Clear();

        Achievements.AddRange(achievementsHandler.AchievementsList);

        SyncAchievements();
    }

    protected override void UpdateAchievement(string name, int progress, int maxProgress)
    {
        if (fakeCalls) return;

        // With max progress 5, reporting 5 unlocks the achievement and also stores the stat.
        // Reporting 3 only stores the stat.
        if (progress == maxProgress)
        {
            SteamUserStats.SetAchievement(name);
        }
        
        SteamUserStats.SetStat(name, progress);
    }

    protected override void CompleteAchievement(string name)
    {
        if (fakeCalls) return;

        SteamUserStats.SetAchievement(name);
    }

    public override Task<int> GetAchievementProgressAsync(string name)
    {
        // Runs the lookup on a thread-pool task.
        return Task.Run(() => { return this.GetProgressAsync(name); });
    }

    private int GetProgressAsync(string name)
    {
        var achievement = this.GetAchievement(name);

        // Completed achievements report their maximum without asking Steam, even when fakeCalls is
        // set.
        if (achievement.IsComplete) return achievement.MaxProgress;
        if (fakeCalls) return 0;

        // Achievements with more than one step read their progress from a Steam stat of the same
        // name.
        if (achievement.MaxProgress > 1)
        {
            SteamUserStats.GetStat(name, out int progress);
            return progress;
        }

        // Single-step achievements map the unlocked flag to 1 and anything else to 0.
        SteamUserStats.GetAchievement(name, out var isAchieved);
        if (!isAchieved) return 0;

        return 1;
    }
}

public class SteamDataController
{
    
}
