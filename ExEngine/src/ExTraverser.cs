/*
 * Resolves continuous collisions each frame as a queue of time-of-impact events. Nodes register as
 * from solids, which move and get tested, and as into solids, listed per collision id in
 * IntoListMap. Update first queues each from solid's earliest hit. It then repeatedly handles the
 * earliest event through the node's handler, pairs it with any mirrored event at the same time,
 * re-queries the moved solids, and refreshes queued events aimed at them. Finally it records every
 * solid's position as the previous one for the next frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using ExEngine.Graphics;
using ExEngine.Helper;

namespace ExEngine
{
    public class ExTraverser : ExSingleton<ExTraverser>
    {
        /// <summary>
        /// Size of the shared scratch array that IntersectWithScene fills.
        /// </summary>
        internal const int MaxIntersections = 100;
        /// <summary>
        /// Length of IntoListMap, so valid ids run from 0 to 254.
        /// </summary>
        internal const int MaxColId = 255;

        /// <summary>
        /// Every IntersectWithScene call reuses this array, so results must be enqueued before the
        /// next query overwrites them.
        /// </summary>
        ExColInfo[] intersectionHolder = new ExColInfo[MaxIntersections];
        /// <summary>
        /// Update treats this queue as ordered by Interval: it scans from the front and stops at
        /// the first entry whose time differs.
        /// </summary>
        ExPriorityQueue<ExColInfo> toiPQ = new ExPriorityQueue<ExColInfo>();

        /// <summary>
        /// Per-solid cap on collisions handled in one Update; reaching it forces the solid's Time
        /// to 1.
        /// </summary>
        private static int maxIterations = 5;
        private static int roundingDigit = 4;

        public static int MaxIterations
        {
            get { return maxIterations; }
            set { maxIterations = value; }
        }

        public static int RoundingDigit
        {
            get { return roundingDigit; }
            set { roundingDigit = value; }
        }

        private LinkedList<ExColNode> listFromNode;
        private LinkedList<ExColNode> listIntoNode;
        private List<ExColNode>[] intoListMap;

        internal List<ExColNode>[] IntoListMap
        {
            get { return intoListMap; }
        }

        /// <summary>
        /// Slot 0 holds the dequeued event; slot 1 holds the mirrored event for the same pair, when
        /// one is found.
        /// </summary>
        ExColInfo[] colInfo = new ExColInfo[2];
        int colInfoCount;

        public int FromCount
        {
            get
            {
                return listFromNode.Count;
            }
        }

        public int IntoCount
        {
            get
            {
                return listIntoNode.Count;
            }
        }

        public LinkedList<ExColNode> ListIntoNode
        {
            get { return listIntoNode; }
        }

        bool m_Pause;

        /// <summary>
        /// A missing entry reads as positive infinity; EnableEmbeddedCorrection(false) stores NaN
        /// instead.
        /// </summary>
        Dictionary<int, float> embeddedCorrectionThreshold = new Dictionary<int, float>();

        public ExTraverser()
        {
            ExLogger.Instance.Log( "ExTraverser()" );

            listFromNode    = new LinkedList<ExColNode>();
            listIntoNode    = new LinkedList<ExColNode>();

            intoListMap = new List<ExColNode>[MaxColId];
        }

        internal void AddFromNode( ExColNode node )
        {
            // Duplicates are ignored. A newly added node starts with Iteration and Time at zero
            // and its previous position invalidated.
            if ( !listFromNode.Contains( node ) )
            {
                node.ColSolid.Iteration = 0;
                node.ColSolid.Time = 0;
                node.ColSolid.InvalidatePreviousPosition();
                listFromNode.AddLast( node );
            }
        }

        internal void RemoveFromNode( ExColNode node )
        {
            // The reset runs even if the node was not in the list.
            node.ColSolid.Iteration = 0;
            node.ColSolid.Time = 0;
            node.ColSolid.InvalidatePreviousPosition();
            listFromNode.Remove( node );
        }

        internal void AddIntoNode( ExColNode node )
        {
            if ( !listIntoNode.Contains( node ) )
            {
                node.ColSolid.Iteration = 0;
                node.ColSolid.Time = 0;
                node.ColSolid.InvalidatePreviousPosition();
                listIntoNode.AddLast( node );
            }
        }

        internal void AddListMap( ExColNode node, int id )
        {
            // Lists are created on first use. A node added twice under one id is listed, and
            // tested, twice.
            if ( intoListMap[id] == null )
                intoListMap[id] = new List<ExColNode>();

            intoListMap[id].Add( node );
        }

        internal void RemoveIntoNode(ExColNode node)
        {
            node.ColSolid.Iteration = 0;
            node.ColSolid.Time = 0;
            node.ColSolid.InvalidatePreviousPosition();
            listIntoNode.Remove(node);
        }

        internal void RemoveListMap( ExColNode node, int id )
        {
            if ( intoListMap[id] != null )
                intoListMap[id].Remove( node );
        }

        public void SetEmbeddedCorrectionThreshold( int collisionMaskId, float value )
        {
            embeddedCorrectionThreshold[collisionMaskId] = value;
        }

        public float GetEmbeddedCorrectionThreshold( int collisionMaskId )
        {
            float value;
            if ( embeddedCorrectionThreshold.TryGetValue( collisionMaskId, out value ) )
                return value;

            return float.PositiveInfinity;
        }

        /// <summary>
        /// Passing true removes the entry, so Get returns positive infinity again; passing false
        /// stores NaN.
        /// </summary>
        public void EnableEmbeddedCorrection( int collisionMaskId, bool value )
        {
            if ( value )
                embeddedCorrectionThreshold.Remove( collisionMaskId );
            else
                SetEmbeddedCorrectionThreshold( collisionMaskId, float.NaN );
        }

        public void Update( GameTime time )
        {
            if ( m_Pause )
                return;

            // Fills the queue with at most one event per from node: its earliest hit.
            GenerateToiEvents();

            while ( !toiPQ.Empty() )
            {
                colInfoCount = 0;
                colInfo[colInfoCount++] = toiPQ.Dequeue();
                ProcessCollision( ref colInfo[0] );

                bool unresolvedPair = false;

                // for any other instance of the same pair, lets handle them as well
                int j;
                for ( j = 0; j < toiPQ.Count; ++j )
                {
                    // usually this happens when two objects are in synchronized intersections
                    if ( !ExMathHelper.Equals( toiPQ[j].Interval, colInfo[0].Interval ) )
                        break;

                    // A mirrored event has the same two solids with their roles swapped. It is
                    // handled together with the first, so both sides react at the same time.
                    if ( toiPQ[j].IntoSolid == colInfo[0].FromSolid &&
                         toiPQ[j].FromSolid == colInfo[0].IntoSolid )
                    {
                        colInfo[colInfoCount++] = toiPQ[j];
                        // Removed from the queue so it cannot be dequeued a second time.
                        toiPQ.RemoveAt( j );

                        ProcessCollision( ref colInfo[1] );

                        unresolvedPair = true;
                        break;
                    }
                }

                // Each solid that just collided searches again, from its new Time, for its next
                // hit.
                RetryCollision( colInfo[0].FromSolid );

                if ( unresolvedPair )
                {
                    RetryCollision( colInfo[1].FromSolid );
                }

                // Queued events of other solids that target a moved solid may now be stale.
                UpdatePQ( colInfoCount );
            }

            // Runs only after the queue is empty, so this frame's positions become the previous
            // positions for the next.
            Synchronize();
        }

        private void GenerateToiEvents()
        {
            toiPQ.Clear();

            // start to consider only master colliders
            for ( LinkedListNode<ExColNode> node = listFromNode.First; node != null; node = node.Next )
            {
                ExColNode colNode = node.Value;
                // Called once per from node per frame, before that node's events are delivered.
                colNode.ResetColHandler();

                ExColSolid fromSolid = colNode.ColSolid;

                // Nodes with no from ids test nothing and queue no event.
                if ( colNode.FromIdCount == 0 )
                    continue;

                int count;

				// execute all possible collisions
                int intersectionHolderCount = fromSolid.IntersectWithScene( ListIntoNode, intersectionHolder, out count );

                if( intersectionHolderCount > 0 )
                {
	                // put the time of impact event into the priority queue
	                toiPQ.Enqueue( intersectionHolder[0] );

                    // redirect for no walkthrough
                    for ( int i = 1; i < intersectionHolderCount; i++ )
                    {
                        int fromSolidIndex = intersectionHolder[i].FromSolidIndex;
                        if ( fromSolidIndex < colNode.FromIdCount )
                        {
                            ExColCallBack callBack = colNode.GetFromIdHandler( fromSolidIndex ) as ExColCallBack;
                            if( callBack != null )
                                callBack.Call( ref intersectionHolder[i] );
                        }
                    }
                }
            }
        }

        private void UpdatePQ( int colCount )
        {
            // refresh the time of impact from the finished collision bodies
            if ( colCount > 0 )
            {
                for ( int i = 0; i < toiPQ.Count; i++ )
                {
                    // if the time of impact has a valid index of the fromsolid
                    if ( toiPQ[i].FromSolidIndex >= 0 )
                    {
                        // if the TOI has one of the moved objects as the target for collision
                        if ( toiPQ[i].IntoSolid == colInfo[0].FromSolid || ( colCount > 01 && toiPQ[i].IntoSolid == colInfo[1].FromSolid ) )
                        {
                            ExColSolid fromSolid = toiPQ[i].FromSolid;

                            int count;
                            int intersectionHolderCount;
                            // A solid already at Time 1 is skipped. When no new hit is found the
                            // old entry stays; otherwise it is replaced, and UpdateAt restores the
                            // queue order.
                            if ( fromSolid.Time < 1 && ( intersectionHolderCount = fromSolid.IntersectWithScene( listIntoNode, intersectionHolder, out count ) ) > 0 )
                            {
                                toiPQ[i] = intersectionHolder[0];
                                toiPQ.UpdateAt( i );
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Records every from and into solid's current position as its previous one and zeroes
        /// Iteration and Time, ready for the next Update.
        /// </summary>
        public void Synchronize()
        {
            for ( LinkedListNode<ExColNode> node = listFromNode.First; node != null; node = node.Next )
            {
                ExColSolid fromSolid = node.Value.ColSolid;
                fromSolid.UpdatePreviousPosition();
                fromSolid.Iteration = 0;
                fromSolid.Time = 0;
            }

            for ( LinkedListNode<ExColNode> node = listIntoNode.First; node != null; node = node.Next )
            {
                ExColSolid fromSolid = node.Value.ColSolid;
                fromSolid.UpdatePreviousPosition();
                fromSolid.Iteration = 0;
                fromSolid.Time = 0;
            }
        }

        private void ProcessCollision( ref ExColInfo colInfo )
        {
            ExColSolid fromSolid = colInfo.FromSolid;

            // Events whose index no longer matches one of the node's from ids are dropped without
            // calling a handler.
            if ( colInfo.FromSolidIndex < 0 || colInfo.FromSolidIndex >= fromSolid.ColNode.FromIdCount )
                return;

            // get the association of the active "from" collider
            ExColNode colNode = fromSolid.ColNode;

            // ignore resubmitting TOI event, will cause potential self collision
            if ( colInfo.FromSolidIndex < 0 || colInfo.FromSolidIndex >= colNode.FromIdCount )
            {
                colInfo.FromSolid.Iteration = 0;
                return;
            }

            // get the "from" handler for this collider index
            ExColHandler handler = colNode.GetFromIdHandler( colInfo.FromSolidIndex );

            if ( handler != null )
                handler.Call( ref colInfo );

            fromSolid.Iteration++;

            // With the default cap of 5, the fifth handled collision sets Time to 1, which stops
            // RetryCollision from queuing more. Otherwise Time becomes the impact fraction.
            if ( fromSolid.Iteration == MaxIterations )
            {
                fromSolid.Time = 1;
            }
            else
            {
                fromSolid.Time = colInfo.Interval;
            }
        }

        private void RetryCollision( ExColSolid fromSolid )
        {
            // A fully resolved solid is marked as out of iterations, so no further event is queued
            // for it.
            if ( fromSolid.Time >= 1 )
                fromSolid.Iteration = MaxIterations;

            //check for more collisions
            int count;
            int intersectionHolderCount;
            if ( fromSolid.Iteration < MaxIterations && fromSolid.ColNode.FromIdCount > 0 && ( intersectionHolderCount = fromSolid.IntersectWithScene( listIntoNode, intersectionHolder, out count ) ) > 0 )
            {
                // put the time of impact event into the priority queue
                toiPQ.Enqueue( intersectionHolder[0] );
            }
        }

        /// <summary>
        /// While paused, Update returns at once and skips Synchronize, so previous positions keep
        /// their pre-pause values.
        /// </summary>
        public void Pause()
        {
            m_Pause = true;
        }

        public void Resume()
        {
            m_Pause = false;
        }
    }
}
