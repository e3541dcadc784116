/*
 * An enemy that drifts upward from a random point on the bottom edge and wraps back to the bottom
 * once it passes the top. Begin enters the Float state and places it. While it floats, a looping
 * sequence may pick a new random heading every 0.33 seconds, and Steer and Move advance it each
 * frame.
 */
using System.Xml.Serialization;

using Microsoft.Xna.Framework;
using ExEngine;


namespace GarteRio
{
    // Enemy_5
    class Enemy_5 : Enemy
    {
        #region States.

        // Float
        private const string STATE_FLOAT = "STATE_FLOAT";
        /// <summary>
        /// Waits TERM_UPDATE_DIRECTION seconds and then calls UpdateDirection. EnterFloat starts it
        /// with Loop and LeaveFloat stops it, so retargeting only happens in the Float state.
        /// </summary>
        private ExSequence m_DirectionInv;
        private const float TERM_UPDATE_DIRECTION = 0.33f;
        private const double PROB_UPDATE_DIRECTION = 0.5;

        #endregion

        public override ScoreData.Source GetScoreType()
        {
            return ScoreData.Source.Enemy_5;
        }
        
        public override void Init(string type, bool test)
        {
            base.Init(type, test);

            // Intervals.
            LoadInterval();            
        }

        protected override void LoadFSM()
        {
            base.LoadFSM();
            
            m_FSM.AddState(STATE_FLOAT, EnterFloat, UpdateFloat, LeaveFloat);
        }

        private void LoadInterval()
        {
            m_DirectionInv = new ExSequence(new ExWaitInterval(TERM_UPDATE_DIRECTION),
                                            new ExFuncInterval(UpdateDirection));
        }

        public void UpdateDirection()
        {
            // NextDouble is in [0, 1), so with 0.5 about half of the interval ticks pick a new
            // heading.
            if (Main.random.NextDouble() <= PROB_UPDATE_DIRECTION)
            {
                SetRandomDirection();
            }
        }

        private void SetRandomDirection()
        {
            // The target X comes from the level's horizontal span, with an exclusive upper bound:
            // a width of 100 gives -50..49. Y sits at twice the world height, above the top wrap
            // line. Subtracting the current position turns that point into a heading from the
            // enemy.
            m_Direction.X = Main.random.Next((int)(-Config.LEVEL_WIDTH / 2.0f), (int)(Config.LEVEL_WIDTH / 2.0f));
            m_Direction.Y = Config.WORLD_HEIGHT * 2.0f;
            m_Direction -= m_Root.GetLocalTranslate();
        }
        
        public override void Begin(Vector3 pos)
        {
            base.Begin(pos);

            // FSM.
            m_FSM.SetState(STATE_FLOAT);

            // ResetPos must run before SetRandomDirection, because the heading is measured from
            // the position that ResetPos sets.
            ResetPos();
            SetRandomDirection();
        }

        private void OnShipPos(PlayerIndex index, Vector3 pos)
        {
            m_Direction = pos;
        }

        private void ResetPos()
        {
            Vector3 newPos = new Vector3();

            // Position.
            newPos.X = Main.random.Next((int)(-Config.LEVEL_WIDTH / 2.0f), (int)(Config.LEVEL_WIDTH / 2.0f));
            newPos.Y = -Config.WORLD_HEIGHT / 2.0f;
            // Places the enemy on the bottom edge, then invalidates the previous position stored
            // by both collision solids after this jump.
            m_Root.SetLocalTranslate(newPos);
            
            // Clear.
            m_OuterColNode.ColSolid.InvalidatePreviousPosition();
            m_InnerColNode.ColSolid.InvalidatePreviousPosition();
        }

        protected override void OnTriangleBroken(Triangle triangle)
        {
            // Reacts only when this enemy is trapped by the same triangle that broke.
            if (m_FSM.GetState() == STATE_TRAPPED && 
                m_Triangle == triangle)
            {
                m_Triangle = null;
                m_FSM.SetState(STATE_FLOAT);

                EnableCollision(true);
            }
        }
       
        //--------------------
        // State : Float.

        private void EnterFloat()
        {
            m_Model.Play("float", true);
            m_DirectionInv.Loop();
        }

        private void UpdateFloat(GameTime time)
        {
            Steer(time, m_Content.ANGULAR_SPEED);
            Move(time, m_Content.SPEED);

            // Past WORLD_HEIGHT/2 it is moved back to the bottom, and its heading vector is left
            // unchanged.
            if (m_Root.GetLocalTranslate().Y > Config.WORLD_HEIGHT / 2.0f)
            {
                ResetPos();
            }
        }

        private void LeaveFloat()
        {
            m_Model.Stop();
            m_DirectionInv.Stop();
        }
    }
}
