/*
 * Base for scene visualizers. Initialize links it to a UTVisualizer, through which its registry,
 * task list and NestVisualizer are reached, and EnableSelection stores a callback that Callback
 * later invokes.
 */
using UnityEngine;

public abstract class Visualizer : MonoBehaviour {
    #region Properties

    public abstract int  Id            { get; }
    
    /// <summary>
    /// Registry, TaskList and Nest all read through UTVisualizer, so using them before Initialize
    /// throws.
    /// </summary>
    protected EngineObjectRegistry Registry { get { return UTVisualizer.Registry; } }
    public           TaskList      TaskList  { get { return Nest.TaskList; } }
    protected        NestVisualizer  Nest      { get { return UTVisualizer.Nest; } }

    public UTVisualizer UTVisualizer { get; private set; }
    public bool EnabledForSelection { get; private set; }


    public void Initialize(UTVisualizer gameVisualizer) {
        UTVisualizer = gameVisualizer;
    }

    #endregion

    #region Private methods

    protected virtual void OnEnableSelection() {}

    public virtual void OnDisableSelection() {}
    #endregion

    #region Public methods
    System.Action callback;
    public void EnableSelection(System.Action callback) {
        EnabledForSelection = true;
        this.callback = callback;

        OnEnableSelection();
    }

    public virtual void DisableSelection() {
        EnabledForSelection = false;
        this.callback = null;

        OnDisableSelection();
    }

    
    /// <summary>
    /// Does nothing while selection is disabled, because the base DisableSelection clears the
    /// stored callback.
    /// </summary>
    public void Callback() { callback?.Invoke(); }
    #endregion
}
