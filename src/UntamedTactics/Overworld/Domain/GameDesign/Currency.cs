namespace UntamedTactics.Overworld.Domain.GameDesign
{
    /// <summary>
    /// The currency a price is paid in.
    /// </summary>
    public enum Currency
    {
        Depth = 0,
    }
}
