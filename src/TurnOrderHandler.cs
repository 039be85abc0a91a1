/*
 * Shows one portrait per registered unit inside Container and orders the portraits by descending
 * initiative. RegisterUnit creates the portrait and subscribes to the unit's Speed value, so a
 * reorder is queued on the unit's task list whenever it changes. RemoveUnit and UpdateOrder prune
 * portraits and re-sort their sibling order.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UntamedTactics.Domain.Unit;

public class TurnOrderHandler : MonoBehaviour {
    public GameObject PortraitPrefab;
    private readonly List<PortraitVisualizer> portraits = new List<PortraitVisualizer>();
    public RectTransform Container;

    /// <summary>
    /// Clears any children already in the container; the portraits list starts empty, so it needs
    /// no clearing.
    /// </summary>
    public void Start() {
        foreach (Transform child in Container) {
            Object.Destroy(child.gameObject);
        }
    }

    public PortraitVisualizer RegisterUnit(UnitVisualizer unit) {
        var portrait = Object.Instantiate(PortraitPrefab, Container)
            .GetComponent<PortraitVisualizer>();
        portrait.SetupPortrait(unit);
        portraits.Add(portrait);

        UpdateOrder();

        // A Speed change queues UpdateOrder on the unit's TaskList instead of running it at once.
        unit.AddValueListener<int>(UnitAttr.Speed.ToString(), (_) => {
            unit.TaskList.EnqueueTask(UpdateOrder);
        });

        return portrait;
    }

 public bool ContainsPortraitCheck(UnitVisualizer unit)
 {
     if (portraits.Exists(p => p.Character == unit))
     {
            return true;
     }
        return false;

    }

    public void RemoveUnit(int unitId) {
        // Only the first matching portrait is removed; an unknown id logs a warning and changes
        // nothing.
        PortraitVisualizer portrait = portraits.FirstOrDefault(p => p.Character != null && p.Character.Id == unitId);
        if (portrait == null) {
            Debug.LogWarning($"[TurnOrderHandler] Unit #{unitId} is not registered.");
            return;
        }

        portraits.Remove(portrait);
        Object.Destroy(portrait.gameObject);

        UpdateOrder();
    }

    public void UpdateOrder() {
        var count = 0;
        // The ToList snapshot is needed because RemoveUnit and Remove change portraits while the
        // loop runs. Dead units go through RemoveUnit, which calls UpdateOrder again. Portraits
        // whose character is null are removed and destroyed directly.
        portraits
            .Where(p => p.Character == null || !p.Character.isAlive)
            .ToList()
            .ForEach(p => {
                if (p.Character != null) {
                    RemoveUnit(p.Character.Id);
                } else if (portraits.Remove(p)) {
                    Object.Destroy(p.gameObject);
                }
            });

        // Sibling index 0 goes to the highest initiative. For initiatives 5, 9 and 7, the order
        // becomes 9, 7, 5 with indices 0, 1 and 2. OrderByDescending is stable, so ties keep their
        // list order.
        portraits
            .OrderByDescending(u => u.Character.Initiative)
            .ToList()
            .ForEach(p =>  p.transform.SetSiblingIndex(count++));
    }

}
