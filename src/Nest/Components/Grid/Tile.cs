using System;

namespace Nest.Components.Grid
{
    /// <summary>
    /// One cell of the battle grid.
    /// </summary>
    [Serializable]
    public class Tile
    {
        public int Id { get; set; }

        public Coordinates Coordinates { get; set; } = new Coordinates();
    }
}
