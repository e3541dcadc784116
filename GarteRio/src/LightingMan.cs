/*
 * Tracks live triangles through messenger events and keeps a light position at the average of
 * their centroids. Every change broadcasts MSG_ENEMY_UPDATELIGHTING so listeners can reread
 * LightPos. Shrink, broken and eaten messages remove a triangle; level start, level clear and ship
 * death clear them all. The handlers are bound to delegate fields in the constructor, so
 * UnregisterMessages passes the same instances that RegisterMessages added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ExEngine;
using ExEngine.Graphics;
using ExEngine.SceneGraph;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GarteRio
{
	/// <summary>
	/// handles the dynamic lighting in the game
	/// </summary>
	public class LightingMan : ExSingleton<LightingMan>
	{
		private List<Triangle> activeTriangles;
		private Vector3 lightPos;

		public Vector3 LightPos { get { return lightPos; } }
		public int ActiveTriCount { get { return activeTriangles.Count; } }

		public LightingMan()
		{
			activeTriangles = new List<Triangle>();
			
			m_OnTriangleCreate = OnTriangleCreate;
			m_OnTriangleDestroy = OnTriangleDestroy;
			m_OnTriangleEaten = OnTriangleEaten;

			m_Reset = Reset;
			m_ResetInt = ResetInt;
		}

		public void RegisterMessages()
		{
			ExSingleton<ExMessenger>.Instance.Register(Config.MSG_TRIANGLE_CREATE, m_OnTriangleCreate);
			ExSingleton<ExMessenger>.Instance.Register(Config.MSG_TRIANGLE_SHRINK, m_OnTriangleDestroy);
			ExSingleton<ExMessenger>.Instance.Register(Config.MSG_TRIANGLE_BROKEN, m_OnTriangleDestroy);
			ExSingleton<ExMessenger>.Instance.Register(Config.MSG_TRIANGLE_EATEN, m_OnTriangleEaten);

			ExSingleton<ExMessenger>.Instance.Register(Config.MSG_LEVEL_START, m_ResetInt);
			ExSingleton<ExMessenger>.Instance.Register(Config.MSG_LEVEL_CLEAR, m_Reset);
			ExSingleton<ExMessenger>.Instance.Register(Config.MSG_SHIP_DIE, m_Reset);
		}

		public void UnregisterMessages()
		{
			ExSingleton<ExMessenger>.Instance.UnRegister(Config.MSG_TRIANGLE_CREATE, m_OnTriangleCreate);
			ExSingleton<ExMessenger>.Instance.UnRegister(Config.MSG_TRIANGLE_SHRINK, m_OnTriangleDestroy);
			ExSingleton<ExMessenger>.Instance.UnRegister(Config.MSG_TRIANGLE_BROKEN, m_OnTriangleDestroy);
			ExSingleton<ExMessenger>.Instance.UnRegister(Config.MSG_TRIANGLE_EATEN, m_OnTriangleEaten);

			ExSingleton<ExMessenger>.Instance.UnRegister(Config.MSG_LEVEL_START, m_ResetInt);
			ExSingleton<ExMessenger>.Instance.UnRegister(Config.MSG_LEVEL_CLEAR, m_Reset);
			ExSingleton<ExMessenger>.Instance.UnRegister(Config.MSG_SHIP_DIE, m_Reset);
		}

		private void UpdateLightPos()
		{
			lightPos = Vector3.Zero;

			// With no triangles the light stays at the origin, which also avoids dividing by zero.
			if (activeTriangles.Count == 0)
			{
				return;
			}

			// Each triangle contributes the mean of its three vertex world positions. Example:
			// centroids (0,0,0) and (4,2,0) give a lightPos of (2,1,0).
			for (int i = 0; i < activeTriangles.Count; i++)
			{
				Triangle t = activeTriangles[i];
				lightPos += (t.ListPoint[0].GetWorldPos()
					+ t.ListPoint[1].GetWorldPos()
					+ t.ListPoint[2].GetWorldPos())/3.0f;
			}
			lightPos /= activeTriangles.Count;
		}
		
		System.Action<Triangle> m_OnTriangleCreate;
		void OnTriangleCreate(Triangle triangle)
		{	
			// Duplicate create messages are ignored, so each triangle is counted once.
			if (activeTriangles.Contains(triangle))
				return;

			activeTriangles.Add(triangle);
			UpdateLightPos();
			ExSingleton<ExMessenger>.Instance.Send(Config.MSG_ENEMY_UPDATELIGHTING);
		}

		System.Action<Triangle> m_OnTriangleDestroy;
		void OnTriangleDestroy(Triangle triangle)
		{			
			// Removing an untracked triangle changes nothing in the list, but the light is still
			// recomputed and the message is still sent.
			activeTriangles.Remove(triangle);
			UpdateLightPos();
			ExSingleton<ExMessenger>.Instance.Send(Config.MSG_ENEMY_UPDATELIGHTING);
		}
		
		System.Action<Triangle, ExColNode> m_OnTriangleEaten;
		/// <summary>
		/// The eating node is ignored; any eat removes the triangle.
		/// </summary>
		void OnTriangleEaten(Triangle triangle, ExColNode colNode)
		{			
			OnTriangleDestroy(triangle);
		}

		System.Action<int> m_ResetInt;
		System.Action m_Reset;
		public void Reset()
		{
			activeTriangles.Clear();
			lightPos = Vector3.Zero;
			ExSingleton<ExMessenger>.Instance.Send(Config.MSG_ENEMY_UPDATELIGHTING);
		}
		/// <summary>
		/// Adapter for the int-payload level-start message; the value is unused.
		/// </summary>
		void ResetInt(int i) { Reset(); }
	}
}
