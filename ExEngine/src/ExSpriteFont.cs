/*
 * Holds a bitmap font read from a content stream: one texture, one texture-coordinate record per
 * printable ASCII character and a shared line height. The default instance is created on first
 * access through the content singleton.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace ExEngine
{
    /// <summary>
    /// Sprite font
    /// </summary>
    public class ExSpriteFont
    {
        // store ASC II;
        private const int AsciiStart = 32;
        private const int AsciiEnd = 126;

        private static ExSpriteFont defaultFont;

        private ExFontUV[] font;
        private float fontHeight;
        private Texture2D texture;

        public static ExSpriteFont DefaultFont
        {
            get
            {
                if (defaultFont == null)
                {
                    defaultFont = ExSingleton<ExContent>.Instance.LoadDefaultFont();
                }
                return defaultFont;
            }
        }

        public float FontHeight
        {
            get { return fontHeight; }
        }

        public Texture2D Texture
        {
            get { return texture; }
        }

        // constructor
        internal ExSpriteFont(ContentReader input)
        {
            texture = input.ReadObject<Texture2D>();

            // 126 - 32 + 1 gives 95 records, one per code from 32 through 126; the stream must
            // hold exactly that many, in order.
            int size = AsciiEnd - AsciiStart + 1;

            font = new ExFontUV[size];
            for (int i = 0; i < size; ++i)
            {
                Vector4 uv = input.ReadVector4();
                float width = (float)Math.Round(input.ReadDouble());

                // The corners pair X with W and Z with Y, so Y and W swap between the two vectors.
                font[i] = new ExFontUV(
                    new Vector2(uv.X, uv.W),
                    new Vector2(uv.Z, uv.Y),
                    width);
            }

            fontHeight = (float)Math.Round(input.ReadDouble());
        }

        public ExFontUV GetFontUV(char c)
        {
            // Only codes 32–126 fit; 'A' (65) reads slot 33, and any other character falls outside
            // the array and throws.
            return font[c - AsciiStart];
        }
    }
}
