using System;
using System.Collections.Generic;
using System.Linq;
using UntamedTactics.Overworld.Domain.GameDesign.Battle;

namespace UntamedTactics.Overworld.Domain.GameDesign.Loot
{
    /// <summary>
    /// Socketed into one ability of a hero; changes that ability and may add a status effect to it.
    /// Which abilities take it is decided by their card groups (tags).
    /// </summary>
    [Serializable]
    public class Gem : LootItem
    {
        public List<GemEffect> AppliedEffects { get; set; } = new List<GemEffect>();
        public StatusEffectInflict AppliedStatusEffect { get; set; }
        public GemCategory Category { get; set; }
        public List<string> ExcludedAbilityTags { get; set; } = new List<string>();
        public List<string> RequiredAbilityTags { get; set; } = new List<string>();

        /// <summary>
        /// True when the ability's groups hold every required tag and none of the excluded ones.
        /// A null list counts as an ability without groups.
        /// </summary>
        public bool CanApplyOnAbility(List<string> cardGroups)
        {
            var groups = cardGroups ?? new List<string>();
            if (RequiredAbilityTags != null && RequiredAbilityTags.Any(t => !groups.Contains(t)))
                return false;
            if (ExcludedAbilityTags != null && ExcludedAbilityTags.Any(t => groups.Contains(t)))
                return false;
            return true;
        }

        /// <summary>
        /// The group a gem is sorted and labelled by (the forge orders its recipes by it and shows
        /// the localised name).
        /// </summary>
        public enum GemCategory
        {
            Damage,
            Healing
        }

        /// <summary>
        /// One change a gem makes to the ability it is socketed into (set on the gem card).
        /// </summary>
        [Serializable]
        public class GemEffect
        {
        }
    }
}
