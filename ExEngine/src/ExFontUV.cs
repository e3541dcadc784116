/*
 * Holds two texture coordinates and a width as public, mutable fields.
 */
using Microsoft.Xna.Framework;

namespace ExEngine
{
    public class ExFontUV
    {
        public Vector2 UV1;
        public Vector2 UV2;
        public float Width;

        public ExFontUV(Vector2 uv1, Vector2 uv2, float width)
        {
            UV1 = uv1;
            UV2 = uv2;
            Width = width;
        }
    }
}
