namespace UntamedTactics.Domain
{
    /// <summary>
    /// Kind of damage dealt. Sent as an int in the OnUnitHealthUpdate event.
    /// </summary>
    public enum DamageType
    {
        Physical,
        Arcane,
        Pure,
        Slash
    }
}
