using System;
using System.Collections.Generic;

namespace UntamedTactics.Overworld.Domain.GameDesign
{
    /// <summary>
    /// A battle map built from its card: size, tiles, the layouts it offers and the layout chosen
    /// for the current battle.
    /// </summary>
    [Serializable]
    public class BattleMap : DataObject
    {
        /// <summary>
        /// One layout of the map and the win conditions it supports.
        /// </summary>
        [Serializable]
        public class BattleLayout
        {
            public string Name;
            public List<WinCondition> SupportedWinConditions = new List<WinCondition>();

            /// <summary>
            /// For DefeatEnemies battles: how many enemies are to be defeated.
            /// </summary>
            public int SurvivalRoundTarget;

            /// <summary>
            /// Where the party's heroes stand at the start, in party order.
            /// </summary>
            public List<UnitSpawn> HeroSpawns = new List<UnitSpawn>();

            /// <summary>
            /// The minions of this layout (Unit is the minion card's name) and where they stand.
            /// </summary>
            public List<UnitSpawn> MinionSpawns = new List<UnitSpawn>();

            /// <summary>
            /// The obstacles (Unit is the obstacle card's name), interactables (the interactable
            /// card's name) and pickups (the loot card's name) of this layout.
            /// </summary>
            public List<UnitSpawn> ObstacleSpawns = new List<UnitSpawn>();
            public List<UnitSpawn> InteractableSpawns = new List<UnitSpawn>();
            public List<UnitSpawn> PickupSpawns = new List<UnitSpawn>();

            /// <summary>
            /// The cells a hero escapes the battle from (Unit unused).
            /// </summary>
            public List<UnitSpawn> EscapeTiles = new List<UnitSpawn>();
        }

        /// <summary>
        /// A unit placed on a cell of the map by a layout.
        /// </summary>
        [Serializable]
        public class UnitSpawn
        {
            public string Unit;
            public int X;
            public int Y;

            /// <summary>
            /// A minion that starts the battle asleep, and the radius (in tiles) within which a
            /// foe wakes it (its NOISINESS).
            /// </summary>
            public bool Sleeping;
            public int Noisiness;

            /// <summary>
            /// An elite minion (IS_ELITE): it gets the boss bar, and an EliteEnemy battle is won
            /// once the elites are down.
            /// </summary>
            public bool Elite;
        }

        /// <summary>
        /// One tile of the map as set on the card.
        /// </summary>
        [Serializable]
        public class TileData
        {
            public int X;
            public int Y;

            /// <summary>
            /// The tile type's name (a TileTypeDataCard.Name, e.g. "XX_Grass"), or "Hidden" for no
            /// tile.
            /// </summary>
            public string Type;

            /// <summary>
            /// The status effect card the tile puts on a unit that stops on it (its type's effect,
            /// e.g. Poison on a bog tile), or empty for none.
            /// </summary>
            public string StatusEffect;
        }

        public int Width { get; set; }
        public int Length { get; set; }
        public List<TileData> Tiles { get; set; } = new List<TileData>();
        public List<BattleLayout> Layouts { get; set; } = new List<BattleLayout>();
        public BattleLayout SelectedLayout { get; set; }
        public string Region { get; set; }
        public bool IsInterior { get; set; }
    }
}
