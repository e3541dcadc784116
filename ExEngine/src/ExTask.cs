/*
 * Runs registered per-frame callbacks from one shared instance. Update calls every task in two
 * lists, finite and infinite, and drops any task that returns Done. Pause suspends only the finite
 * list, so infinite tasks keep running. Removal nulls entries and compacts each list after its
 * pass.
 */
using System;

using Microsoft.Xna.Framework;

namespace ExEngine
{
    public class ExTask : ExSingleton<ExTask>
    {
        public enum ReturnType
        {
            Continue,
            Done
        }

        public delegate ExTask.ReturnType TASK( GameTime time );

        bool m_Pause;

        ExArray<ExTask.TASK> listFiniteTask;
        ExArray<ExTask.TASK> listInfiniteTask;

        public int Count
        {
            get { return listFiniteTask.Count + listInfiniteTask.Count; }
        }

        public ExTask()
        {
            ExLogger.Instance.Log( "ExTask()" );

            listFiniteTask      = new ExArray<ExTask.TASK>( 256 );
            listInfiniteTask    = new ExArray<ExTask.TASK>( 256 );
        }

        public void RegisterInfinite( ExTask.TASK task )
        {
            listInfiniteTask.Add( task );
        }

        public void Register( ExTask.TASK task )
        {
            listFiniteTask.Add( task );
        }

        /// <summary>
        /// Matching entries are nulled rather than removed, duplicates included. A call made from
        /// inside a running task therefore does not shift the indexes of the pass in progress;
        /// CleanUp removes the nulls afterward.
        /// </summary>
        public void UnRegister( ExTask.TASK task )
        {
            for ( int i = 0; i != listFiniteTask.Count; ++i )
            {
                if ( listFiniteTask[i] == task )
                    listFiniteTask[i] = null;
            }
        }

        public void UnRegisterInfinite( ExTask.TASK task )
        {
            for ( int i = 0; i != listInfiniteTask.Count; ++i )
            {
                if ( listInfiniteTask[i] == task )
                    listInfiniteTask[i] = null;
            }
        }

        public void Pause()
        {
            m_Pause = true;
        }

        public void Resume()
        {
            m_Pause = false;
        }

        public void Update( GameTime time )
        {
            if( !m_Pause )
                Update( listFiniteTask, time );

            // Infinite tasks run even while paused; one that returns Done is still removed.
            Update( listInfiniteTask, time );
        }

        private void Update( ExArray<ExTask.TASK> listTask, GameTime time )
        {
            for ( int i = 0; i != listTask.Count; ++i )
            {
                if ( listTask[i] != null && listTask[i]( time ) == ExTask.ReturnType.Done )
                    listTask[i] = null;
            }

            CleanUp( listTask );
        }

        private void CleanUp( ExArray<ExTask.TASK> listTask )
        {
            // The index does not advance after a removal, so the entry that then sits at i is
            // checked too.
            int i = 0;
            while ( i != listTask.Count )
            {
                if ( listTask[i] == null )
                    listTask.Remove( i );
                else
                    ++i;
            }
        }
    }
}
