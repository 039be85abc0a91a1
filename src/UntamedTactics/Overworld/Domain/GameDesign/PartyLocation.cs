namespace UntamedTactics.Overworld.Domain.GameDesign
{
    /// <summary>
    /// Where the party is. The scripts use several names for the world map scene; they are one
    /// value. Being inside a region is being on the world map too (the scene loader and the title
    /// screen resume it there, and map travellers refresh their stock there).
    /// </summary>
    public enum PartyLocation
    {
        Overworld = 0,
        Map = 0,
        WorldMap = 0,
        Worldmap = 0,
        NavigateMap = 0,
        Region = 0,
        Wander = 1,
        Camp = 2,
        Battle = 3,
    }
}
