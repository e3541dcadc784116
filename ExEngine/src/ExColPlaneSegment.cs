/*
 * Collision solid for a segment from Origin to Destination with a facing Normal, all in the owning
 * collision node's local space. World-space copies are computed lazily from ColNode's world
 * transform and cached in nullable fields, which the setters and InvalidateCache clear. A second
 * pair of cached values holds the previous step's world endpoints: UpdatePreviousPosition
 * snapshots them and MovePrevPos advances them, and velocity is the displacement between the two.
 * Intersection tests hand the concrete pair of shapes to ExCollision.
 */
using System;
using Microsoft.Xna.Framework;
using ExEngine.Helper;

namespace ExEngine
{
    public class ExColPlaneSegment : ExColSolid
    {
        private Vector3 origin;
        private Vector3 destination;
        private Vector3 normal;
        /// <summary>
        /// Null means stale; the matching property recomputes the value on its next read.
        /// </summary>
        private Vector3? prevOriginInWorld;
        private Vector3? prevDestinationInWorld;
        private Vector3? originInWorld;
        private Vector3? destinationInWorld;
        private Vector3? normalInWorld;

        #region Property

        public Vector3 Origin
        {
            get { return origin; }
            set
            {
                origin = value;
                originInWorld = null;
            }
        }

        public Vector3 Destination
        {
            get { return destination; }
            set
            {
                destination = value;
                destinationInWorld = null;
            }
        }

        public Vector3 Normal
        {
            get { return normal; }
            set
            {
                normal = value;
                normal.Normalize();
                normalInWorld = null;
            }
        }

        /// <summary>
        /// The cached value is reused until Origin is set or InvalidateCache runs. After the node
        /// moves, InvalidateCache must be called or the old position is returned.
        /// </summary>
        public Vector3 OriginInWorldSpace
        {
            get
            {
                if ( originInWorld == null )
                    originInWorld = Vector3.Transform( origin, ColNode.GetWorldTransform() );

                return (Vector3) originInWorld;
            }
        }

        public Vector3 DestinationInWorldSpace
        {
            get
            {
                if ( destinationInWorld == null )
                    destinationInWorld = Vector3.Transform( destination, ColNode.GetWorldTransform() );

                return (Vector3) destinationInWorld;
            }
        }

        public Vector3 NormalInWorldSpace
        {
            get
            {
                // TransformNormal ignores translation. The result is normalized again because
                // scaling in the world transform changes its length.
                if ( normalInWorld == null )
                    normalInWorld = Vector3.Normalize( Vector3.TransformNormal( normal, ColNode.GetWorldTransform() ) );

                return (Vector3) normalInWorld;
            }
        }

        public Vector3 PrevOriginInWorld
        {
            get
            {
                // With no snapshot yet, the current position is used, so velocity reads as zero
                // until UpdatePreviousPosition runs.
                if ( prevOriginInWorld == null )
                    prevOriginInWorld = OriginInWorldSpace;

                return (Vector3) prevOriginInWorld;
            }

            internal set { prevOriginInWorld = value; }
        }

        public Vector3 PrevDestinationInWorld
        {
            get
            {
                if ( prevDestinationInWorld == null )
                    prevDestinationInWorld = DestinationInWorldSpace;

                return (Vector3) prevDestinationInWorld;
            }

            internal set { prevDestinationInWorld = value; }
        }
        #endregion

        /// <summary>
        /// Assigns through the properties, so the normal is normalized and the world caches start
        /// empty.
        /// </summary>
        public ExColPlaneSegment( string name, Vector3 origin, Vector3 destination, Vector3 normal ) : base( name )
        {
            Origin      = origin;
            Destination = destination;
            Normal      = normal;
        }

        public override void InvalidateCache()
        {
            originInWorld = null;
            destinationInWorld = null;
            normalInWorld = null;
        }

        public override void InvalidatePreviousPosition()
        {
            prevOriginInWorld = null;
            prevDestinationInWorld = null;
        }

        internal override void UpdatePreviousPosition()
        {
            prevOriginInWorld       = OriginInWorldSpace;
            prevDestinationInWorld  = DestinationInWorldSpace;
        }

        /// <summary>
        /// Only the origin counts: a previous origin of (0,0,0) and a current one of (2,0,0) give
        /// (2,0,0).
        /// </summary>
        public override Vector3 GetVelocity()
        {
            return OriginInWorldSpace - PrevOriginInWorld;
        }

        public override void MovePrevPos( float interval )
        {
            // Blends the previous position toward the current one by interval, then rounds with
            // RoundingDigit. For example, interval 0.5 with a previous x of 0 and a current x of 2
            // gives 1.
            prevOriginInWorld       = ExMathHelper.Round( ( 1 - interval ) * PrevOriginInWorld      + interval * OriginInWorldSpace,      ExTraverser.RoundingDigit );
            prevDestinationInWorld  = ExMathHelper.Round( ( 1 - interval ) * PrevDestinationInWorld + interval * DestinationInWorldSpace, ExTraverser.RoundingDigit );
        }

        public override bool Intersect( ExColSolid colIntoNode, ref ExColInfo info )
        {
            // Double dispatch: the other solid's override runs, and its overload taking
            // ExColPlaneSegment is chosen because this is passed with that type.
            return colIntoNode.Intersect( this, ref info );
        }

        public override bool Intersect( ExColSphere sphere, ref ExColInfo info )
        {
            return ExCollision.Intersect( sphere, this, ref info );
        }

        public override bool Intersect( ExColPlane plane, ref ExColInfo info )
        {
            return ExCollision.Intersect( plane, this, ref info );
        }

        public override bool Intersect( ExColPlaneSegment planeSegment, ref ExColInfo info )
        {
            return ExCollision.Intersect( this, planeSegment, ref info );
        }

    }
}
