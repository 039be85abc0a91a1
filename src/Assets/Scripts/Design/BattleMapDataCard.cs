/*
 * Defines a design asset, created from the Design/BattleMap asset menu, that holds a battle map's
 * size, tiles, layouts, region and interior flag and turns them into a BattleMap domain object.
 */
using System.Collections.Generic;
using UnityEngine;
using UntamedTactics.Overworld.Domain.GameDesign;
using UntamedTactics.Overworld.Domain.GameDesign.WorldSetup;

namespace Assets.Scripts.Design
{
    [CreateAssetMenu(menuName = "Design/BattleMap")]
    public class BattleMapDataCard : DataCard
    {
        public BattleMap.BattleLayout SelectedLayout;
        public List<BattleMap.BattleLayout> Layouts = new List<BattleMap.BattleLayout>();
        public List<BattleMap.TileData> Tiles = new List<BattleMap.TileData>();
        public int Width;
        public int Length;
        public string Region;
        public bool IsInterior;

        /// <summary>
        /// Each read builds a fresh BattleMap, but Tiles and Layouts are passed by reference, so
        /// the object and the card share the same lists.
        /// </summary>
        protected override DataObject Instance => new BattleMap
        {
            Width = Width,
            Length = Length,
            DisplayName = DisplayName,
            Tiles = Tiles,
            Layouts = Layouts,
            SelectedLayout = SelectedLayout,
            Region = Region,
            IsInterior = IsInterior
    };
    }
}
