using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace UntamedTactics.Overworld.Domain.GameDesign.Battle
{
    /// <summary>
    /// A hero's or minion's ability as designed: the ability card's settings as attributes (keyed
    /// by Attr names), plus the name of the gem socketed into it, if any.
    /// </summary>
    [Serializable]
    public class AbilityData : DataObject
    {
        /// <summary>
        /// Name of the gem card socketed into this ability; null or empty when the socket is empty.
        /// </summary>
        public string Gem { get; set; }

        /// <summary>
        /// Starts with an empty list of tags (Attr.Tags), which the class it belongs to and the
        /// ability's own kind (e.g. "Reaction") are added to.
        /// </summary>
        public AbilityData()
        {
            UpdateValue(UntamedTactics.Domain.Ability.Attr.Tags.ToString(), new List<string>());
        }

        /// <summary>
        /// A copy with the same id, names and gem and its own attribute bag (the values themselves
        /// are shared), so that changes to the copy leave this ability as it is.
        /// </summary>
        [IgnoreDataMember]
        public DataObject Clone
        {
            get
            {
                var clone = new AbilityData
                {
                    Id = Id,
                    Name = Name,
                    DisplayName = DisplayName,
                    Gem = Gem,
                };
                if (Attributes != null)
                {
                    foreach (var pair in Attributes)
                        clone.UpdateValue(pair.Key, pair.Value);
                }
                return clone;
            }
        }
    }
}
