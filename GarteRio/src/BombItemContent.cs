/*
 * Holds a bomb item's settings: name, texture, transform, collision sphere, lifetime, pool size
 * and fade-out time.
 */
using ExEngine;

namespace GarteRio
{
    public struct BombItemContent
    {
        public string NAME;
        public string TEXTURE;
        public Microsoft.Xna.Framework.Vector3 TRANSLATION;
        public Microsoft.Xna.Framework.Vector3 ROTATION;
        public Microsoft.Xna.Framework.Vector3 SCALE;
        public Microsoft.Xna.Framework.Vector3 CENTER;
        public float RADIUS;
        public float LIFE_TIME;
        public int POOL_COUNT;
        public float FADEOUT_TIME;
    }
}
