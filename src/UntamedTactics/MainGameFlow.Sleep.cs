using System.Collections.Generic;
using System.Linq;
using Nest.Core.Domain;
using Nest.Core.Domain.Messages;
using UntamedTactics.Domain.Unit;

namespace UntamedTactics
{
    /// <summary>
    /// Sleeping minions: a layout can place a minion asleep with a noise radius (NOISINESS). It
    /// keeps out of the turn order until a foe comes within that radius or it is hurt; it then
    /// wakes (SLEEPING 0, OnUnitWakeUp) and acts from the next round on.
    /// </summary>
    public partial class MainGameFlow
    {
        public static bool IsAsleep(BattleUnit unit) => unit.Object.ValueOf<int>(UnitStatus.SLEEPING.ToString()) == 1;

        private static void PutToSleep(BattleUnit unit, int noisiness)
        {
            unit.Object.UpdateValue(UnitStatus.SLEEPING.ToString(), 1);
            unit.Object.UpdateValue(UnitAttr.NOISINESS.ToString(), noisiness);
        }

        /// <summary>
        /// Wakes every sleeper with a living foe within its noise radius, or that was hurt.
        /// </summary>
        public void WakeSleepers()
        {
            var all = Units.Where(u => u.Alive).ToList();
            var results = new List<Result>();
            foreach (var sleeper in all.Where(IsAsleep))
            {
                int radius = sleeper.Object.ValueOf<int>(UnitAttr.NOISINESS.ToString());
                var tile = TileById(sleeper.TileId);
                bool heard = all.Any(u => IsEnemyOf(sleeper, u) && Distance(tile, TileById(u.TileId)) <= radius);
                if (heard || sleeper.Health < sleeper.MaxHealth)
                {
                    results.Add(Change(sleeper.Object, UnitStatus.SLEEPING.ToString(), 0));
                    results.Add(Event(TriggerType.OnUnitWakeUp, sleeper.Id));
                }
            }

            if (results.Count > 0)
            {
                Send(results);
            }
        }
    }
}
