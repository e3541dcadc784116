// Stand-in for XNA 3.1's Microsoft.Xna.Framework.Graphics.Color, written from the project's calls.
using System;
using Microsoft.Xna.Framework.Graphics.PackedVector;

namespace Microsoft.Xna.Framework.Graphics
{
    // Packed as in XNA 3.1 (A8R8G8B8): alpha in the high byte, then red, green, blue.
    public struct Color : IPackedVector<uint>, IPackedVector, IEquatable<Color>
    {
        private uint packedValue;

        public Color(byte r, byte g, byte b)
            : this(r, g, b, 255)
        {
        }

        public Color(byte r, byte g, byte b, byte a)
        {
            packedValue = ((uint)a << 24) | ((uint)r << 16) | ((uint)g << 8) | b;
        }

        public Color(Vector4 vector)
            : this(ToByte(vector.X), ToByte(vector.Y), ToByte(vector.Z), ToByte(vector.W))
        {
        }

        public uint PackedValue
        {
            get { return packedValue; }
            set { packedValue = value; }
        }

        public Vector4 ToVector4()
        {
            return new Vector4((packedValue >> 16) & 0xff, (packedValue >> 8) & 0xff, packedValue & 0xff, packedValue >> 24) / 255f;
        }

        void IPackedVector.PackFromVector4(Vector4 vector)
        {
            this = new Color(vector);
        }

        private static byte ToByte(float value)
        {
            return (byte)Math.Round(MathHelper.Clamp(value, 0f, 1f) * 255f);
        }

        public bool Equals(Color other)
        {
            return packedValue == other.packedValue;
        }

        public override bool Equals(object obj)
        {
            return obj is Color && Equals((Color)obj);
        }

        /// <summary>
        /// No ToString override is defined, so a Color formats as its type name, while XNA's lists
        /// its channels.
        /// </summary>
        public override int GetHashCode()
        {
            return packedValue.GetHashCode();
        }

        public static Color TransparentBlack { get { return new Color(0, 0, 0, 0); } }
        public static Color Black { get { return new Color(0, 0, 0); } }
        public static Color Blue { get { return new Color(0, 0, 255); } }
        public static Color CornflowerBlue { get { return new Color(100, 149, 237); } }
        public static Color Green { get { return new Color(0, 128, 0); } }
        public static Color Red { get { return new Color(255, 0, 0); } }
        public static Color White { get { return new Color(255, 255, 255); } }
        public static Color Yellow { get { return new Color(255, 255, 0); } }
    }
}
