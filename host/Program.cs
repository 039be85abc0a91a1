using System;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Runner.Start();
            string line;
            while (!Runner.Ended && (line = Console.ReadLine()) != null)
                Runner.Execute(line, Console.Out);
            if (!Runner.Ended) Runner.Execute("quit", Console.Out);
            return 0;
        }
    }
}
