/*
 * A scene-graph functor that, for each registered pair of render list and camera, walks the opaque
 * render nodes and skips those with depth-buffer writes disabled. For each remaining node it
 * applies the node's render state and dispatches back to a type-specific Apply. Evaluate stores
 * the current pair's camera in a field before dispatching, and every Apply overload reads view and
 * projection from that field, so Apply must run only inside Evaluate. Each Apply sets the node's
 * effect inputs, begins the effect, draws the node once per pass of the current technique, and
 * ends the effect.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ExEngine.PostProcessor;
using ExEngine.Graphics;
using ExEngine.SceneGraph;

namespace ExEngine
{
    public class ExPostProcessDepthRenderer : ExSceneGraphFunctor
    {
        /// <summary>
        /// Pairs a render list with the camera its nodes are drawn through.
        /// </summary>
        struct RenderListCameraPair
        {
            public ExIRenderableList RenderList;
            public ExCamera Camera;
        }

        List<RenderListCameraPair> renderListCameras;
        /// <summary>
        /// The camera of the pair being evaluated. Evaluate sets it and the Apply overloads read
        /// it.
        /// </summary>
        ExCamera camera;

        public ExPostProcessDepthRenderer(ExPostProcessManager.DepthFormat depthFormat)
        {
            throw new Exception("Incomplete");
        }

        public void AddRenderListAndCamera(ExIRenderableList renderList, ExCamera camera)
        {
            RenderListCameraPair data = new RenderListCameraPair();
            data.RenderList = renderList;
            data.Camera = camera;

            this.renderListCameras.Add(data);
        }

        public override void Evaluate(GameTime gameTime, ExNode node)
        {
            ExRenderNode renderNode = null;

            // Loop through the render lists.  For each render list,
            // loop through the physic list and render all of
            // the ExRenderNodes
            for (int lc = 0; lc < this.renderListCameras.Count; lc++)
            {
                RenderListCameraPair data = this.renderListCameras[lc];

                this.camera = data.Camera;
                // Get the list of ExRenderNodes to iterate through
                List<ExRenderNode> renderables = data.RenderList.GetRenderList((int)RenderListType.Opaque);

                // Loop through the list and render all of the ExNodes
                for (int rc = 0; rc < renderables.Count; rc++)
                {
                    renderNode = renderables[rc];
                    // Nodes with depth-buffer writes disabled are skipped and never reach Apply.
                    if (!(renderNode.TestRenderState(ExRenderState.DepthBufferWriteEnable)))
                    {
                        continue; // shouldn't be drawn
                    }
                    // The render state is set for each node just before its Apply, so that node's
                    // own state is active for its draw.
                    ExSingleton<ExGraphics>.Instance.SetRenderState(renderNode);

                    // The node calls back the Apply overload that matches its concrete type.
                    renderNode.Apply(gameTime, this);
                }
            }
        }

        #region Custom Effect back materials
        public override void Apply(GameTime gameTime, ExModelNode node)
        {
            Effect effect = node.Effect;

            EffectParameter textureParam = effect.Parameters["Texture"];
            Texture2D texture = textureParam.GetValueTexture2D();

            // World, View and Projection are set before Begin so that every pass sees them.
            effect.Parameters["World"].SetValue(node.GetWorldTransform());
            effect.Parameters["View"].SetValue(this.camera.GetView());
            effect.Parameters["Projection"].SetValue(this.camera.GetProjection());

            // Start the shader
            effect.Begin(SaveStateMode.None);
            // The pass count is read once, and each pass wraps exactly one Draw of the node.
            for (int i = 0, count = effect.CurrentTechnique.Passes.Count; i < count; i++)
            {
                EffectPass pass = effect.CurrentTechnique.Passes[i];

                pass.Begin();
                node.Draw(gameTime);
                pass.End();
            }
            effect.End();
        }

        public override void Apply(GameTime gameTime, ExActorNode node)
        {
            Effect effect = node.Effect;

            effect.Parameters["World"].SetValue(node.GetWorldTransform());
            effect.Parameters["View"].SetValue(this.camera.GetView());
            effect.Parameters["Projection"].SetValue(this.camera.GetProjection());
            // Skinned actors also need the bone transform array for vertex skinning.
            effect.Parameters["Bones"].SetValue(node.SkinnedBoneTransforms);

            // Start the shader
            effect.Begin(SaveStateMode.None);
            for (int i = 0, count = effect.CurrentTechnique.Passes.Count; i < count; i++)
            {
                EffectPass pass = effect.CurrentTechnique.Passes[i];

                pass.Begin();
                node.Draw(gameTime);
                pass.End();
            }
            effect.End();
        }

        public override void Apply(GameTime gameTime, ExTextNode node)
        {
            Effect effect = node.Effect;
            // Text nodes take the combined matrix through a node property rather than through
            // effect parameters. The product runs world, then view, then projection, which is the
            // order XNA's row-vector matrices require.
            node.WorldViewProjection = node.GetWorldTransform() * this.camera.GetView()
                * this.camera.GetProjection();

            // Start the shader
            effect.Begin(SaveStateMode.None);
            for (int i = 0, count = effect.CurrentTechnique.Passes.Count; i < count; i++)
            {
                EffectPass pass = effect.CurrentTechnique.Passes[i];

                pass.Begin();
                node.Draw(gameTime);
                pass.End();
            }
            effect.End();
        }

        public override void Apply(GameTime gameTime, ExTextureCardNode node)
        {
            Effect effect = node.Effect;
            // Texture cards follow the same path as text nodes: the combined matrix goes through
            // the node property.
            node.WorldViewProjection = node.GetWorldTransform() * this.camera.GetView()
                * this.camera.GetProjection();

            effect.Begin(SaveStateMode.None);
            for (int i = 0, count = effect.CurrentTechnique.Passes.Count; i < count; i++)
            {
                EffectPass pass = effect.CurrentTechnique.Passes[i];

                pass.Begin();
                node.Draw(gameTime);
                pass.End();
            }
            effect.End();
        }

        public override void Apply(GameTime gameTime, ExPrimitiveNode node)
        {
            Effect effect = node.Effect;
            // Primitive nodes receive the combined world-view-projection matrix as a single effect
            // parameter.
            effect.Parameters["WorldViewProjection"].SetValue(node.GetWorldTransform()
                * this.camera.GetView() * this.camera.GetProjection());

            effect.Begin(SaveStateMode.None);
            for (int i = 0, count = effect.CurrentTechnique.Passes.Count; i < count; i++)
            {
                EffectPass pass = effect.CurrentTechnique.Passes[i];

                pass.Begin();
                node.Draw(gameTime);
                pass.End();
            }
            effect.End();
        }

        public override void Apply(GameTime gameTime, ExPointSpritePS node)
        {
            Effect effect = node.Effect;
            // Point sprites get no World matrix here. Only view, projection and the node's current
            // time and fade values are passed to the effect.
            EffectParameter param = effect.Parameters["View"];
            param.SetValue(this.camera.GetView());
            param = effect.Parameters["Projection"];
            param.SetValue(this.camera.GetProjection());
            param = effect.Parameters["CurrentTime"];
            param.SetValue(node.CurrentTime);
            param = effect.Parameters["FadeControl"];
            param.SetValue(node.FadeControl);

            effect.Begin(SaveStateMode.None);
            for (int i = 0, count = effect.CurrentTechnique.Passes.Count; i < count; i++)
            {
                EffectPass pass = effect.CurrentTechnique.Passes[i];

                pass.Begin();
                node.Draw(gameTime);
                pass.End();
            }

            //reset vertex stream 0 to avoid exception
            ExSingleton<ExGraphics>.Instance.GraphicsDevice.Vertices[0].SetSource(null, 0, 0);
            effect.End();
        }
        #endregion
    }
}
