/*
 * Base class for visualizers that stand for a player action. Visualize stores the action data,
 * callback and persistence flag, marks the action active and hands the callback to the subclass
 * through OnEnableAction. DisableAction reverses that and clears the callback, so any later
 * Callback call does nothing.
 */
using System;
using UnityEngine;

public abstract class ActionVisualizer : Visualizer
{
    public Nest.Core.Domain.Messages.PlayerActionData ActionData { get; protected set; }

    /// <summary>
    /// Id is the action's ability id, or 0 while Visualize has not yet set ActionData.
    /// </summary>
    public override int Id => ActionData?.AbilityId ?? 0;

    public string NestName;

    private Action<object[]> callback;

    public bool Persistent { get; private set; }

    /// <summary>
    /// Active action is waiting for user input to continue
    /// </summary>
    public bool Active { get; private set; }

    public void Visualize(Nest.Core.Domain.Messages.PlayerActionData data, Action<object[]> callback, bool persistent = false)
    {
        ActionData = data;
        this.callback = callback;
        this.Persistent = persistent;
        Active = true;

        OnEnableAction(callback);
    }

    public void DisableAction()
    {
        Active = false;
        OnDisableAction();
        callback = null;
    }

    public void Callback()
    {
        Callback(null);
    }

    public void Callback(params object[] parameters)
    {
        callback?.Invoke(parameters);
    }

    protected abstract void OnEnableAction(Action<object[]> callback);

    public abstract void OnDisableAction();
}
