#region Using Directives
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
#endregion


namespace ExEngine.PostProcessor
{
    /// <summary>
    /// Combines the scene with a post process texture to create the final
    /// result. This is a simple additive blending, the final shader in the
    /// bloom effect.
    /// </summary>
    public class ExBloomCompositeComponent : ExPostProcessComponent
    {
        /// <summary>
        /// Parameters are set once at construction; changing bloom or base intensity and saturation
        /// later means writing to Effect directly.
        /// </summary>
        public ExBloomCompositeComponent(string name, float bloomIntensity, float bloomSaturation, float baseIntensity, float baseSaturation) : base(name)
        {
            Effect = ExSingleton<ExContent>.Instance.LoadEmbeddedEffect("PpBloomComposite", true);

            Effect.Parameters["BloomIntensity"].SetValue(bloomIntensity);
            Effect.Parameters["BloomSaturation"].SetValue(bloomSaturation);
            Effect.Parameters["BaseIntensity"].SetValue(baseIntensity);
            Effect.Parameters["BaseSaturation"].SetValue(baseSaturation);
            
            // The scene texture is requested under the name BackBuffer so that GetTexture in Draw
            // can find it.
            Require("BackBuffer");

            UpdateSceneTexture = true;
        }

        public override void Draw(GameTime gameTime)
        {
            Texture2D backBuffer = GetTexture("BackBuffer");

            // The scene goes in as SceneTex while the bloom result arrives as InputTexture, and
            // the shader blends the two.
            Effect.Parameters["SceneTex"].SetValue(backBuffer);

            // The output target is taken before the fullscreen draw so the quad renders into it.
            OutputTexture = OutputToBackBuffer();

            DrawFullscreenQuad(InputTexture, OutputTexture, Effect, Color.White);
        }
    }
}
