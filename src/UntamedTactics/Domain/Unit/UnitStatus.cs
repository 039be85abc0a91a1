namespace UntamedTactics.Domain.Unit
{
    /// <summary>
    /// Status attribute keys of a unit: SLEEPING (0/1) and UnitStatusEffects (above 0 blocks every
    /// card).
    /// </summary>
    public enum UnitStatus
    {
        SLEEPING,
        UnitStatusEffects
    }
}
