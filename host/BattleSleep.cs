using System.Linq;
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>The crash screen, which GameHost shows when the battle's thread ends before the fight did:
        /// "CrashUI" with "Retry" (the battle again) and "Abandon run" (the session closed, back to the run screen).</summary>
        static void AddCrashScreen(GameHost host, Transform ui, SessionController session)
        {
            var crash = Add<CrashHandler>("CrashHandler", ui);
            crash.SessionController = session;
            crash.CrashUI = Obj("CrashUI", crash.transform, false);
            Text("CrashText", crash.CrashUI.transform, "The battle ran into an error.");
            Button("Retry", crash.CrashUI.transform, "Retry", crash.RestartBattle);
            Button("Abandon run", crash.CrashUI.transform, "Abandon run", crash.ExitToMenu);
            crash.EchoesAward = Obj("EchoesAward", crash.CrashUI.transform, false);
            host.CrashHandler = crash;
        }

        /// <summary>Sleeping minions: the "Zz" indicator over a sleeping minion ("SleepingIndicator") and each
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
