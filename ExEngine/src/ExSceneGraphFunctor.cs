/*
 * Base for operations run over scene-graph nodes. A subclass must implement Evaluate, which is the
 * entry point taking a time and a node. The Apply overloads, one per node type, do nothing by
 * default, so a subclass overrides only the node kinds it handles. Reset is an optional hook that
 * is also empty by default.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ExEngine.Animation;
using ExEngine.Graphics;
using ExEngine.SceneGraph;
using ExEngine.Structure;
using ExEngine.Helper;

namespace ExEngine
{
    /// <summary>
    /// 场景图函数的接口类
    /// </summary>
    public abstract class ExSceneGraphFunctor
    {
        #region Public methods
        public abstract void Evaluate(GameTime gameTime, SceneGraph.ExNode node);
        #endregion

        #region Public virtual methods

        public virtual void Reset()
        {
        }
        #endregion

        #region Protected virtual methods

        /// <summary>
        /// The Apply overload is chosen at compile time from the argument's static type, so a node
        /// typed as ExNode reaches this overload even when its runtime type is more specific.
        /// </summary>
        public virtual void Apply(GameTime gameTime, SceneGraph.ExNode node)
        {
        }

        public virtual void Apply(GameTime gameTime, ExRenderNode node)
        {
        }

        public virtual void Apply(GameTime gameTime, ExModelNode node)
        {
        }

        public virtual void Apply(GameTime gameTime, ExDynamicModelNode node)
        {
        }

        public virtual void Apply(GameTime gameTime, ExPrimitiveNode node)
        {
        }

        public virtual void Apply(GameTime gameTime, ExActorNode node)
        {
        }

        public virtual void Apply(GameTime gameTime, ExTextNode node)
        {
        }

        public virtual void Apply(GameTime gameTime, ExTextureCardNode node)
        {
        }

        public virtual void Apply(GameTime gameTime, ExPointSpritePS node)
        {
        }

        public virtual void Apply(GameTime gameTime, ExMeshSpritePS node)
        {
        }

        /// <summary>
        /// Generic overload for user primitive nodes; T must be a value type, matching
        /// ExUserPrimitiveNode's constraint.
        /// </summary>
        public virtual void Apply<T>(GameTime gameTime, ExUserPrimitiveNode<T> node)
            where T : struct
        {
        }
        #endregion
    }
}
