/*
 * Emitter shape that places every particle at Vector3.Zero; both overloads ignore the index.
 */
using Microsoft.Xna.Framework;

namespace ExEngine.SceneGraph
{
    public class ExPointEmitter : ExParticleEmitterShape
    {
        public override Vector3 GetNextLocation(int index)
        {
            return Vector3.Zero;
        }

        public override void GetNextLocation(int index, out Vector3 nextLocation)
        {
            nextLocation = Vector3.Zero;
        }
    }
}
