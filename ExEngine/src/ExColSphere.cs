using System.Linq;
using Microsoft.Xna.Framework;
using ExEngine.Helper;

namespace ExEngine
{
    public class ExColSphere : ExColSolid
    {
        #region Field

        /// <summary>
        /// Cached world-space values; null means stale, and each getter recomputes from ColNode's
        /// world transform on next read.
        /// </summary>
        private Vector3? prevOriginInWorld = null;
        private Vector3? originInWorld = null;
        private float? radiusInWorld = null;

        #endregion

        #region Property

        public float Radius
        {
            get { return radius; }
            // Clearing the cache forces RadiusInWorldSpace to reapply the transform to the new
            // radius.
            set { radius = value; radiusInWorld = null; }
        }
        private float radius;

        public Vector3 Origin
        {
            get { return origin; }
            set { origin = value; originInWorld = null;}
        }
        private Vector3 origin;

        public Vector3 OriginInWorldSpace
        {
            get
            {
                if(originInWorld == null)
                { originInWorld = Vector3.Transform(origin, this.ColNode.GetWorldTransform()); }

                return originInWorld.Value;
            }
        }

        public float RadiusInWorldSpace
        {
            get
            {
                if (radiusInWorld == null)
                {
                    // TransformNormal drops translation, so only the transform's X axis scale
                    // counts: radius 3 under a uniform scale of 2 gives (6,0,0), length 6.
                    radiusInWorld = Vector3.TransformNormal(new Vector3(radius,0,0), this.ColNode.GetWorldTransform()).Length();
                }

                return radiusInWorld.Value;
            }
        }

        public Vector3 PrevOriginInWorldSpace
        {
            get
            {
                // With no recorded previous position the current one is used, so GetVelocity
                // returns zero.
                if(prevOriginInWorld == null)
                { prevOriginInWorld = this.OriginInWorldSpace; }

                return prevOriginInWorld.Value;
            }
            internal set { prevOriginInWorld = value; }
        }

        #endregion

        public ExColSphere(string name, Vector3 origin, float radius) : base(name)
        {
            this.Origin = origin;
            this.Radius = radius;
        }

        /// <summary>
        /// The previous position is kept, so velocity still compares against the last recorded
        /// point after the node moves.
        /// </summary>
        public override void InvalidateCache()
        {
            this.originInWorld = null;
            this.radiusInWorld = null;
        }

        public override void InvalidatePreviousPosition()
        {
            this.prevOriginInWorld = null;
        }

        internal override void UpdatePreviousPosition()
        {
            this.prevOriginInWorld = this.OriginInWorldSpace;
        }

        public override Vector3 GetVelocity()
        {
            // Displacement since the last UpdatePreviousPosition or MovePrevPos, not scaled by
            // time.
            return this.OriginInWorldSpace - this.PrevOriginInWorldSpace;
        }

        public override void MovePrevPos(float interval)
        {
            // Linear interpolation from previous toward current: prev (0,0,0), current (10,0,0),
            // interval 0.25 gives (2.5,0,0), then rounded to ExTraverser.RoundingDigit digits.
            prevOriginInWorld = ExMathHelper.Round((1-interval) * this.PrevOriginInWorldSpace + interval * this.OriginInWorldSpace, ExTraverser.RoundingDigit);
        }

        public override bool Intersect(ExColSolid colIntoNode, ref ExColInfo info)
        {
            // Double dispatch: the other solid's overload is called with this typed as a sphere,
            // picking the matching ExCollision routine.
            return colIntoNode.Intersect(this, ref info);
        }

        public override bool Intersect(ExColSphere sphere, ref ExColInfo info)
        {
            // The argument sphere goes first, this sphere second.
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
    }
}
