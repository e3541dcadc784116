/*
 * Pairs a named scene-graph functor with a viewport and an integer priority, and runs the functor
 * on a node when evaluated. Changing the priority marks the cached list index stale and raises
 * PriorityChanged so an owning list can move the pass. CompareTo puts higher priorities first.
 */
using System;

namespace ExEngine
{
    public class ExFunctionPass : IComparable<ExFunctionPass>
    {
        #region PriorityChanged event

        internal event ExDelegates.RenderGroupPriorityEventHandler PriorityChanged;

        #endregion

        private string name;

        private int priority;

        private bool hide;

        private ExEngine.Graphics.ExViewport viewport;

        private ExSceneGraphFunctor func;

        int index;

        bool indexValid;

        public string Name { get { return name; } set { name = value; } }

        /// <summary>
        /// Setting the current value does nothing; a new value clears IndexValid before notifying,
        /// and ExFunctionPassList's handler re-sorts the pass and sets the flag back to true.
        /// </summary>
        public int Priority { get { return priority; } set { if (priority != value) { priority = value; indexValid = false; if (PriorityChanged != null) { PriorityChanged(this); } } } }

        public bool Hide { get { return hide; } set { hide = value; } }

        internal int Index { get { return index; } set { index = value; } }

        internal bool IndexValid { get { return indexValid; } set { indexValid = value; } }

        public ExEngine.Graphics.ExViewport Viewport { get { return viewport; } set { viewport = value; } }

        public ExSceneGraphFunctor Func { get { return func; } set { func = value; } }

        public ExFunctionPass(string name, int priority, ExEngine.Graphics.ExViewport viewport, ExSceneGraphFunctor func)
        {
            this.name = name;
            this.priority = priority;
            this.viewport = viewport;
            this.func = func;

            // Index -1 with IndexValid false marks a pass that no list holds yet.
            this.index = -1;
            this.indexValid = false;
        }

        public void Evaluate(Microsoft.Xna.Framework.GameTime gameTime, ExEngine.SceneGraph.ExNode node)
        {
            // The functor is reset before every evaluation.
            func.Reset();
            func.Evaluate(gameTime, node);
        }

        #region IComparable<ExFunctionPass> 成员

        public int CompareTo(ExFunctionPass other)
        {
            // With priorities 10 and 3 this gives 3 - 10 = -7, so the priority-10 pass comes
            // first.
            return other.Priority - this.Priority;
        }

        #endregion
    }
}
