using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace ExEngine.UI
{
    /// <summary>
    /// Rectangle structure used to check if certain points are within bounds
    /// </summary>
    public struct ExUIRectangle
    {
        /// <summary>
        /// Gets the width of the rectangle
        /// </summary>
        public float Width
        {
            // Abs keeps width non-negative even if the edges were given in reversed order.
            get { return Math.Abs(Right - Left); }
        }

        /// <summary>
        /// Gets the Height of the rectangle
        /// </summary>
        public float Height
        {
            get { return Math.Abs(Bottom - Top); }
        }

        public float Left;
        public float Right;
        public float Top;
        public float Bottom;

        /// <summary>
        /// Constructs a rectangle from the given edges
        /// </summary>
        /// <param name="left">Left</param>
        /// <param name="top">Top</param>
        /// <param name="right">Right</param>
        /// <param name="bottom">Bottom</param>
        public ExUIRectangle(float left, float top, float right, float bottom)
        {
            // Constructor arguments come as left, top, right, bottom, which differs from the field
            // order.
            Top = top;
            Left = left;
            Bottom = bottom;
            Right = right;
        }

        /// <summary>
        /// Sets all edges of the rectangle to zero
        /// </summary>
        public void Empty()
        {
            Top = 0.0f;
            Left = 0.0f;
            Bottom = 0.0f;
            Right = 0.0f;
        }

        /// <summary>
        /// Formats the rectangle with some given points
        /// </summary>
        /// <param name="pxLeft">Left</param>
        /// <param name="pxTop">Top</param>
        /// <param name="pxRight">Right</param>
        /// <param name="pxBottom">Bottom</param>
        public void SetRect(float pxLeft, float pxTop,
            float pxRight, float pxBottom)
        {
            Left = pxLeft;
            Right = pxRight;
            Top = pxTop;
            Bottom = pxBottom;
        }

        /// <summary>
        /// Checks to see if a Vector2 is within the bounds of the rectangle
        /// </summary>
        /// <param name="point">Vector2 position</param>
        /// <returns>Flag stating if it's within bounds</returns>
        public bool ContainsPoint(Vector2 point)
        {
            return ContainsPoint(point.X, point.Y);
        }

        /// <summary>
        /// Checks to see if a point is within the bounds of the rectangle
        /// </summary>
        /// <param name="X">X</param>
        /// <param name="Y">Y</param>
        /// <returns>Flag stating if it's within bounds</returns>
        public bool ContainsPoint(float X, float Y)
        {
            // Edges are inclusive, so a point on the border counts as inside. With edges in
            // reversed order nothing is contained, even though Width and Height are still
            // positive.
            return ((Left <= X) && (X <= Right) && (Top <= Y) && (Y <= Bottom));
        }

        /// <summary>
        /// Moves the rectangle by some type of offset
        /// </summary>
        /// <param name="dx">X</param>
        /// <param name="dy">Y</param>
        public void OffsetRect(float dx, float dy)
        {
            Left += dx;
            Right += dx;
            Top += dy;
            Bottom += dy;
        }
    }
}
