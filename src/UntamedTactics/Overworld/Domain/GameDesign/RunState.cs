namespace UntamedTactics.Overworld.Domain.GameDesign
{
    /// <summary>
    /// The account's run state: no run started yet, or a run being set up.
    /// </summary>
    public enum RunState
    {
        NotStarted = 0,
        Start = 1,
    }
}
