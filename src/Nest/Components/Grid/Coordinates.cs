/*
 * Holds a battle-grid cell whose equality, hash and text all come from X and Y, so separate
 * instances with equal values act as one key.
 */
using System;

namespace Nest.Components.Grid
{
    /// <summary>
    /// A cell position on the battle grid.
    /// </summary>
    [Serializable]
    public class Coordinates
    {
        public int X;
        public int Y;

        public Coordinates()
        {
        }

        public Coordinates(int x, int y)
        {
            X = x;
            Y = y;
        }

        public override bool Equals(object obj)
        {
            return obj is Coordinates other && other.X == X && other.Y == Y;
        }

        public override int GetHashCode()
        {
            // Multiplication binds before XOR, so (1, 2) hashes to 397 ^ 2 = 399 and (2, 1) to 794
            // ^ 1 = 795.
            return X * 397 ^ Y;
        }

        public override string ToString()
        {
            return "(" + X + ", " + Y + ")";
        }
    }
}
