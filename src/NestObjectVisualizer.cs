using System;
using System.Collections.Generic;
using System.Linq;
using Nest.Core.Domain;
using Nest.Core.Domain.Data;
using Nest.Core.Domain.Messages;
using UnityEngine;

public abstract class NestObjectVisualizer : Visualizer
{
    public string NestName;
    public NestObjectData Data;

    private readonly IDictionary<string, Action<object>> valueResponses = new Dictionary<string, Action<object>>();

    public override int Id => Data.Id;
    public int OwnerId => Data.ValueOf<int>(NestObject.ObjectAttributes.OwnerId.ToString());

    /// <summary>
    /// Whether or not this Nest Object is owned by the this client's player.
    /// </summary>
    public bool Owned => Nest.OwnPlayerVisualizer.Id == Data.ValueOf<int>(NestObject.ObjectAttributes.OwnerId.ToString());

    /// <summary>
    /// Called when a Nest Object is created by the server and needs to be visualized
    /// </summary>
    public void Visualize(NestObjectData data)
    {
        // A fresh data copy is built, so later value changes do not change the server's original
        // data.
        Data = new NestObjectData
        {
            Id = data.Id,
            Name = data.Name,
            Attributes = new List<global::Nest.Core.Domain.Data.Attribute>()
        };

        // Null attributes are dropped; only the inner value of each attribute is stored.
        data.Attributes
            .Where(a => a != null)
            .ToList()
            .ForEach(a => Data.UpdateValue(a.Name, a.Value.Value));
        
        OnVisualize();
    }

    public abstract void OnVisualize();

    /// <summary>
    /// Called when a Nest Object is destroyed by the server and needs to removed
    /// </summary>
    public void Remove()
    {
        OnRemove();
    }

    /// <summary>
    /// The stored value is updated even when no listener exists; listeners fire only after the
    /// update.
    /// </summary>
    public void OnValueChange(string valueName, object newValue)
    {
        Data.UpdateValue(valueName, newValue);

        // The key must already be lowercased by the caller, because listeners are registered under
        // lowercase names.
        if (!valueResponses.ContainsKey(valueName))
            return;
        
        valueResponses[valueName].Invoke(newValue);
    }

    protected virtual void OnRemove()
    {
        // Destroy object by default, but could be made to animate for fancier game objects (particles, animations, etc).
        if (gameObject != null)
            Destroy(gameObject);
    }

    public void AddValueListener<T>(string valueName, Action<T> callback)
    {
        // Names are lowercased so they match the lowercased names that value changes arrive with.
        valueName = valueName.ToLower();

        if (valueResponses.ContainsKey(valueName))
        {
            // Extra listeners are chained onto the same delegate, so every callback runs in
            // registration order.
            valueResponses[valueName] += o => { callback?.Invoke((T) o); };

            return;
        }

        // The cast to T throws if the server sends a value of a different type.
        valueResponses.Add(valueName, o => { callback?.Invoke((T) o); });
    }

    public T Value<T>(string key) => Data.ValueOf<T>(key);
    public T GetValue<T>(string key) => Data.GetValue<T>(key);

    public bool HasAttribute(string key) => Data.HasAttribute(key);
}
