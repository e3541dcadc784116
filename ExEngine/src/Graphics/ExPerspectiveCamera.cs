/*
 * Builds the view and projection matrices for a scene node that acts as a camera. GetView rebuilds
 * the view from the world transform on every call. GetProjection rebuilds the projection only
 * while isProjCurrent is false. UpdateViewport passes the viewport's width-to-height ratio through
 * AspectRatio, which clears that flag. GetPlaneExtremes uses the same field of view and aspect
 * ratio to give a cross-section of the view volume.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ExEngine.Graphics
{
    /// <summary>
    /// Camera with a perspective projection; the field of view is in degrees. The projection is
    /// recomputed lazily after any of its values changes.
    /// </summary>
    public class ExPerspectiveCamera : ExCamera
    {
        #region Fields
        protected float fieldOfView;
        protected float aspectRatio;
        protected float nearPlane;
        protected float farPlane;
        /// <summary>
        /// GetProjection sets this after it rebuilds the matrix; the constructor and the
        /// AspectRatio setter clear it so that the next call rebuilds.
        /// </summary>
        protected bool isProjCurrent;
        #endregion Fields

        #region Properties
        public float FieldOfView
        {
            get { return fieldOfView; }
        }

        public float AspectRatio
        {
            get { return aspectRatio; }
            set { aspectRatio = value; isProjCurrent = false; }
        }

        public float NearPlane
        {
            get { return nearPlane; }
        }

        public float FarPlane
        {
            get { return farPlane; }
        }
        #endregion Properties

        #region Constructor
        public ExPerspectiveCamera(string cameraName, float fieldOfView, float aspectRatio, float nearPlane, float farPlane)
            : base(cameraName)
        {
            view = Matrix.Identity;
            this.fieldOfView = fieldOfView;
            this.aspectRatio = aspectRatio;
            this.nearPlane = nearPlane;
            this.farPlane = farPlane;
            isProjCurrent = false;
        }
        #endregion Constructor

        #region Public methods
        public override ExCamera Clone()
        {
            // The clone gets the same projection values, parent and scene, and copies of the local
            // translate, rotate and scale; its projection is built on its first GetProjection
            // call.
            ExPerspectiveCamera camera = new ExPerspectiveCamera(name, fieldOfView, aspectRatio, nearPlane, farPlane);
            camera.Parent = Parent;
            camera.Scene = Scene;
            camera.SetLocalTranslate(GetLocalTranslate());
            camera.SetLocalRotate(GetLocalRotate());
            camera.SetLocalScale(GetLocalScale());
            return camera;
        }

        public override Matrix GetView()
        {
            // The world transform is refreshed first so that the eye position and axes follow the
            // latest local transform; the camera looks along world.Forward from world.Translation,
            // with world.Up as up.
            UpdateWorldTransformation();
            view = Matrix.CreateLookAt(world.Translation, world.Translation + world.Forward, world.Up);
            return view;
        }

        public override Matrix GetProjection()
        {
            if (!isProjCurrent)
            {
                projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(fieldOfView), aspectRatio, nearPlane, farPlane);
                isProjCurrent = true;
            }
            return projection;
        }

        /// <summary>
        /// Corners of the view's cross-section at distance in front of the camera, in camera space
        /// and multiplied by scale: bottom-left, bottom-right, top-right, top-left.
        /// </summary>
        public void GetPlaneExtremes(float distance, out Vector3[] corners, float scale)
        {
            // For example, fieldOfView 90, distance 10 and scale 1 give tan(45°) = 1 and a
            // halfHeight of 10; at aspect ratio 1.5, halfWidth is 15. Z is -distance because
            // camera space looks down negative Z.
            float halfHeight = distance * (float)Math.Tan(MathHelper.ToRadians(fieldOfView) / 2) * scale;
            float halfWidth = halfHeight * aspectRatio;
            corners = new Vector3[4];
            corners[0] = new Vector3(-halfWidth, -halfHeight, -distance);
            corners[1] = new Vector3(halfWidth, -halfHeight, -distance);
            corners[2] = new Vector3(halfWidth, halfHeight, -distance);
            corners[3] = new Vector3(-halfWidth, halfHeight, -distance);
        }

        /// <summary>
        /// The aspect ratio follows the viewport.
        /// </summary>
        public override void UpdateViewport(ref Viewport viewport)
        {
            // This goes through the property, not the field, so the projection is marked stale;
            // for example, 1280 by 720 gives about 1.78.
            AspectRatio = (float)viewport.Width / (float)viewport.Height;
        }
        #endregion Public methods
    }
}
