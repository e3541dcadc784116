/*
 * Visits render nodes in the scene graph, updates each one unless the game is paused, and files
 * every visible node into a per-pass list by its tag bits. Renderers fetch a list through
 * GetRenderList with a RenderTag value; None and unknown tags fall back to the base list. Reset
 * empties all lists and disables the post-process node. A visible post-process node turns it on
 * again, so that pass runs only in frames that contain one.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using ExEngine;
using ExEngine.SceneGraph;

namespace GarteRio
{
    public class NextGenTraversal : ExDefaultSgTraversal
    {
        List<ExRenderNode> glowNodeList = new List<ExRenderNode>();
        List<ExRenderNode> backgroundNodeList = new List<ExRenderNode>();
        List<ExRenderNode> wallNodeList = new List<ExRenderNode>();
        List<ExRenderNode> wallEffectNodeList = new List<ExRenderNode>();
        List<ExRenderNode> effectsNodeList = new List<ExRenderNode>();
        List<ExRenderNode> postProcessNodeList = new List<ExRenderNode>(); 
        List<ExRenderNode> distortionMapNodeList = new List<ExRenderNode>();

        /// <summary>
        /// These are single-bit masks tested against node.Tag. A node with several bits set goes
        /// only to the first match in ApplyRenderNode's order; Tag 72 (64+8) lands in the
        /// background list only.
        /// </summary>
        uint glowTagValue = 4;
        uint backgroundTagValue = 8;
        uint wallTagValue = 16;
        uint wallEffectTagValue = 32;
        uint effectsTagValue = 64;
        uint postProcessTagValue = 128;
        uint distortionMapTagValue = 256;

        public override void Reset()
        {
            ExSingleton<NextGenUtil>.Instance.PostProcessRenderNode.IsEnabled = false;
            glowNodeList.Clear();
            backgroundNodeList.Clear();
            wallNodeList.Clear();
            wallEffectNodeList.Clear();
            effectsNodeList.Clear();
            postProcessNodeList.Clear();
            distortionMapNodeList.Clear();
            base.Reset();
        }

        /// <summary>
        /// Hidden nodes are still updated but never listed.
        /// </summary>
        protected override void ApplyRenderNode<T>(GameTime gameTime, T node)
        {
            if (!ExSingleton<ExFunction>.Instance.IsPaused)
            {
                node.Update(gameTime);
            }
            
            if (!node.Hide)
            {
                // Glow nodes also go into the base list, so they are drawn in the normal pass as
                // well.
                if ((node.Tag & glowTagValue) != 0)
                {
                    glowNodeList.Add(node);
                    nodeList.Add(node);
                }
                else if ((node.Tag & backgroundTagValue) != 0)
                {
                    backgroundNodeList.Add(node);
                }
                else if ((node.Tag & wallTagValue) != 0)
                {
                    wallNodeList.Add(node);
                }
                else if ((node.Tag & wallEffectTagValue) != 0)
                {
                    wallEffectNodeList.Add(node);
                }
                else if ((node.Tag & effectsTagValue) != 0)
                {
                    effectsNodeList.Add(node);
                }
                else if ((node.Tag & distortionMapTagValue) != 0)
                {
                    distortionMapNodeList.Add(node);
                }
                else if ((node.Tag & postProcessTagValue) != 0)
                { 
                    postProcessNodeList.Add(node);
                    ExSingleton<NextGenUtil>.Instance.PostProcessRenderNode.IsEnabled = true;
                }
                else
                {
                    nodeList.Add(node);
                }
            }
        }

        public override List<ExRenderNode> GetRenderList(int index)
        {
            // Returns the traversal's own lists, not copies, so they stay valid until the next
            // Reset.
            RenderTag tag = (RenderTag)index;
            switch (tag)
            {
                case RenderTag.Glow:
                    return glowNodeList;
                case RenderTag.Background:
                    return backgroundNodeList;
                case RenderTag.Wall:
                    return wallNodeList;
                case RenderTag.WallEffect:
                    return wallEffectNodeList;
                case RenderTag.Effects:
                    return effectsNodeList;
                case RenderTag.PostProcess:
                    return postProcessNodeList;
                case RenderTag.DistortionMap:
                    return distortionMapNodeList;
                case RenderTag.None:
                default:
                    return base.GetRenderList(index);
            }
        }
    }
}
