/*
 * Shows a target marker in the scene. The constructor builds one TargetFX, and each Play call
 * reuses it: Play places it at a position, sizes it from a radius, starts it and attaches it under
 * the given node. Stop detaches and ends the marker. The parent node stored by Play lets the
 * root-checking Stop overload end the effect only when it hangs under that root. IsWaiting reports
 * the effect free for reuse once the marker is both detached and ended.
 */
using Microsoft.Xna.Framework;

using ExEngine;
using ExEngine.SceneGraph;

namespace GarteRio
{
    /// <summary>
    /// A preset combination of effects indicating where is the target
    /// 指示场景中目标物体的预置效果组
    /// </summary>
    public class EnemyIndicatorEffect : GameEffect
    {
        private TargetFX m_targetFx;
        private ExNode m_parent;
        private float m_zAxisOffset;  // 坐标偏移, 保证在z轴方向画在最上层

        public override bool IsWaiting()
        {
            // Both must hold: a marker that has ended but is still attached, or detached but still
            // running, is not reported as waiting.
            return m_targetFx.Parent == null && m_targetFx.IsEnd;
        }

        public EnemyIndicatorEffect(string texture, float scale, float zTranslate)
        {
            m_targetFx = new TargetFX(texture, 1.0f, scale);
            m_zAxisOffset = zTranslate;
        }

        public void Play(ExNode root, Vector3 pos, float radius )
        {
            m_parent = root;
            m_targetFx.SetLocalTranslate(pos);
            // The full position is set first, then only Z is overwritten with the offset added, so
            // X and Y come from pos unchanged.
            m_targetFx.SetLocalTranslateZ(pos.Z + m_zAxisOffset);
            // Radius is scaled by 20 and clamped to 30..50: radius 1 gives 20, raised to 30;
            // radius 2 gives 40, kept; radius 3 gives 60, lowered to 50.
            float spriteSize = radius * 20;
            if (spriteSize < 30)
                spriteSize = 30;
            else if (spriteSize > 50)
                spriteSize = 50;
            m_targetFx.SetPointSpriteSize(spriteSize);
            m_targetFx.Start();
            m_parent.AttachChild(m_targetFx);
        }

        public override void Stop()
        {
            // The null check makes a repeated Stop skip the detach, while End is still called each
            // time.
            if (m_parent != null)
            {
                m_parent.DetachChild(m_targetFx);
                m_parent = null;
            }
            m_targetFx.End();
        }

        /// <summary>
        /// 以附属关系中断本效果
        /// </summary>
        public void Stop(ExNode root)
        {
            // Reference comparison: a call with any other node leaves the effect running.
            if (m_parent == root)
            {
                Stop();
            }
        }
    }
}
