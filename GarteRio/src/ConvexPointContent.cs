/*
 * Holds a named point's transform and a collision sphere given by CENTER and RADIUS.
 */
namespace GarteRio
{
    public struct ConvexPointContent
    {
        public string NAME;
        public Microsoft.Xna.Framework.Vector3 TRANSLATION;
        public Microsoft.Xna.Framework.Vector3 ROTATION;
        public Microsoft.Xna.Framework.Vector3 SCALE;
        public Microsoft.Xna.Framework.Vector3 CENTER;
        public float RADIUS;
    }
}
