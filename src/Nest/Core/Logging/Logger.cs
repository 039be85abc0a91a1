using System;

namespace Nest.Core.Logging
{
    /// <summary>
    /// The engine's log: every message goes to the OnLog subscribers with its level.
    /// </summary>
    public static class Logger
    {
        public static event Action<string, int> OnLog;

        public static void Log(string message, int level = 0)
        {
            OnLog?.Invoke(message, level);
        }
    }
}
