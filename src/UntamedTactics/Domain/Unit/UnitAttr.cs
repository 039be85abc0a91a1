namespace UntamedTactics.Domain.Unit
{
    /// <summary>
    /// Attribute keys of a unit (hero, minion or obstacle). Keys are read by name (ToString()), so
    /// each spelling is its own member: the design cards write MaxHealth, CriticalChance, ... and
    /// the battle client reads MAX_HEALTH, CRITICAL, ...
    /// </summary>
    public enum UnitAttr
    {
        ATTACK,
        AbilityOnDestroy,
        ActionPoints,
        Attack,
        AttackDamage,
        BaseBattleLevel,
        BaseHealth,
        CRITICAL,
        CRIT_DAMAGE,
        CritChance,
        CritDamage,
        Critical,
        CriticalChance,
        CriticalDamageBonus,
        CriticalHitChance,
        CriticalHitDamage,
        CurrentHealth,
        DEFENSE,
        DODGE,
        Defence,
        DefencePhysical,
        Defense,
        Dodge,
        ENEMY_PATH,
        Health,
        INNATE_RUNE_IDS,
        IS_ELITE,
        IS_PLAYED,
        Initiative,
        IsBoss,
        Level,
        MAX_HEALTH,
        MOVE,
        MOVEMENT,
        MagicalResistance,
        MaxHealth,
        MentalResistance,
        Move,
        MoveRange,
        NOISINESS,
        NextTurnRechargablePoints,
        PhysicalResistance,
        PlayedState,
        Protection,
        PushDamageReduction,
        REACTIONS,
        REACTION_ID,
        RESIST_ELEMENTAL,
        RESIST_MENTAL,
        RESIST_PHYSICAL,
        RechargablePoints,
        SPEED,
        Speed
    }
}
