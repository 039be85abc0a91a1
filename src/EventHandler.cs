using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Process-wide hub for the client's own overworld events (an encounter finished on the map or in
/// camp). Listeners are keyed by their delegate type, as in Events: Subscribe&lt;T&gt; and
/// Trigger&lt;T&gt; must name the same nested delegate.
/// </summary>
public sealed class EventHandler
{
    public static readonly EventHandler Instance = new EventHandler();

    /// <summary>
    /// Raised when the open encounter (an event, a traveller, a vendor) is finished.
    /// </summary>
    public delegate void OnFinishEncounter();

    private readonly Dictionary<Type, List<Delegate>> listeners = new Dictionary<Type, List<Delegate>>();

    private EventHandler() { }

    /// <summary>
    /// A listener is added once; subscribing it again does nothing.
    /// </summary>
    public void Subscribe<T>(T listener) where T : Delegate
    {
        if (listener == null)
        {
            return;
        }

        if (!listeners.TryGetValue(typeof(T), out List<Delegate> list))
        {
            list = new List<Delegate>();
            listeners.Add(typeof(T), list);
        }

        if (!list.Contains(listener))
        {
            list.Add(listener);
        }
    }

    public void Unsubscribe<T>(T listener) where T : Delegate
    {
        if (listener != null && listeners.TryGetValue(typeof(T), out List<Delegate> list))
        {
            list.Remove(listener);
        }
    }

    /// <summary>
    /// Calls every listener of T with the parameters. A listener that throws is logged and the
    /// others still run; listeners may unsubscribe while they run.
    /// </summary>
    public void Trigger<T>(params object[] parameters) where T : Delegate
    {
        if (!listeners.TryGetValue(typeof(T), out List<Delegate> list))
        {
            return;
        }

        foreach (Delegate listener in list.ToArray())
        {
            try
            {
                listener.DynamicInvoke(parameters);
            }
            catch (Exception ex)
            {
                Debug.LogWarning($"Could not call event [{typeof(T)}] on listener [{listener.Method.Name}]. {ex}");
            }
        }
    }
}
