using System;
using System.Runtime.CompilerServices;

using Microsoft.Xna.Framework;

namespace ExEngine.Graphics
{
    /// <summary>
    /// Cardinal Spline
    /// </summary>
    public class ExCardinalSpline : ExPiecewiseCurve
    {
        /// <summary>
        /// Tangents are computed only when a point is appended or inserted, using the value held at
        /// that moment; changing it later leaves stored tangents as they are.
        /// </summary>
        protected float splineConstant;
        public float SplineConstant { get { return splineConstant; } set { splineConstant = value; } }

        public ExCardinalSpline(float splineConstant)
        {
            this.splineConstant = splineConstant;
        }

        public ExCardinalSpline(float splineConstant, System.Collections.Generic.List<Vector3> controlPoints)
        {
            this.splineConstant = splineConstant;

            for (int i = 0; i < controlPoints.Count; ++i)
                AppendControlPt(controlPoints[i]);
        }

        /// <summary>
        /// Interpolate the tangent vector at spacified index.
        /// </summary>
        /// <param name="index"></param>
        private void UpdateTangentVector(int index)
        {
            // Tangent = splineConstant * ( P[i + 1] - P[i - 1] )

            int iMinus = ExEngine.Helper.ExMathHelper.Clamp(index - 1, 0, controlVertices.Count - 1);
            // Indices are clamped so end points use a one-sided difference, e.g. index 0 gets c *
            // (P1 - P0); with a single point both neighbours are the point itself and the tangent
            // is zero.
            int iPlus = ExEngine.Helper.ExMathHelper.Clamp(index + 1, 0, controlVertices.Count - 1);

            // The vertex is rebuilt from the stored point and written back into the list,
            // replacing the old entry whole.
            var tempControlVertex = new ExControlVertex();
            tempControlVertex.ControlPoint = controlVertices[index].ControlPoint;
            tempControlVertex.TangentVector = splineConstant * (controlVertices[iPlus].ControlPoint - controlVertices[iMinus].ControlPoint);
            controlVertices[index] = tempControlVertex;
        }

        /// <summary>
        /// Add a control point to the end of points list.
        /// </summary>
        /// <param name="point"></param>
        public void AppendControlPt(Vector3 point)
        {
            var tempControlVertex = new ExControlVertex();
            tempControlVertex.ControlPoint = point;

            controlVertices.Add(tempControlVertex);

            // A lone point has no neighbour, so only its own (zero) tangent is set.
            if (controlVertices.Count == 1)
            {
                UpdateTangentVector(controlVertices.Count - 1);
                return;
            }

            // The previous last point gains a new right neighbour, so its tangent must be
            // recomputed along with the new one.
            UpdateTangentVector(controlVertices.Count - 2);
            UpdateTangentVector(controlVertices.Count - 1);
        }

        /// <summary>
        /// Insert a new control point at spacified index.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="point"></param>
        public virtual void InsertControlPt(int index, Vector3 point)
        {
            var tempControlVertex = new ExControlVertex();
            tempControlVertex.ControlPoint = point;

            controlVertices.Insert(index, tempControlVertex);

            // Inserting changes the neighbours of the points on both sides, so up to three
            // tangents are refreshed; the bounds checks skip sides that do not exist.
            if (index > 0)
                UpdateTangentVector(index - 1);

            UpdateTangentVector(index);

            if (index < (controlVertices.Count - 1))
                UpdateTangentVector(index + 1);
        }

        /// <summary>
        /// Get the corresponding point on the curve at parameter t.
        /// </summary>
        public override Vector3 GetPoint(float t)
        {
            // An empty curve has no defined point and throws.
            if (controlVertices.Count == 0)
                throw new Exception("There is no control points in this curve.");

            if (controlVertices.Count == 1)
                return controlVertices[0].ControlPoint;

            //Divide the curve into equal parts, hermite interpolate on each part.
            var scaling = t * (controlVertices.Count - 1);     //calculate the scaled parameter
            // t is expected in [0, 1] and is spread evenly over Count - 1 segments, e.g. 5 points
            // and t = 0.6 give scaling 2.4, i = 2, j = 3, q = 0.4; t = 1 lands exactly on the last
            // point.
            var i = (int)scaling;                               //floor
            var j = (int)Math.Ceiling(scaling);                 //ceiling

            if (i == j) //if t falls exactly on a control point, return it directly.
            {
                return controlVertices[i].ControlPoint;
            }
            else
            {
                float q = scaling - i;
                return Vector3.Hermite(controlVertices[i].ControlPoint, controlVertices[i].TangentVector, controlVertices[j].ControlPoint, controlVertices[j].TangentVector, q);
            }
        }

        /// <summary>
        /// Get the tangent direction on the curve at parameter t.
        /// </summary>
        public override Vector3 GetTangent(float t)
        {
            if (controlVertices.Count == 0)
                throw new Exception("There is no tangent points in this curve.");

            if (controlVertices.Count == 1)
                return controlVertices[0].TangentVector;

            var scaling = t * (controlVertices.Count - 1);
            var i = (int)scaling;
            var j = (int)Math.Ceiling(scaling);

            //if t falls exactly on a control point
            if (i == j)
                return controlVertices[i].TangentVector;

            t = scaling - i;

            // These are the derivatives of the Hermite basis for the point and tangent terms, so
            // the result is the derivative with respect to the local segment parameter, not t; at
            // q = 0.5 the weights are -1.5, 1.5, -0.25, -0.25.
            float h10 = 6 * t * (t - 1);
            float h01 = -h10;
            float h00 = 3 * t * t - 4 * t + 1;
            float h11 = t * (3 * t - 2);

            return h10 * controlVertices[i].ControlPoint + h01 * controlVertices[j].ControlPoint + h00 * controlVertices[i].TangentVector + h11 * controlVertices[j].TangentVector;
        }
    }
}
