using System;
using System.Collections.Generic;
using System.Linq;
using Nest.Core.Domain;
using Nest.Core.Domain.Messages;
using Nest.Core.Logging;
using Nest.Core.Util;
using UntamedTactics.Domain;
using UntamedTactics.Domain.Unit;
using AbilityData = UntamedTactics.Domain.AbilityData;

namespace UntamedTactics
{
    /// <summary>
    /// Parley: the heroes' damage fills a meter; once it is full a hero may parley with an enemy
    /// animal, and the effect the parley ends with (the client's card game and dialogue pick it)
    /// applies to that animal.
    /// </summary>
    public partial class MainGameFlow
    {
        public const string ParleyAction = "ParleyAction";

        /// <summary>
        /// The meter's cap (the client's bar is drawn against the same 15).
        /// </summary>
        public const int ParleyMeterMax = 15;

        /// <summary>
        /// The effects a parley can end with (the dialogue's BattleEffect values).
        /// </summary>
        public static readonly string[] ParleyEffects = { "Turned", "Confused", "Befriended", "Chased Off", "Charmed", "Insulted" };

        public int ParleyMeter { get; private set; }

        /// <summary>
        /// Fills the meter by the damage a hero dealt to an enemy, up to the cap, and tells the
        /// client (UpdateParleyMeter [reset 0, fill, added]).
        /// </summary>
        private void FillParleyMeter(int amount, List<Result> results)
        {
            int fill = Math.Min(ParleyMeterMax, ParleyMeter + Math.Max(0, amount));
            if (fill <= ParleyMeter)
            {
                return;
            }

            results.Add(Event(TriggerType.UpdateParleyMeter, 0, fill, fill - ParleyMeter));
            ParleyMeter = fill;
        }

        /// <summary>
        /// The Parley action, offered to a hero who may play cards while the meter is full and
        /// Parley was not used this round; its targets are the tiles of the enemy animals that
        /// are awake (a boss answers no parley).
        /// </summary>
        private PlayerAction ParleyActionOf(BattleUnit unit)
        {
            if (!unit.IsHero || ParleyMeter < ParleyMeterMax || IsStunned(unit) || unit.UsedThisRound.Contains("Parley"))
            {
                return null;
            }

            var targets = Units.Where(u => u.Alive && !u.IsHero && IsEnemyOf(unit, u)
                                           && u.Object.ValueOf<int>(UnitStatus.SLEEPING.ToString()) == 0
                                           && !u.Object.ValueOf<bool>(UnitAttr.IsBoss.ToString()))
                .Select(u => u.TileId).ToList();
            if (targets.Count == 0)
            {
                return null;
            }

            var parley = new AbilityData { AbilityId = "Parley", DisplayName = "Parley" };
            return NewAction(unit, ParleyAction, parley, targets, true);
        }

        /// <summary>
        /// The answer to a parley, {targetTileId, effect, usedValue}: it counts as the hero's
        /// Parley card for the round, spends the meter (usedValue points, all of it when the
        /// parley named none) and applies the effect to the animal on the tile.
        /// </summary>
        private void AnswerParley(BattleUnit hero, PlayerAction action, object[] payload)
        {
            int tileId = payload != null && payload.Length > 0 ? Convert.ToInt32(payload[0]) : 0;
            string effect = payload != null && payload.Length > 1 ? payload[1] as string ?? "" : "";
            int used = payload != null && payload.Length > 2 ? Convert.ToInt32(payload[2]) : 0;
            var target = UnitOnTile(tileId);
            if (target == null || !action.AvailableTargetsIds.Contains(tileId))
            {
                return;
            }

            hero.UsedThisRound.Add("Parley");
            ParleyMeter = used > 0 ? Math.Max(0, ParleyMeter - used) : 0;
            Send(ParleyMeter == 0 ? Event(TriggerType.UpdateParleyMeter, 1, 0, 0) : Event(TriggerType.UpdateParleyMeter, 0, ParleyMeter, -used));
            ApplyParleyEffect(hero, target, effect);
        }

        /// <summary>
        /// Turned, Befriended and Charmed bring the animal to the hero's side (its OwnerId becomes
        /// the player's; it then keeps out of the fight). Chased Off sends it from the battle,
        /// which counts as beaten. Confused stuns it (the Stunned status effect). Insulted and an
        /// empty effect change nothing.
        /// </summary>
        public void ApplyParleyEffect(BattleUnit hero, BattleUnit target, string effect)
        {
            switch (effect)
            {
                case "Turned":
                case "Befriended":
                case "Charmed":
                    Send(Change(target.Object, NestObject.ObjectAttributes.OwnerId.ToString(), hero.OwnerId));
                    break;
                case "Chased Off":
                    Kill(target);
                    break;
                case "Confused":
                    var stun = DataController.GetDefaultBuff("Stunned");
                    if (stun != null)
                    {
                        ApplyStatusEffect(target, stun, 1);
                    }

                    break;
            }

            Logger.Log("[Battle] Parley with " + target.CardName + ": " + (string.IsNullOrEmpty(effect) ? "no effect" : effect));
        }

        /// <summary>
        /// An animal won over by parley: on the player's side but no fighter, so it sits out
        /// its turns.
        /// </summary>
        private bool IsWonOver(BattleUnit unit) => !unit.IsHero && unit.OwnerId == HumanPlayer?.Id;
    }
}
