// Stand-in for XNA 3.1's Microsoft.Xna.Framework.Quaternion, written from the project's calls.
using System;
using System.Globalization;
using N = System.Numerics;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Unlike XNA's Quaternion, this stub has no * operator, Inverse, Conjugate or
    /// CreateFromRotationMatrix, so rotations can be combined only through Concatenate.
    /// </summary>
    public struct Quaternion : IEquatable<Quaternion>
    {
        public float X;
        public float Y;
        public float Z;
        public float W;

        public Quaternion(float x, float y, float z, float w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        internal Quaternion(N.Quaternion q)
            : this(q.X, q.Y, q.Z, q.W)
        {
        }

        internal N.Quaternion ToNumerics()
        {
            return new N.Quaternion(X, Y, Z, W);
        }

        public static Quaternion Identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

        public override string ToString()
        {
            CultureInfo c = CultureInfo.CurrentCulture;
            return string.Format(c, "{{X:{0} Y:{1} Z:{2} W:{3}}}", X.ToString(c), Y.ToString(c), Z.ToString(c), W.ToString(c));
        }

        public bool Equals(Quaternion other)
        {
            return X == other.X && Y == other.Y && Z == other.Z && W == other.W;
        }

        public override bool Equals(object obj)
        {
            return obj is Quaternion && Equals((Quaternion)obj);
        }

        public override int GetHashCode()
        {
            return X.GetHashCode() ^ Y.GetHashCode() ^ Z.GetHashCode() ^ W.GetHashCode();
        }

        public void Normalize()
        {
            this = new Quaternion(N.Quaternion.Normalize(ToNumerics()));
        }

        public static Quaternion CreateFromAxisAngle(Vector3 axis, float angle)
        {
            return new Quaternion(N.Quaternion.CreateFromAxisAngle(new N.Vector3(axis.X, axis.Y, axis.Z), angle));
        }

        public static void CreateFromAxisAngle(ref Vector3 axis, float angle, out Quaternion result)
        {
            result = CreateFromAxisAngle(axis, angle);
        }

        // Yaw about Y, pitch about X, roll about Z; applied roll, then pitch, then yaw.
        public static Quaternion CreateFromYawPitchRoll(float yaw, float pitch, float roll)
        {
            return new Quaternion(N.Quaternion.CreateFromYawPitchRoll(yaw, pitch, roll));
        }

        public static Quaternion Slerp(Quaternion quaternion1, Quaternion quaternion2, float amount)
        {
            return new Quaternion(N.Quaternion.Slerp(quaternion1.ToNumerics(), quaternion2.ToNumerics(), amount));
        }

        public static void Slerp(ref Quaternion quaternion1, ref Quaternion quaternion2, float amount, out Quaternion result)
        {
            result = Slerp(quaternion1, quaternion2, amount);
        }

        public static void Lerp(ref Quaternion quaternion1, ref Quaternion quaternion2, float amount, out Quaternion result)
        {
            result = new Quaternion(N.Quaternion.Lerp(quaternion1.ToNumerics(), quaternion2.ToNumerics(), amount));
        }

        // The rotation value1 followed by the rotation value2.
        public static Quaternion Concatenate(Quaternion value1, Quaternion value2)
        {
            return new Quaternion(N.Quaternion.Concatenate(value1.ToNumerics(), value2.ToNumerics()));
        }

        public static void Concatenate(ref Quaternion value1, ref Quaternion value2, out Quaternion result)
        {
            result = Concatenate(value1, value2);
        }

        public static bool operator ==(Quaternion quaternion1, Quaternion quaternion2) { return quaternion1.Equals(quaternion2); }
        public static bool operator !=(Quaternion quaternion1, Quaternion quaternion2) { return !quaternion1.Equals(quaternion2); }
    }
}
