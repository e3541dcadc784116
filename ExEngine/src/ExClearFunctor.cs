/*
 * Clears the render target through the shared ExGraphics instance whenever this functor is
 * evaluated on a scene-graph node, so it can wipe the screen before a frame is drawn. The four
 * fields hold the arguments for that clear call, and the properties let them change between
 * evaluations.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ExEngine.Graphics;
using ExEngine.SceneGraph;

namespace ExEngine
{
    public class ExClearFunctor :
        ExSceneGraphFunctor
    {
        private ClearOptions clearOption;
        private Color clearColor;
        private float clearDepth;
        private int clearStencil;

        /// <summary>
        /// Defaults clear only color and depth, to cornflower blue and depth 1.0; the stencil value
        /// 0 is stored but has no effect unless ClearOption is changed to include the stencil
        /// buffer.
        /// </summary>
        public ExClearFunctor()
        {
            this.clearOption =
                ClearOptions.Target | ClearOptions.DepthBuffer;
            this.clearColor = Color.CornflowerBlue;
            this.clearDepth = 1.0f;
            this.clearStencil = 0;
        }

        public ExClearFunctor(ClearOptions clearOption, Color clearColor,
                                 float clearDepth, int clearStencil)
        {
            this.clearOption = clearOption;
            this.clearColor = clearColor;
            this.clearDepth = clearDepth;
            this.clearStencil = clearStencil;
        }

        public ClearOptions ClearOption
        {
            get { return this.clearOption; }
            set { this.clearOption = value; }
        }

        public Color ClearColor
        {
            get { return this.clearColor; }
            set { this.clearColor = value; }
        }

        public float ClearDepth
        {
            get { return this.clearDepth; }
            set { this.clearDepth = value; }
        }

        public int ClearStencil
        {
            get { return this.clearStencil; }
            set { this.clearStencil = value; }
        }

        public override void Evaluate(GameTime gameTime, ExNode node)
        {
            // The game time and node are ignored, so the clear is the same whichever node triggers
            // it.
            ExGraphics.Instance.Clear(this.clearOption, this.clearColor,
                                   this.clearDepth, this.clearStencil);
        }
    }
}
