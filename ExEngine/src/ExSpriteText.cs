/*
 * Draws formatted text with its own SpriteBatch, using a font shared by all instances unless one
 * is set, and the blend, sort and state modes chosen through its properties.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using ExEngine.Graphics;

namespace ExEngine
{
    public class ExSpriteText
    {
        private static SpriteFont defaultFont;

        private SpriteFont font;
        private SpriteBatch spriteBatch;

        private SpriteBlendMode blendMode;
        private SpriteSortMode sortMode;
        private SaveStateMode stateMode;

        static ExSpriteText()
        {
            // Loaded once, when the type is first used; every instance starts with this font.
            defaultFont = ExContent.Instance.LoadDefaultSpriteFont();
        }

        public ExSpriteText()
        {
            font = defaultFont;
            spriteBatch = new SpriteBatch(ExGraphics.Instance.GraphicsDevice);
            blendMode = SpriteBlendMode.AlphaBlend;
            sortMode = SpriteSortMode.Deferred;
            stateMode = SaveStateMode.None;
        }

        public SpriteFont Font
        {
            set { font = value; }
        }

        public SpriteBlendMode BlendMode
        {
            get { return blendMode; }
            set { blendMode = value; }
        }

        public SpriteSortMode SortMode
        {
            get { return sortMode; }
            set { sortMode = value; }
        }


        public SaveStateMode StateMode
        {
            get { return stateMode; }
            set { stateMode = value; }
        }

        public void DrawText(Vector2 position, Color color, string format, params object[] args)
        {
            // Each call opens and closes its own batch, so the current modes apply per call and
            // the text is submitted before DrawText returns.
            spriteBatch.Begin(blendMode, sortMode, stateMode);
            // The format and args go through string.Format, e.g. "{0} fps" with 60 draws "60 fps".
            spriteBatch.DrawString(font, string.Format(format, args), position, color);
            spriteBatch.End();
        }
    }
}
