using System;

namespace UntamedTactics.Overworld.Domain.GameDesign
{
    /// <summary>
    /// A status effect an ability (or a gem) applies, with the chance in percent that it takes
    /// hold. StatusEffect is the status effect card's DataObject (attributes keyed by StatusAttr
    /// names: CanStack, Duration, Buff, ...).
    /// </summary>
    [Serializable]
    public class StatusEffectInflict
    {
        public int InflictChance { get; set; }
        public DataObject StatusEffect { get; set; }

        public StatusEffectInflict()
        {
        }

        /// <summary>
        /// One line for the "Applies:" part of a card text: the effect's display name followed by
        /// its duration, a bare number for stacking effects and "N turn(s)" otherwise (nothing for
        /// a zero duration). The modifier (the caster's critical level) is not applied here.
        /// </summary>
        public string GetEffectDescription(int modifier = 1)
        {
            if (StatusEffect == null) return "";

            var text = StatusEffect.DisplayName ?? StatusEffect.Name ?? "";
            var canStack = StatusEffect.GetValue<bool>("CanStack");
            var duration = StatusEffect.GetValue<int>("Duration");
            if (Math.Abs(duration) > 0)
            {
                if (canStack)
                    text += $" {duration}";
                else
                    text += $" {duration} {(duration > 1 ? "turns" : "turn")}";
            }
            return text;
        }
    }
}
