using System;
using System.IO;

namespace Nest.Core.Logging
{
    /// <summary>
    /// Writes every engine log line to a file, from its creation until OnStopLogging. The file goes
    /// to the Logs folder under the persistent data path unless a path is given.
    /// </summary>
    public class FileLogger
    {
        private readonly object writeLock = new object();
        private StreamWriter writer;

        public FileLogger() : this(null)
        {
        }

        public FileLogger(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                path = Path.Combine(UnityEngine.Application.persistentDataPath, "Logs",
                    "nest-" + DateTime.Now.ToString("yyyyMMdd-HHmmss-fff") + ".log");
            }

            FilePath = path;
            var folder = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }

            writer = new StreamWriter(path, true) { AutoFlush = true };
            Logger.OnLog += OnLog;
        }

        public string FilePath { get; }

        private void OnLog(string message, int level)
        {
            lock (writeLock)
            {
                writer?.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " (" + level + ") " + message);
            }
        }

        /// <summary>
        /// Stops listening and closes the file.
        /// </summary>
        public void OnStopLogging()
        {
            Logger.OnLog -= OnLog;
            lock (writeLock)
            {
                writer?.Dispose();
                writer = null;
            }
        }
    }
}
