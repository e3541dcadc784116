/*
 * A roaming enemy that adds a move state to its base state machine and enters it on Begin. In that
 * state it plays a looping "spin" animation and steers along m_Direction, while a repeating
 * one-second interval may replace that heading with a random point in the level. The interval loop
 * starts on entering the state, and both leaving the state and End stop it.
 */
using ExEngine;
using Microsoft.Xna.Framework;

namespace GarteRio
{
    class Enemy_0 : Enemy
    {
        // 상수
        private const string STATE_MOVE = "STATE_MOVE";
        const float TERM_UPDATE_DIRECTION = 1.0f;
        /// <summary>
        /// This is the chance per tick that UpdateDirection picks a new target. With
        /// TERM_UPDATE_DIRECTION at 1 second, that gives a new heading about every three seconds on
        /// average.
        /// </summary>
        const double PROB_UPDATE_DIRECTION = 0.33;
        //--끝

        private ExSequence m_DirectionInv;  // 방향 변경 인터벌.

        public override ScoreData.Source GetScoreType()
        {
            return ScoreData.Source.Enemy_0;
        }

        public override void Init(string type, bool test)
        {
            base.Init(type, test);
            LoadInterval();
        }

        protected override void LoadFSM()
        {
            base.LoadFSM();
            m_FSM.AddState(STATE_MOVE, EnterMove, UpdateMove, LeaveMove);
        }

        public override void Begin(Vector3 pos)
        {
            base.Begin(pos);
            m_FSM.SetState(STATE_MOVE);
        }

        public override void End()
        {
            base.End();
            m_DirectionInv.Stop();
        }

        private void LoadInterval()
        {
            m_DirectionInv = new ExSequence(
                new ExWaitInterval(TERM_UPDATE_DIRECTION),
                new ExFuncInterval(UpdateDirection));
        }

        public void UpdateDirection()
        {
            if (Main.random.NextDouble() <= PROB_UPDATE_DIRECTION)
            {
                m_Direction.X = Main.random.Next(-(int)(Config.LEVEL_WIDTH / 2.0f), (int)(Config.LEVEL_WIDTH / 2.0f));
                m_Direction.Y = Main.random.Next(-(int)(Config.LEVEL_HEIGHT / 2.0f), (int)(Config.LEVEL_HEIGHT / 2.0f));
                // Subtracting the current position turns the random target point into the offset
                // from the enemy to that point.
                m_Direction -= m_Root.GetLocalTranslate();
            }
        }

        private void EnterMove()
        {
            m_Model.Play("spin", true);
            m_DirectionInv.Loop();
        }

        private void UpdateMove(GameTime time)
        {
            Steer(time, m_Content.ANGULAR_SPEED);
            Move(time, m_Content.SPEED);
        }

        private void LeaveMove()
        {
            m_Model.Stop();
            m_DirectionInv.Stop();
        }
    }
}
