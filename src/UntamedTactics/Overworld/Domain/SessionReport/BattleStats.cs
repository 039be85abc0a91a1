using System;

namespace UntamedTactics.Overworld.Domain.SessionReport
{
    /// <summary>
    /// The statistics of a fought battle.
    /// </summary>
    [Serializable]
    public class BattleStats
    {
        public BattleStats()
        {
        }
    }
}
