using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ExEngine.SceneGraph
{
    /// <summary>
    /// Settings for the variable point-sprite effect: instead of a start and end size range, a
    /// particle's size goes through the SizeCount values of Size over its life.
    /// </summary>
    public class ExVariableParticleSetting : ExParticleSetting
    {
        /// <summary>
        /// Number of sizes in use, at most Size.Length.
        /// </summary>
        public int SizeCount;

        /// <summary>
        /// Sizes in pixels, from birth to death; holds up to 16.
        /// </summary>
        public float[] Size = new float[16];

        public ExVariableParticleSetting()
            : base()
        {

        }

        public override Effect InitEffect()
        {
            return InitEffect(ExSingleton<ExContent>.Instance.LoadEmbeddedEffect("VariablePointSpritePS", true));
        }

        /// <summary>
        /// Values are copied into the effect once, as ExFixedParticleSetting does, with the size
        /// table in place of the size ranges.
        /// </summary>
        public override Effect InitEffect(Effect effect)
        {
            effect.Parameters["ViewportHeight"].SetValue(ExSingleton<ExEngine.Graphics.ExGraphics>.Instance.Viewport.Height);
            effect.Parameters["Duration"].SetValue(Duration);
            effect.Parameters["DurationRandomness"].SetValue(DurationRandomness);
            effect.Parameters["Gravity"].SetValue(Gravity);
            effect.Parameters["EndVelocity"].SetValue(EndVelocityFactor);
            effect.Parameters["RotateSpeed"].SetValue(new Vector2(MinRotateSpeed, MaxRotateSpeed));
            effect.Parameters["SizeCount"].SetValue(SizeCount);
            effect.Parameters["Size"].SetValue(Size);
            effect.Parameters["MinColor"].SetValue(MinColor.ToVector4());
            effect.Parameters["MaxColor"].SetValue(MaxColor.ToVector4());
            effect.Parameters["VertexShaderIndex"].SetValue((int)ColorVariationType);

            if (MinRotateSpeed == 0 && MaxRotateSpeed == 0)
            {
                effect.Parameters["PixelShaderIndex"].SetValue(0);
            }
            else
            {
                effect.Parameters["PixelShaderIndex"].SetValue(1);
            }

            return effect;
        }
    }
}
