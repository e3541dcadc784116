// Stand-in for XNA 3.1's Microsoft.Xna.Framework.Matrix, written from the project's calls.
using System;
using N = System.Numerics;

namespace Microsoft.Xna.Framework
{
    // Row vectors, right-handed: v·M, translation in M41..M43 (System.Numerics.Matrix4x4 keeps the same layout).
    public struct Matrix : IEquatable<Matrix>
    {
        public float M11, M12, M13, M14;
        public float M21, M22, M23, M24;
        public float M31, M32, M33, M34;
        public float M41, M42, M43, M44;

        /// <summary>
        /// Unlike XNA's Matrix, which has a public 16-float constructor, this constructor is
        /// internal. The stub also has no == or != operator, Transpose or CreateWorld. Outside code
        /// builds matrices only through the Create methods, Identity, the properties or the public
        /// fields.
        /// </summary>
        internal Matrix(N.Matrix4x4 m)
        {
            M11 = m.M11; M12 = m.M12; M13 = m.M13; M14 = m.M14;
            M21 = m.M21; M22 = m.M22; M23 = m.M23; M24 = m.M24;
            M31 = m.M31; M32 = m.M32; M33 = m.M33; M34 = m.M34;
            M41 = m.M41; M42 = m.M42; M43 = m.M43; M44 = m.M44;
        }

        internal N.Matrix4x4 ToNumerics()
        {
            return new N.Matrix4x4(M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44);
        }

        private static N.Vector3 ToNumerics(Vector3 v)
        {
            return new N.Vector3(v.X, v.Y, v.Z);
        }

        public static Matrix Identity { get { return new Matrix(N.Matrix4x4.Identity); } }

        public Vector3 Up
        {
            get { return new Vector3(M21, M22, M23); }
            set { M21 = value.X; M22 = value.Y; M23 = value.Z; }
        }

        public Vector3 Right
        {
            get { return new Vector3(M11, M12, M13); }
            set { M11 = value.X; M12 = value.Y; M13 = value.Z; }
        }

        public Vector3 Forward
        {
            get { return new Vector3(-M31, -M32, -M33); }
            set { M31 = -value.X; M32 = -value.Y; M33 = -value.Z; }
        }

        public Vector3 Backward
        {
            get { return new Vector3(M31, M32, M33); }
            set { M31 = value.X; M32 = value.Y; M33 = value.Z; }
        }

        public Vector3 Translation
        {
            get { return new Vector3(M41, M42, M43); }
            set { M41 = value.X; M42 = value.Y; M43 = value.Z; }
        }

        public static Matrix CreateTranslation(Vector3 position)
        {
            return new Matrix(N.Matrix4x4.CreateTranslation(ToNumerics(position)));
        }

        public static Matrix CreateScale(Vector3 scales)
        {
            return new Matrix(N.Matrix4x4.CreateScale(ToNumerics(scales)));
        }

        public static Matrix CreateRotationX(float radians)
        {
            return new Matrix(N.Matrix4x4.CreateRotationX(radians));
        }

        public static Matrix CreateRotationY(float radians)
        {
            return new Matrix(N.Matrix4x4.CreateRotationY(radians));
        }

        public static Matrix CreateRotationZ(float radians)
        {
            return new Matrix(N.Matrix4x4.CreateRotationZ(radians));
        }

        public static Matrix CreateFromAxisAngle(Vector3 axis, float angle)
        {
            return new Matrix(N.Matrix4x4.CreateFromAxisAngle(ToNumerics(axis), angle));
        }

        public static Matrix CreateOrthographicOffCenter(float left, float right, float bottom, float top, float zNearPlane, float zFarPlane)
        {
            return new Matrix(N.Matrix4x4.CreateOrthographicOffCenter(left, right, bottom, top, zNearPlane, zFarPlane));
        }

        public static void CreateOrthographicOffCenter(float left, float right, float bottom, float top, float zNearPlane, float zFarPlane, out Matrix result)
        {
            result = CreateOrthographicOffCenter(left, right, bottom, top, zNearPlane, zFarPlane);
        }

        public static Matrix CreatePerspectiveFieldOfView(float fieldOfView, float aspectRatio, float nearPlaneDistance, float farPlaneDistance)
        {
            return new Matrix(N.Matrix4x4.CreatePerspectiveFieldOfView(fieldOfView, aspectRatio, nearPlaneDistance, farPlaneDistance));
        }

        public static Matrix CreateLookAt(Vector3 cameraPosition, Vector3 cameraTarget, Vector3 cameraUpVector)
        {
            return new Matrix(N.Matrix4x4.CreateLookAt(ToNumerics(cameraPosition), ToNumerics(cameraTarget), ToNumerics(cameraUpVector)));
        }

        public static Matrix CreateFromQuaternion(Quaternion quaternion)
        {
            return new Matrix(N.Matrix4x4.CreateFromQuaternion(quaternion.ToNumerics()));
        }

        public static void CreateReflection(ref Plane value, out Matrix result)
        {
            result = new Matrix(N.Matrix4x4.CreateReflection(new N.Plane(ToNumerics(value.Normal), value.D)));
        }

        public bool Decompose(out Vector3 scale, out Quaternion rotation, out Vector3 translation)
        {
            N.Vector3 s, t;
            N.Quaternion r;
            bool ok = N.Matrix4x4.Decompose(ToNumerics(), out s, out r, out t);
            scale = new Vector3(s.X, s.Y, s.Z);
            rotation = new Quaternion(r);
            translation = new Vector3(t.X, t.Y, t.Z);
            return ok;
        }

        public static Matrix Invert(Matrix matrix)
        {
            N.Matrix4x4 inverse;
            N.Matrix4x4.Invert(matrix.ToNumerics(), out inverse);
            return new Matrix(inverse);
        }

        public bool Equals(Matrix other)
        {
            return ToNumerics().Equals(other.ToNumerics());
        }

        public override bool Equals(object obj)
        {
            return obj is Matrix && Equals((Matrix)obj);
        }

        public override int GetHashCode()
        {
            return ToNumerics().GetHashCode();
        }

        public static Matrix operator *(Matrix matrix1, Matrix matrix2)
        {
            return new Matrix(matrix1.ToNumerics() * matrix2.ToNumerics());
        }
    }
}
