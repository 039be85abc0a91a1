namespace UntamedTactics.Domain.Ability
{
    /// <summary>
    /// Category of an ability design card.
    /// </summary>
    public enum AbilityCategory
    {
        Basic
    }
}
