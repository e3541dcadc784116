// Stand-in for XNA 3.1's Microsoft.Xna.Framework.Graphics.PackedVector.HalfSingle, written from the project's calls.
using System;

namespace Microsoft.Xna.Framework.Graphics.PackedVector
{
    // One IEEE 754 half-precision float.
    public struct HalfSingle : IPackedVector<ushort>, IEquatable<HalfSingle>, IPackedVector
    {
        private ushort packedValue;

        public ushort PackedValue
        {
            get { return packedValue; }
            set { packedValue = value; }
        }

        public float ToSingle()
        {
            int sign = packedValue >> 15, exponent = (packedValue >> 10) & 0x1f, mantissa = packedValue & 0x3ff;
            float value;
            if (exponent == 0)
                value = mantissa * (float)Math.Pow(2, -24);
            else if (exponent == 31)
                value = mantissa == 0 ? float.PositiveInfinity : float.NaN;
            else
                value = (1f + mantissa / 1024f) * (float)Math.Pow(2, exponent - 15);
            return sign == 0 ? value : -value;
        }

        /// <summary>
        /// Unlike XNA's HalfSingle, this stub has no float constructor. A value enters only through
        /// PackedValue or this explicit method, which, as in XNA, reads only vector.X.
        /// </summary>
        void IPackedVector.PackFromVector4(Vector4 vector)
        {
            uint bits = BitConverter.ToUInt32(BitConverter.GetBytes(vector.X), 0);
            uint sign = (bits >> 16) & 0x8000;
            int exponent = (int)((bits >> 23) & 0xff) - 127 + 15;
            uint mantissa = bits & 0x7fffff;
            if (float.IsNaN(vector.X))
                packedValue = (ushort)(sign | 0x7e00);
            else if (exponent >= 31)
                packedValue = (ushort)(sign | 0x7c00);
            else if (exponent <= 0)
                packedValue = exponent < -10 ? (ushort)sign : (ushort)(sign | (((mantissa | 0x800000) >> (13 - exponent)) + 1 >> 1));
            else
                packedValue = (ushort)(sign | ((uint)(exponent << 10) + ((mantissa >> 12) + 1 >> 1)));
        }

        Vector4 IPackedVector.ToVector4()
        {
            return new Vector4(ToSingle(), 0f, 0f, 1f);
        }

        public bool Equals(HalfSingle other)
        {
            return packedValue == other.packedValue;
        }

        public override bool Equals(object obj)
        {
            return obj is HalfSingle && Equals((HalfSingle)obj);
        }

        public override int GetHashCode()
        {
            return packedValue.GetHashCode();
        }
    }
}
