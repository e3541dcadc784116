using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using ExEngine.SceneGraph;
using ExEngine.Graphics;

namespace ExEngine
{
    /// <summary>
    /// The <c>ExDefaultSgRenderer</c> is the default Scene Graph Functor
    /// that employ a functor pattern to iterate through a list of
    /// precomputed renderables and render them. This functor employs
    /// no state, nor will it sort the renderables before rendering.
    /// <para />
    /// This functor assumes that most renderables are using the
    /// programmable pipeline and applies transforms to obtain the final
    /// vertex resulting position
    /// </summary>
    public class ExDefaultSgRenderer : ExSceneGraphFunctor
    {
        /// <summary>
        /// The list of renderables to be drawn
        /// </summary>
        protected ExIRenderableList renderList;

        /// <summary>
        /// The camera that will be used to draw the renderables
        /// </summary>
        protected ExCamera camera;

        /// <summary>
        /// The renderable list
        /// </summary>
        public ExIRenderableList RenderList
        {
            get { return renderList; }
            set { renderList = value; }
        }

        /// <summary>
        /// Constructs a new <c>ExDefaultSgRenderer</c> object that
        /// has the specified list of renderables.
        /// </summary>
        public ExDefaultSgRenderer(ExIRenderableList renderList)
        {
            this.renderList = renderList;
        }

        /// <summary>
        /// Evaluates the Scene Graph by iterating through its list
        /// to apply functor-specific operations
        /// </summary>
        /// <param name="gameTime"></param>
        /// <param name="camera"></param>
        public override void Evaluate(GameTime gameTime, ExNode camera)
        {
            // Evaluate is the only place the camera field is set, so every Apply overload relies
            // on it having run first; a node that is not an ExCamera leaves the field null and the
            // first Apply that reads the view throws.
            this.camera = camera as ExCamera;
            ExRenderNode node = null;

            // Only list zero is drawn, in the order the list already holds; nothing here sorts or
            // filters, so draw order and blending order are whatever the list producer decided.
            List<ExRenderNode> renderList = this.renderList.GetRenderList(0);

            for (int i = 0; i < renderList.Count; i++)
            {
                node = renderList[i];

                // Render state is set per node before Apply, so each node draws with its own state
                // and a state left by the previous node never carries over.
                Graphics.ExGraphics.Instance.SetRenderState(node);
                // Double dispatch: the node calls back the Apply overload that matches its own
                // type, which is what selects the effect setup below.
                node.Apply(gameTime, this);
            }
        }

        /// <summary>
        /// Applies the specific operations to the specified ExModelNode
        /// object to render the model. This is currently being used to set up the
        /// graphics device for drawing a 3D model.
        /// </summary>
        public override void Apply(GameTime gameTime, ExModelNode node)
        {
            Effect effect = node.Effect;

            // The effect must expose World, View and Projection parameters; a missing name gives a
            // null parameter and the SetValue call throws.
            effect.Parameters["World"].SetValue(node.GetWorldTransform());
            effect.Parameters["View"].SetValue(camera.GetView());
            effect.Parameters["Projection"].SetValue(camera.GetProjection());

            // Start the effect
            effect.Begin(SaveStateMode.None);

            // Every pass of the current technique draws the whole model once, so a two-pass
            // technique costs two full draws.
            int passes = effect.CurrentTechnique.Passes.Count;

            for (int i = 0; i < passes; i++) 
            {
                EffectPass pass = effect.CurrentTechnique.Passes[i];

                // Begin the effect
                pass.Begin();

                // Render model mesh
                node.Draw(gameTime);

                // Finish the effect
                pass.End();
            }

            // End and clean up the effect
            effect.End();
        }

        /// <summary>
        /// Applies the specific operations to the specified ExUserPrimitiveNode
        /// object to render the primitives. This is currently being used to set up the
        /// graphics device for drawing user-defined primitives.
        /// </summary>
        public override void Apply<T>(GameTime gameTime, ExUserPrimitiveNode<T> node)
        {
            Effect effect = node.Effect;

            effect.Parameters["World"].SetValue(node.GetWorldTransform());
            effect.Parameters["View"].SetValue(camera.GetView());
            effect.Parameters["Projection"].SetValue(camera.GetProjection());

            // Start the effect
            effect.Begin(SaveStateMode.None);

            int passes = effect.CurrentTechnique.Passes.Count;

            for (int i = 0; i < passes; i++)
            {
                EffectPass pass = effect.CurrentTechnique.Passes[i];

                // Begin the effect
                pass.Begin();

                // Render model mesh
                node.Draw(gameTime);

                // Finish the effect
                pass.End();
            }

            // End and clean up the effect
            effect.End();
        }

        /// <summary>
        /// Applies the specific operations to the specified ExDynamicModelNode
        /// object to render the model. This is currently being used to set up the
        /// graphics device for drawing a 3D model.
        /// </summary>
        public override void Apply(GameTime gameTime, ExDynamicModelNode node)
        {
            Effect effect = node.Effect;

            // Same setup as a static model; the difference lies after the pass loop.
            effect.Parameters["World"].SetValue(node.GetWorldTransform());
            effect.Parameters["View"].SetValue(camera.GetView());
            effect.Parameters["Projection"].SetValue(camera.GetProjection());

            // Start the effect
            effect.Begin(SaveStateMode.None);

            int passes = effect.CurrentTechnique.Passes.Count;

            for (int i = 0; i < passes; i++)
            {
                EffectPass pass = effect.CurrentTechnique.Passes[i];

                // Begin the effect
                pass.Begin();

                // Render model mesh
                node.Draw(gameTime);

                // Finish the effect
                pass.End();
            }
            // The vertex stream is unbound after the passes so the dynamic vertex buffer is no
            // longer held by the device when the node next writes to it.
            ExGraphics.Instance.GraphicsDevice.Vertices[0].SetSource(null, 0, 0);

            // End and clean up the effect
            effect.End();
        }

        /// <summary>
        /// Applies the specific operations to the specified ExActorNode
        /// object to render the skinned deform animation. This is currently being used to set up the
        /// graphics device for drawing a animated model. And it takes the transformed frames from animation
        /// tree to render the skinned model with BoneIndices, BoneWeights.
        /// </summary>
        public override void Apply(GameTime gameTime, ExActorNode node)
        {
            Effect effect = node.Effect;

            effect.Parameters["World"].SetValue(node.GetWorldTransform());
            effect.Parameters["View"].SetValue(camera.GetView());
            effect.Parameters["Projection"].SetValue(camera.GetProjection());
            // Bone palette for skinning; its length must fit the Bones array declared in the
            // effect or SetValue fails.
            effect.Parameters["Bones"].SetValue(node.SkinnedBoneTransforms);

            // Start the effect
            effect.Begin(SaveStateMode.None);

            int passes = effect.CurrentTechnique.Passes.Count;

            for (int i = 0; i < passes; i++)
            {
                EffectPass pass = effect.CurrentTechnique.Passes[i];

                // Begin the effect
                pass.Begin();

                // Render model mesh
                node.Draw(gameTime);

                // Finish the effect
                pass.End();
            }

            // End and clean up the effect
            effect.End();
        }

        /// <summary>
        /// Applies the specific operations to the specified ExTextNode
        /// object to render the sprite.
        /// </summary>
        public override void Apply(GameTime gameTime, ExTextNode node)
        {
            Effect effect = node.Effect;

            // Text nodes take the combined matrix on the node rather than as effect parameters, so
            // the node's own Draw is expected to push it to the effect. Order is world, then view,
            // then projection, as XNA uses row vectors.
            node.WorldViewProjection = node.GetWorldTransform() * camera.GetView() * camera.GetProjection();

            // Start the effect
            effect.Begin(SaveStateMode.None);

            int passes = effect.CurrentTechnique.Passes.Count;

            for (int i = 0; i < passes; i++)
            {
                EffectPass pass = effect.CurrentTechnique.Passes[i];

                // Begin the effect
                pass.Begin();

                // Render model mesh
                node.Draw(gameTime);

                // Finish the effect
                pass.End();
            }

            // End and clean up the effect
            effect.End();
        }

        /// <summary>
        /// Applies the specific operations to the specified ExTextureCardNode
        /// object to render the sprite.
        /// </summary>
        public override void Apply(GameTime gameTime, ExTextureCardNode node)
        {
            Effect effect = node.Effect;

            // Same combined world, view, projection product as text nodes, handed to the node
            // rather than the effect.
            node.WorldViewProjection = node.GetWorldTransform() * camera.GetView() * camera.GetProjection();

            // Start the effect
            effect.Begin(SaveStateMode.None);

            int passes = effect.CurrentTechnique.Passes.Count;

            for (int i = 0; i < passes; i++)
            {
                EffectPass pass = effect.CurrentTechnique.Passes[i];

                // Begin the effect
                pass.Begin();

                // Render model mesh
                node.Draw(gameTime);

                // Finish the effect
                pass.End();
            }

            // End and clean up the effect
            effect.End();
        }

        /// <summary>
        /// Primitive nodes are given one premultiplied WorldViewProjection parameter instead of
        /// three separate matrices.
        /// </summary>
        public override void Apply(GameTime gameTime, ExPrimitiveNode node)
        {
            Effect effect = node.Effect;

            effect.Parameters["WorldViewProjection"].SetValue(node.GetWorldTransform() * camera.GetView() * camera.GetProjection());

            // Start the effect
            effect.Begin(SaveStateMode.None);

            int passes = effect.CurrentTechnique.Passes.Count;

            for (int i = 0; i < passes; i++)
            {
                EffectPass pass = effect.CurrentTechnique.Passes[i];

                // Begin the effect
                pass.Begin();

                // Render model mesh
                node.Draw(gameTime);

                // Finish the effect
                pass.End();
            }

            // End and clean up the effect
            effect.End();
        }

        /// <summary>
        /// Particles are simulated in the shader from CurrentTime, so no world matrix is set;
        /// positions are already in world space unless attached to the emitter.
        /// </summary>
        public override void Apply(GameTime gameTime, ExPointSpritePS node)
        {
            Effect effect = node.Effect;

            if (node.AttachToEmitter)
            {
                // When attached, the emitter's world transform is folded into the view so
                // particles move with their parent; this needs a non-null Parent.
                effect.Parameters["View"].SetValue(node.Parent.GetWorldTransform() * camera.GetView());
            }
            else
            {
                effect.Parameters["View"].SetValue(camera.GetView());
            }

            effect.Parameters["Projection"].SetValue(camera.GetProjection());
            effect.Parameters["CurrentTime"].SetValue(node.CurrentTime);
            effect.Parameters["FadeControl"].SetValue(node.FadeControl);

            // Start the effect
            effect.Begin(SaveStateMode.None);

            int passes = effect.CurrentTechnique.Passes.Count;

            for (int i = 0; i < passes; i++)
            {
                EffectPass pass = effect.CurrentTechnique.Passes[i];

                // Begin the effect
                pass.Begin();

                // Render model mesh
                node.Draw(gameTime);

                // Finish the effect
                pass.End();
            }

            // Unbinds the particle vertex stream after drawing so the buffer can be refilled next
            // frame.
            ExGraphics.Instance.GraphicsDevice.Vertices[0].SetSource(null, 0, 0);

            // End and clean up the effect
            effect.End();
        }

        /// <summary>
        /// Same setup as point sprites, for mesh-based particles.
        /// </summary>
        public override void Apply(GameTime gameTime, ExMeshSpritePS node)
        {
            Effect effect = node.Effect;

            if (node.AttachToEmitter)
            {
                effect.Parameters["View"].SetValue(node.Parent.GetWorldTransform() * camera.GetView());
            }
            else
            {
                effect.Parameters["View"].SetValue(camera.GetView());
            }

            effect.Parameters["Projection"].SetValue(camera.GetProjection());
            effect.Parameters["CurrentTime"].SetValue(node.CurrentTime);
            effect.Parameters["FadeControl"].SetValue(node.FadeControl);

            // Start the effect
            effect.Begin(SaveStateMode.None);

            int passes = effect.CurrentTechnique.Passes.Count;

            for (int i = 0; i < passes; i++)
            {
                EffectPass pass = effect.CurrentTechnique.Passes[i];

                // Begin the effect
                pass.Begin();

                // Render model mesh
                node.Draw(gameTime);

                // Finish the effect
                pass.End();
            }

            // Unbinds the vertex stream after drawing, as for point sprites.
            ExGraphics.Instance.GraphicsDevice.Vertices[0].SetSource(null, 0, 0);

            // End and clean up the effect
            effect.End();
        }
    }
}
