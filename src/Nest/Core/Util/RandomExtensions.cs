using System.Collections.Generic;
using System.Linq;

namespace Nest.Core.Util
{
    public static class RandomExtensions
    {
        /// <summary>
        /// The elements in a random order (a new sequence; the source is not changed).
        /// </summary>
        public static IEnumerable<T> Randomize<T>(this IEnumerable<T> source)
        {
            var list = source.ToList();
            for (var i = list.Count - 1; i > 0; i--)
            {
                var j = RNG.Range(0, i + 1);
                var swap = list[i];
                list[i] = list[j];
                list[j] = swap;
            }

            return list;
        }
    }
}
