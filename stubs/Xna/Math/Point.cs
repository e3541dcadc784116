// Stand-in for XNA 3.1's Microsoft.Xna.Framework.Point, written from the project's calls.
using System;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// No == or != operators here, unlike XNA's Point.
    /// </summary>
    public struct Point : IEquatable<Point>
    {
        public int X;
        public int Y;

        public Point(int x, int y)
        {
            X = x;
            Y = y;
        }

        public bool Equals(Point other)
        {
            return X == other.X && Y == other.Y;
        }

        public override bool Equals(object obj)
        {
            return obj is Point && Equals((Point)obj);
        }

        public override int GetHashCode()
        {
            return X ^ (Y << 16);
        }
    }
}
