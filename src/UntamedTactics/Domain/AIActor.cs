using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Nest.Components.Grid;
using Nest.Core.Domain;
using Nest.Core.Domain.Messages;

namespace UntamedTactics.Domain
{
    /// <summary>
    /// Plays the enemy side of a battle: it answers the game's action requests by itself. It
    /// keeps its own picture of the board from the results it receives (the tiles and where the
    /// units stand), uses an ability whenever one has a target (the first offered), otherwise
    /// walks to the offered tile nearest to an opposing unit, and otherwise ends the turn.
    /// </summary>
    public class AIActor : PlayerActor
    {
        private readonly object boardLock = new object();
        private readonly Dictionary<int, Coordinates> tiles = new Dictionary<int, Coordinates>();
        private readonly Dictionary<int, int> unitTiles = new Dictionary<int, int>();
        private readonly Dictionary<int, int> unitOwners = new Dictionary<int, int>();
        private readonly List<PlayerAction> enabledActions = new List<PlayerAction>();

        /// <param name="delay">Pause, in milliseconds, before the AI answers a request (50 in
        /// GameHost).</param>
        public AIActor(Context context, Nest.Core.Domain.Player player, int delay) : base(context, player)
        {
            Delay = delay;
        }

        public int Delay { get; }

        public override void OnRequestAction(List<PlayerAction> actions)
        {
            if (actions == null || actions.Count == 0)
            {
                return;
            }

            if (Delay > 0)
            {
                Thread.Sleep(Delay);
            }

            var choice = Choose(actions);
            Callback(choice.Item1.Id, choice.Item2);
        }

        /// <summary>
        /// The action the AI takes and its payload.
        /// </summary>
        public Tuple<PlayerAction, object[]> Choose(List<PlayerAction> actions)
        {
            var abilities = actions.Where(a => a.ActionType == "ActivateAbility" && !IsMove(a) && a.AvailableTargetsIds.Any()).ToList();
            if (abilities.Any())
            {
                var ability = abilities.First();
                int target = ability.AvailableTargetsIds.OrderBy(DistanceToOpponent).First();
                return Tuple.Create(ability, new object[] { target });
            }

            var move = actions.FirstOrDefault(a => IsMove(a) && a.AvailableTargetsIds.Any());
            if (move != null)
            {
                int current;
                lock (boardLock)
                {
                    unitTiles.TryGetValue(move.ValueOf<int>("UnitId"), out current);
                }

                int best = move.AvailableTargetsIds.OrderBy(DistanceToOpponent).First();
                if (DistanceToOpponent(best) < DistanceToOpponent(current))
                {
                    return Tuple.Create(move, new object[] { best });
                }
            }

            var end = actions.FirstOrDefault(a => a.ActionType == "EndTurn") ?? actions.Last();
            return Tuple.Create(end, (object[]) null);
        }

        private static bool IsMove(PlayerAction action)
        {
            return action.ValueOf<AbilityData>("abilitydata")?.AbilityId == "Move";
        }

        /// <summary>
        /// Grid steps from the tile to the nearest unit of another player (a large number when
        /// none is known).
        /// </summary>
        private int DistanceToOpponent(int tileId)
        {
            lock (boardLock)
            {
                var opponents = unitOwners.Where(o => o.Value != Player.Id && unitTiles.ContainsKey(o.Key)).Select(o => unitTiles[o.Key]).ToList();
                return opponents.Any() ? opponents.Min(t => Distance(tileId, t)) : int.MaxValue / 2;
            }
        }

        private int Distance(int a, int b)
        {
            if (!tiles.TryGetValue(a, out var ca) || !tiles.TryGetValue(b, out var cb))
            {
                return int.MaxValue / 2;
            }

            return Math.Abs(ca.X - cb.X) + Math.Abs(ca.Y - cb.Y);
        }

        public override void ReceiveResults(List<Result> results)
        {
            lock (boardLock)
            {
                foreach (var result in results)
                {
                    switch (result.ResultData)
                    {
                        case NestObjectData created when result.ResultType == ResultType.NestObjectCreated:
                            if (created.Name == "Tile")
                            {
                                tiles[created.Id] = created.ValueOf<Coordinates>("Coordinates");
                            }
                            else if (created.Name == "Hero" || created.Name == "Minion")
                            {
                                unitTiles[created.Id] = created.ValueOf<int>("TileId");
                                unitOwners[created.Id] = created.ValueOf<int>(NestObject.ObjectAttributes.OwnerId.ToString());
                            }

                            break;
                        case ValueChangeResultData change when string.Equals(change.ValueName, "TileId", StringComparison.OrdinalIgnoreCase):
                            if (unitTiles.ContainsKey(change.ComponentId))
                            {
                                unitTiles[change.ComponentId] = Convert.ToInt32(change.Value);
                            }

                            break;
                        case ValueChangeResultData change when string.Equals(change.ValueName, "OwnerId", StringComparison.OrdinalIgnoreCase):
                            if (unitOwners.ContainsKey(change.ComponentId))
                            {
                                unitOwners[change.ComponentId] = Convert.ToInt32(change.Value);
                            }

                            break;
                        case NestObjectDestroyedData destroyed:
                            unitTiles.Remove(destroyed.NestObjectId);
                            unitOwners.Remove(destroyed.NestObjectId);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// A standing offer: the AI keeps it and leaves it unanswered (it acts on requests).
        /// </summary>
        public override void OnEnableAction(PlayerAction action)
        {
            lock (boardLock)
            {
                enabledActions.Add(action);
            }
        }

        public override void OnDisableAction(PlayerAction action)
        {
            lock (boardLock)
            {
                enabledActions.RemoveAll(a => a.Type == action.Type);
            }
        }
    }
}
