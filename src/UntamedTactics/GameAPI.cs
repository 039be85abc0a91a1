using System;
using System.Collections.Generic;
using System.Linq;
using UntamedTactics.Domain.Unit;
using UntamedTactics.Overworld.Domain.GameDesign.Loot;

namespace UntamedTactics
{
    /// <summary>
    /// The battle engine's queries and commands for the client. All ids are tile object ids, and
    /// every returned list holds existing tile ids. The range helpers are the engine's own rules
    /// (pathing and ranges on the battle map), as are the damage and stack formulas.
    /// </summary>
    public class GameAPI
    {
        public GameAPI(MainGameFlow gameFlow)
        {
            GameFlow = gameFlow;
        }

        /// <summary>
        /// The flow of the battle this API belongs to.
        /// </summary>
        public MainGameFlow GameFlow { get; }

        /// <summary>
        /// The tiles a unit walks through to reach a tile, in walking order.
        /// </summary>
        public List<int> GetWalkPath(int unitId, int tileId)
        {
            var unit = GameFlow.UnitById(unitId);
            return unit == null ? new List<int>() : GameFlow.WalkPath(unit, tileId);
        }

        public List<int> GetNeighbourTiles(int tileId)
        {
            var tile = GameFlow.TileById(tileId);
            return tile == null ? new List<int>() : GameFlow.Neighbours(tile).Select(t => t.Id).ToList();
        }

        /// <summary>
        /// The lane from a caster's tile through a target tile, ordered outward from the caster, so
        /// an index is a distance. casterId, when given, is the caster's unit id.
        /// </summary>
        public List<int> GetLineAttackLane(int fromTileId, int toTileId, int range, bool nonDiagonal, string casterId = null)
        {
            var from = GameFlow.TileById(fromTileId);
            var to = GameFlow.TileById(toTileId);
            if (from == null || to == null || from == to)
            {
                return new List<int>();
            }

            int dx = Math.Sign(to.X - from.X), dy = Math.Sign(to.Y - from.Y);
            if (nonDiagonal && dx != 0 && dy != 0)
            {
                // Off the grid lines, the lane follows the longer axis.
                if (Math.Abs(to.X - from.X) >= Math.Abs(to.Y - from.Y))
                {
                    dy = 0;
                }
                else
                {
                    dx = 0;
                }
            }

            return Lane(from, dx, dy, range);
        }

        /// <summary>
        /// The straight lanes (orthogonal, and diagonal unless nonDiagonal) out from a tile.
        /// </summary>
        public List<int> GetQueenLanes(int fromTileId, int range, bool nonDiagonal, string casterId = null)
        {
            var from = GameFlow.TileById(fromTileId);
            var lanes = new List<int>();
            if (from == null)
            {
                return lanes;
            }

            for (int dx = -1; dx <= 1; dx++)
            {
                for (int dy = -1; dy <= 1; dy++)
                {
                    if ((dx == 0 && dy == 0) || (nonDiagonal && dx != 0 && dy != 0))
                    {
                        continue;
                    }

                    lanes.AddRange(Lane(from, dx, dy, range));
                }
            }

            return lanes;
        }

        /// <summary>
        /// The tiles from a tile outward in one direction, up to range, ending at the map's edge
        /// or a missing tile.
        /// </summary>
        private List<int> Lane(MainGameFlow.BattleTile from, int dx, int dy, int range)
        {
            var lane = new List<int>();
            for (int step = 1; step <= range; step++)
            {
                var tile = GameFlow.TileAt(from.X + dx * step, from.Y + dy * step);
                if (tile == null)
                {
                    break;
                }

                lane.Add(tile.Id);
            }

            return lane;
        }

        /// <summary>
        /// The tile and every tile up to range steps away, diagonals counted as one step.
        /// </summary>
        public List<int> GetSquareRange(int tileId, int range)
        {
            return Area(tileId, (dx, dy) => Math.Max(Math.Abs(dx), Math.Abs(dy)) <= range);
        }

        /// <summary>
        /// The tile and every tile within a round area of that radius (dx² + dy² ≤ range² + 1, so
        /// a radius of 2 reaches (2, 1) but not (2, 2)); radius 0 is the tile alone.
        /// </summary>
        public List<int> GetCircleRange(int tileId, int range)
        {
            return Area(tileId, (dx, dy) => range <= 0 ? dx == 0 && dy == 0 : dx * dx + dy * dy <= range * range + 1);
        }

        private List<int> Area(int tileId, Func<int, int, bool> inside)
        {
            var center = GameFlow.TileById(tileId);
            if (center == null || center.IsHidden)
            {
                return new List<int>();
            }

            return GameFlow.Tiles
                .Where(t => !t.IsHidden && inside(t.X - center.X, t.Y - center.Y))
                .OrderBy(t => Math.Abs(t.X - center.X) + Math.Abs(t.Y - center.Y)).ThenBy(t => t.Y).ThenBy(t => t.X)
                .Select(t => t.Id)
                .ToList();
        }

        /// <summary>
        /// Debug command: ends the battle as a victory.
        /// </summary>
        public void WinBattle()
        {
            GameFlow.ForceVictory();
        }

        /// <summary>
        /// Debug command: hands a loot item to the human player.
        /// </summary>
        public void AddLootToPlayer(LootItem loot)
        {
            GameFlow.GiveLoot(loot);
        }

        /// <summary>
        /// The damage at a critical step of 1 (a plain hit): CalculateDamage(1, damage, level,
        /// pierce).
        /// </summary>
        public static int CalculateDamage(int level, int damage, int pierce)
        {
            return CalculateDamage(1, damage, level, pierce);
        }

        /// <summary>
        /// Damage of a hit: the base damage grows by 10% for each level above 1 and by 50% for
        /// each critical step above 1 (1 is a plain hit, 2 a critical one), rounded down, then
        /// the reduction is taken off; never below 0. For example, (1, 10, 3, 2) is 12-2 = 10 and
        /// (2, 10, 1, 0) is 15.
        /// </summary>
        public static int CalculateDamage(int critical, int damage, int level, int reduction)
        {
            long scaled = damage;
            scaled = scaled * (100 + 10 * Math.Max(0, level - 1)) / 100;
            scaled = scaled * (100 + 50 * Math.Max(0, critical - 1)) / 100;
            return (int) Math.Max(0, scaled - reduction);
        }

        /// <summary>
        /// The damage a rolled hit deals to a target: CalculateDamage with the attacker's level,
        /// critical step 2 on a critical hit, the target's defense as reduction, then the target's
        /// resistance to that damage: Weak takes a quarter off, Strong half, Immune all.
        /// </summary>
        public static int CalculateHitDamage(int rolled, int level, bool critical, int defense, ResistanceLevel resistance)
        {
            int damage = CalculateDamage(critical ? 2 : 1, rolled, level, defense);
            switch (resistance)
            {
                case ResistanceLevel.Weak:
                    return damage * 3 / 4;
                case ResistanceLevel.Strong:
                    return damage / 2;
                case ResistanceLevel.Immune:
                    return 0;
                default:
                    return damage;
            }
        }

        /// <summary>
        /// Stacks of a damage-over-time (or Restore) effect for a critical value: each critical
        /// step doubles them (1, 2, 4, 8, ...).
        /// </summary>
        public static int CalculateDoTStacks(int critical, int duration)
        {
            return duration << Math.Min(30, Math.Max(0, critical - 1));
        }

        /// <summary>
        /// Stacks of a stat buff (Attack, Defense, Speed) for a critical value: each critical step
        /// above 1 adds one stack to the duration's stacks, on the side of its sign (a debuff's
        /// negative stacks grow more negative); 0 stays 0.
        /// </summary>
        public static int CalculateBuffStacks(int critical, int duration)
        {
            return duration + Math.Sign(duration) * Math.Max(0, critical - 1);
        }
    }
}
