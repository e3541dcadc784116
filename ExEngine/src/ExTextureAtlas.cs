/*
 * Pairs one texture with named rectangles inside it, each given as a UV start and size. The
 * texture is loaded once through the ExContent singleton when the atlas is built. Keys are added,
 * looked up, tested and removed through a dictionary.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ExEngine
{
    /// <summary>
    /// For sprite animation data
    /// </summary>
    public class ExTextureAtlas
    {
        /// <summary>
        /// StartUV is a region's corner in texture coordinates, and DimUV is its width and height
        /// in the same units.
        /// </summary>
        public struct CoordData
        {
            public Vector2 StartUV;
            public Vector2 DimUV;

            public CoordData(Vector2 startUV, Vector2 dimUV)
            {
                StartUV = startUV;
                DimUV = dimUV;
            }
        }

        private Texture2D texture;
        private Dictionary<string, CoordData> coords;

        public Texture2D Texture
        {
            get
            {
                return texture;
            }
        }

        public ICollection<string> Keys
        {
            get
            {
                return coords.Keys;
            }
        }

        public ExTextureAtlas(string textureName)
        {
            // Loads at construction, so the ExContent singleton must be able to load content
            // before any atlas is created.
            texture = ExSingleton<ExContent>.Instance.Load<Texture2D>(textureName);
            coords = new Dictionary<string, CoordData>();
        }

        public void AddTextureKey(string textureKey, Vector2 startUV, Vector2 dimUV)
        {
            CoordData coordData = new CoordData();
            coordData.StartUV = startUV;
            coordData.DimUV = dimUV;

            // The indexer overwrites an existing key instead of throwing, so adding a key again
            // replaces its region.
            coords[textureKey] = coordData;
        }

        public CoordData GetCoord(string textureKey)
        {
            // An unknown key throws KeyNotFoundException from the dictionary. Callers can test
            // with ContainsTextureKey first.
            return coords[textureKey];
        }

        public bool RemoveTextureKey(string textureKey)
        {
            // Returns false when the key was not present.
            return coords.Remove(textureKey);
        }

        public bool ContainsTextureKey(string textureKey)
        {
            return coords.ContainsKey(textureKey);
        }
    }
}
