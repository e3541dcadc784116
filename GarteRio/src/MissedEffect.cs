/*
 * Floating "MISSED" text. Play places it at the given position, attaches it to the render root and
 * drifts it 20 units up over one second, while a one-second sequence calls Stop to detach it. The
 * effect reports waiting whenever that sequence is stopped.
 */
using ExEngine;
using ExEngine.SceneGraph;
using Microsoft.Xna.Framework;

namespace GarteRio
{
	public class MissedEffect : GameEffect
	{	
		ExTextNode m_Text;
		ExSequence m_PlayInv;
		ExPosInterval m_PosInv;

		public override bool IsWaiting() {	return m_PlayInv.GetStatus()==ExInterval.Status.Stop; }

		public MissedEffect()
		{
			m_Text = new ExTextNode("MissedEffect", 
				ExSingleton<ExContent>.Instance.Load<ExSpriteFont>(@"Fonts\misoRegular"), "MISSED", false, ExTextHint.Text3D, ExPivotHint.Center);
			m_Text.SetRenderState(ExEngine.Graphics.ExRenderState.DepthBufferEnable, false);
			m_Text.SetLocalScale(50);

			m_PlayInv = new ExSequence(new ExWaitInterval(1), new ExFuncInterval(Stop));
			m_PosInv = new ExPosInterval(m_Text, 1, Vector3.Zero, Vector3.Zero);
		}

		public void Play(Vector3 pos)
		{
			m_Text.SetLocalTranslate(pos);
			ExScene.Render.AttachChild(m_Text);
			
			m_PlayInv.Play();			
			// Start is read after SetLocalTranslate, so the drift begins at the given position.
			m_PosInv.Start = m_Text.GetLocalTranslate(); ;
			m_PosInv.End = new Vector3(m_PosInv.Start.X, m_PosInv.Start.Y + 20, m_PosInv.Start.Z);
			m_PosInv.Play();
		}

		public override void Stop()
		{
			m_PlayInv.Stop();
			m_PosInv.Stop();

			ExScene.Render.DetachChild(m_Text);			
		}

		public bool IsStop()
		{
			return m_PlayInv.GetStatus()==ExInterval.Status.Stop;
		}
	}
}
