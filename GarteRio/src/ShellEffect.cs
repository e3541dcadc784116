/*
 * Spinning shell effect that attaches one ShellEffectBase node under a root given by the caller,
 * loops its Z rotation and starts it. Stop ends the shell and detaches it. IsWaiting follows the
 * shell's end flag.
 */
using ExEngine;
using ExEngine.Graphics;
using ExEngine.Helper;
using ExEngine.SceneGraph;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using System;
namespace GarteRio
{
    class ShellEffect : GameEffect
    {
        private ShellEffectBase m_Shell;
        private ExNode m_Root;
        private ExLerpVector3 m_RotateShell;
        private Action<Vector3> m_RotateAction;
        public override bool IsWaiting()
        {
            return m_Shell.isEnd;
        }
        public ShellEffect()
        {
            m_Shell = new ShellEffectBase("shell_base");
            m_RotateAction = new Action<Vector3>(RotateShell);
            // Loops a Z rotation from 0 to 360 with duration 5, applied through RotateShell.
            m_RotateShell = new ExLerpVector3(m_RotateAction, 5, Vector3.Zero, new Vector3(0f, 0f, 360f));
        }
        private void RotateShell(Vector3 rotate)
        {
            m_Shell.SetLocalRotate(rotate);
        }
        public void Play(ExNode root)
        {
            // The one shell node is moved to the new root, so an earlier root is stopped and
            // detached first.
            if (m_Root != null)
            {
                Stop();
            }
            m_Root = root;
            m_Root.AttachChild(m_Shell);
            m_RotateShell.Loop();
            m_Shell.Start();
        }
        public void Play(ExNode root, float sclae)
        {
            if (m_Root != null)
            {
                Stop();
            }
            m_Root = root;
            m_Root.AttachChild(m_Shell);
            // Base size is 12 times the factor, so 0.5 gives 6. The other overload leaves the
            // scale as it was last set.
            m_Shell.SetLocalScale(12 * sclae);
            m_RotateShell.Loop();
            m_Shell.Start();
        }
        public override void Stop()
        {
            m_Shell.End();
            m_RotateShell.Stop();
            if (m_Root != null)
            {
                m_Root.DetachChild(m_Shell);
                m_Root = null;
            }
        }
        /// <summary>
        /// Ignores requests from any root other than the current one.
        /// </summary>
        public void Stop(ExNode root)
        {
            if (m_Root == root)
            {
                Stop();
            }
        }
    }
}
