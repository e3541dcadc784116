/*
 * Picks a random point near a ring around the origin for each particle and ignores the index. The
 * radius comes from ExMathHelper.Random(3f, 4f), and the angle value is passed straight to
 * Math.Cos and Math.Sin.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace ExEngine.SceneGraph
{
    class ExRingEmitter : ExParticleEmitterShape
    {
        public override Vector3 GetNextLocation(int index)
        {
            float angle = ExEngine.Helper.ExMathHelper.Random(0f, 360f);
            float r = ExEngine.Helper.ExMathHelper.Random(3f, 4f);
            float x = r * (float)Math.Cos(angle);
            float z = r * (float)Math.Sin(angle);
            float y = 0.0f;
            // The value named z goes into the Y component and y = 0 goes into Z, so the ring lies
            // in the XY plane.
            return new Vector3(x, z, y);
        }

        public override void GetNextLocation(int index, out Vector3 nextLocation)
        {
            // Same computation as the overload above, returned through an out parameter.
            float angle = ExEngine.Helper.ExMathHelper.Random(0f, 360f);
            float r = ExEngine.Helper.ExMathHelper.Random(3f, 4f);
            float x = r * (float)Math.Cos(angle);
            float z = r * (float)Math.Sin(angle);
            float y = 0.0f;
            nextLocation = new Vector3(x, z, y);
        }
    }
}
