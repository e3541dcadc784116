/*
 * Supplies particle emission positions from three stored points that start at the origin and are
 * replaced by SetTrianglePos. In fixed mode a random corner is returned; otherwise a point is
 * picked on the segment between two corners, so positions lie on the triangle's edges, not inside
 * it. Both GetNextLocation overloads use the same logic and ignore the index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using ExEngine.Helper;

namespace ExEngine.SceneGraph
{
    /// <summary>
    /// emit particles from a triangle , which specified by its 3 points
    /// </summary>
    class ExTriangleEmitter : ExParticleEmitterShape
    {
        List<Vector3> m_TrianglePoints; // store 3 pionts
        private bool m_FixedPoints; // recalculate or not.

        //constructor
        public ExTriangleEmitter()
        {
            m_TrianglePoints = new List<Vector3>(3);
            for (int i = 0; i < 3; i++)
            {
                m_TrianglePoints.Add(Vector3.Zero); // default（0，0，0）
            }
        }

        /// <summary>
        /// get next location for emitter
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public override Vector3 GetNextLocation(int index)
        {
            if (m_FixedPoints)
            {
                int index1 = ExMathHelper.Random(0, 2);
                return m_TrianglePoints[index1];
            }
            //choose 2 points random
            int index_a = ExMathHelper.Random(0, 2);  // 0,1,2
            // Adding an offset of 1 or 2 modulo 3 keeps the second corner from matching the first;
            // for example a=2 with offset 2 gives b=1.
            int index_b = (ExMathHelper.Random(1, 2) + index_a) % 3;

            // 0 returns the first corner, 1 the second, and values between slide along the edge.
            float psuedoParameter = ExMathHelper.Random(0.0f, 1.0f);

            return Vector3.Lerp(m_TrianglePoints[index_a], m_TrianglePoints[index_b], psuedoParameter);
        }

        /// <summary>
        /// get next location for emitter
        /// </summary>
        /// <param name="index"></param>
        public override void GetNextLocation(int index, out Vector3 nextLocation)
        {
            // Same selection as the returning overload, written to the out parameter instead.
            if (m_FixedPoints)
            {
                int index1 = ExMathHelper.Random(0, 2);
                nextLocation = m_TrianglePoints[index1];
                return;
            }
            //choose 2 points random
            int index_a = ExMathHelper.Random(0, 2);  // 0,1,2
            int index_b = (ExMathHelper.Random(1, 2) + index_a) % 3;

            float psuedoParameter = ExMathHelper.Random(0.0f, 1.0f);

            nextLocation = Vector3.Lerp(m_TrianglePoints[index_a], m_TrianglePoints[index_b], psuedoParameter);
        }

        public override void SetTrianglePos(List<Vector3> points, bool fixedPoints)
        {
            // Copies one entry per stored point, so the list needs at least three entries, and any
            // extra entries are ignored.
            for (int i = 0; i < m_TrianglePoints.Count; i++)
                m_TrianglePoints[i] = points[i];

            // The flag switches both overloads between corner-only and edge sampling.
            m_FixedPoints = fixedPoints;
        }

    }

}
