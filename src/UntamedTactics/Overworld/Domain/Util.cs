using System;

namespace UntamedTactics.Overworld.Domain
{
    /// <summary>
    /// Small helpers shared by the overworld.
    /// </summary>
    public static class Util
    {
        /// <summary>
        /// Compares two dotted version strings ("0.3", "1.2.10") part by part as numbers: below
        /// zero when a is older than b, zero when equal, above zero when a is newer. A missing part
        /// counts as 0 and a part that is not a number compares as text. A null or empty version
        /// counts as "0".
        /// </summary>
        public static int VersionCompare(string a, string b)
        {
            var partsA = (string.IsNullOrWhiteSpace(a) ? "0" : a.Trim()).Split('.');
            var partsB = (string.IsNullOrWhiteSpace(b) ? "0" : b.Trim()).Split('.');
            var count = System.Math.Max(partsA.Length, partsB.Length);

            for (var i = 0; i < count; i++)
            {
                var pa = i < partsA.Length ? partsA[i] : "0";
                var pb = i < partsB.Length ? partsB[i] : "0";

                int result;
                if (long.TryParse(pa, out var na) && long.TryParse(pb, out var nb))
                {
                    result = na.CompareTo(nb);
                }
                else
                {
                    result = string.CompareOrdinal(pa, pb);
                }

                if (result != 0) return result < 0 ? -1 : 1;
            }

            return 0;
        }
    }
}
