using Nest.Core.Domain.Messages;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Process-wide event hub: typed listeners keyed by delegate type, and engine events keyed by name.
/// </summary>
public sealed class Events
{
    public static readonly Events Instance = new Events();

    private readonly IDictionary<Type, List<object>> listeners = new Dictionary<Type, List<object>>();
    private readonly IDictionary<string, List<Action<object[]>>> nestEventListeners = new Dictionary<string, List<Action<object[]>>>();

    private Events() { }
    #region Can be used

    /// <summary>
    /// Drops every subscription of both kinds.
    /// </summary>
    internal void Reset()
    {
        foreach (var key in listeners.Keys)
        {
            listeners[key].Clear();
        }

        listeners.Clear();

        foreach (var pair in nestEventListeners)
        {
            pair.Value?.Clear();
        }

        nestEventListeners.Clear();
    }

    /// <summary>
    /// Subscribe to an event. Listeners should be methods public void name(T param).
    /// </summary>
    /// <param name="listener"></param>
    public void Subscribe<T>(T listener)
    {
        // Keyed by the compile-time type T, so a listener must be subscribed and triggered with
        // the same delegate type. Duplicate listeners are ignored.
        var eventType = typeof(T);
        if (!listeners.ContainsKey(eventType))
        {
            listeners.Add(eventType, new List<object>());
        }

        if (!listeners[eventType].Contains(listener))
        {
            listeners[eventType].Add(listener);
        }
    }

    /// <summary>
    /// Events send by the engine the client
    /// </summary>
    /// <param name="eventName">The name used in Nest. Always lower case.</param>
    /// <param name="listener"></param>
    public void SubscribeToNestEvent(string eventName, Action<object[]> listener)
    {
        // Names are stored lower-cased, so subscribing is case-insensitive.
        string key = eventName.ToLower();

        if (!nestEventListeners.ContainsKey(key))
        {
            nestEventListeners.Add(key, new List<Action<object[]>>());
        }

        if (!nestEventListeners[key].Contains(listener))
        {
            nestEventListeners[key].Add(listener);
        }
    }

    /// <summary>
    /// Remove a subscribed method from an event. The event will no longer notify the method)
    /// </summary>
    /// <param name="listener"></param>
    public void UnsubscribeFromNestEvent(string eventName, Action<object[]> listener)
    {
        string key = eventName.ToLower();

        if (!nestEventListeners.ContainsKey(key))
        {
            return;
        }

        nestEventListeners[key].Remove(listener);
    }

    /// <summary>
    /// Remove a subscribed method from an event. The event will no longer notify the method)
    /// </summary>
    /// <param name="listener"></param>
    public void Unsubscribe<T>(T listener)
    {
        var eventType = typeof(T);
        if (!listeners.ContainsKey(eventType))
        {            
            return;
        }

        listeners[eventType].Remove(listener);
    }

    /// <summary>
    /// Trigger! Notify subscribed methods with an object. 
    /// E.g. Events.Instance.Trigger(new SomeClass());
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="parameters"></param>
    public void Trigger<T>(params object[] parameters)
    {
        if (!listeners.ContainsKey(typeof(T)))
        {
            return;
        }

        // Iterates over a copy so that null listeners can be removed from the live list during the
        // loop.
        var remove = new List<object>();

        remove.AddRange(listeners[typeof(T)]);

        foreach(Delegate item in remove)
        {
            if (item != null)
            {
                try
                {
                    // Invoked by reflection; a parameter mismatch or a throwing listener is
                    // logged, and the other listeners still run.
                    item.DynamicInvoke(parameters);
                }
                catch(Exception ex)
                {
                    Debug.LogWarning($"Could not call event [{typeof(T)}] on listener [{item.Method.Name}]. Method failed or wrong parameters. {ex}");
                }
            }
            else
            {
                Debug.LogWarning($"Removing listener from event [{typeof(T)}] because it is null.");
                listeners[typeof(T)].Remove(item);
            }
        }
    }
    #endregion

    /// <summary>
    /// Handle events received from Nest (client defined events) using this class.
    /// </summary>
    /// <param name="data"></param>
    internal void TriggerNestEvent(TriggerData data)
    {
        // The trigger type is used as given, without lower-casing, so it matches only if it is
        // already lower case like the stored keys.
        string key = data.TriggerType;
        object[] parameters = data.Parameters;

        if (!nestEventListeners.ContainsKey(key))
        {
            return;
        } 

        // This loops over the live list, so removing entries inside it ends the foreach with an
        // exception after the first null is found.
        foreach (Action<object[]> ev in nestEventListeners[key])
        {
            if (ev != null)
            {
                try
                {
                    ev(parameters);
                }
                catch (Exception ex)
                {
                    Debug.LogWarning($"Could not call event [{key}] on listener [{ev.Method.Name}]. Method failed or wrong parameters. {ex}");
                }
            }
            else
            {
                Debug.LogWarning($"Removing listener from event [{key}] because it is null.");
                nestEventListeners[key].RemoveAll(listener => listener == null);
            }
        }
    }
}
