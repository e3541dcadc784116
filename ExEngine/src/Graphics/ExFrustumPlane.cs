/*
 * Stores a plane as one point on it plus a unit normal taken from three points.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ExEngine.Graphics
{
    public class ExFrustumPlane
    {
        public Vector3 Point;
        public Vector3 Normal;
        
        public ExFrustumPlane(Vector3 point0, Vector3 point1, Vector3 point2)
        {
            this.Point = point0;
            // The winding of the three points decides the side the normal faces, and swapping
            // point1 and point2 flips it.
            this.Normal = Vector3.Cross(point1 - point0, point2 - point0);
            Normal.Normalize();
        }
    }
}
