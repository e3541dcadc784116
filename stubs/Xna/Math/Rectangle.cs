// Stand-in for XNA 3.1's Microsoft.Xna.Framework.Rectangle, written from the project's calls.
using System;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Unlike XNA's Rectangle, this stub has no == operator, no Intersects and no edge properties
    /// such as Right or Bottom.
    /// </summary>
    public struct Rectangle : IEquatable<Rectangle>
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;

        public Rectangle(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        // Left and top edges inside, right and bottom edges outside.
        public bool Contains(Point value)
        {
            return value.X >= X && value.X < X + Width && value.Y >= Y && value.Y < Y + Height;
        }

        public bool Equals(Rectangle other)
        {
            return X == other.X && Y == other.Y && Width == other.Width && Height == other.Height;
        }

        public override bool Equals(object obj)
        {
            return obj is Rectangle && Equals((Rectangle)obj);
        }

        public override int GetHashCode()
        {
            return X ^ (Y << 8) ^ (Width << 16) ^ (Height << 24);
        }
    }
}
