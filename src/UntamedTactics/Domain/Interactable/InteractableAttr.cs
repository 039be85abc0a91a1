namespace UntamedTactics.Domain.Interactable
{
    /// <summary>
    /// Attribute keys of an interactable object (chest, shrine, ...).
    /// </summary>
    public enum InteractableAttr
    {
        ActivationAbility,
        DestroyAfterUse,
        InteractAbility,
        InteractCost,
        Looting,
        NumberOfUses,
        RewardedLoot,
        SummonedUnit
    }
}
