using Microsoft.Xna.Framework;

namespace ExEngine.SceneGraph
{
    /// <summary>
    /// Sets a mesh-sprite particle's start position, velocity, random seed color and birth time,
    /// as ExPointSpriteRandomAffector does for a point sprite. The texture coordinates are left to
    /// the particle system.
    /// </summary>
    public class ExMeshSpriteRandomAffector : ExIParticleAffector<ExMeshSpriteVertex>
    {
        public static ExMeshSpriteRandomAffector Instance
        {
            get { return instance; }
        }

        protected ExMeshSpriteRandomAffector()
        {
        }

        public void Initialize(ref ExMeshSpriteVertex particle, ExParticleSetting particleSetting, Vector3 particlePosition, Vector3 emiterPosition, Vector3 emitterVelocity, float currentTime)
        {
            ExPointSpriteVertex point = new ExPointSpriteVertex();
            ExPointSpriteRandomAffector.Instance.Initialize(ref point, particleSetting, particlePosition, emiterPosition, emitterVelocity, currentTime);

            particle.Position = point.Position;
            particle.Velocity = point.Velocity;
            particle.Random = point.Random;
            particle.Time = point.Time;
        }

        // singleton instance
        private static ExMeshSpriteRandomAffector instance =
            new ExMeshSpriteRandomAffector();
    }
}
