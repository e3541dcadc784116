/*
 * Keeps the outer edges of a user's set of triangles as a list of lines and answers which edge is
 * nearest a position. Adding a triangle toggles its edges: an edge already in the list is shared
 * with a neighbour and so is removed, otherwise it is added. Deleting a triangle removes its
 * listed edges and, for edges that were interior, adds back the neighbouring triangle's matching
 * edge. Each line also stores a third vertex so that distance checks know which side is inside.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace GarteRio
{
    public class OutLine
    {
        //member variable
        private struct Line
        {
            private Point m_Begin;
            private Point m_End;
            /// <summary>
            /// The triangle's vertex that is not on this line, used by Distance to tell the inner
            /// side from the outer.
            /// </summary>
            private Point m_Last;

            public Point Begin
            {
                get { return m_Begin; }
            }

            public Point End
            {
                get { return m_End; }
            }

            public Vector3 BeginPos
            {
                get { return m_Begin.GetWorldPos(); }
            }

            public Vector3 EndPos
            {
                get { return m_End.GetWorldPos(); }
            }

            public Vector3 LastPos
            {
                get { return m_Last.GetWorldPos(); }
            }

            public Line(Point point1, Point point2, Point point3)
            {
                m_Begin = point1;
                m_End = point2;
                m_Last = point3;
            }

            public float Distance(Vector3 pos)
            {
                Vector3 beginToEnd = EndPos - BeginPos;
                Vector3 beginToPos = pos - BeginPos;

                float beginProj = Vector3.Dot(beginToEnd, beginToPos) / beginToEnd.Length();
                // ratio is the projection's position along the segment: 0 at Begin and 1 at End.
                // For Begin (0,0), End (4,0) and pos (2,3), beginProj is 2, ratio is 0.5, and the
                // result is sqrt(13 - 4) = 3.
                float ratio = Vector3.Dot(beginToEnd, beginToPos) / beginToEnd.LengthSquared();

                // 먼저 수선의 내린 값이 선분 안에 들어갈 경우
                if (ratio >= -0.0001f && ratio <= 1.0001f)
                 {
                    return (float)Math.Sqrt(beginToPos.LengthSquared() - beginProj * beginProj);
                }
                else // 땅위에 놓여있는지 확인.
                {
                    Vector3 beginToLast = LastPos - BeginPos;
                    beginToEnd.Normalize();
                    beginToPos.Normalize();
                    beginToLast.Normalize();

                    // 방향이 겹치지 않는 위치에 있는게 확인되면 아웃.
                    if (Vector3.Cross(beginToEnd, beginToLast).Z * Vector3.Cross(beginToEnd, beginToPos).Z < 0f)
                    {
                        // Past an end, a position on the opposite side of the line from m_Last
                        // gets the distance to the nearer endpoint. On the same side the method
                        // returns float.MaxValue, so the line loses to any finite distance.
                        return (ratio < 0f) ? Vector3.Distance(BeginPos, pos) : Vector3.Distance(EndPos, pos);
                    }
                    else
                    {
                        return float.MaxValue;
                    }
                }
            }

            /// <summary>
            /// Lines match in either direction by point handle, so (A,B) equals (B,A).
            /// </summary>
            public bool CheckEqual(Point point1, Point point2)
            {
                // 정방 혹은 역방 비교
                if (m_Begin.Handle == point1.Handle && m_End.Handle == point2.Handle)
                {
                    return true;
                }
                else if (m_Begin.Handle == point2.Handle && m_End.Handle == point1.Handle)
                {
                    return true;
                }
                return false;
            }
        }

        private User m_User;
        private List<Line> m_listLine;

        //member function
        public OutLine(User user)
        {
            m_User = user;
            m_listLine = new List<Line>(Triangle.MAX * Point.MAX);
        }

        public void Clear()
        {
            m_listLine.Clear();
        }

        private void AddLine(Point begin, Point end, Point last)
        {
            Line newLine = new Line(begin, end, last);
            m_listLine.Add(newLine);
        }

        public void AddLines(Triangle newTriangle, Point newPoint)
        {
            for (int idx = 0; idx != Point.MAX; ++idx)
            {
                Point begin = newTriangle.ListPoint[idx];
                Point end = newTriangle.ListPoint[(idx + 1) % Point.MAX];
                Point last = newTriangle.ListPoint[(idx + 2) % Point.MAX];

                // Edges touching the new point are always added. Any other edge already in the
                // list is shared with an existing triangle, so CheckEraseLine removes it and it is
                // not added.
                if (begin.Handle == newPoint.Handle || end.Handle == newPoint.Handle)
                {
                    AddLine(begin, end, last);
                }
                else if (!CheckEraseLine(begin, end))
                {
                    AddLine(begin, end, last);
                }
            }
        }

        public void DelLines(Triangle delTriangle)
        {
            if (m_listLine.Count == 0)
            {
                return;
            }

            for (int idx = 0; idx != Point.MAX; ++idx)
            {
                Point begin = delTriangle.ListPoint[idx];
                Point end = delTriangle.ListPoint[(idx + 1) % Point.MAX];

                // An edge missing from the list was interior. Unless the triangle is SetCompleted,
                // the neighbour's matching line is added so the outline closes again. An edge that
                // was present is simply removed by the check.
                if(CheckEraseLine(begin, end) == false)
                {
                    // 찢어진 테두리가 완성된 상태가 아닐 때만 처리함.
                    if (delTriangle.SetCompleted == false)
                    {
                        Point newBegin, newEnd, newLast;
                        FindSharedPoint(delTriangle, begin, end, out newBegin, out newEnd, out newLast);
                        AddLine(newBegin, newEnd, newLast);
                    }
                }
            }
        }

        private void FindSharedPoint(Triangle delTriangle, Point begin, Point end, out Point newBegin, out Point newEnd, out Point newLast)
        {
            newBegin = null;
            newEnd = null;
            newLast = null;

            foreach (Triangle triangle in m_User.TriangleList)
            {
                // Takes the first other triangle in the user's list whose FindSharedPoint reports
                // a match; the outputs are whatever that call wrote.
                if (triangle != delTriangle && triangle.FindSharedPoint(begin, end, out newBegin, out newEnd, out newLast))
                {
                    break;
                }
            }
        }

        private bool CheckEraseLine(Point begin, Point end)
        {
            for (int idx = 0; idx != m_listLine.Count; ++idx) {
                if (m_listLine[idx].CheckEqual(begin, end)) {
                    // Returns at the first match, so each call removes at most one line.
                    m_listLine.Remove(m_listLine[idx]);
                    return true;
                }
            }
            return false;
        }

        public void GetClosestLinePoints(Vector3 pos, out Point begin, out Point end)
        {
            float length = float.MaxValue;
            int idxLine = -1;
            for (int idxLine2 = 0; idxLine2 != m_listLine.Count; ++idxLine2)
            {
                Line line = m_listLine[idxLine2];
                // Because the test uses <=, ties go to the later line, and if every line reports
                // float.MaxValue the last line is chosen. The list must hold at least one line,
                // since idxLine starts at -1.
                if (line.Distance(pos) <= length)
                {
                    idxLine = idxLine2;
                    length = m_listLine[idxLine2].Distance(pos);
                }
            }

            begin = m_listLine[idxLine].Begin;
            end = m_listLine[idxLine].End;
        }
    }
}
