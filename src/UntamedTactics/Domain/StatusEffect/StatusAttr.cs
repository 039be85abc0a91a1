namespace UntamedTactics.Domain.StatusEffect
{
    /// <summary>
    /// Attribute keys of a status effect entry. The design cards write Buff and Time; the battle
    /// client reads Beneficial and Stacks.
    /// </summary>
    public enum StatusAttr
    {
        Beneficial,
        Buff,
        CanRemove,
        CanStack,
        CombineGroup,
        Duration,
        Effects,
        ExpiresOnTrigger,
        Hidden,
        IsTile,
        IsUseFullEffect,
        ReducesOnEnd,
        ReducesOnStart,
        Stacks,
        Time,
        TriggersOnApply,
        TriggersOnEnd,
        TriggersOnStart
    }
}
