/*
 * Holds one collision result between two solids and sorts results by Interval, larger first, with
 * intervals that ExMathHelper.Equals accepts counted as equal.
 */
using System;
using Microsoft.Xna.Framework;
using ExEngine.Helper;

namespace ExEngine
{
    public struct ExColInfo : IComparable<ExColInfo>
    {
        public ExColSolid FromSolid;

        public ExColSolid IntoSolid;

        public Vector3 Point;

        public Vector3 Normal;

        public float Interval;

        public int FromSolidIndex;

        public int CompareTo(ExColInfo other)
        {
            if (ExMathHelper.Equals(Interval, other.Interval))
            {
                return 0;
            }

            // Arguments are reversed for descending order: Interval 0.8 against 0.3 yields a
            // negative result, so 0.8 sorts first.
            return other.Interval.CompareTo(Interval);
        }
    }
}
