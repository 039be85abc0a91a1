using System;
using System.Collections.Generic;
using System.Linq;
using Nest.Core.SaveLoad;
using UntamedTactics.Domain;
using UntamedTactics.Domain.Ability;
using UntamedTactics.Overworld.Domain.GameDesign;
using DesignAbility = UntamedTactics.Overworld.Domain.GameDesign.Battle.AbilityData;

namespace UntamedTactics.Generation
{
    /// <summary>
    /// Builds the battle's runtime objects from the design data. The most recently created factory
    /// is Instance, which the client uses for hover previews.
    /// </summary>
    public class ObjectFactory
    {
        public ObjectFactory(IGameDataController dataController)
        {
            DataController = dataController;
            Instance = this;
        }

        public static ObjectFactory Instance { get; private set; }

        public IGameDataController DataController { get; }

        /// <summary>
        /// A runtime ability built from the ability card with this name, with its keys translated
        /// to the ones the battle reads.
        /// </summary>
        public AbilityData GenerateDefaultAbility(string abilityId)
        {
            var design = DataController?.GetDefaultAbility(abilityId);
            if (design == null)
            {
                throw new ArgumentException("No ability card named " + abilityId, nameof(abilityId));
            }

            return CreateAbility(design);
        }

        /// <summary>
        /// The battle's view of a designed ability: the card's values under the names the battle
        /// client reads (CastRange also as Range and CAST_RANGE, EffectRange as AreaRange,
        /// Dimensions and EFFECT_DIMENSIONS, the pattern as Shape and TARGET_PATTERN, the damage
        /// keys as DamageMin/Max{Physical,Elemental,Mental}, Heal as HealingLow/High, the cost as
        /// PowerCost, Power and Cost, the status effects as AppliedStatusEffects and StatusEffectsSelf).
        /// </summary>
        public static AbilityData CreateAbility(DesignAbility design)
        {
            var ability = new AbilityData
            {
                Id = design.Id,
                AbilityId = design.Name,
                DisplayName = design.DisplayName,
            };

            // Every designed value is kept under its own name first.
            if (design.Attributes != null)
            {
                foreach (var pair in design.Attributes)
                {
                    ability.UpdateValue(pair.Key, pair.Value);
                }
            }

            int cost = design.GetValue<int>(Attr.PowerCost.ToString());
            ability.UpdateValue(Attr.PowerCost.ToString(), cost);
            ability.UpdateValue(Attr.Power.ToString(), Math.Max(0, cost));
            ability.UpdateValue(Attr.Cost.ToString(), Math.Max(0, cost));

            int castRange = design.GetValue<int>(Attr.CastRange.ToString());
            ability.UpdateValue(Attr.CastRange.ToString(), castRange);
            ability.UpdateValue(Attr.Range.ToString(), castRange);
            ability.UpdateValue(Attr.CAST_RANGE.ToString(), castRange);

            int effectRange = design.GetValue<int>(Attr.EffectRange.ToString());
            ability.UpdateValue(Attr.AreaRange.ToString(), effectRange);
            ability.UpdateValue(Attr.Dimensions.ToString(), effectRange);
            ability.UpdateValue(Attr.EFFECT_DIMENSIONS.ToString(), effectRange);

            var pattern = design.GetValue<PatternType>(Attr.PatternType.ToString());
            ability.UpdateValue(Attr.PatternType.ToString(), PatternOf(pattern).ToString());
            ability.UpdateValue(Attr.Shape.ToString(), ShapeOf(pattern).ToString());
            ability.UpdateValue(Attr.TARGET_PATTERN.ToString(), TargetPatternOf(pattern, castRange).ToString());
            // Lines and crosses run along the grid only.
            ability.UpdateValue(Attr.Diagonal.ToString(), pattern == PatternType.Single ? 0 : 1);
            ability.IsSelfAoE = castRange == 0;

            foreach (var kind in new[] { "Physical", "Elemental", "Mental" })
            {
                ability.UpdateValue("DamageMin" + kind, design.GetValue<int>("DamageMin" + kind));
                ability.UpdateValue("DamageMax" + kind, design.GetValue<int>("DamageMax" + kind));
            }

            ability.UpdateValue(Attr.HealingLow.ToString(), design.GetValue<int>(Attr.HealMin.ToString()));
            ability.UpdateValue(Attr.HealingHigh.ToString(), design.GetValue<int>(Attr.HealMax.ToString()));
            ability.UpdateValue(Attr.Push.ToString(), design.GetValue<int>(Attr.PushAmount.ToString()));
            ability.UpdateValue(Attr.Pull.ToString(), design.GetValue<int>(Attr.PullAmount.ToString()));

            ability.UpdateValue("AppliedStatusEffects", design.ValueOf<List<StatusEffectInflict>>(Attr.StatusEffectsInflict.ToString()) ?? new List<StatusEffectInflict>());
            ability.UpdateValue("StatusEffectsSelf", design.ValueOf<List<StatusEffectInflict>>(Attr.SelfStatusEffectsInflict.ToString()) ?? new List<StatusEffectInflict>());

            var tags = design.GetValue<object>(Attr.AbilityTags.ToString()) as IEnumerable<string>;
            ability.UpdateValue(Attr.Tags.ToString(), tags?.ToList() ?? new List<string>());

            return ability;
        }

        /// <summary>
        /// The battle's pattern for a card's pattern: Default for single targets, Line for the
        /// lines, AllDir for the cardinal area.
        /// </summary>
        public static PatternType PatternOf(PatternType design)
        {
            switch (design)
            {
                case PatternType.VerticalLine:
                case PatternType.HorizontalLine:
                case PatternType.Line:
                case PatternType.ORTHOGONAL_LINE:
                    return PatternType.Line;
                case PatternType.CardinalAreaOfEffect:
                case PatternType.Cross:
                case PatternType.AllDir:
                    return PatternType.AllDir;
                default:
                    return PatternType.Default;
            }
        }

        public static PatternType ShapeOf(PatternType design)
        {
            switch (PatternOf(design))
            {
                case PatternType.Line:
                    return PatternType.Line;
                case PatternType.AllDir:
                    return PatternType.Cross;
                default:
                    return PatternType.Diamond;
            }
        }

        public static PatternType TargetPatternOf(PatternType design, int castRange)
        {
            if (castRange == 0)
            {
                return PatternType.SELF;
            }

            return PatternOf(design) == PatternType.Line ? PatternType.ORTHOGONAL_LINE : PatternType.Default;
        }
    }
}
