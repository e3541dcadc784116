/*
 * Sets up an orthographic camera with an identity view whose bounds are given in pixels, so one
 * world unit maps to one pixel. Bottom is 0 and top is the height, so y increases upward.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ExEngine.Graphics
{
    public class ExPixelCamera : ExOrthographicCamera
    {
        public ExPixelCamera(string name, int viewportWidth, int viewportHeight)
            : base(name)
        {
            this.view = Matrix.Identity;
            this.left = 0;
            this.right = viewportWidth;
            this.bottom = 0;
            this.top = viewportHeight;
            this.near = -1.0f;
            this.far = 1.0f;
            // Marks the projection as out of date, so it is rebuilt from these bounds.
            this.isProjCurrent = false;
        }

        public override void UpdateViewport(ref Viewport viewport)
        {
            // The bounds follow the viewport's offset as well as its size; for example, X = 100
            // and Width = 640 give left 100 and right 740.
            this.left = viewport.X;
            this.right = viewport.X + viewport.Width;
            this.bottom = viewport.Y;
            this.top = viewport.Y + viewport.Height;
            this.isProjCurrent = false;
        }
    }
}
