namespace UntamedTactics.Domain.Tile
{
    /// <summary>
    /// Tile kinds. Undefined (the default) and Flat leave a tile unchanged when an ability
    /// transforms tiles; Hidden means there is no tile.
    /// </summary>
    public enum TileType
    {
        Undefined,
        Hidden,
        Flat
    }
}
