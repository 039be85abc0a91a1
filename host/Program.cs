using System;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // "--debug" starts a development build (Debug.isDebugBuild), which turns on the game's debug tools.
            if (Array.IndexOf(args, "--debug") >= 0) Environment.SetEnvironmentVariable("GAME_DEBUG_BUILD", "1");
            // "--scene NAME" starts in that registered scene, as opening it in the editor does (the dev tools' scenes).
            int scene = Array.IndexOf(args, "--scene");
            Runner.Start(scene: scene >= 0 && scene + 1 < args.Length ? args[scene + 1] : null);
            string line;
            while (!Runner.Ended && (line = Console.ReadLine()) != null)
                Runner.Execute(line, Console.Out);
            if (!Runner.Ended) Runner.Execute("quit", Console.Out);
            return 0;
        }
    }
}
