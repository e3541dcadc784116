/*
 * Evaluates a piecewise cubic Hermite curve through an ordered list of control vertices, each a
 * point with a tangent. The parameter t is spread across the whole list to pick the segment
 * between two neighbouring vertices. GetPoint interpolates position with Vector3.Hermite, and
 * GetTangent evaluates the derivative of the same basis. Both read the list afresh on every call.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace ExEngine.Graphics
{
    public class ExHermiteCurve : ExPiecewiseCurve
    {
        public ExHermiteCurve()
        {
        }

        public ExHermiteCurve(List<ExControlVertex> controlVertices)
            : base(controlVertices)
        {
        }

        public virtual void SetControlVertices(List<ExControlVertex> controlVertices)
        {
            // The list is kept by reference, so later edits by the caller change the curve.
            this.controlVertices = controlVertices;
        }

        public virtual void AppendControlTangent(Vector3 point, Vector3 tangent)
        {
            controlVertices.Add(new ExControlVertex(point, tangent));
        }

        public virtual void InsertControlTangent(int index, Vector3 point, Vector3 tangent)
        {
            controlVertices.Insert(index, new ExControlVertex(point, tangent));
        }

        public override Vector3 GetPoint(float t)
        {
            if (controlVertices.Count == 0)
            {
                throw new Exception("There is no control points in this curve.");
            }

            if (controlVertices.Count == 1)
            {
                return controlVertices[0].ControlPoint;
            }

            // For t in 0..1 with 5 vertices, t = 0.6 gives position 2.4, which is the segment from
            // vertex 2 to vertex 3 at amount 0.4; t = 1 lands on vertex 4.
            float position = t * (controlVertices.Count - 1);
            int lower = (int)position;
            int upper = (int)Math.Ceiling((double)position);

            // When t falls exactly on a vertex there is no segment to blend, so that vertex's
            // stored value is returned.
            if (lower == upper)
            {
                return controlVertices[lower].ControlPoint;
            }

            float amount = position - lower;
            return Vector3.Hermite(controlVertices[lower].ControlPoint, controlVertices[lower].TangentVector,
                controlVertices[upper].ControlPoint, controlVertices[upper].TangentVector, amount);
        }

        public override Vector3 GetTangent(float t)
        {
            if (controlVertices.Count == 0)
            {
                throw new Exception("There is no tangent points in this curve.");
            }

            if (controlVertices.Count == 1)
            {
                return controlVertices[0].TangentVector;
            }

            float position = t * (controlVertices.Count - 1);
            int lower = (int)position;
            int upper = (int)Math.Ceiling((double)position);

            if (lower == upper)
            {
                return controlVertices[lower].TangentVector;
            }

            t = position - lower;

            // These are the derivatives of the four Hermite basis polynomials, for example
            // d/dt(2t³ - 3t² + 1) = 6t(t - 1), so the result is per unit of segment parameter, not
            // per unit of t.
            float h00 = 6f * t * (t - 1f);
            float h01 = -h00;
            float h10 = 3f * t * t - 4f * t + 1f;
            float h11 = t * (3f * t - 2f);

            return h00 * controlVertices[lower].ControlPoint + h01 * controlVertices[upper].ControlPoint
                + h10 * controlVertices[lower].TangentVector + h11 * controlVertices[upper].TangentVector;
        }
    }
}
