using System;

namespace UntamedTactics.Overworld.Domain.SaveState
{
    /// <summary>
    /// The summary of a run, made when it is reported.
    /// </summary>
    [Serializable]
    public class SessionReport
    {
        public SessionReport()
        {
        }
    }
}
