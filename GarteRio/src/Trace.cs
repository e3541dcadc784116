/*
 * Runs a short-lived trace through a list of points. Callers add points with handles; Begin then
 * plays a triangle particle effect through the first three points, sends MSG_TRACE_BEGIN and
 * starts a sequence. That sequence waits WAIT_TIME seconds, sends MSG_TRACE_SHRINK with this
 * trace, then calls End. End clears the points, stops the sequence and effect, and sends
 * MSG_TRACE_END, so IsWaiting is true again.
 */
using System;
using System.Collections.Generic;
using ExEngine;
using ExEngine.SceneGraph;
using Microsoft.Xna.Framework;

namespace GarteRio
{
	public class Trace : IPoolable
	{
		/// <summary>
		/// This is the number of seconds the shrink sequence waits after Begin before it sends the
		/// shrink message.
		/// </summary>
		public const float WAIT_TIME = 3.0f;
		// 点の情報
		struct PointInfo
		{
			public int m_Handle;	// ポイントのハンドル
			public Vector3 m_Pos;	// ポイントの座標

			public PointInfo(int handle, Vector3 pos)
			{
				m_Handle = handle;
				m_Pos = pos;
			}
		}
		// トレース開始の待機中か？
		public bool IsWaiting()
		{
			// The list is empty when no points have been added since construction or since the
			// last End.
			return m_listPoint.Count == 0;
		}

		public Trace()
		{
			m_listPoint = new List<PointInfo>(Point.MAX);

			LoadModel();
			LoadInterval();
			LoadPrimitiveLines();
		}

		// モデルのロード
		private void LoadModel()
		{
			m_Root = new ExNode("TraceRootNode");
			// The trace effect is played and stopped on this node, which hangs under the render
			// scene.
			ExScene.Render.AttachChild(m_Root);
		}


		// Interval-Function
		private void LoadInterval()
		{
			m_ShrinkInv = new ExSequence();
			m_ShrinkInv.Add(new ExWaitInterval(WAIT_TIME));
			m_ShrinkInv.Add(new ExFuncInterval(SendShrinkMsg));
			m_ShrinkInv.Add(new ExFuncInterval(End));
		}

		private void LoadPrimitiveLines()
		{
		}
		// プリミティブの設定
		private void SetPrimitiveLines()
		{
		}
		// 表示/非表示
		private void Show(bool show)
		{
		}
		// 縮小開始のメッセージ送信
		private void SendShrinkMsg()
		{
			ExSingleton<ExMessenger>.Instance.Send<Trace>("MSG_TRACE_SHRINK", this);
		}



		// ポイントの追加
		public void AddPoint(int handle, Vector3 pos)
		{
			m_listPoint.Add(new PointInfo(handle, pos));
		}
		// ポイントの座標を返す
		public Vector3 GetPos(int index)
		{
			return m_listPoint[index].m_Pos;
		}
		// ポイントのハンドルを返す
		public int GetHandle(int index)
		{
			return m_listPoint[index].m_Handle;
		}


		// 始動
		public void Begin()
		{
			SetPrimitiveLines();
			Show(true);

			m_ShrinkInv.Play();
			PlayTraceEffect();
			ExSingleton<ExMessenger>.Instance.Send("MSG_TRACE_BEGIN");
		}

		// 終了
		public void End()
		{
			m_listPoint.Clear();

			Show(false);
			m_ShrinkInv.Stop();
			StopTraceEffect();
			
			ExSingleton<ExMessenger>.Instance.Send("MSG_TRACE_END");
		}

		private void StopTraceEffect()
		{
			if (m_Effect != null)
			{
				m_Effect.Stop(m_Root);
				m_Effect = null;
			}
		}

		private void PlayTraceEffect()
		{
			m_Effect = ExSingleton<EffectMan>.Instance.GetEffect(GameEffect.Type.TRIANGLE_TRACE) as ParticleEffect;
			// At least three points must be added before Begin; with fewer, indexing the list
			// throws.
			m_Effect.Play(m_Root, m_listPoint[0].m_Pos, m_listPoint[1].m_Pos, m_listPoint[2].m_Pos);
		}
		// 座標を格納している変数
		private List<PointInfo> m_listPoint;
		private ExSequence m_ShrinkInv;				// 縮小シーケンス

		private ExNode m_Root;
		private ParticleEffect m_Effect;
	}
}
