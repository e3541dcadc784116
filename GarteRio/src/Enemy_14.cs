/*
 * A variant of Enemy_11 that patrols along Y instead of X and uses a closer probe sphere, -20
 * instead of -30. All movement and turning come from Enemy_11.
 */
using ExEngine;
using ExEngine.Graphics;
using ExEngine.SceneGraph;
using ExEngine.Helper;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace GarteRio
{
    class Enemy_14 : Enemy_11
    {

        #region Content Interface
        public override ScoreData.Source GetScoreType()
        {
            return ScoreData.Source.Enemy_14;
        }

        public override void Init(string type, bool test)
        {
            // Set before base.Init runs, so the -20 offset is already in place during it.
            CHANGE_DIRECTION_DISTANCE = -20;
            base.Init(type, test);
        }
        #endregion


        /// <summary>
        /// Heads toward y = 0, mirroring Enemy_11's choice on the Y axis.
        /// </summary>
        protected override void PickDirection()
        {
            if (Vector3.Dot(GetPos(), Vector3.UnitY) > 0)
            {
                m_Direction = -Vector3.UnitY;
            }
            else
            {
                m_Direction = Vector3.UnitY;
            }
        }
    }
}
