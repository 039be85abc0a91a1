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
        }

        /// <summary>
        /// One tile of the map as set on the card.
        /// </summary>
        [Serializable]
        public class TileData
        {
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
