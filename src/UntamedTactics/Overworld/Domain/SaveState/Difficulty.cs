namespace UntamedTactics.Overworld.Domain.SaveState
{
    /// <summary>
    /// The difficulty levels of a run. Runs store the level as an int (0-3), so the levels are int
    /// constants rather than an enum.
    /// </summary>
    public static class Difficulty
    {
        public const int Easy = 0;
        public const int Normal = 1;
        public const int Hard = 2;
        public const int Expert = 3;
    }
}
