namespace UntamedTactics.Domain.Ability
{
    /// <summary>
    /// Descriptive tags of an ability, stored by name in its Tags list.
    /// </summary>
    public enum Tags
    {
        Push,
        Pull,
        Heal,
        Charges,
        Damage,
        Cleanse,
        Line,
        Ranged,
        Self,
        Melee,
        AOE,
        DamageElemental,
        DamagePhysical,
        DamageMental,
        Move,
        MultiTarget,
        Summon,
        SummonUnit,
        SummonObstacle,
        TransformTile,
        Piercing,
        Buff,
        Debuff
    }
}
