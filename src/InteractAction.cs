/*
 * Enables each interactable visualizer among the offered target ids once the task queue reaches
 * them. Each one is remembered so that disabling the action can switch them all off. An
 * interaction reports the chosen id through the callback.
 */
using Nest.Core.Domain;
using Nest.Core.Domain.Messages;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
    
public class InteractAction : ActionVisualizer
{
    readonly List<InteractableVisualizer> activeVisualizers = new List<InteractableVisualizer>();
    
    protected override void OnEnableAction(System.Action<object[]> callback)
    {
        var data = ActionData;

        List<int> targets = data.AvailableTargetsIds.ToList();

        Debug.Log($"[Interactable] Action queued for {targets.Count} targets.");
        
        TaskList.EnqueueTask(() =>
        {
            Debug.Log($"[Interactable] Action enabled for {targets.Count} targets.");
            targets.ForEach(t =>
            {
                Visualizer vis = UTVisualizer.Registry.GetVisualizer(t);
                // Ids with no registered visualizer, or a destroyed one, are skipped silently. Ids
                // whose visualizer is not interactable only log a warning.
                if (!vis)
                {
                    return;
                }

                if (vis is InteractableVisualizer iv)
                {
                    activeVisualizers.Add(iv);
                    iv.Enable(() => { callback(new object[] {t}); });
                }
                else
                {
                    Debug.LogWarning($"Interactable {t} has no InteractableVisualizer script");
                }
            });
        });

    }
    public override void OnDisableAction()
    {
        activeVisualizers.ForEach(iv =>
        {
            // Visualizers destroyed since enabling test false here and are skipped.
            if (iv)
            {
                iv.Disable();
            }
        });
        
        // Clearing keeps the list from carrying old visualizers into the next activation.
        activeVisualizers.Clear();
    }

}
