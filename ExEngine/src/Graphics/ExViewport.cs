/*
 * Holds a camera, a render target and an XNA Viewport rectangle. The X, Y, Width and Height
 * properties read and write that stored rectangle, and UpdateViewport replaces all of it.
 */
#region Using Directives
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace ExEngine.Graphics
{
    public class ExViewport
    {
        private ExCamera camera;

        private ExRenderTarget renderTarget;

        // viewport info
        private Viewport viewport;

        public int X
        {
            get { return viewport.X; }
            // This writes the field directly, which only works because the Viewport struct is held
            // in a field rather than returned by a property.
            set { viewport.X = value; }
        }

        public int Y
        {
            get { return viewport.Y; }
            set { viewport.Y = value; }
        }

        public int Width
        {
            get { return viewport.Width; }
            set { viewport.Width = value; }
        }

        public int Height
        {
            get { return viewport.Height; }
            set { viewport.Height = value; }
        }

        public ExCamera Camera
        {
            get { return camera; }
            set { camera = value; }
        }

        public ExRenderTarget RenderTarget
        {
            get { return renderTarget; }
            set { renderTarget = value; }
        }

        /// <summary>
        /// ctor.
        /// </summary>
        public ExViewport(ExCamera camera, ExRenderTarget renderTarget, int left, int top, int width, int height)
        {
            // set camera
            this.camera = camera;

            // set render target also
            this.renderTarget = renderTarget;

            // set rectangle
            viewport.X = left;
            // Only the rectangle is set, so MinDepth and MaxDepth keep the struct's default of
            // zero until UpdateViewport supplies them.
            viewport.Y = top;
            viewport.Width = width;
            viewport.Height = height;
        }

        /// <summary>
        /// The struct is copied on assignment, so later edits to the caller's variable do not reach
        /// this viewport.
        /// </summary>
        public void UpdateViewport(ref Viewport viewport)
        {
            // set new viewport
            this.viewport = viewport;
        }
    }
}
