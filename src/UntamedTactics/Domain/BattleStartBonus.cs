namespace UntamedTactics.Domain
{
    /// <summary>
    /// Bonus a battle starts with, set by the overworld stealth/threat meter. Sent as an int in the
    /// first parameter of the BattleStart event.
    /// </summary>
    public enum BattleStartBonus
    {
        None,
        DamageUp,
        DamageDown
    }
}
