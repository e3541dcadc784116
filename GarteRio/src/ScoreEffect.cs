/*
 * Shows a floating "+score" label, with an optional "xcombo" label beside it, at a given position.
 * Play builds both strings, places the root, attaches it to the render scene and starts a
 * one-second sequence. The sequence raises the root 20 units and then calls Stop, which detaches
 * it again. The instance counts as waiting (free for reuse) once that sequence has stopped.
 */
using ExEngine;
using ExEngine.SceneGraph;
using ExEngine.Graphics;
using Microsoft.Xna.Framework;
using System.Text;

namespace GarteRio
{
	public class ScoreEffect : GameEffect
	{
		public override bool IsWaiting()
		{
			return ( m_PlayInv.GetStatus() == ExInterval.Status.Stop );
		}

		public ScoreEffect()
		{
            // create scene
            m_Root = new ExNode("ScoreEffect");

			m_TextScore = new ExTextNode(	"ScoreTextEffect", ExSingleton<ExContent>.Instance.Load<ExSpriteFont>("Fonts\\misoRegular"),
										"",
										true, ExTextHint.Text3D, ExPivotHint.Left );
			m_TextScore.SetRenderState( ExRenderState.DepthBufferEnable, false );
            m_TextScore.SetLocalScale(50.0f);

			m_Root.AttachChild( m_TextScore );

			m_TextCombo = new ExTextNode(	"ComboTextEffect", ExSingleton<ExContent>.Instance.Load<ExSpriteFont>("Fonts\\misoRegular"),
									"",
										true, ExTextHint.Text3D, ExPivotHint.Left );
			m_TextCombo.SetRenderState( ExRenderState.DepthBufferEnable, false );
            m_TextCombo.SetLocalScale(55.0f);
			m_TextCombo.ColorScale = new Vector4( 0.5f, 1f, 0f, 1f );

			m_Root.AttachChild( m_TextCombo );

			// define move interval
			Vector3 dummy	= new Vector3( 0.0f, 0.0f, 0.0f );

			// The positions given here are placeholders; Play sets the real start and end before
			// each run.
			m_PlayInv = new ExSequence(
                                new ExPosInterval(m_Root, 1.0f, dummy, dummy),
                                new ExFuncInterval(()=>{Stop();})
			);

			// string builder
			m_StringBuidler = new StringBuilder( 32 );
		}

		public void Play( Vector3 pos, int score, int combo )
		{
            // Clearing and refilling the one builder reuses it for both labels.
            m_StringBuidler.Remove(0, m_StringBuidler.Length);
            m_StringBuidler.Append("+");
            StateUtil.AppendNum(m_StringBuidler, score);
            m_TextScore.SetText(m_StringBuidler);

            m_StringBuidler.Remove(0, m_StringBuidler.Length);
			m_StringBuidler.Append( "x" );
            StateUtil.AppendNum(m_StringBuidler, combo);
			m_TextCombo.SetText( m_StringBuidler );
			// Shifts the combo label right of the score text, further for wider scores. For
			// example, a score of 150 puts it at x 17, and 40 puts it at x 14.
			m_TextCombo.SetLocalTranslate( new Vector3( score >= 100 ? 17f : 14f, 0f, 0f ) );
			// A combo of 0 or 1 shows only the score label.
			m_TextCombo.Hide = ( combo < 2 );

			m_Root.SetLocalTranslate( pos );
			ExScene.Render.AttachChild( m_Root );

			// Start position
			ExPosInterval posInv = m_PlayInv.Children[0] as ExPosInterval;
			// This must follow SetLocalTranslate so the rise starts at pos. For example, pos (10,
			// 5, 0) rises to (10, 25, 0).
			posInv.Start = m_Root.GetLocalTranslate();
			posInv.End = new Vector3( posInv.Start.X, posInv.Start.Y + 20.0f, posInv.Start.Z );

			// efffect
			m_PlayInv.Play();
		}

		/// <summary>
		/// Called both by the sequence's final step and from outside, so it must work while the
		/// sequence is running.
		/// </summary>
		public override void Stop()
		{			
			m_PlayInv.Stop();
			ExScene.Render.DetachChild( m_Root );
		}

		ExNode m_Root;

		// It might be better to use separate effect instances rather than using one with two nodes.
		ExTextNode m_TextScore;
		ExTextNode m_TextCombo;
		ExSequence m_PlayInv;

		StringBuilder m_StringBuidler;
	}
}
