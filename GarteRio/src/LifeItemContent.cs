/*
 * A value-type record of an item's name, texture, transform, bounding sphere, lifetime, pool count
 * and fade-out time; it only holds data and checks nothing.
 */
using Microsoft.Xna.Framework;

namespace GarteRio
{
    public struct LifeItemContent
    {
        public string NAME;
        public string TEXTURE;
        public Vector3 TRANSLATION;
        public Vector3 ROTATION;
        public Vector3 SCALE;
        public Vector3 CENTER;
        public float RADIUS;
        public float LIFE_TIME;
        public int POOL_COUNT;
        public float FADEOUT_TIME;
    }
}
