namespace UntamedTactics.Overworld.Domain.GameDesign
{
    /// <summary>
    /// How a battle is won. The scripts spell the same conditions in several ways (generation,
    /// map markers, narration, battle UI); the spellings of one condition share a value.
    /// </summary>
    public enum WinCondition
    {
        DefeatAllEnemies = 0,
        DEFEAT_ALL = 0,
        AllEnemies = 0,
        Default = 0,

        EscapeSurvive = 1,
        ESCAPE = 1,
        EscapeAlive = 1,

        SurviveEnemyReinforcements = 2,
        SURVIVE = 2,
        Survive = 2,
        DefeatEnemies = 2,

        DefeatElites = 3,
        DEFEAT_LEADER = 3,
        EliteEnemy = 3,

        DefeatBoss = 4,
        DEFEAT_BOSS = 4,
        Boss = 4,

        EscapeDead = 5,

        ESCORT = 6,
        Rescue = 6,

        SEEK_AND_DESTROY = 7,

        Mercy = 8,
        AtLocation = 9,
        Adjacent = 10,
        Treasure = 11,
    }
}
