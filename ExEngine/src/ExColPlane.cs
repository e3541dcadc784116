using System;
using System.Linq;
using Microsoft.Xna.Framework;
using ExEngine.SceneGraph;
using ExEngine.Helper;

namespace ExEngine
{
    /// <summary>
    /// The ExColPlane class is not exactly a collision primitive, but a plane solid used
    /// to model actual passive collision solids in a physics environment, such as a ground
    /// plane, a wall, and other solids. This class provides for a proper constructor that
    /// takes a point and a normal in world space and converts them to local node-space
    /// coordinates, as the class is meant to be used strictly for coarsly modeling
    /// static solids.
    /// 
    /// This class implemnents a prev_Point member designed for temporal interpolation of
    /// objects in motion, in this case an oscilaltory plane, or a 'bumper plane'. This member
    /// can function in the exact same capacity and must be included in renderer loop
    /// temporal interpolation as any node so featured in the interpolation class.
    /// </summary>
    public class ExColPlane : ExColSolid
    {
        /// <summary>
        /// Point and normal are kept in the node's local space; the world-space values are derived
        /// and cached.
        /// </summary>
        Vector3 point;
        Vector3 normal;

        /// <summary>
        /// Null means "not computed yet"; each world-space getter fills its value in on first read.
        /// </summary>
        Nullable<Vector3> prevPointInWorld = null;
        Nullable<Vector3> pointInWorld = null;
        Nullable<Vector3> normalInWorld = null;

        public Vector3 Point
        {
            get { return this.point; }
            set
            {
                this.point = value;
                // Clears the cached world point so it is recomputed from the new local value.
                this.pointInWorld = null;
            }
        }

        public Vector3 Normal
        {
            get { return this.normal; }
            set
            {
                this.normal = value;
                this.normalInWorld = null;
            }
        }

        /// <summary>
        /// The cache is not cleared when the node moves; InvalidateCache must be called after
        /// transform changes.
        /// </summary>
        public Vector3 PointInWorldSpace
        {
            get
            {
                if (!this.pointInWorld.HasValue)
                    this.pointInWorld =
                        Vector3.Transform(this.point, this.ColNode.GetWorldTransform());

                return this.pointInWorld.Value;
            }
        }

        public Vector3 NormalInWorldSpace
        {
            get
            {
                if (!this.normalInWorld.HasValue)
                    this.normalInWorld =
                        Vector3.Normalize(Vector3.TransformNormal(this.normal,
                                                this.ColNode.GetWorldTransform()));

                return this.normalInWorld.Value;
            }
        }

        public Vector3 PrevPointInWorldSpace
        {
            get
            {
                // With no previous position recorded, the current one is used, so velocity reads
                // as zero.
                if (!this.prevPointInWorld.HasValue)
                {
                    this.prevPointInWorld = this.PointInWorldSpace;
                }

                return this.prevPointInWorld.Value;
            }
            internal set
            {
                this.prevPointInWorld = value;
            }
        }

        public ExColPlane(string name, Vector3 point, Vector3 normal)
            : base(name)
        {
            this.Point = point;
            this.Normal = normal;
        }

        #region Methods
        /// <summary>
        /// Only the current-position caches are cleared; the previous position is kept so velocity
        /// still spans the move.
        /// </summary>
        public override void InvalidateCache()
        {
            this.pointInWorld = null;
            this.normalInWorld = null;
        }

        public override void InvalidatePreviousPosition()
        {
            this.prevPointInWorld = null;
        }

        internal override void UpdatePreviousPosition()
        {
            this.prevPointInWorld = this.PointInWorldSpace;
        }

        /// <summary>
        /// Displacement since the previous position was recorded, not a per-second rate.
        /// </summary>
        public override Vector3 GetVelocity()
        {
            return this.PointInWorldSpace - this.PrevPointInWorldSpace;
        }

        /// <summary>
        /// Moves the previous point toward the current one by interval. For example, prev (0,0,0),
        /// current (10,0,0), interval 0.25 gives (2.5,0,0), then rounded.
        /// </summary>
        public override void MovePrevPos(float interval)
        {
            this.PrevPointInWorldSpace =
                ExMathHelper.Round((1 - interval) * this.PrevPointInWorldSpace
                    + interval * this.PointInWorldSpace, ExTraverser.RoundingDigit);
        }

        // Intersection
        public override bool Intersect(ExColSolid colIntoNode, ref ExColInfo info)
        {
            // Double dispatch: the other solid calls back the overload for its own concrete type.
            return colIntoNode.Intersect(this, ref info);
        }

        public override bool Intersect(ExColSphere sphere, ref ExColInfo info)
        {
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
    }
}
