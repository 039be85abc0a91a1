/*
 * Defines a composite effect asset that holds a trigger, condition setups and effect setups, and
 * converts it into CompositeEffectData.
 */
using System.Collections.Generic;
using UnityEngine;
using UntamedTactics.Overworld.Domain.GameDesign;
using UntamedTactics.Overworld.Domain.GameDesign.Battle;
using UntamedTactics.Overworld.Domain.GameDesign.WorldSetup;
using static UntamedTactics.Overworld.Domain.GameDesign.Battle.CompositeEffectData;

[CreateAssetMenu(menuName = "Design/Composite Effect")]
public class CompositeEffectDataCard : DataCard
{
    public bool ShowEffectPopup;
    public TriggerType TriggerType;
    public List<ConditionSetup> Conditions;
    public List<EffectSetup> Effects;

    /// <summary>
    /// The card's lists are passed in as they are, and the EffectClone of the built object is
    /// returned as the instance. ShowEffectPopup is not copied.
    /// </summary>
    protected override DataObject Instance => new CompositeEffectData() {
        Trigger = TriggerType,
        Conditions = Conditions,
        Effects = Effects
    }.EffectClone;
}
