/*
 * Draws a guide from the ship to the user's recent points and derives side planes for the triangle
 * those points would close. Update must run its three steps in order: UpdatePoints fills
 * m_listPoint, UpdateLines places a Point.MAX + 1 vertex line strip and Point.MAX lightning
 * segments from it, and UpdatePlanes builds up to three planes. The plane list is sent as
 * MSG_TRIANGLE_GUIDE every update, even when it is empty.
 */
using System;
using System.Collections.Generic;
using ExEngine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ExEngine.Graphics;
using ExEngine.SceneGraph;


namespace GarteRio
{
	public class GuideLine
	{
		User m_User;

		List<Point> m_listPoint;
		public List<Point> PointList { get { return m_listPoint; } }
		public int PointCount { get { return m_listPoint.Count; } }

		List<Plane> m_listPlane;
		public int PlaneCount { get { return m_listPlane.Count; } }

		ExPrimitiveNode m_Lines;

		List<GuideLineEffect> m_GuildLightningList;


		public GuideLine(User user)
		{
			m_User = user;

			m_listPoint = new List<Point>(Point.MAX);
			m_listPlane = new List<Plane>(Point.MAX);

			m_GuildLightningList = new List<GuideLineEffect>(Point.MAX);

			// The vertex count is fixed at Point.MAX + 1: the ship plus up to Point.MAX points.
			// Unused vertices are collapsed onto the ship instead of being removed.
			m_Lines = new ExPrimitiveNode("GuidLinePrimitiveNode", Point.MAX + 1, PrimitiveType.LineStrip);
			m_Lines.SetRenderState(ExRenderState.DepthBufferWriteEnable, false);

			for (int count = 0; count != Point.MAX + 1; count++)
				m_Lines.AddVertex(new VertexPositionColor(new Vector3(0, 0, 0), Color.Yellow));

			// for line
			for (int count = 0; count != Point.MAX; count++)
			{
				var linetem = new GuideLineEffect(new Vector3(0, 0, 0), new Vector3(0, 0, 0), 4.0f, 10.0f, "thin_Lightning-straight");
				linetem.Hide = true;
				m_GuildLightningList.Add(linetem);
			}
		}
		public void Show(bool bShow)
		{
			if (bShow)
			{
				ExScene.Render.AttachChild(m_Lines);
				for (int count = 0; count != Point.MAX; count++)
				{
					ExScene.Render.AttachChild(m_GuildLightningList[count]);
				}

			}
			else
			{
				ExScene.Render.DetachChild(m_Lines);
				for (int count = 0; count != Point.MAX; count++)
				{
					ExScene.Render.DetachChild(m_GuildLightningList[count]);
				}
			}
		}

		public void Update(Vector3 posShip)
		{
			UpdatePoints(posShip);
			UpdateLines(posShip);
			UpdatePlanes(posShip);
		}
		void UpdatePoints(Vector3 posShip)
		{
			m_listPoint.Clear();
			
			// With the ship inside a triangle the list stays empty, and the lines and planes
			// collapse or clear.
			if (m_User.CheckInsideTriangle(posShip))
				return;

			// pointset이 최대와 같다면..
			if (m_User.PointCountInSet >= Point.MAX)
			{
				Point pointOne, pointTwo;
				m_User.GetClosestLinePoints(posShip, out pointOne, out pointTwo);

				m_listPoint.Add(pointOne);
				m_listPoint.Add(pointTwo);
				return;
			}

			// 있는 대로 모두 넣어주기
			for (int count = 0; count != m_User.PointCountInSet; count++)
			{
				m_listPoint.Add(m_User.PointList[m_User.PointList.Count - 1 - count]);
			}
		}
		void UpdateLines(Vector3 posShip)
		{


			int count = 0;



			// start
			m_Lines.SetVertexPos(count, posShip);
			m_GuildLightningList[count].SetStart(posShip);

			count++;

			foreach (Point point in m_listPoint)
			{
				m_GuildLightningList[count - 1].SetEnd(point.GetWorldPos());

				m_GuildLightningList[count].SetStart(point.GetWorldPos());

				m_Lines.SetVertexPos(count, point.GetWorldPos());
				count++;
			}



			// end
			for (; count != Point.MAX + 1; count++)
			{

				m_Lines.SetVertexPos(count, posShip);
				m_GuildLightningList[count - 1].SetEnd(posShip);
			}

			// Zero points hides every segment, one point shows segment 0 only, and two points show
			// segments 0 to 2, the closed triangle. Other counts leave visibility as it was.
			if (m_listPoint.Count == 0)
			{
				for (int count_2 = 0; count_2 < m_GuildLightningList.Count; count_2++)
				{
					m_GuildLightningList[count_2].Hide = true;
				}
			}
			else if (m_listPoint.Count == 1)
			{
				
				for (int count_2 = 0; count_2 < m_GuildLightningList.Count; count_2++)
				{
					if (count_2 >= 1)
					{
						m_GuildLightningList[count_2].Hide = true;
					}
					else
					{
						m_GuildLightningList[count_2].Hide = false;
					}
				}
			}
			else if (m_listPoint.Count == 2)
			{
				for (int count_2 = 0; count_2 < m_GuildLightningList.Count; count_2++)
				{
					if (count_2 >= 3)
					{
						m_GuildLightningList[count_2].Hide = true;
					}
					else
					{
						m_GuildLightningList[count_2].Hide = false;
					}
				}
			}
			
		}


		void UpdatePlanes(Vector3 posShip)
		{
			if (m_listPoint.Count < Point.MAX - 1)
			{
				m_listPlane.Clear();
			}
			else
			{
				// Each edge of the triangle ship, p0, p1 gets a plane, and the third corner is
				// passed in to orient it.
				UpdatePlane(0, m_listPoint[0].GetWorldPos(), m_listPoint[1].GetWorldPos(), posShip);
				UpdatePlane(1, m_listPoint[1].GetWorldPos(), posShip, m_listPoint[0].GetWorldPos());
				UpdatePlane(2, posShip, m_listPoint[0].GetWorldPos(), m_listPoint[1].GetWorldPos());

				CheckValidPlanes();
			}

			ExSingleton<ExMessenger>.Instance.Send("MSG_TRIANGLE_GUIDE", m_listPlane);
		}
		void UpdatePlane(int index, Vector3 pos0, Vector3 pos1, Vector3 pos2)
		{
			// A zero-length edge is skipped, leaving the old plane at that index or a short list,
			// which CheckValidPlanes then clears.
			if (pos0 == pos1)
				return;

			// The third point moves only in Z, so the plane contains the edge and stands upright
			// along Z.
			Vector3 posTemp = new Vector3(pos0.X, pos0.Y, 1); //Z축만...
			Vector3 line_01 = pos1 - pos0, line_02 = posTemp - pos0;

			Plane temp = new Plane(posTemp, pos0, pos1);
			// Flips the plane when the opposite corner lies on its negative side, so the
			// triangle's inside is on the non-negative side of all three planes.
			if (temp.DotCoordinate(pos2) < 0)
				temp = new Plane(pos1, pos0, posTemp);

			if (index < m_listPlane.Count)
				m_listPlane[index] = temp;
			else
				m_listPlane.Add(temp);
		}
		void CheckValidPlanes()
		{
			// Too few planes, or two neighbouring planes with identical normals, clears the list.
			// Identical neighbouring normals mean parallel edges, so the triangle is degenerate.
			if (m_listPlane.Count < Point.MAX)
			{
				m_listPlane.Clear();
				return;
			}

			for (int count = 0; count != Point.MAX; count++)
			{
				if (m_listPlane[count].Normal == m_listPlane[(count + 1) % Point.MAX].Normal)
				{
					m_listPlane.Clear();
					break;
				}
			}
		}
	}
}
