/*
 * Keeps the scene's visualizers in three dictionaries: players and nest objects by integer id, and
 * actions by a name key stripped of every character other than letters, digits, underscore and
 * dot. Each action method strips its argument the same way, so names that differ only in such
 * characters share one entry. Re-registering a player or action replaces the old entry, while a
 * nest object keeps its first entry and logs a warning. Lookups by id check nest objects before
 * players.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

public class EngineObjectRegistry
{
    public PlayerVisualizer OwnPlayer { get; private set; }
    /// <summary>
    /// Throws a NullReferenceException if no player has been registered with isOwnPlayer set to
    /// true.
    /// </summary>
    public int PlayerId => OwnPlayer.PlayerData.PlayerId;

    /// <summary>
    /// Built fresh on each read; player visualizers are not included.
    /// </summary>
    public List<Visualizer> AllVisualizers =>
        objectVisualizers.Values.Select(v=>(Visualizer)v).Union(actionVisualizers.Values.Select(v => (Visualizer)v)).ToList();

    private readonly IDictionary<int, PlayerVisualizer> playerVisualizers = new Dictionary<int, PlayerVisualizer>();
    private readonly IDictionary<int, NestObjectVisualizer> objectVisualizers = new Dictionary<int, NestObjectVisualizer>();
    private readonly IDictionary<string, ActionVisualizer> actionVisualizers = new Dictionary<string, ActionVisualizer>();

    public bool HasVisualizer(int id)
    {
        return objectVisualizers.ContainsKey(id) || playerVisualizers.ContainsKey(id);
    }

    public Visualizer GetVisualizer(int id)
    {
        if (objectVisualizers.ContainsKey(id))
        {
            return objectVisualizers[id];
        }

        if (playerVisualizers.ContainsKey(id))
        {
            return playerVisualizers[id];
        }

        throw new InvalidOperationException($"#{id} is not visualized");
    }

    /// <summary>
    /// A registered visualizer whose gameObject compares equal to null, as a destroyed Unity object
    /// does, is dropped from the registry here and reported as null.
    /// </summary>
    public NestObjectVisualizer GetNestObjectVisualizer(int id)
    {
        var viz = objectVisualizers.ContainsKey(id) ? objectVisualizers[id] : null;

        if (viz == null)
        {
            return null;
        }

        if (viz.gameObject == null)
        {
            objectVisualizers.Remove(id);
            return null;
        }

        return viz;
    }

    public void RegisterPlayer(PlayerVisualizer visualizer, bool isOwnPlayer)
    {
        var id = visualizer.Id;
        if (playerVisualizers.ContainsKey(id))
        {
            playerVisualizers[id] = visualizer;
        }
        else
        {
            playerVisualizers.Add(id, visualizer);
        }

        if (isOwnPlayer)
        {
            OwnPlayer = visualizer;
        }
    }

    public void RegisterAction(ActionVisualizer visualizer)
    {
        var key = visualizer.NestName;

        // Example: a NestName of "Fire Ball!" becomes the key "FireBall".
        key = Regex.Replace(key, @"[^a-zA-Z0-9_.]+", "", RegexOptions.Compiled);

        if (actionVisualizers.ContainsKey(key))
        {
            actionVisualizers[key] = visualizer;
        }
        else
        {
            actionVisualizers.Add(key, visualizer);
        }
    }

    public void RegisterNestObject(NestObjectVisualizer visualizer)
    {
        var id = visualizer.Id;
        if (objectVisualizers.ContainsKey(id))
        {
            Debug.LogWarning($"Component {id} already registered.");
            return;
        }

        objectVisualizers.Add(id, visualizer);
    }

    public void RemoveNestObject(int id)
    {
        if (!objectVisualizers.ContainsKey(id))
        {
            return;
        }

        objectVisualizers.Remove(id);
    }

    /// <summary>
    /// Throws KeyNotFoundException for an unregistered id; HasPlayer tests this first.
    /// </summary>
    public PlayerVisualizer GetPlayer(int playerId)
    {
        return playerVisualizers[playerId];
    }

    public bool HasPlayer(int playerId)
    {
        return playerVisualizers.ContainsKey(playerId);
    }

    public bool HasActionVisualizer(string id)
    {
        id = Regex.Replace(id, @"[^a-zA-Z0-9_.]+", "", RegexOptions.Compiled);

        // The null test also rejects an entry whose stored visualizer is null.
        return actionVisualizers.ContainsKey(id) && actionVisualizers[id]!=null;
    }

    public ActionVisualizer GetActionVisualizer(string id)
    {
        id = Regex.Replace(id, @"[^a-zA-Z0-9_.]+", "", RegexOptions.Compiled);

        // Throws KeyNotFoundException when the key is absent; HasActionVisualizer tests this
        // first.
        return actionVisualizers[id];
    }

    public void RemoveActionVisualizer(string id)
    {
        id = Regex.Replace(id, @"[^a-zA-Z0-9_.]+", "", RegexOptions.Compiled);

        actionVisualizers.Remove(id);
    }

    public List<ActionVisualizer> ActionVisualizers
    {
        get { return actionVisualizers.Values.ToList(); }
    }

    public List<ActionVisualizer> TemporaryActionVisualizers
    {
        // Temporary visualizers are those that were visualized without persistent set to true.
        get { return actionVisualizers.Values.Where(v=>v.Persistent==false).ToList(); }
    }
}
