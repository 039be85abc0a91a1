namespace UntamedTactics.Domain.Unit
{
    /// <summary>
    /// How strongly a unit resists one damage class. Sent as an int attribute (RESIST_PHYSICAL,
    /// ...).
    /// </summary>
    public enum ResistanceLevel
    {
        None,
        Weak,
        Strong,
        Immune
    }
}
