/*
 * Sets the starting state of point-sprite particles and is used through one shared instance.
 * Initialize starts from the emitter's velocity scaled by the setting's sensitivity. When an
 * explosion range is set, it replaces that velocity with the particle's offset from the emitter
 * scaled by a random point in the range. Otherwise it adds a random horizontal direction and speed
 * and a random vertical speed. Four random bytes are stored as a color for the vertex shader. The
 * particle is then written through its ref parameter.
 */
using System;
using System.ComponentModel.Design;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ExEngine.Animation;
using ExEngine.Graphics;
using ExEngine.Helper;

namespace ExEngine.SceneGraph
{
    public class ExPointSpriteRandomAffector : ExIParticleAffector
    <ExPointSpriteVertex>
    {
        /// <summary>
        /// The only instance is created by the static field initializer, and the protected
        /// constructor prevents other code from creating more, though subclasses can.
        /// </summary>
        public static ExPointSpriteRandomAffector Instance
        {
            get { return instance; }
        }

        protected ExPointSpriteRandomAffector()
        {
        }

        public void Initialize(ref ExPointSpriteVertex particle, ExParticleSetting particleSetting, Vector3 particlePosition, Vector3 emiterPosition, Vector3 emitterVelocity, float currentTime)
        {
            // Starting velocity: the emitter's own motion, scaled so particles inherit part of it.
            Vector3 v = emitterVelocity * particleSetting.EmitterVelocitySensitivity;

            // Simulate basic particle physics in the CPU for illustration
            float xzVelocity = MathHelper.Lerp(particleSetting.MinHorizontalVelocity,
                particleSetting.MaxHorizontalVelocity, ExEngine.Helper.ExMathHelper.UnitRandomFloat());
            // Explosion mode turns on when either bound is non-zero. Vector3.Equals compares each
            // component exactly.
            if (!particleSetting.MinExplosion.Equals(Vector3.Zero) || !particleSetting.MaxExplosion.Equals(Vector3.Zero))
            {
                Vector3 range = Vector3.Lerp(particleSetting.MinExplosion, particleSetting.MaxExplosion, ExEngine.Helper.ExMathHelper.UnitRandomFloat());
                // The product is per component and discards the inherited emitter velocity.
                // Example: an offset of (2,0,1) with a range of (3,3,3) gives (6,0,3).
                v = (particlePosition - emiterPosition) * range;
            }
            else
            {
                // explode randomly
                double theta = ExEngine.Helper.ExMathHelper.UnitRandomDouble() * MathHelper.TwoPi;
                v.X += xzVelocity * (float)Math.Cos(theta);
                v.Z += xzVelocity * (float)Math.Sin(theta);
                // Vertical speed is a random blend between the setting's minimum and maximum.
                v.Y += MathHelper.Lerp(particleSetting.MinVerticalVelocity,
                    particleSetting.MaxVerticalVelocity, ExEngine.Helper.ExMathHelper.Random(0f, 1f));
            }

            // Four random control values used by the vertex shader
            Color color = new Color(ExEngine.Helper.ExMathHelper.Random((byte)255),
                 ExEngine.Helper.ExMathHelper.Random((byte)255),
                 ExEngine.Helper.ExMathHelper.Random((byte)255),
                 ExEngine.Helper.ExMathHelper.Random((byte)255));

            // All four fields are written, so any previous contents of the ref particle are
            // replaced.
            particle.Position = particlePosition;
            particle.Velocity = v;
            particle.Random = color;
            particle.Time = currentTime;
        }

        /// <summary>
        /// Simulates an explosion like effect in which particles fly in all directions
        /// </summary>
        /// <param name="emitterPos">Emitter's current position</param>
        /// <param name="vel">Declared velocity of emitted particle</param>
        private Vector3 ExplodeVelocity(Vector3 emitterPos, Vector3 vel)
        {
            float adjacent = Vector3.Dot(emitterPos, Vector3.Up);
            float hypotenuse = emitterPos.Length() * 1.0f;

            double angle1 = adjacent / hypotenuse;
            double component2 = Math.Sqrt(1 - (double)Math.Pow(angle1, 2.0f));

            Vector3 temp = new Vector3(0, emitterPos.Length() * (float)angle1, 0);
            Vector3 temp2 = Vector3.Subtract(emitterPos, temp);

            adjacent = Vector3.Dot(temp2, Vector3.Right);
            hypotenuse = temp2.Length() * 1.0f;

            double angle2 = adjacent / hypotenuse;
            double component1 = Math.Sqrt(1 - (double)Math.Pow(angle2, 2.0f));

            Vector3 velocity = new Vector3();
            velocity.X = vel.X * (float)component2 * (float)angle2;
            velocity.Y = vel.Y * (float)angle1;
            velocity.Z = vel.Z * (float)component2 * (float)component1;

            return velocity;
        }

        // singleton instance
        private static ExPointSpriteRandomAffector instance =
            new ExPointSpriteRandomAffector();
    }
}
