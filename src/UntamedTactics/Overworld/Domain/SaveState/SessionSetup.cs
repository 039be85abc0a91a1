using System;

namespace UntamedTactics.Overworld.Domain.SaveState
{
    /// <summary>
    /// The goal settings of a run.
    /// </summary>
    [Serializable]
    public class SessionSetup
    {
        /// <summary>
        /// How many regions must be completed before the boss can be fought.
        /// </summary>
        public int RegionsRequired { get; set; }

        public SessionSetup()
        {
        }
    }
}
