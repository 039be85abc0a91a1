using System;
using System.Collections.Generic;
using System.Linq;
using Nest.Components.Grid;
using UnityEngine;

public abstract class GameVisualizer : MonoBehaviour
{
    public EngineObjectRegistry Registry { get; private set; }
    public NestVisualizer Nest { get; private set; }
    public GameHost GameHost { get; private set; }
    
    public void Initialize(NestVisualizer nest, EngineObjectRegistry registry, GameHost gameHost)
    {
        Registry = registry;
        Nest = nest;
        GameHost = gameHost;
    }

    /// <summary>
    /// Translates the visual position of the specified grid coordinates into a position on the Unity field.
    /// </summary>
    /// <param name="coords">The grid coordinates whose visual position on the Unity field is to be returned.</param>
    public Vector3 Translate(Coordinates coords)
    {
        return Translate(coords.X, coords.Y);
    }

    /// <summary>
    /// Translates the specified grid position into a position on the Unity field.
    /// </summary>
    /// <param name="x">The x position of the coordinates whose visual position on the Unity field is to be returned.</param>
    /// <param name="y">The y position of the coordinates whose visual position on the Unity field is to be returned.</param>
    public virtual Vector3 Translate(int x, int y)
    {
        // Grid x maps to Unity x and grid y maps to Unity z, with height fixed at 0, so (3, 5)
        // lands at (3, 0, 5).
        return new Vector3(x, 0, y);
    }

    /// <summary>
    /// Tells its children to request a target from the passed list of targets and the callback is passed back when the target is selected.
    /// </summary>
    /// <param name="availableTargets">The targets to request a target from</param>
    /// <param name="callback">The callback fired on the request's completion</param>
    public void RequestTarget(List<int> availableTargets, Action<int> callback)
    {
        // Ids without a registered visualizer are skipped silently, so the callback can only ever
        // fire with an id that had one.
        availableTargets
            .Where(t => Registry.HasVisualizer(t))
            .Select(t => Registry.GetVisualizer(t))
            .ToList()
            .ForEach(v =>
            {
                v.EnableSelection(() =>
                {
                    // Selection is cleared before the callback runs, so picking one target also
                    // disables every other selectable visualizer.
                    ClearSelection();
                    callback(v.Id);
                });
            });
    }

    /// <summary>
    /// Tells all of its children to clear any active selection they maybe have and make them not selectable.
    /// </summary>
    public void ClearSelection()
    {
        Registry.AllVisualizers.ForEach(v => v.DisableSelection());
    }

    /// <summary>
    /// Only the listed visualizers stop being selectable; unlike ClearSelection, other visualizers
    /// keep their state.
    /// </summary>
    public void DeselectTargets(List<int> availableTargets)
    {
        availableTargets
            .Where(t => Registry.HasVisualizer(t))
            .Select(t => Registry.GetVisualizer(t))
            .ToList()
            .ForEach(v =>
            {
                v.DisableSelection();
            });
    }
}
