#region Using directives

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

#endregion

namespace ExEngine.PostProcessor
{
    /// <summary>
    /// A post process component that scales the input texture down
    /// </summary>
    public class ExDownFilterComponent : ExPostProcessComponent
    {
        /// <summary>
        /// Integer divisors applied to the input size. A value of 0 makes Draw throw
        /// DivideByZeroException.
        /// </summary>
        private int widthDivider = 1;
        private int heightDivider = 1;

        public ExDownFilterComponent(string name, int widthDivider, int heightDivider)
            : base(name)
        {
            this.widthDivider = widthDivider;
            this.heightDivider = heightDivider;
        }

        /// <summary>
        /// Draws the input texture into a smaller output texture.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            Texture2D inputTexture = this.InputTexture;

            // Integer division truncates. A 1280×720 input with divisors 4 and 4 gives 320×180,
            // and a width of 1279 gives 319.
            OutputTexture = OutputToTexture(inputTexture.Width / widthDivider, inputTexture.Height / heightDivider,
                inputTexture.Format);

            // No effect is used, so the reduction comes only from the sprite batch's texture
            // sampling.
            DrawFullscreenQuad(inputTexture, OutputTexture, null, Color.White);
        }
    }
}
