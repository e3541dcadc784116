/*
 * Blinks a centred "warning" card from the evolution atlas in the 2D scene. A looping sequence
 * hides and shows the card every 0.3 seconds, and a second sequence calls Stop after 4 seconds.
 * Play calls Stop first, so calling it while the effect is showing restarts it cleanly.
 */
using Microsoft.Xna.Framework;
using ExEngine;
using ExEngine.SceneGraph;
using ExEngine.Graphics;

namespace GarteRio
{
	class WarningEffect : GameEffect
	{
		const float PLAY_TIME     = 4f;
		const float INTERVAL_TIME = 0.3f;
		static Vector3 CARD_POS = new Vector3( 0, 0.3f, 0 );

		ExAtlasCardNode m_Warning;
		ExSequence m_PlayInv;
		ExSequence m_StopInv;

		public override bool IsWaiting()
		{
			return true;
		}

		public WarningEffect()
		{
			LoadTexture();
			LoadInterval();
		}

		private void LoadTexture()
		{
			ExTextureAtlas atlas = ExSingleton<ExContent>.Instance.Load<ExTextureAtlas>( "Images\\Evolution\\evolutionAtlas" );
			// The card starts hidden and is only attached to the scene while playing.
			m_Warning = new ExAtlasCardNode( atlas, "warning", ExTextureCardHint.KeepSizeRender2d, ExPivotHint.Center );
			m_Warning.SetAlphaBlending( ExAlphaBlendingMode.Translucent );
			m_Warning.SetRenderState( ExRenderState.AlphaBlendEnable, true );
			m_Warning.SetRenderState( ExRenderState.DepthBufferEnable, false );
			m_Warning.SetLocalTranslate( CARD_POS );
			m_Warning.Hide = true;
		}

		private void LoadInterval()
		{
			// Each loop pass waits with the card hidden, shows it for 0.3 s, then hides it.
			m_PlayInv = new ExSequence(
				new ExWaitInterval( INTERVAL_TIME ),
				new ExFuncInterval(() => m_Warning.Hide = false ),
				new ExWaitInterval( INTERVAL_TIME ),
				new ExFuncInterval(() => m_Warning.Hide = true )
				);

			// Ends the effect by itself after PLAY_TIME.
			m_StopInv = new ExSequence(
				new ExWaitInterval( PLAY_TIME ),
				new ExFuncInterval(() => Stop() )
				);
		}

		public void Play()
		{
			Stop();
			ExScene.Render2d.AttachChild ( m_Warning );
			m_PlayInv.Loop();
			m_StopInv.Play();
		}

		/// <summary>
		/// Hides the card, halts both sequences and detaches it, which leaves the effect ready for
		/// another Play.
		/// </summary>
		public override void Stop()
		{
			m_Warning.Hide = true;
			m_PlayInv.Stop();
			m_StopInv.Stop();
			ExScene.Render2d.DetachChild( m_Warning );
		}

		/// <summary>
		/// Reports stopped based on the blink loop's status.
		/// </summary>
		public bool IsStop()
		{
			return m_PlayInv.GetStatus() == ExInterval.Status.Stop;
		}
	}
}
