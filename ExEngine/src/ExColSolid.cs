/*
 * Base class for collision shapes attached to a collision node. Subclasses supply velocity,
 * previous-position handling and one Intersect overload per shape type. IntersectWithScene walks
 * the node's collision ids and tests this solid against every node the traverser registered under
 * them. It returns only the earliest valid hits. The traverser resets Iteration and Time, and
 * advances them during a step.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using ExEngine.Helper;

namespace ExEngine
{
    public abstract class ExColSolid
    {
        /// <summary>
        /// Counts the collisions handled for this solid in the current step; the traverser stops
        /// queuing events for it once this reaches MaxIterations.
        /// </summary>
        internal int Iteration;
        /// <summary>
        /// Fraction of the current step already resolved: 0 at the start, and 1 when no further
        /// events are wanted.
        /// </summary>
        internal float Time;
        private string name;
        private int priority;
        private ExColNode colNodeParent;

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public int  Priority
        {
            get { return priority; }
            set { priority = value; }
        }

        public ExColNode ColNode
        {
            get { return colNodeParent; }
            set { colNodeParent = value; }
        }

        protected ExColSolid( string name )
        {
            this.name   = name;
            this.priority = 0;
        }

        protected ExColSolid( string name, int priority )
        {
            this.name       = name;
            this.priority   = priority;
        }

        public abstract Vector3 GetVelocity();

        public virtual void InvalidateCache()
        {
        }

        public virtual void InvalidatePreviousPosition()
        {
        }

        internal virtual void UpdatePreviousPosition()
        {
        }

        public abstract void MovePrevPos( float interval );

        public abstract bool Intersect( ExColSolid colIntoNode, ref ExColInfo info );
        public abstract bool Intersect( ExColSphere     sphere, ref ExColInfo info );
        public abstract bool Intersect( ExColPlane      plane,  ref ExColInfo info );
        public abstract bool Intersect( ExColPlaneSegment planeSegment, ref ExColInfo info );

        public int IntersectWithScene( LinkedList<ExColNode> listIntoNode, ExColInfo[] intersection, out int intersectionCount )
        {
            intersectionCount = 0;

            // start to consider only master colliders
            for ( int i = 0; i < colNodeParent.FromIdCount; i++ )
            {
                int mask = colNodeParent.GetFromId( i );

                // IntoListMap is indexed by collision id; an id that no node registered under
                // holds a null list.
                List<ExColNode> listNode = ExTraverser.Instance.IntoListMap[mask];

                if ( listNode == null )
                    continue;

                for ( int j = 0; j < listNode.Count; j++ )
                {
	                // skip self collision
	                if ( colNodeParent == listNode[j] )
		                continue;

		            ExColSolid colIntoNode = listNode[j].ColSolid;

		            // Slot intersectionCount serves as scratch space: a rejected test is simply
		            // overwritten by the next one.
		            intersection[intersectionCount].FromSolidIndex = i;
		            intersection[intersectionCount].FromSolid = this;
		            intersection[intersectionCount].IntoSolid = colIntoNode;

		            // All Pairwise Collision Detection.
		            if ( Intersect( colIntoNode, ref intersection[intersectionCount] ) )
		            {
                        // make sure the intersection time is valid
		                float earliestValidTime = (float) Math.Min( intersection[intersectionCount].FromSolid.Time,
                                                                intersection[intersectionCount].IntoSolid.Time );
					    float toi = intersection[intersectionCount].Interval;
						if ( earliestValidTime - 0.0001f <= toi && toi <= 1 )
						{
							// initialise the intersection if this is the first one
							if ( intersectionCount == 0 )
							{
                                intersectionCount = 1;
							}
							// compare this intersection with preexisting ones
							else
							{
								// keep this intersection only if it occurs earlier
								if ( intersection[intersectionCount].Interval < intersection[0].Interval )
								{
                                    intersection[0] = intersection[intersectionCount];
                                    intersectionCount = 1;
								}
								// keep this intersection too when it occurs at the same time
								else if ( ExMathHelper.Equals( intersection[intersectionCount].Interval, intersection[0].Interval ) && intersectionCount < 100 )
								{
									intersectionCount++;
								}
							}
						}
		            }
                }
            }

            // Same value as the out parameter.
            return intersectionCount;
        }
    }
}
