// Stand-in for XNA 3.1's Microsoft.Xna.Framework.Plane, written from the project's calls.
using System;

namespace Microsoft.Xna.Framework
{
    // Points p on the plane satisfy Dot(Normal, p) + D = 0.
    public struct Plane : IEquatable<Plane>
    {
        public Vector3 Normal;
        public float D;

        // Counter-clockwise points (right-handed) give the normal facing the viewer.
        public Plane(Vector3 point1, Vector3 point2, Vector3 point3)
        {
            Normal = Vector3.Normalize(Vector3.Cross(point2 - point1, point3 - point1));
            D = -Vector3.Dot(Normal, point1);
        }

        public float DotCoordinate(Vector3 value)
        {
            return Vector3.Dot(Normal, value) + D;
        }

        public bool Equals(Plane other)
        {
            return Normal == other.Normal && D == other.D;
        }

        public override bool Equals(object obj)
        {
            return obj is Plane && Equals((Plane)obj);
        }

        public override int GetHashCode()
        {
            return Normal.GetHashCode() ^ D.GetHashCode();
        }
    }
}
