/*
 * Holds the design of a map object a unit can interact with and flattens it into a generic
 * DataObject keyed by InteractableAttr names. Linked abilities and the summoned unit are stored by
 * card name, with an empty string meaning none. Loot is stored as converted LootItem objects.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UntamedTactics.Overworld.Domain.GameDesign;
using UntamedTactics.Overworld.Domain.GameDesign.Loot;
using Dorrador.DialogueSystem.DataContainers;
using UntamedTactics.Domain.Interactable;

[CreateAssetMenu(menuName = "Design/Interactable")]
public class InteractableDataCard : DataCard
{
    public GameObject VisualPrefab;
    public AbilityDataCard AbilityOnSelf;
    public AbilityDataCard AbilityOnUser;
    public List<LootItemDataCard> RewardedLoot = new List<LootItemDataCard>();
    public UnitDataCard SummonedUnit;
    public bool DestroyAfterUse = true;
    public int NumberOfUses = 1;
    public DialogueContainer[] TriggeredDialogue;
    /// <summary>
    /// NumberOfUses, InteractCost and DestroyAfterUse are copied unchanged, and nothing here checks
    /// their ranges.
    /// </summary>
    public int InteractCost = 0;
    
    protected override DataObject Instance
    {
        get
        {
            DataObject instance = new DataObject();
            instance.UpdateValue(InteractableAttr.InteractAbility.ToString(), AbilityOnUser?.Name ?? "");
            instance.UpdateValue(InteractableAttr.ActivationAbility.ToString(), AbilityOnSelf?.Name ?? "");
            instance.UpdateValue(InteractableAttr.RewardedLoot.ToString(), RewardedLoot.Select(l => l.DataObject as LootItem).ToList());
            instance.UpdateValue(InteractableAttr.SummonedUnit.ToString(), SummonedUnit?.Name ?? "");
            instance.UpdateValue(InteractableAttr.DestroyAfterUse.ToString(), DestroyAfterUse);
            instance.UpdateValue(InteractableAttr.NumberOfUses.ToString(), NumberOfUses);
            instance.UpdateValue(InteractableAttr.InteractCost.ToString(), InteractCost);
            // Looting is true whenever the dialogue array exists, even with zero entries; the
            // dialogue containers themselves are not stored.
            instance.UpdateValue(InteractableAttr.Looting.ToString(), TriggeredDialogue != null);
            return instance;
        }
    }
}
