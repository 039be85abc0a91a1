/*
 * Turns status effect settings into a generic DataObject whose values are keyed by StatusAttr
 * names. The inspector fields set stacking, removal, duration, turn timing and trigger behaviour,
 * and the Instance getter writes each into the object one key at a time, ending with the effect
 * list. Each read of Instance builds a fresh object.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UntamedTactics.Domain.StatusEffect;
using UntamedTactics.Overworld.Domain.GameDesign;
using UntamedTactics.Overworld.Domain.GameDesign.Battle;

[CreateAssetMenu(menuName = "Design/Status Effect")]
public class StatusEffectDataCard : DataCard
{
    [Header("Meta Data")]
    public bool IsHidden;
    public bool IsBeneficial;

    public bool IsTile;
    public bool IsDamaging;

    public bool ReducesDurationOnStartOfTurn;
    public bool ExpiresOnTrigger;

    [Tooltip("Whether this effect can stack")]
    public bool CanStack;

    public bool TriggersOnEndOfTurn;
    public bool TriggersOnApply;

    [Header("Visual")]
    public VisualSequence VisualEffect;

    public bool ShowTextPoup = true;
    public bool ShowEffectPopup = true;

    [Header("Duration")]
    [Tooltip("How many rounds this status effect lasts for. -1 is Infinite.")]
    public int Duration = -1;
    public bool ReducesDurationOnEndOfTurn = true;

    [Tooltip("Whether abilities can remove this effect")]
    public bool CanBeRemoved = true;

    [Tooltip("Effects of the same group combine effects & stacks even if they are not the same status effect")]
    public string CombineGroup = "";

    /// <summary>
    /// Start-of-turn triggering defaults to on, while end-of-turn and on-apply triggering default
    /// to off.
    /// </summary>
    [Header("Auto Trigger")]
    public bool TriggersOnStartOfTurn = true;

    [Header("Effects")]
    public List<CompositeEffectData> Effects = new List<CompositeEffectData>();

    protected override DataObject Instance
    {
        get
        {
            var statusEffect = new DataObject
            {
                Name = Name,
                DisplayName = DisplayName,
            };
            // Keys are enum member names turned into strings, so renaming a StatusAttr member
            // changes the key stored here.
            statusEffect.UpdateValue(StatusAttr.CanStack.ToString(), CanStack);
            statusEffect.UpdateValue(StatusAttr.CombineGroup.ToString(), CombineGroup);
            statusEffect.UpdateValue(StatusAttr.CanRemove.ToString(), CanBeRemoved);
            // Duration is stored under both Time and Duration, so a card with Duration 3 starts
            // with 3 in each key.
            statusEffect.UpdateValue(StatusAttr.Time.ToString(), Duration);
            statusEffect.UpdateValue(StatusAttr.Duration.ToString(), Duration);
            statusEffect.UpdateValue(StatusAttr.Buff.ToString(), IsBeneficial);
            statusEffect.UpdateValue(StatusAttr.Hidden.ToString(), IsHidden);
            statusEffect.UpdateValue(StatusAttr.IsTile.ToString(), IsTile);
            statusEffect.UpdateValue(StatusAttr.ReducesOnEnd.ToString(), ReducesDurationOnEndOfTurn);
            statusEffect.UpdateValue(StatusAttr.ReducesOnStart.ToString(), ReducesDurationOnStartOfTurn);
            statusEffect.UpdateValue(StatusAttr.TriggersOnEnd.ToString(), TriggersOnEndOfTurn);
            statusEffect.UpdateValue(StatusAttr.TriggersOnStart.ToString(), TriggersOnStartOfTurn);
            statusEffect.UpdateValue(StatusAttr.ExpiresOnTrigger.ToString(), ExpiresOnTrigger);
            // IsDamaging is stored under the IsUseFullEffect key, not a key named after the field.
            statusEffect.UpdateValue(StatusAttr.IsUseFullEffect.ToString(), IsDamaging);
            statusEffect.UpdateValue(StatusAttr.TriggersOnApply.ToString(), TriggersOnApply);
            // Each entry contributes its EffectClone, gathered into a new list.
            statusEffect.UpdateValue(StatusAttr.Effects.ToString(), Effects.Select(f => f.EffectClone).ToList());
            return statusEffect;
        }
    }
}
