using System;
using System.Collections;
using Nest.Core.Domain.Messages;
using UnityEngine;

public abstract class PlayerVisualizer : Visualizer
{
    public PlayerData PlayerData;
    public override int Id => PlayerData.PlayerId;

    public void Visualize(PlayerData data)
    {
        PlayerData = data;
        
        OnVisualize();
    }
    
    public void Remove()
    {
        OnRemove();
    }

    /// <summary>
    /// The name should be lowercase to match the names that value changes arrive with.
    /// </summary>
    public void UpdateValue(string valueName, object newValue)
    {
        PlayerData.UpdateValue(valueName, newValue);
    }

    protected virtual void OnVisualize()
    { }
    
    protected virtual void OnRemove()
    {
        // Destroy object by default, but could be made to animate for fancier game objects (particles, animations, etc).
        if (gameObject != null)
            Destroy(gameObject);
    }

    public void AddValueListener<T>(string valueName, Func<T, IEnumerator> callback)
    {
        // Throws if the attribute does not exist yet, so listeners must be added after Visualize.
        var v = PlayerData.AttributeOf(valueName).Value;
        v.OnValueChange += o =>
        {
            // The IEnumerator the callback returns is run as a coroutine.
            var routine = callback?.Invoke((T) o);
            if (routine != null)
                StartCoroutine(routine);
        };
    }

    public T Value<T>(string key) => PlayerData.ValueOf<T>(key);
}
