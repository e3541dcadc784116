/*
 * Produces emitter positions on a unit sphere; both GetNextLocation overloads run the same
 * computation from two random angles, one returning the vector and one writing it to an out
 * parameter.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using ExEngine.Helper;
using ExEngine.Graphics;

namespace ExEngine.SceneGraph
{
    /// <summary>
    /// 球体状のパーティクルエミッターを構築します。
    /// </summary>
    public class ExSphereEmitter : ExParticleEmitterShape
    {
        public override Vector3 GetNextLocation(int index)
        {
            float phi = ExMathHelper.Random(0, 360);
            float psi = ExMathHelper.Random(0, MathHelper.PiOver2);

            // The result has length 1, since x² + y² = cos²(√psi) and z² = sin²(√psi); with psi
            // from 0 to PiOver2, √psi reaches about 1.2533, so z lies between 0 and about 0.95.
            float x = (float)Math.Cos(Math.Sqrt(psi)) * (float)Math.Cos(phi);
            float y = (float)Math.Cos(Math.Sqrt(psi)) * (float)Math.Sin(phi);
            float z = (float)(Math.Sin(Math.Sqrt(psi)));

            return new Vector3(x, y, z);
        }

        public override void GetNextLocation(int index, out Vector3 nextLocation)
        {
            float phi = ExMathHelper.Random(0, 360);
            float psi = ExMathHelper.Random(0, MathHelper.PiOver2);

            float x = (float)Math.Cos(Math.Sqrt(psi)) * (float)Math.Cos(phi);
            float y = (float)Math.Cos(Math.Sqrt(psi)) * (float)Math.Sin(phi);
            float z = (float)(Math.Sin(Math.Sqrt(psi)));

            nextLocation = new Vector3(x, y, z);
        }
    }
}
