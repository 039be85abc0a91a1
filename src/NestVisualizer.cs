/*
 * Takes server results and action requests and applies them on Unity's main thread through a
 * coroutine that Initialize starts. Visualize and VisualizeAction only add to thread-safe queues.
 * The coroutine drains all queued results and handles ResultsParsedPerFrame of them per frame.
 * Only when no results remain does it enable the queued temporary and persistent actions. Results
 * create and destroy object visualizers, assign player visualizers, route value changes and raise
 * events through Events. Initialize must run before any queued work is processed, and before
 * VisualizeAction, which reads ObjectRegistry.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Nest.Core.Domain;
using Nest.Core.Domain.Messages;
using UnityEngine;
using UnityEngine.UI;
using Coordinates = Nest.Components.Grid.Coordinates;
using Debug = UnityEngine.Debug;
using Logger = Nest.Core.Logging.Logger;

public class NestVisualizer : MonoBehaviour, IResultVisualizer, IActionVisualizer
{
    /// <summary>
    /// Filled by Visualize from any caller and emptied only by ResultVisualizationHandler.
    /// </summary>
    private readonly ConcurrentQueue<Result> resultQueue = new ConcurrentQueue<Result>();

    [Header("Debug")]
    public bool DebugWarnings;
    public bool ShowValueUpdateWarnings;
    /// <summary>
    /// When set, Start re-logs every Unity message through the engine Logger with a "[Unity]"
    /// prefix and opens a FileLogger. OnLog skips lines with that prefix so they are not printed
    /// twice.
    /// </summary>
    public bool CreateDebugLogFile = true;

    /// <summary>
    /// ObjectCreatedResult picks the first prefab whose NestName equals the created object's name.
    /// </summary>
    public List<NestObjectVisualizer> ComponentPrefabs = new List<NestObjectVisualizer>();
    public List<ActionVisualizer> ActionHandlers = new List<ActionVisualizer>();
    /// <summary>
    /// Handed out in list order to every player other than the local one, so it needs at least one
    /// entry per other player.
    /// </summary>
    public List<PlayerVisualizer> PlayerHandlers = new List<PlayerVisualizer>();

    [Header("Setup")]
    public UTVisualizer GameVisualizer;
    public TaskList TaskList;
    public PlayerVisualizer OwnPlayerVisualizer;
    /// <summary>
    /// Batch size per frame. For example, with 12 pending results and a value of 5, they are
    /// handled over three frames as 5, 5 and 2.
    /// </summary>
    public int ResultsParsedPerFrame = 5;

    private Nest.Core.Logging.FileLogger fileLogger;

    /// <summary>
    /// Not readonly because the coroutine swaps in an empty bag with Interlocked.Exchange to take
    /// all pending temporary actions at once.
    /// </summary>
    private ConcurrentBag<Tuple<PlayerActionData, Action<object[]>>> actionQueue =
        new ConcurrentBag<Tuple<PlayerActionData, Action<object[]>>>();

    /// <summary>
    /// A plain list, so every read and write goes through lock(persistentActionQueue).
    /// </summary>
    private readonly List<Tuple<PlayerActionData, Action<object[]>>> persistentActionQueue =
        new List<Tuple<PlayerActionData, Action<object[]>>>();

    public bool Initialized { get; private set; }

    public EngineObjectRegistry ObjectRegistry { get; private set; }
    
    public void Start()
    {
        // Checked once at Start, so changing DebugWarnings later does not add or remove this
        // subscription.
        if (DebugWarnings)
            Logger.OnLog += OnLog;

        if (CreateDebugLogFile)
        {
            Application.logMessageReceived += delegate(string condition, string trace, LogType type)
            {
                Logger.Log("[Unity] " + condition + " [" + trace + "]");                
            };
            
            fileLogger = new Nest.Core.Logging.FileLogger();
        }

        // Without an assigned TaskList, one is added to this GameObject and started.
        if (TaskList == null)
        {
            TaskList = gameObject.AddComponent<TaskList>();
            TaskList.Play();
        }
    }

    private void OnDestroy()
    {
        // fileLogger is null when CreateDebugLogFile was off, hence the null-conditional call.
        fileLogger?.OnStopLogging();
    }

    private void OnLog(string log, int level)
    {
        // Lines forwarded from Unity's own log would be echoed back to the console here, so they
        // are dropped.
        if (log.Contains("[Unity]"))
            return;
        
        Debug.Log("[Nest internal](" + level + ") " + log);
    }

    /// <summary>
    /// Initializes the visualizer to visualize the result and request messages.
    /// The initializing sets it's active state to true and initializes the action visualizers.
    /// </summary>
    public void Initialize(GameHost gameHost)
    {
        Initialized = true;
        // The registry is created before GameVisualizer.Initialize so the game visualizer and the
        // action handlers share this one instance.
        ObjectRegistry = new EngineObjectRegistry();

        GameVisualizer.Initialize(this, ObjectRegistry, gameHost);

        // Each handler is given the game visualizer before it is registered.
        ActionHandlers.ForEach(a => a.Initialize(GameVisualizer));
        ActionHandlers.ForEach(a => ObjectRegistry.RegisterAction(a));

        // Started last, once the registry and handlers exist, because the coroutine reads both.
        StartCoroutine(ResultVisualizationHandler());
    }

    /// <summary>
    /// Queues the result to be visualized.
    /// </summary>
    public void Visualize(Result result)
    {
        // Only enqueues. The result is applied later on the coroutine, in arrival order.
        resultQueue.Enqueue(result);
    }

    /// <summary>
    /// Tells the visualization for the action it is getting requested for from the server
    /// and attaches a callback to be called when the user has selected his targets for the given action.
    /// </summary>
    public void VisualizeAction(PlayerActionData action, Action<object[]> callback, bool persistent = false)
    {
        // Action types without a registered visualizer are dropped; a warning is shown only when
        // DebugWarnings is set.
        if (!ObjectRegistry.HasActionVisualizer(action.ActionType))
        {
            if (DebugWarnings)
                Debug.LogWarning("Action " + action.ActionType + " is not visualized!");
            return;
        }

        // Wraps the caller's callback so that, after the targets are chosen, a
        // DisableActionsResult is queued behind any results already waiting.
        Tuple<PlayerActionData, Action<object[]>> tuple = new Tuple<PlayerActionData, Action<object[]>>(
            action, objects =>
            {
                callback.Invoke(objects);
                DisableTemporaryActions();
            });

        // Persistent actions go to the locked list and temporary ones to the bag. Both are enabled
        // only after the result queue is empty.
        if (persistent)
        {
            lock (persistentActionQueue)
            {
                persistentActionQueue.Add(tuple);
            }
            return;
        }

        actionQueue.Add(tuple);
    }

    public void DisablePersistentAction(string actionId)
    {
        // Acts at once rather than through the queue, unlike DisableTemporaryActions.
        ObjectRegistry.GetActionVisualizer(actionId).DisableAction();
    }

    /// <summary>
    /// A marker result with id -1 that is queued like any server result, so it is handled in order
    /// with them.
    /// </summary>
    private class DisableActionsResult : Result
    {
        public DisableActionsResult() : base(-1)
        {
        }
    }

    public void DisableTemporaryActions()
    {
        Visualize(new DisableActionsResult());
    }

    private IEnumerator ResultVisualizationHandler()
    {
        // Runs for the lifetime of this component, yielding at least once per pass.
        while (true)
        {
            List<Result> results = new List<Result>();

            while (resultQueue.Any())
            {
                // If TryDequeue fails despite Any, the coroutine waits a frame and tries again.
                if (resultQueue.TryDequeue(out Result result))
                {
                    results.Add(result);
                    continue;
                }

                yield return null;
            }

            while (results.Any())
            {
                List<Result> frameResults = results.Take(ResultsParsedPerFrame).ToList();
                // Removes the batch just taken so the next pass starts after it.
                results = results.Except(frameResults).ToList();
                while (frameResults.Any())
                {
                    Result result = frameResults.First();
                    frameResults.RemoveAt(0);
                    VisualizeResult(result);
                }

                // Yielding after each batch spreads large result bursts across frames.
                yield return null;
            }

            // New results that arrived during processing are drained first, so actions are enabled
            // only against fully updated state.
            if (resultQueue.Count > 0) 
                continue;
            
            // Take the current action queue and remove all temporary actions in one step
            var currentQueue = Interlocked.Exchange(ref actionQueue, new ConcurrentBag<Tuple<PlayerActionData, Action<object[]>>>()).ToList();
            foreach (var tuple in currentQueue)
            {
                EnableAction(tuple.Item1, tuple.Item2);
            }

            List<Tuple<PlayerActionData, Action<object[]>>> persistentQueue;
            // The list is copied and cleared under the lock, so actions added while these are
            // enabled wait for the next pass.
            lock (persistentActionQueue)
            {
                persistentQueue = persistentActionQueue.ToList();
                persistentActionQueue.Clear();
            }
            foreach (var tuple in persistentQueue)
            {
                EnableAction(tuple.Item1, tuple.Item2, true);
            }

            yield return null;
        }
    }

    private void EnableAction(PlayerActionData action, Action<object[]> callback, bool persistent = false)
    {
        var actionVisualizer = ObjectRegistry.GetActionVisualizer(action.ActionType);

        // The visualizer is registered again before it is shown.
        ObjectRegistry.RegisterAction(actionVisualizer);
        
        // All selectable targets are cleared before the server callback runs, so no stale
        // selection stays active.
        Action<object[]> internalCallback = targets =>
        {
            GameVisualizer.ClearSelection();
            callback.Invoke(targets);
        };

        actionVisualizer.Visualize(action, internalCallback, persistent);
        
        // Raised after Visualize, so listeners see the action already enabled.
        Events.Instance.Trigger<OnNewAction>(actionVisualizer);
    }

    #region Visualize results

    private void PlayersResult(PlayersData data)
    {
        // The index advances only for other players. For players [A, own, B], A gets
        // PlayerHandlers[0], the local player gets OwnPlayerVisualizer, and B gets
        // PlayerHandlers[1].
        var playerIndex = 0;

        foreach (var playerData in data.Players)
        {
            var visualizer = data.OwnPlayerId == playerData.PlayerId
                ? OwnPlayerVisualizer
                : PlayerHandlers[playerIndex++];
            visualizer.Initialize(GameVisualizer);
            visualizer.Visualize(playerData);
            // The bool flags the local player's visualizer.
            ObjectRegistry.RegisterPlayer(visualizer, data.OwnPlayerId == playerData.PlayerId);
        }
    }

    private void ObjectCreatedResult(NestObjectData objectData)
    {
        var go = ObjectRegistry.GetNestObjectVisualizer(objectData.Id);
        // A create for an id that already has a visualizer is ignored.
        if (go != null)
            return;

        var prefab = ComponentPrefabs.FirstOrDefault(p => p.NestName == objectData.Name);
        if (prefab == null)
        {
            if (DebugWarnings)
                Debug.LogWarning("Nest Object [" + objectData.Name + "] has no visualizer");
            return;
        }

        go = Instantiate(prefab, new Vector3(10000,10000,10000), Quaternion.identity, transform).GetComponent<NestObjectVisualizer>();

        // Initialize, then Visualize, which copies the data, then register. The OnNewNestObject
        // event fires last, so listeners find the object already in the registry.
        go.Initialize(GameVisualizer);
        go.Visualize(objectData);
        ObjectRegistry.RegisterNestObject(go);
        Events.Instance.Trigger<OnNewNestObject>(go);
    }

    private void ObjectDestroyedResult(NestObjectDestroyedData objectData)
    {
        var go = ObjectRegistry.GetNestObjectVisualizer(objectData.NestObjectId);
        // Destroy messages for unknown ids are ignored.
        if (go == null)
            return;

        // The visualizer runs its removal before the registry entry is dropped.
        go.Remove();
        ObjectRegistry.RemoveNestObject(objectData.NestObjectId);
    }

    private void ValueChangeResult(ValueChangeResultData valueData)
    {
        // Player ids are checked first, so a change for an id that is both a player and an object
        // goes to the player.
        if (ObjectRegistry.HasPlayer(valueData.ComponentId))
        {
            var player = ObjectRegistry.GetPlayer(valueData.ComponentId);

            if (player == null)
            {
                if (DebugWarnings && ShowValueUpdateWarnings)
                    Debug.LogWarning("Value [" + valueData.ValueName + "] on component " + valueData.ComponentId +
                                     " is not listened to.");
                return;
            }

            // Value names are lowercased, matching the lowercased keys AddValueListener stores.
            player.UpdateValue(valueData.ValueName.ToLower(), valueData.Value);

            return;
        }
        
        var nestObject = ObjectRegistry.GetNestObjectVisualizer(valueData.ComponentId);

        if (nestObject == null)
        {
            if (DebugWarnings && ShowValueUpdateWarnings)
                Debug.LogWarning("Value [" + valueData.ValueName + "]: [" + valueData.Value + "] on component " +
                                 valueData.ComponentId + " is not listened to.");
            return;
        }

        nestObject.OnValueChange(valueData.ValueName.ToLower(), valueData.Value);
    }

    private void EventResult(TriggerData eventData)
    {
        // The parameter string is built only for the debug log. For parameters 3 and {1,2} it
        // reads "[3][1,2]".
        if (DebugWarnings)
        {
            string paramsString = "";
            eventData.Parameters.ToList().ForEach(p =>
            {
                if (p is object[] list)
                {
                    paramsString += "[";
                    list.ToList().ForEach(ob => { paramsString += string.Format("{0},", ob); });
                    if (paramsString.EndsWith(","))
                        paramsString = paramsString.Remove(paramsString.Length - 1);
                    paramsString += "]";
                }
                else
                    paramsString += "[" + p + "]";
            });

            Debug.Log("Game event [" + eventData.TriggerType + "] (" +  paramsString + ")");
        }

        // Each event goes to both the generic OnGameEvent listeners and TriggerNestEvent.
        Events.Instance.Trigger<OnGameEvent>(eventData);
        Events.Instance.TriggerNestEvent(eventData);
    }

    public delegate void OnGameEvent(TriggerData data);

    public delegate void OnNewAction(ActionVisualizer visualizer);

    public delegate void OnNewNestObject(NestObjectVisualizer visualizer);

    private void VisualizeResult(Result result)
    {
        // Result types not listed here are ignored.
        switch (result.ResultType)
        {
            case ResultType.RoundResult:
                // Disable all active actions
                ActionHandlers.Where(a => !a.Persistent).ToList().ForEach(a => a.DisableAction());
                break;
            case ResultType.NestObjectCreated:
                ObjectCreatedResult(result.ResultData as NestObjectData);
                break;
            case ResultType.NestObjectDestroyed:
                ObjectDestroyedResult(result.ResultData as NestObjectDestroyedData);
                break;
            case ResultType.PlayersResult:
                PlayersResult(result.ResultData as PlayersData);
                break;
            case ResultType.ValueChange:
                ValueChangeResult(result.ResultData as ValueChangeResultData);
                break;
            case ResultType.Event:
                EventResult(result.ResultData as TriggerData);
                break;
        }
    }

    #endregion
}
