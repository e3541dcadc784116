/*
 * Holds an evolution item's settings: the same fields as the other item records, plus UI_RADIUS
 * and UI_FLY_TIME.
 */
using ExEngine;
using Microsoft.Xna.Framework;

namespace GarteRio
{
    public struct EvolutionItemContent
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
        public float UI_RADIUS;
        public float UI_FLY_TIME;
    };
}
