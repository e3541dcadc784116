#region Using Statements

using System;
using Microsoft.Xna.Framework;

#endregion
namespace ExEngine.Helper
{
    public class ExMathHelper
    {
    

        public const float PI = (float)Math.PI;
        public const float Epsilon = 0.0001f;
        /// <summary>
        /// 1e-8, for comparing squared lengths without a square root.
        /// </summary>
        public const float EpsilonSqr = Epsilon * Epsilon;

        /// <summary>
		/// Returns the position of a value within the from/to range
		/// </summary>
        public static float LerpAmount(float from, float to, float value)
        {
            // Not clamped: from 10, to 20 gives 0.5 for value 15 and 1.5 for value 25. When from
            // equals to, the float division yields infinity or NaN rather than throwing.
            return (value - from) / (to - from);
        }

		/// <summary>
		/// The dot is the cosine only for unit vectors, so both inputs must be normalized. Only an
		/// exact 1.0 takes the early return.
		/// </summary>
		public static Vector3 Slerp(Vector3 from, Vector3 to, float amount)
		{
			// Get cosine of theta
			float cosTheta = Vector3.Dot(from, to);

			// If Q1 = Q2 just return Q1
			if (cosTheta == 1.0f)
				return from;

			float theta = (float)Math.Acos(MathHelper.Clamp(cosTheta, -1f, 1f));
			float sinTheta = (float)Math.Sin(theta);
			if (Math.Abs(sinTheta) < Epsilon)
				return Vector3.Lerp(from, to, amount);
			return (
				(float)Math.Sin((1f - amount) * theta) / sinTheta * from +
				(float)Math.Sin(amount * theta) / sinTheta * to);
		}

        public static float Lerp(float from, float to, float amount)
        {
            // This form returns exactly to at amount 1. amount is not clamped, so values outside
            // 0..1 extrapolate.
            return (1f - amount) * from + amount * to;
        }

        public static int Clamp(int value,int min,int max)
        {
            if (value < min)
            value = min;
            // When min exceeds max this check runs last, so the result is max. For example, value
            // 1 with min 5 and max 3 gives 3.
            if (value > max)
            value = max;
            return value;
        }

        public static Vector3 Round(Vector3 v, int digits)
        {
            // Math.Round rounds midpoints to even by default, and digits must be 0 to 15 or it
            // throws.
            v.X = (float)Math.Round(v.X, digits);
            v.Y = (float)Math.Round(v.Y, digits);
            v.Z = (float)Math.Round(v.Z, digits);
            return v;
        }

        public static void Round(ref Vector3 v, int digits) 
        {
            v.X = (float)Math.Round(v.X, digits);
            v.Y = (float)Math.Round(v.Y, digits);
            v.Z = (float)Math.Round(v.Z, digits); 
        }

        /// <summary>
        /// Returns the nearest non-negative root. For a = 1, b = 1, c = -2 the roots are -2 and 1,
        /// so t = 1. a must be nonzero, since it is divided by.
        /// </summary>
        public static bool SolveQuadraticEquation(float a, float b, float c, ref float t)
        {
            float delta = b * b - 4 * a * c;

            if (delta < 0)
            {
                // no intersection, return
                return false;
            }

            delta = (float)Math.Sqrt(delta);
            float denominator = 1.0f / (2 * a);
            // The ordering depends on the sign of a, because a negative denominator swaps the
            // roots. That is why the reorder below is needed.
            float t0 = (-b - delta) * denominator;
            float t1 = (-b + delta) * denominator;

            // reorder to t0 < t1
            if (t1 < t0)
            {
                float tmp = t0;
                t0 = t1;
                t1 = tmp;
            }

            // if t1 < 0, no intersection.
            if (t1 < 0)
            {
                return false;
            }

            // t0 < 0 => t1 is the nearest intersection point
            if (t0 < 0)
            {
                t = t1;
            }
            else
            {
                t = t0;
            }

            return true;
        }

        /// <summary>
        /// Unlike the single-root overload, this returns true even when t0 is negative, leaving the
        /// caller to choose between the roots.
        /// </summary>
        public static bool SolveQuadraticEquation(float a, float b, float c, ref float t0, ref float t1)
        {
            float delta = b * b - 4 * a * c;

            if (delta < 0)
            {
                // no intersection, return
                return false;
            }

            delta = (float)Math.Sqrt(delta);
            float denominator = 1 / (2 * a);
            t0 = (-b - delta) * denominator;
            t1 = (-b + delta) * denominator;

            // reorder to t0 < t1
            if (t1 < t0)
            {
                float tmp = t0;
                t0 = t1;
                t1 = tmp;
            }

            // if t1 < 0, no intersection.
            if (t1 < 0)
            {
                return false;
            }

            return true;
        }

      
        /// <summary>
        /// Absolute, per-component tolerance with a strict comparison, so a difference of exactly
        /// Epsilon is not equal.
        /// </summary>
        public static bool Equals(float a, float b)
        {
            return Math.Abs(a - b) < Epsilon;
        }

        public static bool Equals(Vector2 a, Vector2 b)
        {
            return Math.Abs(a.X - b.X) < Epsilon && Math.Abs(a.Y - b.Y) < Epsilon;
        }

        public static bool Equals(Vector3 a, Vector3 b)
        {
            return Math.Abs(a.X - b.X) < Epsilon && Math.Abs(a.Y - b.Y) < Epsilon &&
                   Math.Abs(a.Z - b.Z) < Epsilon;
        }

        public static bool Equals(Vector4 a, Vector4 b)
        {
            return Math.Abs(a.X - b.X) < Epsilon && Math.Abs(a.Y - b.Y) < Epsilon &&
                   Math.Abs(a.Z - b.Z) < Epsilon && Math.Abs(a.W - b.W) < Epsilon;
        }

        public static bool Equals(Matrix a, Matrix b)
        {
            return Math.Abs(a.M11 - b.M11) < Epsilon && Math.Abs(a.M12 - b.M12) < Epsilon && Math.Abs(a.M13 - b.M13) < Epsilon && Math.Abs(a.M14 - b.M14) < Epsilon &&
                   Math.Abs(a.M21 - b.M21) < Epsilon && Math.Abs(a.M22 - b.M22) < Epsilon && Math.Abs(a.M23 - b.M23) < Epsilon && Math.Abs(a.M24 - b.M24) < Epsilon &&
                   Math.Abs(a.M31 - b.M31) < Epsilon && Math.Abs(a.M32 - b.M32) < Epsilon && Math.Abs(a.M33 - b.M33) < Epsilon && Math.Abs(a.M34 - b.M34) < Epsilon &&
                   Math.Abs(a.M41 - b.M41) < Epsilon && Math.Abs(a.M42 - b.M42) < Epsilon && Math.Abs(a.M43 - b.M43) < Epsilon && Math.Abs(a.M44 - b.M44) < Epsilon;
        }

        public static bool Equals(ref Vector2 a, ref Vector2 b)
        {
            return Math.Abs(a.X - b.X) < Epsilon && Math.Abs(a.Y - b.Y) < Epsilon;
        }

        public static bool Equals(ref Vector3 a, ref Vector3 b)
        {
            return Math.Abs(a.X - b.X) < Epsilon && Math.Abs(a.Y - b.Y) < Epsilon &&
                   Math.Abs(a.Z - b.Z) < Epsilon;
        }

        public static bool Equals(ref Vector4 a, ref Vector4 b)
        {
            return Math.Abs(a.X - b.X) < Epsilon && Math.Abs(a.Y - b.Y) < Epsilon &&
                   Math.Abs(a.Z - b.Z) < Epsilon && Math.Abs(a.W - b.W) < Epsilon;
        }

        public static bool Equals(ref Matrix a, ref Matrix b)
        {
            return Math.Abs(a.M11 - b.M11) < Epsilon && Math.Abs(a.M12 - b.M12) < Epsilon && Math.Abs(a.M13 - b.M13) < Epsilon && Math.Abs(a.M14 - b.M14) < Epsilon &&
                   Math.Abs(a.M21 - b.M21) < Epsilon && Math.Abs(a.M22 - b.M22) < Epsilon && Math.Abs(a.M23 - b.M23) < Epsilon && Math.Abs(a.M24 - b.M24) < Epsilon &&
                   Math.Abs(a.M31 - b.M31) < Epsilon && Math.Abs(a.M32 - b.M32) < Epsilon && Math.Abs(a.M33 - b.M33) < Epsilon && Math.Abs(a.M34 - b.M34) < Epsilon &&
                   Math.Abs(a.M41 - b.M41) < Epsilon && Math.Abs(a.M42 - b.M42) < Epsilon && Math.Abs(a.M43 - b.M43) < Epsilon && Math.Abs(a.M44 - b.M44) < Epsilon;
        }

        public static bool Equals(Vector2 a, Vector2 b, float epsilon)
        {
            return Math.Abs(a.X - b.X) < epsilon && Math.Abs(a.Y - b.Y) < epsilon;
        }

        public static bool Equals(Vector3 a, Vector3 b, float epsilon)
        {
            return Math.Abs(a.X - b.X) < epsilon && Math.Abs(a.Y - b.Y) < epsilon &&
                   Math.Abs(a.Z - b.Z) < epsilon;
        }

        public static bool Equals(Vector4 a, Vector4 b, float epsilon)
        {
            return Math.Abs(a.X - b.X) < epsilon && Math.Abs(a.Y - b.Y) < epsilon &&
                   Math.Abs(a.Z - b.Z) < epsilon && Math.Abs(a.W - b.W) < epsilon;
        }

        public static bool Equals(Matrix a, Matrix b, float epsilon)
        {
            return Math.Abs(a.M11 - b.M11) < epsilon && Math.Abs(a.M12 - b.M12) < epsilon && Math.Abs(a.M13 - b.M13) < epsilon && Math.Abs(a.M14 - b.M14) < epsilon &&
                   Math.Abs(a.M21 - b.M21) < epsilon && Math.Abs(a.M22 - b.M22) < epsilon && Math.Abs(a.M23 - b.M23) < epsilon && Math.Abs(a.M24 - b.M24) < epsilon &&
                   Math.Abs(a.M31 - b.M31) < epsilon && Math.Abs(a.M32 - b.M32) < epsilon && Math.Abs(a.M33 - b.M33) < epsilon && Math.Abs(a.M34 - b.M34) < epsilon &&
                   Math.Abs(a.M41 - b.M41) < epsilon && Math.Abs(a.M42 - b.M42) < epsilon && Math.Abs(a.M43 - b.M43) < epsilon && Math.Abs(a.M44 - b.M44) < epsilon;
        }

        public static bool IsNaN(Vector2 v)
        {
            return float.IsNaN(v.X) || float.IsNaN(v.Y);
        }

        public static bool IsNaN(ref Vector2 v)
        {
            return float.IsNaN(v.X) || float.IsNaN(v.Y);
        }

        public static bool IsNaN(Vector3 v)
        {
            return float.IsNaN(v.X) || float.IsNaN(v.Y) || float.IsNaN(v.Z);
        }

        public static bool IsNaN(ref Vector3 v)
        {
            return float.IsNaN(v.X) || float.IsNaN(v.Y) || float.IsNaN(v.Z);
        }

        public static bool IsNaN(Vector4 v)
        {
            return float.IsNaN(v.X) || float.IsNaN(v.Y) || float.IsNaN(v.Z) || float.IsNaN(v.W);
        }

        public static bool IsNaN(ref Vector4 v)
        {
            return float.IsNaN(v.X) || float.IsNaN(v.Y) || float.IsNaN(v.Z) || float.IsNaN(v.W);
        }

        public static bool IsZero(float a)
        {
            return Math.Abs(a) < Epsilon;
        }

        public static bool IsZero(Vector2 v)
        {
            return Equals(ref v, ref Zero2);
        }

        public static bool IsZero(Vector3 v)
        {
            return Equals(ref v, ref Zero3);
        }

        public static bool IsZero(Vector4 v)
        {
            return Equals(ref v, ref Zero4);
        }

        public static bool IsZero(ref Vector2 v)
        {
            return Equals(ref v, ref Zero2);
        }

        public static bool IsZero(ref Vector3 v)
        {
            return Equals(ref v, ref Zero3);
        }

        public static bool IsZero(ref Vector4 v)
        {
            return Equals(ref v, ref Zero4);
        }

        /// <summary>
        /// These are mutable fields so that they can be passed by ref. Any write through such a ref
        /// changes the value for every later caller.
        /// </summary>
        internal static Vector2 Zero2 = Vector2.Zero;
        internal static Vector3 Zero3 = Vector3.Zero;
        internal static Vector4 Zero4 = Vector4.Zero;

        internal static Matrix IdentityMatrix = Matrix.Identity;

        internal static Vector3 UnitX3 = Vector3.UnitX;
        internal static Vector3 UnitY3 = Vector3.UnitY;
        internal static Vector3 UnitZ3 = Vector3.UnitZ;

        internal static Vector3 NegUnitX3 = -Vector3.UnitX;
        internal static Vector3 NegUnitY3 = -Vector3.UnitY;
        internal static Vector3 NegUnitZ3 = -Vector3.UnitZ;

        /// <summary>
        /// Converts the values of an vector3 to radians from degrees and returns the result.  
        /// </summary>
        /// <param name="inDegrees">The vector with the values that will be converted to radians</param>
        /// <returns>the vector with converted values</returns>
        public static Vector3 ToRadians(Vector3 inDegrees)
        {
            Vector3 storeAngle = Vector3.Zero;

            storeAngle.X = MathHelper.ToRadians(inDegrees.X);
            storeAngle.Y = MathHelper.ToRadians(inDegrees.Y);
            storeAngle.Z = MathHelper.ToRadians(inDegrees.Z);

            return storeAngle;
        }

        /// <summary>
        /// Converts the values of an vector3 to degrees from radians and returns the result.
        /// </summary>
        /// <param name="inRadians">The vector with the values that will be converted to degrees</param>
        /// <returns>the vector with converted values</returns>
        public static Vector3 ToDegrees(Vector3 inRadians)
        {
            Vector3 storeAngle = Vector3.Zero;

            storeAngle.X = MathHelper.ToDegrees(inRadians.X);
            storeAngle.Y = MathHelper.ToDegrees(inRadians.Y);
            storeAngle.Z = MathHelper.ToDegrees(inRadians.Z);

            return storeAngle;
        }

        /// <summary>
        /// Wraps the vector to their min and max dimensions 
        /// </summary>
        /// <param name="vec">The vector to check</param>
        /// <param name="min">The minimum values of the vector</param>
        /// <param name="max">The maximum values of the vector</param>
        /// <returns>the wrapped vector</returns>
        public static Vector3 Wrap(Vector3 vec, Vector3 min, Vector3 max)
        {
            // Each max component must exceed its min, otherwise a value outside the range loops
            // forever. Whole widths are added or removed, and both ends are inclusive. With min 0
            // and max 360, -30 becomes 330, 725 becomes 5, and 360 stays 360.
            while (vec.X < min.X)
                vec.X += (max.X - min.X);
            while (vec.Y < min.Y)
                vec.Y += (max.Y - min.Y);
            while (vec.Z < min.Z)
                vec.Z += (max.Z - min.Z);

            while (vec.X > max.X)
                vec.X -= (max.X - min.X);
            while (vec.Y > max.Y)
                vec.Y -= (max.Y - min.Y);
            while (vec.Z > max.Z)
                vec.Z -= (max.Z - min.Z);

            return vec;
        }

        public static void Wrap(ref Vector3 vec, Vector3 min, Vector3 max)
        {
            while (vec.X < min.X)
                vec.X += (max.X - min.X);
            while (vec.Y < min.Y)
                vec.Y += (max.Y - min.Y);
            while (vec.Z < min.Z)
                vec.Z += (max.Z - min.Z);

            while (vec.X > max.X)
                vec.X -= (max.X - min.X);
            while (vec.Y > max.Y)
                vec.Y -= (max.Y - min.Y);
            while (vec.Z > max.Z)
                vec.Z -= (max.Z - min.Z);
        }


        /// <summary>
        /// Generates a random value between the given range
        /// </summary>
        /// <param name="min">Minimal value</param>
        /// <param name="max">Maximal value</param>
        /// <returns>The random value</returns>
        public static float Random(float min, float max)
        {
            // NextDouble is below 1, but the cast to float can round values just under 1 up to
            // 1.0, so the result lies in [min, max] with max rarely reached.
            return (float)RandomInstance.NextDouble() * (max - min) + min;
        }

        /// <summary>
        /// Generates a random value between the given range
        /// </summary>
        /// <param name="min">Minimal value</param>
        /// <param name="max">Maximal value</param>
        /// <returns>The random value</returns>
        public static double Random(double min, double max)
        {
            return RandomInstance.NextDouble() * (max - min) + min;
        }

        /// <summary>
        /// Generates a random value between the given range
        /// </summary>
        /// <param name="min">Minimal value</param>
        /// <param name="max">Maximal value</param>
        /// <returns>The random value</returns>
        public static byte Random(byte min, byte max)
        {
            // max + 1 is computed as int, so max = 255 gives 256 and the result still fits in a
            // byte.
            return (byte)RandomInstance.Next(min, max + 1);
        }

        /// <summary>
        /// Generates a random value between the given range
        /// </summary>
        /// <param name="min">Minimal value</param>
        /// <param name="max">Maximal value</param>
        /// <returns>The random value</returns>
        public static int Random(int min, int max)
        {
            // Next excludes its upper bound, so max + 1 makes max inclusive. With max =
            // int.MaxValue the addition wraps to int.MinValue and Next throws.
            return RandomInstance.Next(min, max + 1);
        }

        /// <summary>
        /// Generates a random value between 0 and the given maximal value using the range
        /// </summary>
        /// <param name="max">Maximal value</param>
        /// <returns>The random value</returns>
        public static byte Random(byte max)
        {
            return (byte)RandomInstance.Next(max + 1);
        }

        /// <summary>
        /// Generates a random value between 0 and the given maximal value using the range
        /// </summary>
        /// <param name="max">Maximal value</param>
        /// <returns>The random value</returns>
        public static int Random(int max)
        {
            // Returns 0 to max inclusive. max = -1 returns 0, and anything lower makes Next throw.
            return RandomInstance.Next(max + 1);
        }

        public static float UnitRandomFloat()
        {
            return (float)RandomInstance.NextDouble();
        }

        public static double UnitRandomDouble()
        {
            return RandomInstance.NextDouble();
        }

      
        /// <summary>
        /// Passes Zero3 as the fallback, so opposed vectors always get a generated axis.
        /// </summary>
        public static Quaternion GetRotation(Vector3 src, Vector3 dest)
        {
            Quaternion rotQuat;
            GetRotation(ref src, ref dest, ref Zero3, out rotQuat);
            return rotQuat;
        }

        /// <summary>
        /// Calculate the quaternion representing the rotation from one vector to another.
        /// Note that this method uses normalized vector. 
        /// </summary>
        /// <param name="src">The source vector</param>
        /// <param name="dest">The destination vector</param>
        /// <param name="fallbackAxis">
        /// The rotation axis that would be used when the source vector and destination vector are exactly
        /// opposed.
        /// </param>
        public static Quaternion GetRotation(Vector3 src, Vector3 dest, Vector3 fallbackAxis)
        {
            Quaternion rotQuat;
            GetRotation(ref src, ref dest, ref fallbackAxis, out rotQuat);
            return rotQuat;
        }

        public static void GetRotation(ref Vector3 src, ref Vector3 dest, out Quaternion rotQuat)
        {
            GetRotation(ref src, ref dest, ref Zero3, out rotQuat);
        }

        /// <summary>
        /// Calculate the quaternion representing the rotation from one vector to another.
        /// Note that this method uses normalized vector. 
        /// </summary>
        /// <param name="src">The source vector</param>
        /// <param name="dest">The destination vector</param>
        /// <param name="fallbackAxis">The rotation axis that would be used when the source vector and destination vector are exactly
        /// opposed.</param>
        /// <param name="rotQuat">The result quaternion</param>
        public static void GetRotation(ref Vector3 src, ref Vector3 dest, ref Vector3 fallbackAxis, out Quaternion rotQuat)
        {
            // Copy, since cannot modify local
            Vector3 v0 = src;
            Vector3 v1 = dest;
            v0.Normalize();
            v1.Normalize();
            float d;
            Vector3.Dot(ref v0, ref v1, out d);

            // If dot == 1, vectors are the same
            if (d >= 1.0f)
            {
                rotQuat = Quaternion.Identity;
                return;
            }
            Vector3 axis;

            // Below this threshold the cross product is too short to give a usable axis, so a
            // nearly opposed pair is treated as exactly opposed and rotated 180 degrees.
            if (d < -0.9999f)
            {
                // The fallback axis is passed to CreateFromAxisAngle without normalizing, so it
                // should already be unit length.
                if (!IsZero(fallbackAxis))
                {
                    // rotate 180 degrees about the fallback axis
                    Quaternion.CreateFromAxisAngle(ref fallbackAxis, PI, out rotQuat);
                }
                else
                {
                    // Generate an axis
                    Vector3.Cross(ref UnitX3, ref src, out axis);
                    // Crossing with UnitX gives a zero vector when src lies along X, so UnitY is
                    // used instead.
                    if (IsZero(axis.LengthSquared()))
                    {
                        // pick another if colinear
                        Vector3.Cross(ref UnitY3, ref src, out axis);
                    }
                    axis.Normalize();
                    Quaternion.CreateFromAxisAngle(ref axis, PI, out rotQuat);
                }
            }
            else
            {
                // s = sqrt(2(1 + d)) is 2cos(theta/2). The cross product of the unit vectors has
                // length sin(theta) = 2sin(theta/2)cos(theta/2), so dividing by s leaves
                // sin(theta/2) along the axis, and w = s/2 is cos(theta/2). For src UnitX and dest
                // UnitY, d = 0 and s is about 1.414, giving (0, 0, 0.707, 0.707): 90 degrees about
                // Z.
                float s = (float)Math.Sqrt((1 + d) * 2);
                float invs = 1 / s;

                Vector3.Cross(ref v0, ref v1, out axis);

                rotQuat = new Quaternion(axis.X * invs, axis.Y * invs, axis.Z * invs, s * 0.5f);
                // Normalizing removes the rounding left by the square root and the division.
                rotQuat.Normalize();
            }
        }


        /// <summary>
        /// Add rotation of specified angle along x axis to quaternion
        /// </summary>
        /// <param name="q">Quaternion</param>
        /// <param name="angleInDegree">Angle in degree</param>
        public static Quaternion AddRotationX(Quaternion q, float angleInDegree)
        {
            // CreateFromYawPitchRoll takes yaw about Y, pitch about X and roll about Z, so the X
            // rotation goes in the pitch slot. Concatenate applies q first, then the added
            // rotation.
            return Quaternion.Concatenate(q, Quaternion.CreateFromYawPitchRoll(0, 
                    MathHelper.ToRadians(angleInDegree), 0));
        }

        /// <summary>
        /// Add rotation of specified angle along y axis to quaternion
        /// </summary>
        /// <param name="q">Quaternion</param>
        /// <param name="angleInDegree">Angle in degree</param>
        public static Quaternion AddRotationY(Quaternion q, float angleInDegree)
        {
            return Quaternion.Concatenate(q, Quaternion.CreateFromYawPitchRoll(
                    MathHelper.ToRadians(angleInDegree), 0, 0));
        }

        /// <summary>
        /// Add rotation of specified angle along z axis to quaternion
        /// </summary>
        /// <param name="q">Quaternion</param>
        /// <param name="angleInDegree">Angle in degree</param>
        public static Quaternion AddRotationZ(Quaternion q, float angleInDegree)
        {
            return Quaternion.Concatenate(q, Quaternion.CreateFromYawPitchRoll(
                    0, 0, MathHelper.ToRadians(angleInDegree)));
        }



        /// <summary>
        /// Add rotation of specified angles along the x, y and z axes to quaternion
        /// </summary>
        /// <param name="q">Quaternion</param>
        /// <param name="rotationInDegree">Angles in degree</param>
        public static Quaternion AddRotation(Quaternion q, Vector3 rotationInDegree)
        {
            // The vector maps as X to pitch, Y to yaw and Z to roll.
            return Quaternion.Concatenate(q, 
                Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(rotationInDegree.Y), 
                    MathHelper.ToRadians(rotationInDegree.X), MathHelper.ToRadians(rotationInDegree.Z)));
        }

        /// <summary>
        /// Works like Atan2(Y, X) for nonzero X. For X &lt; 0 it adds or subtracts PI to move into
        /// the correct quadrant, so X = -1, Y = 1 gives atan(-1) + PI = 3PI/4. The final return 0
        /// is reached only when X is NaN, since every other X takes an earlier branch.
        /// </summary>
        private static float ArcTanAngle(float X, float Y)
        {
            if (X == 0)
                if (Y > 0)
                    return (float)Math.PI / 2f;
                else
                    return -(float)Math.PI / 2f;

            if (X > 0)
                return (float)Math.Atan(Y / X);
            else
                if (X < 0)
                    if (Y > 0)
                        return (float)Math.Atan(Y / X) + (float)Math.PI;
                    else
                        return (float)Math.Atan(Y / X) - (float)Math.PI;
                else
                    return 0;
        }

        /// <summary>
        /// X is pitch from the height of the unit direction, and Y is yaw measured from Forward
        /// (0,0,-1). A direction of (-1,0,0) gives yaw PI/2, and Z stays 0.
        /// </summary>
        public static Vector3 AngleTo(Vector3 from, Vector3 location)
        {
            Vector3 angle = new Vector3();
            Vector3 v3 = Vector3.Normalize(location - from);
            angle.X = (float)Math.Asin(v3.Y);
            angle.Y = ArcTanAngle(-v3.Z, -v3.X);
            return angle; 
        }


        //http://answers.unity3d.com/questions/687552/is-there-a-way-to-convert-a-quaternion-to-euler-an.html
        //http://answers.unity3d.com/questions/402280/how-to-decompose-a-trs-matrix.html
        public static Vector3 ToEulerAngle(Quaternion rotation)
        {
            // Result is in radians: X is pitch, Y is yaw and Z is roll.
            Vector3 v = new Vector3();

            Vector3 forward = Vector3.Transform(Vector3.Forward, rotation);
            Vector3 up = Vector3.Transform(Vector3.Up, rotation);
            v = AngleTo(new Vector3(), forward);
            // Exact comparison: only a pitch of exactly +-PI/2 takes this branch. There roll
            // cannot be told apart from yaw, so roll is set to 0 and yaw is read from the rotated
            // up vector.
            if (v.X == (float)Math.PI / 2)
            {
                v.Y = ArcTanAngle(up.Z, up.X);
                v.Z = 0;
            }
            else
                if (v.X == -(float)Math.PI / 2)
                {
                    v.Y = ArcTanAngle(-up.Z, -up.X);
                    v.Z = 0;
                }
                else
                {

                    // Undoes the yaw first and then the pitch, the reverse of the order they are
                    // applied in. What remains of the tilt of up is the roll.
                    up = Vector3.Transform(up, Matrix.CreateRotationY(-v.Y));
                    up = Vector3.Transform(up, Matrix.CreateRotationX(-v.X));

                    v.Z = ArcTanAngle(up.Y, -up.X);
                }
            return v;
        }


        /// <summary>
        /// Signed: positive on the side planeNormal points to. It is a true distance only for a
        /// unit normal; with normal (0,2,0), a point 3 above the plane gives 6.
        /// </summary>
        public static float DistancePointToPlane(Vector3 point, Vector3 pointOnPlane, Vector3 planeNormal)
        {
            float distance = Vector3.Dot(point - pointOnPlane, planeNormal);
            return distance;
        }

        public static float DistancePointToLine(Vector3 s, Vector3 lpos, Vector3 ldir)
        {
            Vector3 sToPos = s - lpos;
            Vector3 projToPosLineDir = Vector3.Dot(sToPos, ldir) / ldir.LengthSquared() * ldir;

            // A near-zero projection means sToPos is perpendicular to the line, so the distance to
            // lpos is already the answer.
            if (IsZero(projToPosLineDir))
                return Vector3.Distance(s, lpos);

            // |sToPos x proj| / |proj| is |sToPos| sin(angle). For s (0,3,4), lpos at the origin
            // and ldir (0,0,1), proj is (0,0,4) and the cross product is (12,0,0), giving 12 / 4 =
            // 3.
            return Vector3.Cross(sToPos, projToPosLineDir).Length() / projToPosLineDir.Length();
        }

        public static float DistancePointToLine(Vector3 s, Vector3 lpos, Vector3 ldir, out Vector3 normal)
        {
            Vector3 sToPos = s - lpos;
            // normal is the component of sToPos perpendicular to the line, pointing from the line
            // toward s and not normalized. ldir need not be unit length, but it must not be zero.
            normal = sToPos - Vector3.Dot(sToPos, ldir) / ldir.LengthSquared() * ldir;
            return normal.Length();
        }


        public static Vector2 Convert3dTo2dPos(Vector3 posIn3d, Graphics.ExCamera camera)
        {
            Vector4 posOut2d;

            posOut2d = new Vector4(posIn3d, 1);

            posOut2d = Vector4.Transform(posOut2d, camera.GetView() * camera.GetProjection());
            // Perspective divide. The result is in normalized device coordinates (-1 to 1, Y up),
            // not pixels.
            posOut2d /= posOut2d.W;
          

            return new Vector2(posOut2d.X, posOut2d.Y);
        }

        public static Vector3 Convert2dTo3dPos(Vector2 posIn2d,Graphics.ExCamera camera)
        {
            Vector4 posOut3d;
            posOut3d = new Vector4(posIn2d, 0, 1);
            posOut3d *= camera.GetWorldPosition().Z;
            posOut3d = Vector4.Transform(posOut3d, Matrix.Invert(camera.GetView() * camera.GetProjection()));
               
            return new Vector3(posOut3d.X, posOut3d.Y, 0);
        }

        /// <summary>
        /// The tolerance applies to the squared length of the cross product, so the test scales
        /// with the size of the triangle. A cross length under 0.01 counts as collinear.
        /// </summary>
        public static bool Collinear(Vector3 a, Vector3 b, Vector3 c) 
        {
            return IsZero(Vector3.Cross(b-a,c-a).LengthSquared());
        }

        /// <summary>
        /// Even-odd ray cast to the right of the point: each crossed edge flips j. An empty list
        /// never enters the loop and returns false.
        /// </summary>
        public static bool PointInPolygon2D(Vector2 point, System.Collections.Generic.List<Vector2> vertices) 
        {
            int j = 0;
            // l trails i and starts at the last vertex, so the closing edge from last to first is
            // included.
            int l = vertices.Count - 1;
            for (int i = 0; i < vertices.Count; l = i++)
            {
                // The straddle test means an edge is counted only when its ends lie on opposite
                // sides of point.Y. Horizontal edges are therefore skipped, and the division never
                // has a zero denominator.
                if ((vertices[i].Y > point.Y != vertices[l].Y > point.Y) && (point.X < (vertices[l].X - vertices[i].X) * (point.Y - vertices[i].Y) / (vertices[l].Y - vertices[i].Y) + vertices[i].X))
                {
                    j = 1 - j;
                }
            }
            return j != 0;
        }

        private static Random RandomInstance = new Random((int)DateTime.Now.Ticks);
    }

}
