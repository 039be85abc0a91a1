namespace UntamedTactics.Domain.Ability
{
    /// <summary>
    /// Ability attribute keys read by the enemy AI when it scores an ability.
    /// </summary>
    public enum AIAttr
    {
        ScoreBonus,
        ScoreBonusPerEnemy
    }
}
