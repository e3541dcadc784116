#region Using Statements
using Microsoft.Xna.Framework.Content;
using ExEngine;
#endregion

namespace ExEngine.ContentReaders
{
    /// <summary>
    /// Reads an ExSpriteFont in the order of its constructor: the glyph texture, then for each
    /// character from ' ' to '~' its UV rectangle (left, top, right, bottom) and pixel width, then
    /// the font height in pixels.
    /// </summary>
    public class ExSpriteFontReader : ContentTypeReader<ExSpriteFont>
    {
        protected override ExSpriteFont Read(ContentReader input, ExSpriteFont existingInstance)
        {
            return new ExSpriteFont(input);
        }
    }
}
