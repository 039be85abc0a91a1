namespace UntamedTactics.Domain.Tile
{
    /// <summary>
    /// Attribute keys of a tile or of an object standing on one.
    /// </summary>
    public enum TileAttr
    {
        TILE_TYPE,
        TileId,
        loot
    }
}
