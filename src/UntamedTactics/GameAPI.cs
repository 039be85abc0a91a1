using System;
using System.Collections.Generic;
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
            throw new NotImplementedException();
        }

        public List<int> GetNeighbourTiles(int tileId)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The lane from a caster's tile through a target tile, ordered outward from the caster, so
        /// an index is a distance. casterId, when given, is the caster's unit id.
        /// </summary>
        public List<int> GetLineAttackLane(int fromTileId, int toTileId, int range, bool nonDiagonal, string casterId = null)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The straight lanes (orthogonal, and diagonal unless nonDiagonal) out from a tile.
        /// </summary>
        public List<int> GetQueenLanes(int fromTileId, int range, bool nonDiagonal, string casterId = null)
        {
            throw new NotImplementedException();
        }

        public List<int> GetSquareRange(int tileId, int range)
        {
            throw new NotImplementedException();
        }

        public List<int> GetCircleRange(int tileId, int range)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Debug command: ends the battle as a victory.
        /// </summary>
        public void WinBattle()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Debug command: hands a loot item to the human player.
        /// </summary>
        public void AddLootToPlayer(LootItem loot)
        {
            throw new NotImplementedException();
        }

        public static int CalculateDamage(int level, int damage, int pierce)
        {
            throw new NotImplementedException();
        }

        public static int CalculateDamage(int critical, int damage, int level, int reduction)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Stacks of a damage-over-time (or Restore) effect for a critical value: each critical
        /// step doubles them (1, 2, 4, 8, ...).
        /// </summary>
        public static int CalculateDoTStacks(int critical, int duration)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Stacks of a stat buff (Attack, Defense, Speed) for a critical value.
        /// </summary>
        public static int CalculateBuffStacks(int critical, int duration)
        {
            throw new NotImplementedException();
        }
    }
}
