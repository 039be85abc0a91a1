using System.Collections.Generic;
using UnityEngine;

namespace Nest.Core.Util.Math
{
    public static class Bezier
    {
        /// <summary>
        /// Samples the Bezier curve whose control points are the given points: segments + 1 points,
        /// from the first control point to the last. Fewer than two points are returned as they are.
        /// </summary>
        public static List<Vector3> GetBezier3D(List<Vector3> points, int segments)
        {
            if (points == null || points.Count < 2 || segments < 1)
            {
                return points == null ? new List<Vector3>() : new List<Vector3>(points);
            }

            var result = new List<Vector3>(segments + 1);
            var work = new Vector3[points.Count];
            for (var s = 0; s <= segments; s++)
            {
                var t = (float) s / segments;
                points.CopyTo(work);
                for (var level = points.Count - 1; level > 0; level--)
                {
                    for (var i = 0; i < level; i++)
                    {
                        work[i] = Vector3.Lerp(work[i], work[i + 1], t);
                    }
                }

                result.Add(work[0]);
            }

            return result;
        }
    }
}
