#region Using directives

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

#endregion

namespace ExEngine.PostProcessor
{
    /// <summary>
    /// A Poisson disc blur post process component
    /// </summary>
    public class ExPoissonBlurComponent : ExPostProcessComponent
    {
        /// <summary>
        /// One over the input size. For a 640×480 input this is (0.0015625, 0.0020833).
        /// </summary>
        private Vector2 texelSize = Vector2.Zero;
        
        /// <summary>
        /// Shared by every instance. They are sent to each instance's effect once, in the
        /// constructor.
        /// </summary>
        private static Vector2[] Taps;
        private static float DiscRadius;

        // Static constructor so that taps and disc radius are hard coded
        static ExPoissonBlurComponent()
        {
            Taps = new Vector2[]
            {
                new Vector2(-0.326212f, -0.40581f),
                new Vector2(-0.840144f, -0.07358f),
                new Vector2(-0.695914f, 0.457137f),
                new Vector2(-0.203345f, 0.620716f),
                new Vector2(0.96234f, -0.194983f),
                new Vector2(0.473434f, -0.480026f),
                new Vector2(0.519456f, 0.767022f),
                new Vector2(0.185461f, -0.893124f),
                new Vector2(0.507431f, 0.064425f),
                new Vector2(0.89642f, 0.412458f),
                new Vector2(-0.32194f, -0.932615f),
                new Vector2(-0.791559f, -0.59771f)
            };
            // Passed to the effect together with the taps in the constructor.
            DiscRadius = 1.75f;
        }

        /// <summary>
        /// Constructor. 
        /// </summary>
        /// <param name="name">The name of this Poisson blur component</param>
        public ExPoissonBlurComponent(string name)
            : base(name)
        {
            // Each instance loads its own copy of the embedded effect. The parameter names set
            // below must exist in that effect, or the lookup fails.
            this.Effect = ExContent.Instance.LoadEmbeddedEffect("PpPoissonDiscBlur", true);
            Effect.Parameters["Taps"].SetValue(Taps);
            Effect.Parameters["DiscRadius"].SetValue(DiscRadius);
        }

        /// <summary>
        /// Draws the blurred input texture into the output texture.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            Texture2D inputTexture = this.InputTexture;

            // The output keeps the input's size and format, so the blur does not scale the image.
            OutputTexture = OutputToTexture(inputTexture.Width, inputTexture.Height, inputTexture.Format);

            // Calculate the current texel size to pass to the effect
            texelSize.X = 1.0f / inputTexture.Width;
            // Recomputed on every draw, because the input size can differ from one frame to the
            // next.
            texelSize.Y = 1.0f / inputTexture.Height;
            Effect.Parameters["TexelSize"].SetValue(texelSize);

            DrawFullscreenQuad(this.InputTexture, OutputTexture, Effect, Color.White);
        }
    }
}
