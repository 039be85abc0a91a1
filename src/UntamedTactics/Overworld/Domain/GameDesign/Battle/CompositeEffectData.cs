using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace UntamedTactics.Overworld.Domain.GameDesign.Battle
{
    /// <summary>
    /// A triggered effect (of a rune or a status effect): when Trigger fires and all Conditions
    /// hold, the Effects are applied. Set inline on rune and status effect cards, or built by a
    /// composite effect card.
    /// </summary>
    [Serializable]
    public class CompositeEffectData : DataObject
    {
        public TriggerType Trigger;
        public List<ConditionSetup> Conditions = new List<ConditionSetup>();
        public List<EffectSetup> Effects = new List<EffectSetup>();

        /// <summary>
        /// A copy with its own attribute bag and its own condition and effect lists, so that
        /// runtime changes do not reach back into the design data.
        /// </summary>
        [IgnoreDataMember]
        public CompositeEffectData EffectClone
        {
            get
            {
                var clone = new CompositeEffectData
                {
                    Id = Id,
                    Name = Name,
                    DisplayName = DisplayName,
                    Trigger = Trigger,
                    Conditions = Conditions?.ToList() ?? new List<ConditionSetup>(),
                    Effects = Effects?.ToList() ?? new List<EffectSetup>(),
                };
                if (Attributes != null)
                {
                    foreach (var pair in Attributes)
                        clone.UpdateValue(pair.Key, pair.Value);
                }
                return clone;
            }
        }

        /// <summary>
        /// The moment in battle a composite effect reacts to.
        /// </summary>
        public enum TriggerType
        {
        }

        /// <summary>
        /// One condition that must hold for the effects to apply.
        /// </summary>
        [Serializable]
        public class ConditionSetup
        {
        }

        /// <summary>
        /// One effect applied when the trigger fires.
        /// </summary>
        [Serializable]
        public class EffectSetup
        {
        }
    }
}
