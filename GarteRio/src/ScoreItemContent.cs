/*
 * A data-only record like the life item one, plus an int SCORE: name, texture, transform, sphere,
 * lifetime, pool count and fade-out time.
 */
using Microsoft.Xna.Framework;

namespace GarteRio
{
    public struct ScoreItemContent
    {
        public string NAME;
        public string TEXTURE;
        public Vector3 TRANSLATION;
        public Vector3 ROTATION;
        public Vector3 SCALE;
        public Vector3 CENTER;
        public float RADIUS;
        public float LIFE_TIME;
        public int SCORE;
        public int POOL_COUNT;
        public float FADEOUT_TIME;
    }
}
