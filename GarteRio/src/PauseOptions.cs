/*
 * An options screen shown from the pause menu and attached under the 3D UI root. Its own intervals
 * order the pause keys, the B prompt, and a fly animation that runs alongside the pause scene
 * fade. Leaving stores the music and sound-effect bar scales as volumes in DataMan.
 */
using ExEngine;
using ExEngine.SceneGraph;
using ExEngine.Graphics;

using ExEngine.Helper;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace GarteRio
{
    class PauseOptions : Options
    {
        Pause pause;

        public PauseOptions(Pause pause)
        {
            this.pause = pause;
            SetupAudio();

            BuildScene();
            LoadActions();
            LoadIntervals();
        }

        protected override void LoadIntervals()
        {
            // One fly interval is shared by the enter and leave sequences. It starts with zero end
            // points, and OnBButtonDown sets them before leaving.
            m_FlyInv = new GenInf<Vector3>(
                m_OnFly, 0.8f, 
                Vector3.Zero,
                Vector3.Zero);

            // Pause keys are disabled before the cards attach, and this screen's keys are enabled
            // only after the fly and fade finish.
            m_EnterInv = new SequenceInf(
                new FuncInf<bool>(pause.EnableKeys, false),
                new FuncInf<bool>(AttachCards, true),
                new FuncInf<bool>(pause.ShowButtonB, true),
                new ParallelInf(
                    m_FlyInv,
                    pause.FadeOutSceneInv
                ),
                new FuncInf(EnableKeys)
            );

            // Mirrors entry in reverse: this screen's keys go off first, the cards detach after
            // the fly and fade-in, and then the pause state is reset and its keys enabled.
            m_LeaveInv = new SequenceInf(
                new FuncInf(DisableKeys),
                new FuncInf<bool>(pause.ShowButtonB, false),
                new ParallelInf(
                    m_FlyInv,
                    pause.FadeInSceneInv
                ),
                new FuncInf<bool>(AttachCards, false),
                new FuncInf(pause.ResetState),
                new FuncInf<bool>(pause.EnableKeys, true)
            );


            m_FadeMusicBarInv = new LerpSingleInf(m_OnFadeMusicBar, 0.2f, 0.0f, 0.0f);
            m_FadeSfxBarInv = new LerpSingleInf(m_OnFadeSfxBar, 0.2f, 0.0f, 0.0f);
            
            
        }

        protected override void AttachCards(bool attach)
        {
            if (attach)
            {
                ExSingleton<NextGenUtil>.Instance.UI3d.AttachChild(m_Root);
            }
            else
            {
                ExSingleton<NextGenUtil>.Instance.UI3d.DetachChild(m_Root);
            }
        }

        protected override void OnBButtonDown()
        {
            base.OnBButtonDown();

            m_EnterInv.Stop();
            m_FlyInv.Stop();

            // The leave fly starts from wherever the root is now, so an interrupted entry leaves
            // from its current spot, and it ends 20 units lower on Y.
            m_FlyInv.Start = m_Root.GetLocalTranslate();
            m_FlyInv.End = m_FlyInv.Start + new Vector3(0, -20.0f, 0.0f);

            m_LeaveInv.Play();
        }

        public override void Enter()
        {
            base.Enter();
        }

        /// <summary>
        /// Saves the music and sound-effect bar scales as the background and effect volumes when
        /// the screen is left.
        /// </summary>
        public override void Leave()
        {
            ExSingleton<DataMan>.Instance.VolumeBG = controlBar[(int)BarOption.Music].Scale;
            ExSingleton<DataMan>.Instance.VolumeFX = controlBar[(int)BarOption.SoundFx].Scale;
        }
    }

}
