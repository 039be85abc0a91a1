using System;
using System.Collections.Generic;
using System.Linq;
using Nest.Core.Domain;
using Nest.Core.Domain.Messages;
using UntamedTactics.Domain.Unit;
using UntamedTactics.Generation;
using AbilityData = UntamedTactics.Domain.AbilityData;
using Attr = UntamedTactics.Domain.Ability.Attr;
using DesignAbility = UntamedTactics.Overworld.Domain.GameDesign.Battle.AbilityData;

namespace UntamedTactics
{
    /// <summary>
    /// Reactions: a unit's reaction ability (its REACTION_ID) fires outside its turn when an enemy
    /// ability hits it from within the reaction's reach, once per charge (REACTIONS); the charges
    /// come back at the start of its own turn.
    /// </summary>
    public partial class MainGameFlow
    {
        private readonly Dictionary<int, AbilityData> reactions = new Dictionary<int, AbilityData>();
        private readonly Dictionary<int, int> reactionCharges = new Dictionary<int, int>();

        public AbilityData ReactionOf(BattleUnit unit)
        {
            lock (stateLock) return reactions.TryGetValue(unit.Id, out var ability) ? ability : null;
        }

        private void SetReaction(BattleUnit unit, DesignAbility design)
        {
            unit.Object.UpdateValue(UnitAttr.REACTION_ID.ToString(), design?.Name ?? "");
            lock (stateLock)
            {
                reactionCharges[unit.Id] = unit.Object.ValueOf<int>(UnitAttr.REACTIONS.ToString());
                if (design != null)
                {
                    reactions[unit.Id] = ObjectFactory.CreateAbility(design);
                }
            }
        }

        private void RefillReactions(BattleUnit unit)
        {
            int charges;
            lock (stateLock)
            {
                reactionCharges.TryGetValue(unit.Id, out charges);
            }

            if (unit.Object.ValueOf<int>(UnitAttr.REACTIONS.ToString()) != charges)
            {
                SetValue(unit.Object, UnitAttr.REACTIONS.ToString(), charges);
            }
        }

        /// <summary>
        /// After the caster's ability resolved: each enemy it hit that still stands, has a charge
        /// left and a reaction that does something, and has the caster within the reaction's cast
        /// range (1 at least; the square around it at 1, as abilities aim), reacts at it.
        /// </summary>
        private void TriggerReactions(BattleUnit caster, List<BattleUnit> affected)
        {
            foreach (var target in affected)
            {
                if (!caster.Alive || caster.Health <= 0)
                {
                    return;
                }

                if (target.Alive && target.Health > 0 && IsEnemyOf(caster, target) && CanReactTo(target, caster))
                {
                    React(target, caster);
                }
            }
        }

        public bool CanReactTo(BattleUnit unit, BattleUnit attacker)
        {
            var reaction = ReactionOf(unit);
            if (reaction == null || unit.Object.ValueOf<int>(UnitAttr.REACTIONS.ToString()) <= 0 || IsStunned(unit))
            {
                return false;
            }

            bool damages = DamageKinds.Any(k => reaction.ValueOf<int>("DamageMax" + k) > 0);
            if (!damages && !HasOtherEffects(reaction))
            {
                return false;
            }

            int reach = Math.Max(1, reaction.ValueOf<int>(Attr.CastRange.ToString()));
            var inReach = reach <= 1 ? GameApi.GetSquareRange(unit.TileId, reach) : GameApi.GetCircleRange(unit.TileId, reach);
            return inReach.Contains(attacker.TileId);
        }

        /// <summary>
        /// The unit spends a charge and its reaction hits the attacker (OnUnitReaction [unit,
        /// attacker, reaction], OnUnitUseAbility [unit, reaction, attacker's tile] as for any
        /// ability used, then the hit and its status effects); the attacker may fall.
        /// </summary>
        public void React(BattleUnit unit, BattleUnit attacker)
        {
            var reaction = ReactionOf(unit);
            var results = new List<Result>
            {
                Change(unit.Object, UnitAttr.REACTIONS.ToString(), unit.Object.ValueOf<int>(UnitAttr.REACTIONS.ToString()) - 1),
                Event(TriggerType.OnUnitReaction, unit.Id, attacker.Id, reaction.AbilityId),
                Event(TriggerType.OnUnitUseAbility, unit.Id, reaction, attacker.TileId),
            };
            Hit(unit, reaction, attacker, results);
            Send(results);
            if (attacker.Health > 0)
            {
                InflictAll(attacker, reaction.ValueOf<List<UntamedTactics.Overworld.Domain.GameDesign.StatusEffectInflict>>("AppliedStatusEffects"), 1);
            }
            else
            {
                Kill(attacker);
            }
        }
    }
}
