// Stand-in for XNA 3.1 (renderer stand-in): SpriteBatch and SpriteFont, written from the project's calls; sprites and text are drawn nowhere.
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Graphics
{
    public class SpriteBatch : GraphicsResource
    {
        public SpriteBatch(GraphicsDevice graphicsDevice)
            : base(graphicsDevice)
        {
        }

        public void Begin(SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode)
        {
        }

        public void End()
        {
        }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Color color)
        {
        }

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color)
        {
        }
    }

    /// <summary>
    /// A font as its content reader builds it: the glyph sheet, each character's glyph and
    /// cropping rectangles and kerning (left bearing, width, right bearing).
    /// </summary>
    public sealed class SpriteFont
    {
        private Texture2D m_Texture;
        private List<Rectangle> m_Glyphs;
        private List<Rectangle> m_Cropping;
        private List<char> m_Characters;
        private int m_LineSpacing;
        private float m_Spacing;
        private List<Vector3> m_Kerning;
        private char? m_DefaultCharacter;

        internal SpriteFont(Texture2D texture, List<Rectangle> glyphs, List<Rectangle> cropping, List<char> characters,
            int lineSpacing, float spacing, List<Vector3> kerning, char? defaultCharacter)
        {
            m_Texture = texture;
            m_Glyphs = glyphs;
            m_Cropping = cropping;
            m_Characters = characters;
            m_LineSpacing = lineSpacing;
            m_Spacing = spacing;
            m_Kerning = kerning;
            m_DefaultCharacter = defaultCharacter;
        }
    }
}
