using System;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // "--debug" starts a development build (Debug.isDebugBuild), which turns on the game's debug tools.
            if (Array.IndexOf(args, "--debug") >= 0) Environment.SetEnvironmentVariable("GAME_DEBUG_BUILD", "1");
            Runner.Start();
            string line;
            while (!Runner.Ended && (line = Console.ReadLine()) != null)
                Runner.Execute(line, Console.Out);
            if (!Runner.Ended) Runner.Execute("quit", Console.Out);
            return 0;
        }
    }
}
