using System.Collections.Generic;
using System.Linq;
using Nest.Core.Domain;
using Nest.Core.Domain.Messages;
using UntamedTactics.Domain.Unit;
using UntamedTactics.Overworld.Domain.GameDesign.Battle;
using AbilityData = UntamedTactics.Domain.AbilityData;
using Attr = UntamedTactics.Domain.Ability.Attr;

namespace UntamedTactics
{
    /// <summary>
    /// Summons and charges: an ability with a SummonedUnit (or a SummonedObstacle) is aimed at a
    /// free tile in its range and brings that minion (on the caster's side, acting from the next
    /// round) or obstacle onto it (OnUnitSummoned). An ability with charges (ChargesLeft above 0)
    /// spends one a use and is no longer offered once they are gone; -1 is for ever.
    /// </summary>
    public partial class MainGameFlow
    {
        private static bool IsSummon(AbilityData ability) =>
            ability.ValueOf<Overworld.Domain.GameDesign.Unit>(Attr.SummonedUnit.ToString()) != null
            || ability.ValueOf<Obstacle>(Attr.SummonedObstacle.ToString()) != null;

        private static bool HasNoChargesLeft(AbilityData ability) => ability.ValueOf<int>(Attr.ChargesLeft.ToString()) == 0 && ability.HasAttribute(Attr.ChargesLeft.ToString());

        private static void SpendCharge(AbilityData ability)
        {
            int charges = ability.ValueOf<int>(Attr.ChargesLeft.ToString());
            if (charges > 0)
            {
                ability.UpdateValue(Attr.ChargesLeft.ToString(), charges - 1);
            }
        }

        /// <summary>
        /// The free tiles (no unit, obstacle or interactable) within the summon's cast range.
        /// </summary>
        private List<int> SummonTargets(BattleUnit caster, AbilityData ability)
        {
            int range = System.Math.Max(1, ability.ValueOf<int>(Attr.CastRange.ToString()));
            var inRange = range <= 1 ? GameApi.GetSquareRange(caster.TileId, range) : GameApi.GetCircleRange(caster.TileId, range);
            return inRange.Where(t => t != caster.TileId && !IsBlocked(t)).ToList();
        }

        private void Summon(BattleUnit caster, AbilityData ability, int tileId)
        {
            var tile = TileById(tileId);
            if (tile == null || IsBlocked(tileId))
            {
                return;
            }

            var results = new List<Result>();
            if (ability.ValueOf<Overworld.Domain.GameDesign.Unit>(Attr.SummonedUnit.ToString()) is Minion minion)
            {
                var unit = CreateMinion(minion);
                unit.Object.OwnerId = caster.OwnerId;
                AddUnit(unit, tile);
                results.Add(Created(unit.Object));
                results.Add(Event(TriggerType.OnUnitSummoned, unit.Id));
            }
            else if (ability.ValueOf<Obstacle>(Attr.SummonedObstacle.ToString()) is Obstacle obstacle)
            {
                var board = CreateObstacle(obstacle, tile);
                results.Add(Created(board.Object));
                results.Add(Event(TriggerType.OnUnitSummoned, board.Id));
            }

            Send(results);
        }
    }
}
