using System.Linq;
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>Sleeping minions (issue 11): the "Zz" indicator over a sleeping minion ("SleepingIndicator") and each
        /// tile's "SleepHighlight" marker, lit around a hovered sleeper for its noise radius.</summary>
        static void AddBattleSleep(NestVisualizer nest)
        {
            foreach (var minion in nest.ComponentPrefabs.OfType<MinionVisualizer>())
            {
                minion.SleepingIndicator = Obj("SleepingIndicator", minion.transform, false);
                Text("SleepingText", minion.SleepingIndicator.transform, "Zz");
            }

            foreach (var tile in nest.ComponentPrefabs.OfType<TileVisualizer>())
                tile.SleepHighlightObject = Add<SpriteRenderer>("SleepHighlight", tile.transform, false).gameObject;
        }
    }
}
