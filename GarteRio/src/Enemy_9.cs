/*
 * An enemy with up to two shells that fades in, wanders toward random points in the level, and
 * loses a shell each time a triangle shrinks on it while it is trapped. Begin restores both shells
 * and enters a wait state whose sequence waits, fades the model in through SetModelAlpha, and then
 * switches the state machine to STATE_MOVE. On entering STATE_MOVE, the shell count selects the
 * speed scale, the direction-roll probability, the roll period and the animation, and a looping
 * sequence calls UpdateDirection after each wait. CheckDie spends a shell and chooses between
 * hiding, moving again or dying, and the MSG_SHIP_DIE handler runs the same check for a trapped
 * enemy.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using ExEngine;
using ExEngine.Graphics;

namespace GarteRio {

    class Enemy_9 : Enemy {

        private const string STATE_MOVE = "STATE_MOVE";
        private const string STATE_WAIT_TO_APPEAR = "STATE_WAIT_TO_APPREAR";

        /// <summary>
        /// The shell count is set to this value on Begin and counts down in CheckDie. It can reach
        /// -1, and at that point the enemy is sent to STATE_DIE.
        /// </summary>
        private const int MAX_SHELLS = 2;

        /// <summary>
        /// The suffix of each INV_, PROB_ and SPEED_SCALE_ constant is the shell count that
        /// EnterMove pairs it with. Fewer shells therefore mean shorter roll periods, higher roll
        /// chances and faster movement.
        /// </summary>
        private const float INV_UPDATE_DIR_0 = 0.3f;
        private const float INV_UPDATE_DIR_1 = 0.6f;
        private const float INV_UPDATE_DIR_2 = 1f;

        private const double PROB_UPDATE_DIR_0 = 0.55;
        private const double PROB_UPDATE_DIR_1 = 0.44;
        private const double PROB_UPDATE_DIR_2 = 0.33;

        private const float SPEED_SCALE_0 = 3f;
        private const float SPEED_SCALE_1 = 2f;
        private const float SPEED_SCALE_2 = 1f;

        private const float WAIT_TO_APPEAR_TIME = 1.5f;

        private double m_UdpateProb;

        private float m_SpeedScale;

        private int m_NumShells;

        /// <summary>
        /// LoadInterval builds this as a wait followed by an UpdateDirection call. EnterMove
        /// rewrites the wait time of child 0 and loops the sequence, and LeaveMove and End stop it.
        /// </summary>
        private ExSequence m_DirectionInv;

        private ExInterval m_waitToApprearInv;

        private System.Action m_OnShipDie;

        private ParticleEffect m_SpawnEffect;

        private ParticleEffect m_DebrisEffect;

        private ParticleEffect m_SmokeEffect;

        public override ScoreData.Source GetScoreType() {
            return ScoreData.Source.Enemy_9;
        }

        public override void Init(string type, bool test) {
            base.Init(type, test);
            LoadInterval();
            m_Model.SetAlphaBlending(ExAlphaBlendingMode.Translucent, true);
        }

        protected override void LoadFSM() {
            base.LoadFSM();
            m_FSM.AddState(STATE_WAIT_TO_APPEAR, EnterWaitToAppear, UpdateWaitToAppear, LeaveWaitToAppear);
            m_FSM.AddState(STATE_MOVE, EnterMove, UpdateMove, LeaveMove);
        }

        protected override void LoadAction() {
            base.LoadAction();
            m_OnShipDie = OnShipDie;
        }

        private void LoadInterval() {
            // EnterMove replaces the wait time set here before it loops the sequence.
            m_DirectionInv = new ExSequence(new ExInterval[] { new ExWaitInterval(0), new ExFuncInterval(UpdateDirection) });
            m_waitToApprearInv = new ExSequence(new ExInterval[] { new ExWaitInterval(1.2f), new ExLerpSingle(SetModelAlpha, INV_UPDATE_DIR_0, 0f, 1f),
                    new ExFuncInterval<string>(m_FSM.SetState, STATE_MOVE) }
                );
        }

        public override void Begin(Vector3 pos) {
            base.Begin(pos);
            // Refilling the shells here means a fresh spawn starts with MAX_SHELLS, unlike the
            // respawn in OnTriangleBroken.
            m_NumShells = MAX_SHELLS;
            Init(true);
            //register message
            ExSingleton<ExMessenger>.Instance.Register("MSG_SHIP_DIE", m_OnShipDie);
        }

        public override void End() {
            base.End();
            if (m_SpawnEffect != null) {
                m_SpawnEffect.Stop(m_Root);
                m_SpawnEffect = null;
            }
            if (m_DebrisEffect != null) {
                m_DebrisEffect.Stop(m_Root);
                m_DebrisEffect = null;
            }
            if (m_SmokeEffect != null) {
                m_SmokeEffect.Stop(m_Root);
                m_SmokeEffect = null;
            }
            m_DirectionInv.Stop();
            //unregister message
            ExSingleton<ExMessenger>.Instance.UnRegister("MSG_SHIP_DIE", m_OnShipDie);
        }

        private void Init(bool appear) {
            //将本地方向改变
            m_Model.SetLocalRotate(m_Content.DIRECTIONS[0]);
            if (appear) {
                m_Model.Stop();
                SetModelAlpha(0f);
                m_FSM.SetState(STATE_WAIT_TO_APPEAR);
            } else {
                m_FSM.SetState(STATE_MOVE);
            }
        }

        public void UpdateDirection() {
            //根据概率判断，是否需要更新方向
            if (Main.random.NextDouble() <= m_UdpateProb) {
                //随机挑取方向，世界空间中
                m_Direction.X = Main.random.Next((int)(-Config.LEVEL_WIDTH / 2.0f), (int)(Config.LEVEL_WIDTH / 2.0f));
                m_Direction.Y = Main.random.Next((int)(-Config.LEVEL_HEIGHT / 2.0f), (int)(Config.LEVEL_HEIGHT / 2.0f));
                // Subtracting the root position turns the picked world point into an offset from
                // this enemy to that point. On a failed roll the previous direction is kept; with
                // one shell the roll succeeds with chance 0.44 every 0.6 seconds.
                m_Direction -= m_Root.GetLocalTranslate();
            }
        }

        protected override void EnterTrapped() {
            EnableCollision(false);
            //解除注册
            ExSingleton<ExMessenger>.Instance.UnRegister<List<Plane>>("MSG_TRIANGLE_GUIDE", m_OnTriangleGuide);
            m_Model.SetAlphaBlending(ExAlphaBlendingMode.Translucent, true);
            m_Model.ColorScale = new Vector4(1, 1, 1, 0.5f);
            // A shell count outside 0 to 2, such as -1, plays no stun animation.
            switch (m_NumShells) {
                case 2:
                    m_Model.Play("stunTwoShell", true);
                    break;
                case 1:
                    m_Model.Play("stunOneShell", true);
                    break;
                case 0:
                    m_Model.Play("stunNoShell", true);
                    break;
            }
            m_Tip.End(false);
        }

        protected override void OnTriangleShrink(Triangle triangle) {
            if (m_Triangle == triangle) {
                bool result = CheckDie();
                if (result) {
                    ExSingleton<ExMessenger>.Instance.Send("MSG_ENEMY_KILLED_BY_SHADOW");
                }
                m_Triangle = null;
            }
        }

        private void OnShipDie() {
            // Only a trapped enemy reacts; in any other state the ship death is ignored.
            if (m_FSM.GetState() == STATE_TRAPPED) {
                CheckDie();
                m_Triangle = null;
            }
        }

        private bool CheckDie() {
            // Example: a trapped enemy with 2 shells drops to 1. On a non-clearing triangle it
            // returns to STATE_MOVE, faster and with debris. A third shrink takes the count to -1
            // and it dies.
            m_NumShells--;
            if (m_Triangle.IsClearMap) {
                // On a clearing triangle with shells left, End only hides the enemy and does not
                // kill it.
                if (m_NumShells >= 0) {
                    //并不是直接删除掉，玩家还有可能失败，所以要将其暂时隐藏
                    End();
                } else {
                    m_FSM.SetState(STATE_DIE);
                }
            } else {
                EnableCollision(true);
                //注册
                ExSingleton<ExMessenger>.Instance.Register<List<Plane>>("MSG_TRIANGLE_GUIDE", m_OnTriangleGuide);
                if (m_NumShells >= 0) {
                    m_FSM.SetState(STATE_MOVE);
                    m_DebrisEffect = ExSingleton<EffectMan>.Instance.GetEffect(GameEffect.Type.MULTISHIELD_DEBRIS) as ParticleEffect;
                    m_DebrisEffect.Play(m_Root, Vector3.Zero);
                    ExSingleton<SoundMan>.Instance.PlaySoundFX(SoundMan.SoundFX_Type.MULTISHELL_BREAKSHELL);
                } else {
                    m_FSM.SetState(STATE_DIE);
                    // Only this branch returns true. OnTriangleShrink therefore sends
                    // MSG_ENEMY_KILLED_BY_SHADOW only for a death on a non-clearing triangle, and
                    // a death on a clearing triangle returns false.
                    return true;
                }
            }
            return false;
        }

        protected override void OnTriangleBroken(Triangle triangle) {
            if (m_FSM.GetState() == STATE_TRAPPED && m_Triangle == triangle) {
                //保留当前的掉落物品类型
                Item.Type type = m_ItemType;
                End();
                // base.Begin runs here instead of this class's Begin. The shell count is kept, and
                // Init(false) goes straight to STATE_MOVE with no fade-in.
                base.Begin(GetPos());
                Init(false);
                //设置掉落物品类型
                SetItemType(type);
                m_Triangle = null;
            }
        }

        private void SetModelAlpha(float alpha) {
            Vector4 colorScale = m_Model.ColorScale;
            colorScale.W = alpha;
            m_Model.ColorScale = colorScale;
        }

        private void EnterWaitToAppear() {
            // Collision stays off while the enemy appears. The outer node still gets the triangle
            // and bomb callbacks, so both can reach the enemy during the fade.
            m_Model.SetRenderState(ExRenderState.AlphaBlendEnable, false);
            m_Model.Stop();
            EnableCollision(false);
            //在出现的时候需要检测和三角形的碰撞
            m_OuterColNode.AddFromID((int)Config.COL_ID.ENEMY_TRIANGLE, m_EnemyTriangleSlider);
            m_OuterColNode.AddFromID((int)Config.COL_ID.BOMB_ENEMY, m_BombEnemyCallback);
            m_waitToApprearInv.Play();
            m_SpawnEffect = ExSingleton<EffectMan>.Instance.GetEffect(GameEffect.Type.TRIANGLE_BREAKER_SIGN) as ParticleEffect;
            m_SpawnEffect.Play(m_Root, Vector3.Zero);
            ExSingleton<SoundMan>.Instance.PlaySoundFX(SoundMan.SoundFX_Type.TRIANGLE_BREAKER_SPAWN);
        }

        private void UpdateWaitToAppear(GameTime time) {
        }

        private void LeaveWaitToAppear() {
            m_Model.SetRenderState(ExRenderState.AlphaBlendEnable, true);
            m_waitToApprearInv.Stop();
            m_SpawnEffect.Stop(m_Root, 0.6f);
        }

        private void EnterMove() {
            EnableCollision(true);
            // Child 0 is the wait created in LoadInterval, and its WaitTime sets how often
            // UpdateDirection runs.
            var waitInv = m_DirectionInv.Children[0] as ExWaitInterval;
            switch (m_NumShells) {
                case 2:
                    m_UdpateProb = PROB_UPDATE_DIR_2;
                    waitInv.WaitTime = INV_UPDATE_DIR_2;
                    m_SpeedScale = SPEED_SCALE_2;
                    m_Model.Play("swimTwoShell", true);
                    break;
                case 1:
                    m_UdpateProb = PROB_UPDATE_DIR_1;
                    waitInv.WaitTime = INV_UPDATE_DIR_1;
                    m_SpeedScale = SPEED_SCALE_1;
                    m_Model.Play("swimOneShell", true);
                    m_SmokeEffect = ExSingleton<EffectMan>.Instance.GetEffect(GameEffect.Type.MULTISHIELD_DEBRIS_SMOKE) as ParticleEffect;
                    m_SmokeEffect.Play(m_Root, Vector3.Zero);
                    // With one shell the smoke plays and is at once given a stop with 3f. With no
                    // shells it keeps running until LeaveMove stops it.
                    m_SmokeEffect.Stop(m_Root, 3f);
                    break;
                case 0:
                    m_UdpateProb = PROB_UPDATE_DIR_0;
                    waitInv.WaitTime = INV_UPDATE_DIR_0;
                    m_SpeedScale = SPEED_SCALE_0;
                    m_Model.Play("swimNoShell", true);
                    m_SmokeEffect = ExSingleton<EffectMan>.Instance.GetEffect(GameEffect.Type.MULTISHIELD_DEBRIS_SMOKE) as ParticleEffect;
                    m_SmokeEffect.Play(m_Root, Vector3.Zero);
                    break;
            }
            // Loop repeats the wait-then-roll sequence for as long as the enemy stays in
            // STATE_MOVE.
            m_DirectionInv.Loop();
        }

        private void UpdateMove(GameTime time) {
            // Turning rate and speed are both multiplied by the scale from EnterMove. For example,
            // with no shells they are three times the content values.
            Steer(time, m_Content.ANGULAR_SPEED * m_SpeedScale);
            Move(time, m_Content.SPEED * m_SpeedScale);
        }

        private void LeaveMove() {
            if (m_SmokeEffect != null) {
                m_SmokeEffect.Stop(m_Root);
                m_SmokeEffect = null;
            }
            m_Model.Stop();
            m_DirectionInv.Stop();
        }
    }
}
