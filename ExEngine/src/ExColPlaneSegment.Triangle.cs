/*
 * A collision triangle defined by three local-space vertices and a local normal. World-space
 * copies of the vertices and normal are computed lazily from the owning node's world transform and
 * cached until InvalidateCache clears them. A second cache holds the previous world positions,
 * which drive velocity and temporal interpolation. UpdatePreviousPosition snapshots the current
 * world vertices, MovePrevPos blends the previous ones toward the current ones, and
 * InvalidatePreviousPosition makes the next read reseed from the current positions. Intersection
 * calls double-dispatch by concrete solid type into ExCollision.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using ExEngine.SceneGraph;
using ExEngine.Helper;

namespace ExEngine
{
    public class ExColPlaneSegment : ExColSolid
    {
        #region Fields
        /// <summary>
        /// The setters for the normal and vertices leave the cached world values untouched, so
        /// InvalidateCache must be called afterwards for a change to show in the Transformed
        /// properties.
        /// </summary>
        Vector3 normal;
        Vector3 vertexList0;
        Vector3 vertexList1;
        Vector3 vertexList2;

        /// <summary>
        /// Null means the value has not yet been computed for the current world transform.
        /// </summary>
        Vector3? transformedVertexList0 = null;
        Vector3? transformedVertexList1 = null;
        Vector3? transformedVertexList2 = null;
        Vector3? transformedNormal = null;

        /// <summary>
        /// Previous-frame world positions. Null means the next read reseeds from the current
        /// transformed vertex.
        /// </summary>
        Vector3? prevVertexList0 = null;
        Vector3? prevVertexList1 = null;
        Vector3? prevVertexList2 = null;
        #endregion

        #region Properties
        public Vector3 Normal
        {
            get { return this.normal; }
            set { this.normal = value; }
        }

        public Vector3 VertexList0
        {
            get { return this.vertexList0; }
            set { this.vertexList0 = value; }
        }

        public Vector3 VertexList1
        {
            get { return this.vertexList1; }
            set { this.vertexList1 = value; }
        }

        public Vector3 VertexList2
        {
            get { return this.vertexList2; }
            set { this.vertexList2 = value; }
        }

        public Vector3 TransformedVertex0
        {
            get
            {
                if (!this.transformedVertexList0.HasValue)
                {
                    // A full point transform, so the node's translation, rotation and scale all
                    // apply.
                    this.transformedVertexList0 =
                        Vector3.Transform(this.VertexList0, this.ColNode.GetWorldTransform());
                }
                return this.transformedVertexList0.Value;
            }
        }

        public Vector3 TransformedVertex1
        {
            get
            {
                if (!this.transformedVertexList1.HasValue)
                {
                    this.transformedVertexList1 =
                        Vector3.Transform(this.VertexList1, this.ColNode.GetWorldTransform());
                }
                return this.transformedVertexList1.Value;
            }
        }

        public Vector3 TransformedVertex2
        {
            get
            {
                if (!this.transformedVertexList2.HasValue)
                {
                    this.transformedVertexList2 =
                        Vector3.Transform(this.VertexList2, this.ColNode.GetWorldTransform());
                }
                return this.transformedVertexList2.Value;
            }
        }

        public Vector3 TransformedNormal
        {
            get
            {
                if (!this.transformedNormal.HasValue)
                {
                    // TransformNormal ignores translation. The result is renormalized because any
                    // scale in the world matrix would change its length.
                    this.transformedNormal =
                        Vector3.Normalize(Vector3.TransformNormal(this.normal, 
                            this.ColNode.GetWorldTransform()));
                }
                return this.transformedNormal.Value;
            }
        }

        public Vector3? PrevVertexList0
        {
            get
            {
                // The first read after construction or InvalidatePreviousPosition copies the
                // current world vertex, so the displacement for that vertex starts at zero.
                if (!this.prevVertexList0.HasValue)
                    this.prevVertexList0 = this.TransformedVertex0;
                return this.prevVertexList0.Value;
            }
            internal set { this.prevVertexList0 = value; }
        }

        public Vector3? PrevVertexList1
        {
            get
            {
                if (!this.prevVertexList1.HasValue)
                    this.prevVertexList1 = this.TransformedVertex1;
                return this.prevVertexList1.Value;
            }
            internal set { this.prevVertexList1 = value; }
        }

        public Vector3? PrevVertexList2
        {
            get
            {
                if (!this.prevVertexList2.HasValue)
                    this.prevVertexList2 = this.TransformedVertex2;
                return this.prevVertexList2;
            }
            internal set { this.prevVertexList2 = value; }
        }
        #endregion

        #region Constructors
        public ExColPlaneSegment(string name)
            : base(name)
        { }
        #endregion

        #region Methods
        /// <summary>
        /// Call this whenever the node's world transform changes, otherwise the Transformed
        /// properties keep returning the old positions.
        /// </summary>
        public override void InvalidateCache()
        {
            this.transformedVertexList0 = null;
            this.transformedVertexList1 = null;
            this.transformedVertexList2 = null;
            this.transformedNormal = null;
        }

        /// <summary>
        /// Clearing the previous positions makes the next GetVelocity see them seeded from the
        /// current vertices, which reports zero motion instead of a jump.
        /// </summary>
        public override void InvalidatePreviousPosition()
        {
            this.prevVertexList0 = null;
            this.prevVertexList1 = null;
            this.prevVertexList2 = null;
        }

        /// <summary>
        /// Snapshots the current world positions as previous, so after the transform next changes,
        /// GetVelocity reports the displacement since this call.
        /// </summary>
        internal override void UpdatePreviousPosition()
        {
            this.prevVertexList0 = this.TransformedVertex0;
            this.prevVertexList1 = this.TransformedVertex1;
            this.prevVertexList2 = this.TransformedVertex2;
        }

        #region Intersection
        /// <summary>
        /// This is the first step of double dispatch: the segment is handed to the other solid's
        /// overload, which picks the typed ExCollision routine.
        /// </summary>
        public override bool Intersect(ExColSolid colIntoNode, ref ExColInfo info)
        {
            return colIntoNode.Intersect(this, ref info);
        }

        public override bool Intersect(ExColSphere sphere, ref ExColInfo info)
        {
            // The sphere is passed first, matching the argument order of ExCollision's
            // sphere-segment routine.
            return ExCollision.Intersect(sphere, this, ref info);
        }

        public override bool Intersect(ExColPlane plane, ref ExColInfo info)
        {
            return ExCollision.Intersect(this, plane, ref info);
        }

        public override bool Intersect(ExColPlaneSegment planeSegment, ref ExColInfo info)
        {
            return ExCollision.Intersect(this, planeSegment, ref info);
        }
        #endregion

        /// <summary>
        /// This is the mean of the three vertex displacements, the centroid displacement. For
        /// example, each vertex moving by (1,0,0) gives (1,0,0).
        /// </summary>
        public override Microsoft.Xna.Framework.Vector3 GetVelocity()
        {
            return ((this.TransformedVertex0 + this.TransformedVertex1 +
                this.TransformedVertex2) - (this.PrevVertexList0.Value + this.PrevVertexList1.Value
                + this.PrevVertexList2.Value)) / 3f;
        }

        /// <summary>
        /// Moves each previous vertex a fraction interval of the way toward its current world
        /// position, rounded to ExTraverser.RoundingDigit digits. For example, a previous x of 0, a
        /// current x of 10 and an interval of 0.25 give 2.5. An interval of 0 leaves the vertex
        /// unchanged, and 1 snaps it to the current position.
        /// </summary>
        public override void MovePrevPos(float interval)
        {
            this.PrevVertexList0 = ExMathHelper.Round((1 - interval) * this.PrevVertexList0.Value
                + interval * this.TransformedVertex0, ExTraverser.RoundingDigit);
            this.PrevVertexList1 = ExMathHelper.Round((1 - interval) * this.PrevVertexList1.Value 
                + interval * this.TransformedVertex1, ExTraverser.RoundingDigit);
            this.PrevVertexList2 = ExMathHelper.Round((1 - interval) * this.PrevVertexList2.Value 
                + interval * this.TransformedVertex2, ExTraverser.RoundingDigit);
        }
        #endregion
    }
}
