using System;

using Microsoft.Xna.Framework;

namespace ExEngine.SceneGraph
{
    /// <summary>
    /// Transformation information.
    /// </summary>
    public struct ExTransformation
    {
        #region ***   Fields and Properties   ***

        /// <summary>
        /// This is a struct, so copies carry their own fields and cached matrix;
        /// default(ExTransformation) has zero scale and a zero quaternion, and Reset gives the
        /// identity.
        /// </summary>
        private Vector3 translate;
        public Vector3 Translate { get { return translate; } }

        private Vector3 scale;
        public Vector3 Scale { get { return scale; } }

        private Quaternion rotate;
        public Quaternion Rotate { get { return rotate; } }

        //cached matrix to achieve fast traverse
        private Matrix matrix;
        /// <summary>
        /// False whenever scale, rotate or translate changed after the matrix was last built; every
        /// setter clears it.
        /// </summary>
        private bool isCurrent;
        public bool IsCurrent { get { return isCurrent; } }

        #endregion

        /// <summary>
        /// Forces the next GetMatrix to rebuild from the fields.
        /// </summary>
        internal void RequestUpdate()
        {
            isCurrent = false;
        }

        /// <summary>
        /// reset to Identity
        /// </summary>
        public void Reset()
        {
            scale = Vector3.One;
            translate = Vector3.Zero;
            rotate = Quaternion.Identity;

            // The identity matrix matches the reset fields, so no rebuild is needed.
            isCurrent = true;
            matrix = Matrix.Identity;
        }

        public Matrix GetMatrix()
        {
            if (!isCurrent)
            {
                // XNA row vectors apply scale, then rotation, then translation; with scale 2 and
                // translate (1,0,0), the point (1,0,0) maps to (3,0,0).
                matrix = Matrix.CreateScale(scale) * Matrix.CreateFromQuaternion(rotate) * Matrix.CreateTranslation(translate);
                isCurrent = true;
            }

            return matrix;
        }

        /// <summary>
        /// Replaces the cached matrix without changing scale, rotate or translate; the next setter
        /// clears isCurrent, and GetMatrix then rebuilds from those fields, discarding this matrix.
        /// </summary>
        internal void ForceSetMatrix(ref Matrix mat)
        {
            matrix = mat;
            isCurrent = true;
        }

        /// <summary>
        /// Get the direction, equal to (0,0,-1) * rotateMatrix
        /// </summary>
        public Vector3 GetDirection()
        {
            // In XNA, Forward is the -Z axis of the rotation.
            return Matrix.CreateFromQuaternion(rotate).Forward;
        }

        /// <summary>
        /// Set the rotation,which represents the directions object's -Z axis was toward.
        /// </summary>
        /// <param name="direction"></param>
        public void SetDirection(Vector3 direction)
        {
            // A zero vector has no direction and leaves the rotation unchanged.
            if (ExEngine.Helper.ExMathHelper.IsZero(ref direction))
                return;

            direction.Normalize();

            //calculate the new rotate according to the original rotate
            var oriDir = Matrix.CreateFromQuaternion(rotate).Forward;
            // The rotation is adjusted from the current forward direction rather than rebuilt from
            // the target alone.
            var deltRot = ExEngine.Helper.ExMathHelper.GetRotation(oriDir, direction);
            Quaternion.Concatenate(ref rotate, ref deltRot, out rotate);

            isCurrent = false;
        }

        /// <summary>
        /// set the scale factor for x/y/z axis
        /// </summary>
        /// <param name="scale"></param>
        public void SetScale(Vector3 scale)
        {
            this.scale = scale;
            isCurrent = false;
        }

        /// <summary>
        /// set x axis scale factor
        /// </summary>
        /// <param name="scaleX"></param>
        public void SetScaleX(float scaleX)
        {
            scale.X = scaleX;
            isCurrent = false;
        }

        /// <summary>
        /// set y axis scale factor
        /// </summary>
        /// <param name="scaleY"></param>
        public void SetScaleY(float scaleY)
        {
            scale.Y = scaleY;
            isCurrent = false;
        }

        /// <summary>
        /// set z axis scale factor
        /// </summary>
        /// <param name="scaleZ"></param>
        public void SetScaleZ(float scaleZ)
        {
            scale.Z = scaleZ;
            isCurrent = false;
        }

        /// <summary>
        /// set each axis scale factor equally
        /// </summary>
        /// <param name="scale"></param>
        public void SetScale(float scale)
        {
            this.scale.X = scale;
            this.scale.Y = scale;
            this.scale.Z = scale;
            isCurrent = false;
        }

        /// <summary>
        /// set the translation factor
        /// </summary>
        /// <param name="translate"></param>
        public void SetTranslate(Vector3 translate)
        {
            this.translate = translate;
            isCurrent = false;
        }

        /// <summary>
        /// set the translation factor on x axis
        /// </summary>
        /// <param name="translateX"></param>
        public void SetTranslateX(float translateX)
        {
            translate.X = translateX;
            isCurrent = false;
        }

        /// <summary>
        /// set the translation factor on y axis
        /// </summary>
        /// <param name="translateY"></param>
        public void SetTranslateY(float translateY)
        {
            translate.Y = translateY;
            isCurrent = false;
        }

        /// <summary>
        /// set the translation factor on z axis
        /// </summary>
        /// <param name="translateZ"></param>
        public void SetTranslateZ(float translateZ)
        {
            translate.Z = translateZ;
            isCurrent = false;
        }

        /// <summary>
        /// add translation to the original
        /// </summary>
        /// <param name="translate"></param>
        public void AddTranslate(Vector3 translate)
        {
            this.translate += translate;
            isCurrent = false;
        }

        /// <summary>
        /// add translation to the original on x axis
        /// </summary>
        /// <param name="translateX"></param>
        public void AddTranslateX(float translateX)
        {
            translate.X += translateX;
            isCurrent = false;
        }

        /// <summary>
        /// add translation to the original on y axis
        /// </summary>
        /// <param name="translateY"></param>
        public void AddTranslateY(float translateY)
        {
            translate.Y += translateY;
            isCurrent = false;
        }

        /// <summary>
        ///  add translation to the original on z axis
        /// </summary>
        /// <param name="translateZ"></param>
        public void AddTranslateZ(float translateZ)
        {
            translate.Z += translateZ;
            isCurrent = false;
        }

        /// <summary>
        /// set the rotate factor
        /// </summary>
        /// <param name="rotate"></param>
        public void SetRotate(Quaternion rotate)
        {
            this.rotate = rotate;
            isCurrent = false;
        }

        /// <summary>
        /// set the rotate factor by rotating on 3 axis sequntionally
        /// </summary>
        /// <param name="eulerAngleInDegree">
        /// x, rotation on x axis
        /// y, rotation on y axis
        /// z, rotation on z axis
        /// </param>
        public void SetRotate(Vector3 eulerAngleInDegree)
        {
            // Euler Y, X and Z map to yaw, pitch and roll; this replaces the rotation, unlike the
            // AddRotate methods.
            rotate = Quaternion.CreateFromYawPitchRoll(
                MathHelper.ToRadians(eulerAngleInDegree.Y),
                MathHelper.ToRadians(eulerAngleInDegree.X),
                MathHelper.ToRadians(eulerAngleInDegree.Z));

            isCurrent = false;
        }

        /// <summary>
        /// add the rotate factor on x axis
        /// </summary>
        /// <param name="rotateXInDegree"></param>
        public void AddRotateX(float rotateXInDegree)
        {
            // The new rotation is concatenated onto the existing one instead of replacing it.
            rotate = Quaternion.Concatenate(rotate, // last rotation
                                            Quaternion.CreateFromYawPitchRoll(0,MathHelper.ToRadians(rotateXInDegree),0));

            isCurrent = false;
        }

        /// <summary>
        /// add the rotate factor on y axis
        /// </summary>
        /// <param name="rotateYInDegree"></param>
        public void AddRotateY(float rotateYInDegree)
        {
            rotate = Quaternion.Concatenate(rotate,  // last rotation
                                            Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(rotateYInDegree),0,0));

            isCurrent = false;
        }

        /// <summary>
        /// add the rotate factor on z axis
        /// </summary>
        /// <param name="rotateZInDegree"></param>
        public void AddRotateZ(float rotateZInDegree)
        {
            rotate = Quaternion.Concatenate(rotate,  // last rotation
                                            Quaternion.CreateFromYawPitchRoll(0,0,MathHelper.ToRadians(rotateZInDegree)));

            isCurrent = false;
        }

        /// <summary>
        /// add the rotate factor
        /// </summary>
        /// <param name="rotate"></param>
        public void AddRotate(Quaternion rotate)
        {
            // The given quaternion is concatenated onto the current rotation.
            this.rotate = Quaternion.Concatenate(this.rotate, rotate);

            isCurrent = false;
        }

        /// <summary>
        /// transform by a matrix, it would both modify the scale,rotate and translate factors
        /// </summary>
        /// <param name="mat"></param>
        public void Transform(Matrix mat)
        {
            (GetMatrix() * mat).Decompose(out scale, out rotate, out translate);
            // mat is applied after this transform, and Decompose overwrote the fields, so the
            // cached matrix must be rebuilt.
            isCurrent = false;
        }
    }
}
