/*
 * A post-process component that draws its input texture through the embedded bright-pass effect
 * into an output of half the input's width and height. The Threshold setter writes both the field
 * and the effect's Threshold parameter, so the two stay in sync.
 */
using System.Runtime.CompilerServices;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ExEngine.PostProcessor
{
    public class ExBrightPassComponent : ExPostProcessComponent
    {
        private float threshold = 1.0f;
        public float Threshold
        {
            get { return threshold; }
            set { threshold = value; Effect.Parameters["Threshold"].SetValue(value); }
        }

        public ExBrightPassComponent(string name, float threshold)
            : base(name)
        {
            // The effect must be loaded before Threshold is assigned below, because the setter
            // writes to Effect.Parameters.
            Effect = ExSingleton<ExContent>.Instance.LoadEmbeddedEffect("PpBrightPass", true);

            Threshold = threshold;
        }

        public override void Draw(GameTime gameTime)
        {
            Texture2D currentTexture = InputTexture;
            // Integer division halves each side, so a 1280x720 input gives a 640x360 output in the
            // same format.
            OutputTexture = OutputToTexture(currentTexture.Width / 2, currentTexture.Height / 2, currentTexture.Format);

            DrawFullscreenQuad(InputTexture, OutputTexture, Effect, Color.White);
        }
    }
}
