/*
 * Rebuilds a texture atlas from compiled content: first the texture file name, then an entry
 * count, then that many entries of key, bias vector and dimension vector, each added to the atlas
 * in stream order. existingInstance is ignored, so every read makes a new atlas.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using ExEngine;
#endregion

namespace ExEngine.ContentReaders
{
    public class ExTextureAtlasReader : ContentTypeReader<ExTextureAtlas>
    {
        protected override ExTextureAtlas Read(ContentReader input, ExTextureAtlas existingInstance)
        {
            string textureFileName = input.ReadString();
            ExTextureAtlas atlas = new ExTextureAtlas(textureFileName);
            // A count of zero or less skips the loop and returns an atlas with no keys.
            int count = input.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                string key = input.ReadString();
                Vector2 bias = input.ReadVector2();
                Vector2 dimension = input.ReadVector2();
                atlas.AddTextureKey(key, bias, dimension);
            }
            return atlas;
        }
    }
}
