/*
 * A post-process component that uses the BackBuffer texture and, in Draw, copies it opaquely with
 * a SpriteBatch over a rectangle the size of the screenRT render target. DrawPostProcessNode
 * renders a single node with its effect's PostProcess technique and passes it transforms, the
 * colour scale and a screen texture. The SetShaderParameter overloads let that effect leave out
 * any of its semantic-bound inputs.
 */
using ExEngine;
using ExEngine.Graphics;
using ExEngine.PostProcessor;
using ExEngine.SceneGraph;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GarteRio {

    class PostProcess : ExPostProcessComponent {

        private ExIRenderableList renderList;

        public PostProcess(string name, ExIRenderableList renderList)
            : base(name) {
            this.renderList = renderList;
            Require("BackBuffer");
            UpdateSceneTexture = true;
        }

        public override void Draw(GameTime gameTime) {
            int width = ExSingleton<ExGraphics>.Instance.GetRenderTarget("screenRT").Width;
            int height = ExSingleton<ExGraphics>.Instance.GetRenderTarget("screenRT").Height;
            // The size comes from screenRT, so the copy is stretched to that target's size
            // whatever the source texture's size.
            Rectangle rect = new Rectangle(0, 0, width, height);
            Texture2D distortionTexture = ExSingleton<ExGraphics>.Instance.GetRenderTarget("distortionRenderTarget").Texture;

            //do normal post process.
            var texture0 = GetTexture("BackBuffer");
            OutputTexture = OutputToBackBuffer();

            //draw the back buffer to the output
            var spriteBatch = ExSingleton<ExGraphics>.Instance.SpriteBatch;
            // SpriteBlendMode.None writes the texels without blending, replacing what was already
            // in the target.
            spriteBatch.Begin(SpriteBlendMode.None, SpriteSortMode.Deferred, SaveStateMode.None);
            spriteBatch.Draw(texture0, rect, Color.White);
            spriteBatch.End();
        }

        private void DrawPostProcessNode(GameTime gameTime, ExRenderNode renderNode, ExPerspectiveCamera camera, Texture2D backBuffer) {
            renderNode.Effect.CurrentTechnique = renderNode.Effect.Techniques["PostProcess"];
            var effect = renderNode.Effect;
            var wvpParam = effect.Parameters.GetParameterBySemantic("WORLDVIEWPROJECTION");
            // An effect with a WORLDVIEWPROJECTION semantic gets the combined matrix in XNA's
            // row-vector order: world, view, projection. Otherwise the effect needs World, View
            // and Projection parameters by name.
            if (wvpParam != null) {
                wvpParam.SetValue(renderNode.GetWorldTransform() * camera.GetView() * camera.GetProjection());
            } else {
                effect.Parameters["World"].SetValue(renderNode.GetWorldTransform());
                effect.Parameters["View"].SetValue(camera.GetView());
                effect.Parameters["Projection"].SetValue(camera.GetProjection());
            }
            // ColorScale is read through a cast to ExModelNode, so the node given here has to be a
            // model node.
            SetShaderParameter(effect, "COLORSCALE", (renderNode as ExModelNode).ColorScale);
            SetShaderParameter(effect, "SCREENMAP", backBuffer);
            SetShaderParameter(effect, "SCREENDIMENSION", new Vector2(backBuffer.Width, backBuffer.Height));
            effect.Begin(SaveStateMode.None);
            int count = effect.CurrentTechnique.Passes.Count;
            // The node is drawn once per pass, each time between that pass's Begin and End.
            for (int i = 0; i != count; i++) {
                EffectPass pass = effect.CurrentTechnique.Passes[i];
                pass.Begin();
                renderNode.Draw(gameTime);
                pass.End();
            }
            effect.End();
        }

        /// <summary>
        /// Each overload looks the parameter up by semantic and does nothing when the effect lacks
        /// it, so missing inputs are skipped instead of failing.
        /// </summary>
        private void SetShaderParameter(Effect effect, string semantic, Texture2D value) {
            EffectParameter param = effect.Parameters.GetParameterBySemantic(semantic);
            if (param != null) {
                param.SetValue(value);
            }
        }

        private void SetShaderParameter(Effect effect, string semantic, Vector2 value) {
            EffectParameter param = effect.Parameters.GetParameterBySemantic(semantic);
            if (param != null) {
                param.SetValue(value);
            }
        }

        private void SetShaderParameter(Effect effect, string semantic, Vector4 value) {
            EffectParameter param = effect.Parameters.GetParameterBySemantic(semantic);
            if (param != null) {
                param.SetValue(value);
            }
        }

        private void SetShaderParameter(Effect effect, string semantic, Matrix value) {
            EffectParameter param = effect.Parameters.GetParameterBySemantic(semantic);
            if (param != null) {
                param.SetValue(value);
            }
        }
    }
}
