/*
 * Sets up and runs one battle when the scene starts, then watches the game thread each frame.
 * Start makes sure a session exists and resolves the encounter. It returns to the world map when
 * no usable battle or map is found. Otherwise it picks a map layout, builds a shared Context with
 * a local client actor and an AI actor, and starts the game thread. Update turns an early thread
 * exit into a crash screen, and OnDestroy stops the game.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Nest.Core;
using Nest.Core.Domain;
using Nest.Core.Logging;
using Nest.Core.Util;
using UnityEngine;
using UntamedTactics;
using UntamedTactics.DevTools;
using UntamedTactics.Domain;
using UntamedTactics.Overworld;
using UntamedTactics.Overworld.Domain.GameDesign;
using UntamedTactics.Overworld.Domain.GameDesign.WorldSetup;
using UntamedTactics.Overworld.Domain.SessionReport;

public class GameHost : MonoBehaviour
{
    [Header("Setup")]
    public NestVisualizer GGEVisualizer;
    public SessionController SessionController;

    private Thread MainGameThread;

    public Context ActiveContext { get; private set; }
    public MainGameFlow ActiveGameFlow { get; private set; }
    public Nest.Game.Game ActiveGame { get; private set; }
    /// <summary>
    /// This reads through the active flow, so it can only be used after Start has built one.
    /// </summary>
    public GameAPI GameAPI { get => ActiveGameFlow.GameApi; }

    public UTVisualizer UTVisualizer;
    public CrashHandler CrashHandler;
    public BattleStats BattleStats => ActiveGameFlow?.GenerateBattleStats();

    [Header("Development")]
    public bool customScenario;
    public BattleEncounterDataCard BattleEncounter;

    public Encounter LoadedEncounter { get; private set; }

    /// <summary>
    /// Set once in Update and never cleared, so the crash screen is shown at most once.
    /// </summary>
    private bool gameCrashed = false;

    private void Start()
    {
        GGEVisualizer.Initialize(this);

        if (!SessionController.HasSession())
        {
            Debug.LogWarning("No save state detected. Creating new from default template..");
            SessionController.Initialize(true,true);
        }

        customScenario = false;
        LoadedEncounter = SessionController.CurrentEncounter;
        // Falls back to the API's current encounter and selects it on the controller so both refer
        // to the same one.
        if (LoadedEncounter == null)
        {
            LoadedEncounter = SessionController.API.CurrentEncounter;
            SessionController.SelectEncounter(LoadedEncounter);
        }

        // Event encounters have no battle to run in this scene, so nothing else is built and
        // ActiveGame stays null.
        if (LoadedEncounter == null || LoadedEncounter is EventEncounter)
        {
            SceneLoader.Instance.LoadWorldMap();
            Debug.Log("[Encounter] Something wrong with this battle encounter.");
            return;
        }

        SessionController.API.VisitBattle();

        var be = LoadedEncounter as BattleEncounter;
        if (be.Map == null)
        {
            SceneLoader.Instance.LoadWorldMap();
            Debug.Log("[Encounter] Something wrong with this battle encounter: " + be.DisplayName +".");
            return;
        }

        // Only layouts that list the encounter's win condition qualify, and one is picked at
        // random from them. When none qualify, the map's first layout is used regardless of win
        // condition.
        var supportedLayouts = be.Map.Layouts.Where(l => l.SupportedWinConditions.Contains(be.WinCondition)).ToList();
        if (!supportedLayouts.Any())
        {
            be.Map.SelectedLayout = be.Map.Layouts.FirstOrDefault();
        } else
        {
            be.Map.SelectedLayout = supportedLayouts[RNG.Range(0, supportedLayouts.Count)];
        }

        ActiveContext = new Context();

        var localPlayer = new UnityClientActor(
            ActiveContext,
            new UntamedTactics.Domain.Player(ActiveContext, "Player"),
            GGEVisualizer,
            GGEVisualizer);

        var enemyPlayer = new AIActor(ActiveContext, new UntamedTactics.Domain.Player(ActiveContext, "Notai"), 50);

        var PlayerActors = new List<PlayerActor>();
        PlayerActors.Add(localPlayer);
        PlayerActors.Add(enemyPlayer);

        ActiveContext.ResultReceivers.Add(new ResultsLogger(!GGEVisualizer.DebugWarnings));

        // The session controller fills two constructor roles, alongside its API and the chosen
        // encounter.
        ActiveGameFlow = new MainGameFlow(ActiveContext, SessionController, SessionController, SessionController.API, be);
        ActiveGame = new Nest.Game.Game(ActiveContext, ActiveGameFlow);

        // Update polls the returned thread to detect an early exit.
        MainGameThread = ActiveGame.Start();

        Debug.Log("Loaded encounter "
            + be.DisplayName
            + " with map layout " + (be.Map).SelectedLayout.Name);
    }

    private void Update()
    {
        if (gameCrashed)
        {
            return;
        }
        // Nothing is watched until a game has started and the visualizer is assigned.
        if (MainGameThread == null || !UTVisualizer)
        {
            return;
        }

        // A game thread that has ended before the visualizer reports the game finished, and before
        // the flow ended the fight (its FightEnd may still wait in the client's queue), counts as a
        // crash: the crash screen shows, and the flag stops further checks.
        if (!MainGameThread.IsAlive && !UTVisualizer.GameFinished && !ActiveGameFlow.Ended)
        {
            gameCrashed = true;
            if (CrashHandler) CrashHandler.Show();
        }
    }

    private void OnDestroy()
    {
        // The game is null when Start returned early. Thread.Abort is not supported on this
        // runtime, so the game is asked to stop and its thread ends at its next wait.
        ActiveGame?.Stop();
    }
}
