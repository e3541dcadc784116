using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ExEngine.Helper;

namespace ExEngine.SceneGraph
{
    #region *** Particle Base ***

    /// <summary>
    /// Base class of particle effect setting
    /// </summary>
    public abstract class ExParticleSetting
    {
        #region ***   Fields and Properties   ***

        /// <summary>
        /// Name of the image file containing this particle effect
        /// </summary>
        public string TextureName;

        /// <summary>
        /// Type of the emitter shape
        /// </summary>
        public ExParticleEmitterShape.Type EmitterType;

        /// <summary>
        /// Duration of the whole system, set the property to
        /// ParticleSystem.SystemDurationForever to witness a non-stop particle system 
        /// </summary>
        public float SystemDuration = float.PositiveInfinity;     // in seconds

        /// <summary>
        /// Whether this system is attached to the emitter
        /// </summary>
        public bool AttachToEmitter = false;

        /// <summary>
        /// Number of particles per second, this property is meaningless with Fixed Point sprite;
        /// decrease BirthRate if particle count is close to MaxParticles 
        /// </summary>
        public float BirthRate = 1;        // particles emitted per second

        /// <summary>
        /// The maximum number of particle rendered at a time
        /// </summary>
        public int MaxParticles = 100;          // total number of particles

        /// <summary>
        /// Duration of each particle
        /// </summary>
        public float Duration = 1f;             // particle duration (== 1/ ( PPS/MaxParticles) ) where PPS = particle per second

        /// <summary>
        /// Randomness factor of particle duration
        /// </summary>
        public float DurationRandomness;        // randomness of particle duration ( 0 - 1 between (1/(PPS/MaxParticles)), 1/(PPS/MaxParticles)*DurRand)

        /// <summary>
        /// range of the horizontal velocity on init
        /// </summary>
        public float MinHorizontalVelocity;  // range of the Horizontal Velocities
        /// <summary>
        /// Each Min/Max pair below is a range; the values are read only by code that uses these
        /// settings.
        /// </summary>
        public float MaxHorizontalVelocity;

        /// <summary>
        /// range of the vertical velocity on init
        /// </summary>
        public float MinVerticalVelocity;       // range of the Vertical Velocities
        public float MaxVerticalVelocity;

        /// <summary>
        /// the factor of influence on particle velocity by the emitter directions
        /// </summary>
        public float EmitterVelocitySensitivity = 1;                             // how much does the velocity of the emitter affects the particle

        /// <summary>
        /// range of explosion factors on init
        /// </summary>
        public Vector3 MinExplosion = Vector3.Zero;    // the range of explosion factors for the particles 
        public Vector3 MaxExplosion = Vector3.Zero;

        /// <summary>
        /// the factor of gravity effects on particles
        /// </summary>
        public Vector3 Gravity = Vector3.Zero;         //  if you want wind add a wind factor similarly as we did for the explosion

        /// <summary>
        /// velocity of particles
        /// </summary>
        public float EndVelocityFactor = 1.0f;                  // the velocity of the particles as a factor of the original velocity

        /// <summary>
        /// range of the minimum and maximum angle of rotation a particle can have on each animation
        /// </summary>
        public float MinRotateSpeed = 5;            // the range of the minimum and maximum angle of rotation a particle can have on each animation
        public float MaxRotateSpeed = 20;

        /// <summary>
        /// range of the minimum and maximum color for the particles 
        /// </summary>
        public Color MinColor = Color.Black;        // range of the minimum and maximum color for the particles 
        public Color MaxColor = Color.White;

        /// <summary>
        /// how particle color variation works
        /// </summary>
        public ColorVariation ColorVariationType = ColorVariation.UseTexture;

        /// <summary>
        /// Whether enable alpha blend
        /// </summary>
        public bool AlphaBlend = true;

        /// <summary>
        /// Source blend factor
        /// </summary>
        public Blend SourceBlend = Blend.SourceAlpha;

        /// <summary>
        /// Destination blend factor
        /// </summary>
        public Blend DestinationBlend = Blend.InverseSourceAlpha;

        /// <summary>
        /// The ordinal of each member is passed to the shader as VertexShaderIndex, so reordering
        /// the members changes the shader path chosen.
        /// </summary>
        public enum ColorVariation
        {
            // use the texture for colors
            UseTexture,

            // randomize color of the particle
            RandomizeColor,

            // randomly scale up/down rgb components of original color
            RandomScale,
        }

        #endregion

        protected ExParticleSetting()
        {

        }

        /// <summary>
        /// Initialize effect shader (need to called by user implementation).
        /// </summary>
        /// <returns></returns>
        public abstract Effect InitEffect();

        /// <summary>
        /// Initialize effect shader (need to called by user implementation).
        /// </summary>
        /// <param name="effect">Effect to use</param>
        /// <returns></returns>
        public abstract Effect InitEffect(Effect effect);

        /// <summary>
        /// Clone this setting.
        /// </summary>
        /// <returns></returns>
        public ExParticleSetting Clone()
        {
            // Shallow copy of the runtime type, so subclass fields are copied too; all fields are
            // values or strings, so the copy can be changed independently.
            return (ExParticleSetting)MemberwiseClone();
        }
    }

    #endregion

    /// <summary>
    /// Settings for the fixed point-sprite effect, with start and end size ranges.
    /// </summary>
    public class ExFixedParticleSetting : ExParticleSetting
    {
        /// <summary>
        /// Range of start size on init
        /// </summary>
        public float MinStartSize = 5;              // the expected size of the particle when it is emitted
        /// <summary>
        /// Start size is chosen between MinStartSize and MaxStartSize; both default to 5, so sizes
        /// stay fixed unless widened.
        /// </summary>
        public float MaxStartSize = 5;

        /// <summary>
        /// Range of the end size on init
        /// </summary>
        public float MinEndSize = 5;                // the expected size of the particle when it dies
        public float MaxEndSize = 5;

        public ExFixedParticleSetting()
            : base()
        {

        }

        public override Effect InitEffect()
        {
            // Loads the embedded FixedPointSpritePS effect and fills it with this setting's
            // values.
            return InitEffect(ExSingleton<ExContent>.Instance.LoadEmbeddedEffect("FixedPointSpritePS", true));
        }

        /// <summary>
        /// Values are copied into the effect once, including the current viewport height; later
        /// field changes need another call, and each named parameter must exist in the effect.
        /// </summary>
        public override Effect InitEffect(Effect effect)
        {
            // Fill in the parameters
            effect.Parameters["ViewportHeight"].SetValue(ExSingleton<ExEngine.Graphics.ExGraphics>.Instance.Viewport.Height);
            effect.Parameters["Duration"].SetValue(Duration);
            effect.Parameters["DurationRandomness"].SetValue(DurationRandomness);
            effect.Parameters["Gravity"].SetValue(Gravity);
            effect.Parameters["EndVelocity"].SetValue(EndVelocityFactor);
            // The rotate speed range is packed as (min, max) into a single Vector2.
            effect.Parameters["RotateSpeed"].SetValue(new Vector2(MinRotateSpeed, MaxRotateSpeed));
            effect.Parameters["MinStartSize"].SetValue(MinStartSize);
            effect.Parameters["MaxStartSize"].SetValue(MaxStartSize);
            effect.Parameters["MinEndSize"].SetValue(MinEndSize);
            effect.Parameters["MaxEndSize"].SetValue(MaxEndSize);
            effect.Parameters["MinColor"].SetValue(MinColor.ToVector4());
            effect.Parameters["MaxColor"].SetValue(MaxColor.ToVector4());
            // The shader path is selected by the enum ordinal.
            effect.Parameters["VertexShaderIndex"].SetValue((int)ColorVariationType);

            //to reduce the shader calculation
            if (MinRotateSpeed == 0 && MaxRotateSpeed == 0)
            {
                // Index 0 is chosen only when both rotate speeds are exactly zero; any other range
                // uses index 1.
                effect.Parameters["PixelShaderIndex"].SetValue(0);
            }
            else
            {
                effect.Parameters["PixelShaderIndex"].SetValue(1);
            }

            return effect;
        }
    }

    //represent an emitter implemented by a box.
    /// <summary>
    /// Cubic shaped emitter
    /// </summary>
    public class ExBoxEmitter : ExParticleEmitterShape
    {
        /// <summary>
        /// get the next location based on the emitter
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public override Vector3 GetNextLocation(int index)
        {
            // A point in a unit cube centred on the origin, each axis in [-0.5, 0.5]; index is not
            // used.
            return new Vector3(ExMathHelper.Random(-0.5f, 0.5f), ExMathHelper.Random(-0.5f, 0.5f), ExMathHelper.Random(-0.5f, 0.5f));
        }

        /// <summary>
        /// Get the next location based on the emitter
        /// </summary>
        public override void GetNextLocation(int index, out Vector3 nextLocation)
        {
            // Same sampling as the returning overload, written to an out parameter.
            nextLocation = new Vector3(ExMathHelper.Random(-0.5f, 0.5f), ExMathHelper.Random(-0.5f, 0.5f), ExMathHelper.Random(-0.5f, 0.5f));
        }
    }
}
