/*
 * Camera with an off-center orthographic projection built from six bounds and a look-at view taken
 * from its world transform. Every bound setter clears isProjCurrent, so GetProjection rebuilds the
 * matrix on the next call and otherwise returns the cached one; the view is rebuilt on every
 * GetView call. UpdateViewport is empty, so the projection keeps its bounds at any window size.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ExEngine.Graphics
{
    public class ExOrthographicCamera : ExCamera
    {
        #region Fields
        protected float left;
        protected float right;
        protected float bottom;
        protected float top;
        protected float near;
        protected float far;
        /// <summary>
        /// False whenever a bound has changed since the projection was last built; it starts false
        /// so the first GetProjection always builds.
        /// </summary>
        protected bool isProjCurrent;
        #endregion Fields

        #region Properties
        public float Left
        {
            get { return left; }
            set { left = value; isProjCurrent = false; }
        }

        public float Right
        {
            get { return right; }
            set { right = value; isProjCurrent = false; }
        }

        public float Bottom
        {
            get { return bottom; }
            set { bottom = value; isProjCurrent = false; }
        }

        public float Top
        {
            get { return top; }
            set { top = value; isProjCurrent = false; }
        }

        public float Near
        {
            get { return near; }
            set { near = value; isProjCurrent = false; }
        }

        public float Far
        {
            get { return far; }
            set { far = value; isProjCurrent = false; }
        }
        #endregion Properties

        #region Constructor
        public ExOrthographicCamera(string cameraName, float left, float right, float bottom, float top, float near, float far)
            : base(cameraName)
        {
            // The view stays identity until GetView is first called.
            view = Matrix.Identity;
            this.left = left;
            this.right = right;
            this.bottom = bottom;
            this.top = top;
            this.near = near;
            this.far = far;
            isProjCurrent = false;
        }

        /// <summary>
        /// Leaves every bound at zero and isProjCurrent false, so the first GetProjection builds
        /// from whatever bounds the subclass has set by then.
        /// </summary>
        protected ExOrthographicCamera(string cameraName) : base(cameraName) { }
        #endregion Constructor

        #region Public methods
        /// <summary>
        /// Copies the bounds, name, parent, scene and local translate, rotate and scale; the copy
        /// starts with no cached projection and builds its own on first use.
        /// </summary>
        public override ExCamera Clone()
        {
            ExOrthographicCamera camera = new ExOrthographicCamera(name, left, right, bottom, top, near, far);
            camera.Parent = Parent;
            camera.Scene = Scene;
            camera.SetLocalTranslate(GetLocalTranslate());
            camera.SetLocalRotate(GetLocalRotate());
            camera.SetLocalScale(GetLocalScale());
            return camera;
        }

        /// <summary>
        /// Update the view.
        /// 
        /// This function is called before the object it bound to
        /// is handled by renderer.
        /// </summary>
        public override Matrix GetView()
        {
            // The world transform is refreshed first so the view follows any parent or local
            // change. With an identity world the eye sits at the origin looking toward -Z with +Y
            // up.
            UpdateWorldTransformation();
            view = Matrix.CreateLookAt(world.Translation, world.Translation + world.Forward, world.Up);
            return view;
        }

        /// <summary>
        /// Update the projection.
        /// 
        /// This function is calle before the object it bound to
        /// is handled by renderer.
        /// </summary>
        public override Matrix GetProjection()
        {
            if (!isProjCurrent)
            {
                // With the -1 to 1 bounds that ExGame uses, this maps a 2×2×2 cube centered on the
                // origin to the full clip volume.
                Matrix.CreateOrthographicOffCenter(left, right, bottom, top, near, far, out projection);
                isProjCurrent = true;
            }
            return projection;
        }

        /// <summary>
        /// Empty on purpose to keep the bounds unchanged: a resize neither rebuilds nor scales the
        /// projection.
        /// </summary>
        public override void UpdateViewport(ref Viewport viewport)
        {
        }
        #endregion Public methods
    }
}
