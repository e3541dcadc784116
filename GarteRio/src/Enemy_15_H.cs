using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using ExEngine;
using ExEngine.Graphics;

namespace GarteRio
{
    /// <summary>
    /// Swims round a closed loop laid along X through its spawn point; the loop is a Hermite curve
    /// over controlVertices, rebuilt at every Begin.
    /// </summary>
    class Enemy_15_H : Enemy
    {
        private const string STATE_CIRCLE = "STATE_CIRCLE";

        protected List<ExControlVertex> controlVertices;
        protected CircleInterval circleInv;

        /// <summary>
        /// Follows the curve by chasing a point on it: the point runs on, in the direction of Sign,
        /// whenever the enemy comes within LEAD of it.
        /// </summary>
        protected class CircleInterval : EnemyInterval<Enemy_15_H>
        {
            private const float LEAD = 10f;
            private const float STEP = 0.01f;

            private ExHermiteCurve curve;
            private float t;
            private float sign = 1f;

            public float Sign
            {
                get { return sign; }
                set { sign = value; }
            }

            public CircleInterval(Enemy_15_H enemy, ExHermiteCurve curve)
                : base(enemy, float.PositiveInfinity)
            {
                this.curve = curve;
            }

            protected override void ResetVar()
            {
                base.ResetVar();
                t = 0;
            }

            protected override void IntervalUpdate(GameTime time)
            {
                base.IntervalUpdate(time);

                Vector3 target = curve.GetPoint(t);
                if (Vector3.Distance(Enemy.GetPos(), target) < LEAD)
                {
                    // The loop is closed, so t wraps round between 0 and 1.
                    t += sign * STEP;
                    if (t > 1)
                        t -= 1;
                    else if (t < 0)
                        t += 1;
                }
                Enemy.SwimTo(time, target);
            }
        }

        public override ScoreData.Source GetScoreType()
        {
            return ScoreData.Source.Enemy_15;
        }

        public override void Init(string type, bool test)
        {
            base.Init(type, test);

            controlVertices = new List<ExControlVertex>();
            circleInv = new CircleInterval(this, new ExHermiteCurve(controlVertices));
        }

        protected override void LoadFSM()
        {
            base.LoadFSM();

            m_FSM.AddState(STATE_CIRCLE, EnterCircle, UpdateCircle, LeaveCircle);
        }

        public override void Begin(Vector3 pos)
        {
            base.Begin(pos);

            InitCurve(pos);

            m_FSM.SetState(STATE_CIRCLE);
        }

        public override void End()
        {
            base.End();
            circleInv.Stop();
        }

        /// <summary>
        /// Scale and side come from the start X, as Enemy_15_V does with Y: for X = -140 the loop
        /// spans X from -90 to 90 with ends at +/-95.
        /// </summary>
        protected virtual void InitCurve(Vector3 pos)
        {
            float sign = pos.X / -140;
            float moveSign = Math.Sign(-sign);
            controlVertices.Clear();
            controlVertices.Add(new ExControlVertex(new Vector3(-90f * sign, -1 + pos.Y, 0), new Vector3(1f * moveSign, 0, 0)));
            controlVertices.Add(new ExControlVertex(new Vector3(90f * sign, -1 + pos.Y, 0), new Vector3(1f * moveSign, 0, 0)));
            controlVertices.Add(new ExControlVertex(new Vector3(95f * sign, 0 + pos.Y, 0), new Vector3(0, 1f, 0)));
            controlVertices.Add(new ExControlVertex(new Vector3(90f * sign, 1 + pos.Y, 0), new Vector3(-1f * moveSign, 0, 0)));
            controlVertices.Add(new ExControlVertex(new Vector3(-90f * sign, 1 + pos.Y, 0), new Vector3(-1f * moveSign, 0, 0)));
            controlVertices.Add(new ExControlVertex(new Vector3(-95f * sign, 0 + pos.Y, 0), new Vector3(0, -1f, 0)));
            controlVertices.Add(new ExControlVertex(new Vector3(-90f * sign, -1 + pos.Y, 0), new Vector3(1f * moveSign, 0, 0)));

            circleInv.Sign = moveSign;
        }

        private void SwimTo(GameTime time, Vector3 target)
        {
            m_Direction = target - GetPos();
            Steer(time, m_Content.ANGULAR_SPEED);
            Move(time, m_Content.SPEED);
        }

        private void EnterCircle()
        {
            m_Model.Play("swim", true);
            circleInv.Play();
        }

        private void UpdateCircle(GameTime time)
        {
        }

        private void LeaveCircle()
        {
            m_Model.Stop();
            circleInv.Stop();
        }
    }
}
