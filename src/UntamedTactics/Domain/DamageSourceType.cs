namespace UntamedTactics.Domain
{
    /// <summary>
    /// Where a health change came from. Sent as an int in the OnUnitHealthUpdate event; Fall is
    /// collision damage from a push or pull.
    /// </summary>
    public enum DamageSourceType
    {
        Ability,
        Passive,
        Fall,
        Reflect
    }
}
