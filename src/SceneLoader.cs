/*
 * Moves the game between scenes through one persistent loader. Every request goes through a
 * LoadLevel overload, which sets CurrentLevel, raises isLoadingScene and starts LoadSceneFlow.
 * While that flag is up, further requests are ignored, so the first request in a burst wins. The
 * coroutine closes the loading screen, passes through the LoadingScreen scene, activates the
 * target and reopens before notifying listeners.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UntamedTactics;
using Nest.Core;

public class SceneLoader : MonoBehaviour
{
    public SessionController SessionController;
    public GameDesignDataCard GameDesign;
    public PersistentInputManager persistentInputManager;
    public Animator LoadingScreenAnimator;
    private AsyncOperation asyncOperation;

    public delegate void OnSceneLoading();
    public delegate void OnSceneLoadingDone();

    /// <summary>
    /// These static delegates are shared by all code. Subscribers are invoked at the start and end
    /// of each LoadSceneFlow and are skipped when none are attached.
    /// </summary>
    public static OnSceneLoading onSceneLoading;
    public static OnSceneLoadingDone onSceneLoadingDone;
    public bool isLoadingScene { get; private set; }

    public Level CurrentLevel;
    
    public bool lastBossDefeated;
    public ChapterDataCard lastBossChapter;
    public static SceneLoader Instance { get; private set; }

    private static SceneLoader instance;

    /// <summary>
    /// The first loader becomes Instance and survives scene changes. LoadSceneFlow needs this
    /// because its coroutine keeps running on this object after the scene that started it unloads.
    /// Any later copy destroys itself.
    /// </summary>
    private void Awake()
    {
        if (Instance != null)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);
        persistentInputManager.enabled = true;
    }

    public void LoadCinematicOrLevel(bool isLastBoss = false)
    {
        Debug.Log("[SceneLoader] Loading Cinematic Or Level..");
        var state = SessionController.CurrentSession;
        ChapterDataCard chapter = null;

        lastBossDefeated = isLastBoss;

        // The cinematic checks run in order. The intro plays when the active chapter has a
        // cinematic intro and no completed quests. Next, the outro plays when the chapter is
        // complete and has an outro. Last, the last-boss flag is checked.
        if (SessionController.isCampaign)
        {
            if (SessionController.API.Campaign.ActiveChapter != null)
            {
                chapter = GameDesign.GetDataCard(SessionController.API.Campaign.ActiveChapter.Name)  as ChapterDataCard;
            }



            if (chapter != null && chapter.CinematicIntro !=null && SessionController.API.Campaign.ActiveChapter.CompletedQuests.Count==0)
            {
                Debug.Log("[Cinematic] Intro Ready");
                LoadLevel(Level.Cinematic);
            }
            else if(chapter != null && chapter.CinematicOutro !=null && SessionController.API.Campaign.ActiveChapter.IsComplete)
            {
                Debug.Log("[Cinematic] Outro Ready");
                LoadLevel(Level.Cinematic);
            }
            else if (lastBossDefeated)
            {
                LoadLevel(Level.Cinematic);
            }

        }

        // This runs even after a cinematic was requested above, but LoadLevel then returns at once
        // because isLoadingScene is already true, so the cinematic load stands. A completed
        // session goes to Run; otherwise the party location picks Battle, Camp or WorldMap, and
        // any other location loads nothing.
        if (state.IsComplete)
        {
            Debug.Log("[Cinematic] Ended Run");
            LoadLevel(Level.Run);
        }
        else
        {
            switch (state.Party.Location)
            {
                case UntamedTactics.Overworld.Domain.GameDesign.PartyLocation.Battle:
                {
                    LoadLevel(Level.Battle);
                    break;
                }
                case UntamedTactics.Overworld.Domain.GameDesign.PartyLocation.Camp:
                {
                    LoadLevel(Level.Camp);
                    break;
                }
                case UntamedTactics.Overworld.Domain.GameDesign.PartyLocation.WorldMap:
                {
                    LoadLevel(Level.WorldMap);
                    break;
                }
            }
        }

    }

    public void ExitGame()
    {
        Application.Quit();
    }

    public void LoadBattleCallback(UnityEngine.InputSystem.InputAction.CallbackContext context)
    {
        LoadBattle();
    }

    public void LoadBattle()
    {
        LoadLevel(Level.Battle);
    }

    public void LoadCamp()
    {
        LoadLevel("Camp");
    }

    public void LoadWorldMap()
    {
        LoadLevel("WorldMap");
    }

    /// <summary>
    /// Passes the active scene's name through the string overload, so the same scene loads again.
    /// </summary>
    public void ReloadScene()
    {
        LoadLevel(SceneManager.GetActiveScene().name);
    }

    public void RestartGameNewSession()
    {
        SessionController.StartNewSession(999);
        LoadLevel(Level.Run);
    }

    public bool IsCurrentLevel(Level level)
    {
        return CurrentLevel == level;
    }

    /// <summary>
    /// In the string entry point, known scene names also set CurrentLevel. Any other name,
    /// including MainMenu, leaves CurrentLevel as it was but still loads that scene.
    /// </summary>
    public void LoadLevel(string level)
    {
        if (isLoadingScene)
        {
            return;
        }
        isLoadingScene = true;
        switch (level)
        {
            case "Battle":
                CurrentLevel = Level.Battle;
                break;
            case "Run":
                CurrentLevel = Level.Run;
                break;
            case "ModeSelection":
                CurrentLevel = Level.ModeSelection;
                break;
            case "Cinematic":
                CurrentLevel = Level.Cinematic;
                break;
            case "TitleScreen":
                CurrentLevel = Level.TitleScreen;
                break;
            case "Story":
                CurrentLevel = Level.Story;
                break;
            case "Camp":
                CurrentLevel = Level.Camp;
                break;
            case "WorldMap":
                CurrentLevel = Level.WorldMap;
                break;
        }
        StartCoroutine(LoadSceneFlow(level));
    }

    public void SetLevel(Level lvl)
    {
        CurrentLevel = lvl;
    }

    /// <summary>
    /// The enum entry point sets CurrentLevel before mapping it to the scene of the same name.
    /// </summary>
    public void LoadLevel(Level level)
    {
        if (isLoadingScene)
        {
            return;
        }
        isLoadingScene = true;
        CurrentLevel = level;
        var sceneName = "";
        switch (level)
        {
            case Level.Battle:
            {
                sceneName = "Battle";
                break;
            }
            case Level.WorldMap:
            {
                sceneName = "WorldMap";
                break;
            }
            case Level.Camp:
            {
                sceneName = "Camp";
                break;
            }
            case Level.Story:
            {
                sceneName = "Story";
                break;
            }
            case Level.TitleScreen:
            {
                sceneName = "TitleScreen";
                break;
            }
            case Level.Cinematic:
            {
                sceneName = "Cinematic";
                break;
            }
            case Level.MainMenu:
            {
                sceneName = "MainMenu";
                break;
            }
            case Level.ModeSelection:
            {
                sceneName = "ModeSelection";
                break;
            }
            case Level.Run:
            {
                sceneName = "Run";
                break;
            }
        }

        StartCoroutine(LoadSceneFlow(sceneName));

    }

    public IEnumerator LoadSceneFlow(string sceneName)
    {
        if(onSceneLoading != null)
        {
            onSceneLoading();
        }
        // Controller input is put into its idle state for the transition, while mouse and keyboard
        // play are left alone.
        if(SessionController.ControllerSupport!=ControllerSupport.MouseKeyboard)
            PersistentInputManager.ChangeToIdleState();
        LoadingScreenAnimator.SetBool("Closed", true);
        SoundController.Instance.StopAllSounds();
        // Waits 1.5 seconds after closing the loading screen and stopping sounds, before any scene
        // is replaced.
        yield return new WaitForSeconds(1.5f);

        // LoadingScreen loads in single mode first, replacing the current scene so only the
        // loading screen is present while the target loads.
        yield return SceneManager.LoadSceneAsync("LoadingScreen");
        asyncOperation = SceneManager.LoadSceneAsync(sceneName);

        asyncOperation.allowSceneActivation = false;
        // Yielding the bool waits a single frame; after that, activation is allowed and the load
        // completes on its own.
        yield return asyncOperation.isDone;
        asyncOperation.allowSceneActivation = true;
        // The flow continues only once the target is the active scene, so listeners are not told
        // it is done while LoadingScreen is still active.
        yield return new WaitUntil(() => SceneManager.GetActiveScene().name == sceneName);
        if(sceneName=="Battle")
        {
            var utv = FindObjectOfType<UTVisualizer>();
            // Battle stays behind the loading screen until the visualizer reports GameStarted.
            yield return new WaitUntil(()=> utv.GameStarted==true);
        }

        Debug.Log("Scene loading done " + sceneName);
        // The guard drops only here, so a request made anywhere during the flow is lost rather
        // than queued.
        isLoadingScene = false;
        LoadingScreenAnimator.SetBool("Closed", false);
        if(onSceneLoadingDone!=null)
        {
            onSceneLoadingDone();
        }
    }

}
