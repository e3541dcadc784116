/*
 * Wraps one ConvexPointCloserFX node. Play attaches it under a root and starts it, Stop detaches
 * and ends it, and Stop(root) acts only for the current root. IsWaiting is true while the node has
 * no parent, which is before Play or after Stop.
 */
using System;
using Microsoft.Xna.Framework;

using ExEngine;
using ExEngine.SceneGraph;

namespace GarteRio
{
    class RotatingQuadEffect : GameEffect
    {
        ConvexPointCloserFX m_CPCFx;
        ExNode m_Root;
        private bool m_isEnd;
        public bool IsEnd
        {
            get { return m_isEnd; }
            set { m_isEnd = value; }
        }
        
        public override bool IsWaiting()
        {
            return m_CPCFx.Parent == null;
        }

        public RotatingQuadEffect(String textureKey, float rotateSpeed)
        {
            m_CPCFx = new ConvexPointCloserFX(textureKey, rotateSpeed);
        }

        public void Play(ExNode root)
        {
            m_isEnd = false;
            m_Root = root;
            m_Root.AttachChild(m_CPCFx);
            m_CPCFx.Start();
        }

        public override void Stop()
        {
            m_isEnd = true;
            if (m_Root != null)
            {
                m_Root.DetachChild(m_CPCFx);
                m_Root = null;
            }
            // End runs even when nothing was attached.
            m_CPCFx.End();
        }

        public void Stop(ExNode root)
        {
            if (m_Root == root)
            {
                Stop();
            }
        }
    }
}
