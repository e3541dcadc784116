/*
 * Map data stored as a point count plus a list of positions, each flagged as convex or not.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace GarteRio
{
    public struct MapContent
    {
        /// <summary>
        /// Inside MapContent, this nested Point hides the Point type from the imported XNA
        /// namespace.
        /// </summary>
        public struct Point
        {
            public Vector3 Pos;
            public bool IsConvex;
        }

        public int NUM_POINTS;
        public List<Point> LIST_POINTS;
    }
}
