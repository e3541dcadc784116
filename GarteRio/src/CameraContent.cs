/*
 * Holds the camera's starting translation and rotation and its panning scale.
 */
using ExEngine;
using Microsoft.Xna.Framework;

namespace GarteRio
{
    public struct CameraContent
    {
        public Vector3 TRANSLATE;
        public Vector3 ROTATE;
        public float PANNING_SCALE;
    }
}
