/*
 * Gives particle start positions in the XY plane from the particle index alone, with Z always 0.
 * It uses no randomness, so the same index always gives the same point.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace ExEngine.SceneGraph
{
    public class ExAtomicEmitter : ExParticleEmitterShape
    {
        public override Vector3 GetNextLocation(int index)
        {
            // index/10 and index/30 are integer divisions, so the radius steps every 10 indices
            // and the angle, in radians, every 30. Example: for index 25, r = 10 + sin(4)*50 ≈ 10
            // - 37.8 = -27.8, and the angle is 0, giving (-27.8, 0, 0). A negative r places the
            // point on the opposite side.
            float r = 10 + (float)Math.Sin(2 * (index / 10)) * 50;
            float x = r * (float)Math.Cos(index / 30);
            float y = r * (float)Math.Sin(index / 30);
            return new Vector3(x, y, 0);
        }

        public override void GetNextLocation(int index, out Vector3 nextLocation)
        {
            // Same computation as the overload above, delivered through an out parameter.
            float r = 10 + (float)Math.Sin(2 * (index / 10)) * 50;
            float x = r * (float)Math.Cos(index / 30);
            float y = r * (float)Math.Sin(index / 30);
            nextLocation = new Vector3(x, y, 0);
        }
    }
}
