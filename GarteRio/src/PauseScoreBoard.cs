/*
 * Score board opened from the pause screen, with its intervals rebuilt to drive the pause menu as
 * well. Entering disables the pause keys, attaches the board under UI3d and fades the scene out
 * while the board flies in. Leaving reverses this, resets the pause state and re-enables the pause
 * keys. Leave is empty, so exit happens through the B button.
 */
using ExEngine;
using Microsoft.Xna.Framework;

namespace GarteRio
{
	class PauseScoreBoard : ScoreBoard
	{
		Pause pause;
		public PauseScoreBoard(Pause pause)
		{
			this.pause = pause;	

			BuildScene();

			LoadActions();
			LoadIntervals();
		}

		protected override void LoadIntervals()
		{
			// The endpoints start at zero and are set before each play, as OnBButtonDown shows.
			m_FlyInv = new GenInf<Vector3>(m_OnFly, m_FlyTime, Vector3.Zero, Vector3.Zero);

			m_LerpTextAlphaInv = new LerpSingleInf(m_OnFadeText, 0, 0, 0);
			m_LerpLeftArrowInv = new LerpSingleInf(m_OnFadeLeftArrow, 0, 0, 0);
			m_LerpRightArrowInv = new LerpSingleInf(m_OnFadeRightArrow, 0, 0, 0);
			// A page change flies the board while the text and arrows fade out, swaps the board
			// content, then fades back in. It reuses the same lerps, re-initialised by InitFadeIn.
			m_ChangePageInv = new ParallelInf(
				m_FlyInv, 
				new SequenceInf(
					new FuncInf(InitFadeOut),
					new ParallelInf(m_LerpTextAlphaInv, m_LerpLeftArrowInv, m_LerpRightArrowInv), 
					new FuncInf(RequestScoreBoard),
					new FuncInf(ReparentTextNodeToBoard), 
					new FuncInf(InitFadeIn),
					new ParallelInf(m_LerpTextAlphaInv, m_LerpLeftArrowInv, m_LerpRightArrowInv)
				)
			);

			m_EnterInv = new SequenceInf(
				new FuncInf<bool>(pause.EnableKeys, false),
				new FuncInf<bool>(AttachCards, true),
				new FuncInf(InitFadeOnEnter), 
				new FuncInf<bool>(pause.ShowButtonB, true),
				new ParallelInf(m_FlyInv, pause.FadeOutSceneInv, m_LerpLeftArrowInv, m_LerpRightArrowInv),
				new FuncInf(EnableKeys)
			);

			m_LeaveInv = new SequenceInf(
				new FuncInf(DisableKeys),
				new FuncInf(InitFadeOnLeave),
				new FuncInf<bool>(pause.ShowButtonB, false),
				new ParallelInf(m_FlyInv, pause.FadeInSceneInv, m_LerpLeftArrowInv, m_LerpRightArrowInv),
				new FuncInf<bool>(AttachCards, false),
				new FuncInf(pause.ResetState),
				new FuncInf<bool>(pause.EnableKeys, true)
			);
		}

		protected override void AttachCards(bool attach)
		{
			if(attach)
				ExSingleton<NextGenUtil>.Instance.UI3d.AttachChild(m_Root);
			else
				ExSingleton<NextGenUtil>.Instance.UI3d.DetachChild(m_Root);
		}

		protected override void OnBButtonDown()
		{			
			base.OnBButtonDown();
			// Stops the enter and page-change intervals first so they don't compete with the leave
			// sequence over m_FlyInv and the fades. The board then flies 20 units down from where
			// it is.
			m_EnterInv.Stop();
			m_FlyInv.Stop();
			m_FlyInv.Start = m_BoardRoot.GetLocalTranslate();
			m_FlyInv.End = m_FlyInv.Start + new Vector3(0, -20, 0);
			m_fadeOut = true;
			m_ChangePageInv.Stop();
			m_LeaveInv.Play();
		}

		public override void Leave()
		{
		}
	}
}
