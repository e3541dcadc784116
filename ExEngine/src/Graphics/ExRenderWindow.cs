/*
 * Treats the back buffer as a render target. SetRenderTarget binds slot 0 to null so that drawing
 * goes to the back buffer, and UpdateRenderTarget copies the viewport size into width and height.
 * Texture copies the back buffer into a ResolveTexture2D, guarded by the base class's Resolved
 * flag, so callers can sample what was drawn.
 */
using ExEngine;
using Microsoft.Xna.Framework.Graphics;

namespace ExEngine.Graphics
{
    /// <summary>
    /// The window's back buffer as a render target. Its size follows the viewport, and Texture
    /// resolves the back buffer once per drawing of the target.
    /// </summary>
    public class ExRenderWindow : ExRenderTarget
    {
        #region Field Region
        private int width;
        private int height;
        private RenderTarget2D renderTarget;
        private ResolveTexture2D resolveTexture;
        #endregion

        #region Property Region
        public override int Width
        {
            get { return width; }
        }

        public override int Height
        {
            get { return height; }
        }

        /// <summary>
        /// Null: the back buffer has no RenderTarget2D.
        /// </summary>
        public override RenderTarget2D RenderTarget
        {
            get { return renderTarget; }
            set { renderTarget = value; }
        }

        public override Texture2D Texture
        {
            get
            {
                if (!Resolved)
                {
                    GraphicsDevice device = ExGraphics.Instance.GraphicsDevice;
                    // The resolve texture is reused while its size matches; after a size change
                    // recorded by UpdateRenderTarget, the next read allocates a new one at the new
                    // size with the back buffer's format.
                    if (resolveTexture == null || resolveTexture.Width != width || resolveTexture.Height != height)
                    {
                        resolveTexture = new ResolveTexture2D(device, width, height, 1, device.PresentationParameters.BackBufferFormat);
                    }
                    device.ResolveBackBuffer(resolveTexture);
                    // Later reads return the texture already copied, without resolving again,
                    // until Resolved is cleared.
                    Resolved = true;
                }
                return resolveTexture;
            }
        }
        #endregion

        #region Constructor Region
        public ExRenderWindow(string name, int width, int height, int priority)
            : base(name, priority)
        {
            this.width = width;
            this.height = height;
        }
        #endregion

        #region Method Region
        public override void SetRenderTarget()
        {
            ExGraphics.Instance.SetRenderTarget(0, null);
        }

        public override void UpdateRenderTarget(ref Viewport viewport)
        {
            // Only the stored size changes here; the texture is resized on the next Texture read.
            width = viewport.Width;
            height = viewport.Height;
        }
        #endregion
    }
}
