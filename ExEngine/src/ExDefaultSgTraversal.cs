/*
 * Walks a scene graph depth-first and collects visible render nodes into one list, which both
 * renderable-list accessors return. Evaluate hands each node this functor and then recurses into
 * its children. Every render-node Apply overload funnels into ApplyRenderNode, which updates the
 * node unless the global pause flag is set and keeps it only if it is not hidden. A hidden parent
 * hides its subtree by setting Hide on visible children just while they are evaluated. Reset must
 * run between traversals, because otherwise the list keeps growing.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using ExEngine.Graphics;
using ExEngine.SceneGraph;
using Microsoft.Xna.Framework.Graphics;

namespace ExEngine
{
    public class ExDefaultSgTraversal : ExSceneGraphFunctor, ExIRenderableList   
    {
    #region Constant and Static Fields
    #endregion
    #region Field Region
    /// <summary>
    /// The one shared result list. ApplyRenderNode adds to it, only Reset empties it, and both
    /// accessors return it by reference, so callers see any later changes.
    /// </summary>
    protected List<ExRenderNode> nodeList = new List<ExRenderNode>();
    #endregion
    #region Property Region
    #endregion
    #region Constructor Region
    #endregion
    #region Method Region
    #region ExSceneGraphFunctor Members
    public override void Reset()
    {
        nodeList.Clear();
    }

    public override void Evaluate(GameTime gameTime, ExNode node)
    {
        // The node gets this functor before any child is visited.
        node.Apply(gameTime, this);
        ExNode child = null;
        // N caches ChildCount once at loop start, and null children are skipped.
        for (int i = 0, N = node.ChildCount; i < N; i++)
        {
            child = node.GetChild(i);
            if (null != child)
            {
                // A hidden parent forces Hide on a visible child only while that child's subtree
                // is evaluated, then clears it, so the child's own setting survives. The flag
                // stays set during the recursion, so the whole subtree counts as hidden. A child
                // that is already hidden is left untouched.
                if (node.Hide && !child.Hide)
                {
                    child.Hide = true;
                    Evaluate(gameTime, child);
                    child.Hide = false;
                }
                else
                {
                    Evaluate(gameTime, child);
                }
            }
        }

    }

    public override void Apply(GameTime gameTime, ExModelNode node)
    {
      ApplyRenderNode<ExModelNode>(gameTime, node);
    }

    public override void Apply(GameTime gameTime, ExDynamicModelNode node)
    {
      ApplyRenderNode<ExDynamicModelNode>(gameTime, node);
    }

    public override void Apply(GameTime gameTime, ExActorNode node)
    {
      // An actor is collected like any render node. Then the children attached under each of its
      // joints are evaluated, with the actor's Hide passed down in the same temporary way as in
      // Evaluate. The joint nodes themselves are not passed to Evaluate, only their children.
      ApplyRenderNode<ExActorNode>(gameTime, node);
      ExNode jointNode = null;
      ExNode childNode = null;
      // Null joints and null joint children are skipped.
      for (int i = 0; i < node.JointNodes.Length; i++)
      {
        jointNode = node.JointNodes[i];
        if (null != jointNode)
        {
          for (int k = 0; k < jointNode.ChildCount; k++)
          {
            childNode = jointNode.GetChild(k);
            if (null != childNode)
            {
              if (node.Hide && !childNode.Hide)
              {
                childNode.Hide = true;
                Evaluate(gameTime, childNode);
                childNode.Hide = false;
              }
              else
              {
                Evaluate(gameTime, childNode);
              }
            }
          }
        }
      }
    }

    public override void Apply(GameTime gameTime, ExTextNode node)
    {
      ApplyRenderNode<ExTextNode>(gameTime, node);
    }

    #endregion
    #region ExSceneGraphFunctor Member Protected
    
    public override void Apply(GameTime gameTime, ExTextureCardNode node)
    {
      ApplyRenderNode<ExTextureCardNode>(gameTime, node);
    }
    
    public override void Apply(GameTime gameTime, ExPrimitiveNode node)
    {
      ApplyRenderNode<ExPrimitiveNode>(gameTime, node);
    }
    
    public override void Apply(GameTime gameTime, ExPointSpritePS node)
    {
      ApplyRenderNode<ExPointSpritePS>(gameTime, node);
    }

    public override void Apply(GameTime gameTime, ExMeshSpritePS node)
    {
      ApplyRenderNode<ExMeshSpritePS>(gameTime, node);
    }

    public override void Apply<T>(GameTime gameTime, ExUserPrimitiveNode<T> node)
    {
      ApplyRenderNode<ExUserPrimitiveNode<T>>(gameTime, node);
    }


    protected virtual void ApplyRenderNode<T>(GameTime gameTime, T node) where T : ExRenderNode
    {
      // Hidden nodes are still updated unless paused, because Hide only decides whether the node
      // is listed.
      if (!ExFunction.Instance.IsPaused) { node.Update(gameTime); }
      if (!node.Hide) { nodeList.Add(node); }
    }

    #endregion
    #region ExIRenderableList Members

    /// <summary>
    /// The index is ignored; both accessors return the same single list.
    /// </summary>
    public virtual List<ExRenderNode> GetTraversalResult(int index)
    {
      return nodeList;
    }

    public virtual List<ExRenderNode> GetRenderList(int index)
    {
      return nodeList;
    }

    #endregion
    #endregion
    #region Constructor Region
    #endregion
  }
}
