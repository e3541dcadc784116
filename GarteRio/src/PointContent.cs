/*
 * A data-only record of a MAX value, a name, a translation, rotation and scale, and a sphere
 * center and radius.
 */
using Microsoft.Xna.Framework;

namespace GarteRio
{
    public struct PointContent
    {
        public int MAX;
        public string NAME;
        public Vector3 TRANSLATION;
        public Vector3 ROTATION;
        public Vector3 SCALE;
        public Vector3 CENTER;
        public float RADIUS;
    }
}
