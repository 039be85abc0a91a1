using System;

namespace UntamedTactics.Overworld.Domain.SessionReport
{
    /// <summary>
    /// What happened in one battle so far.
    /// </summary>
    [Serializable]
    public class BattleStats
    {
        public BattleStats()
        {
        }

        public int Rounds;
        public int EnemiesDefeated;
        public int HeroesDefeated;
        public int DamageDealt;
        public int DamageTaken;
        public int AbilitiesUsed;
    }
}
