using System;
using System.Collections.Generic;

namespace Nest.Core.Util
{
    /// <summary>
    /// The shared random source, safe to use from the game thread and the main thread.
    /// </summary>
    public static class RNG
    {
        private static readonly object Lock = new object();
        private static readonly Random Random = new Random();
        private static readonly HashSet<int> IssuedIds = new HashSet<int>();

        /// <summary>
        /// A new positive id, different from every id handed out before in this run.
        /// </summary>
        public static int NextId
        {
            get
            {
                lock (Lock)
                {
                    int id;
                    do
                    {
                        id = Random.Next(1, int.MaxValue);
                    } while (!IssuedIds.Add(id));

                    return id;
                }
            }
        }

        /// <summary>
        /// A random int from min (inclusive) to max (exclusive); min when max &lt;= min.
        /// </summary>
        public static int Range(int min, int max)
        {
            if (max <= min)
            {
                return min;
            }

            lock (Lock)
            {
                return Random.Next(min, max);
            }
        }

        /// <summary>
        /// A random float from min to max.
        /// </summary>
        public static float Range(float min, float max)
        {
            lock (Lock)
            {
                return min + (float) Random.NextDouble() * (max - min);
            }
        }
    }
}
