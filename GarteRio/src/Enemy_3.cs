/*
 * An enemy that fades in, then loops through wandering, aiming and dashing, driven by a state
 * machine whose timing comes from interval sequences. Each state's Enter plays a sequence, the
 * sequence's last step sets the next state, and the state's Leave stops it. Wandering steers
 * toward random targets and then lets the current swim cycle finish. Seeking picks a random
 * direction and ramps the animation rate up. The dash accelerates for five seconds while bouncing
 * off walls and triangles, then slows to a stop, lets its clip finish and returns to wandering.
 * Dash speed and animation play rate are kept in step by a linear map between their two ranges.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using ExEngine.SceneGraph;
using ExEngine;
using ExEngine.Helper;
using ExEngine.Graphics;


namespace GarteRio
{
    class Enemy_3 : Enemy
    {
        #region fsm
        private const string STATE_WAIT_TO_APPEAR = "STATE_WAIT_TO_APPEAR";
        private const string STATE_SEEK = "STATE_SEEK";
        private const string STATE_DESTROY_ACCEL = "STATE_DESTROY_ACCEL";
        private const string STATE_DESTROY_DECEL = "STATE_DESTROY_DECEL";
        private const string STATE_WANDER = "STATE_WANDER";
        #endregion

        #region const
        /// <summary>
        /// Total time from Begin to wandering: the first wait is shortened by the 0.22 s fade so
        /// the two add up to this value.
        /// </summary>
        private const float WAIT_TO_APPEAR_TIME = 1.1f;
        private const float TERM_UPDATE_DIRECTION = 1.0f;
        /// <summary>
        /// Chance per frame, not per second, that wandering picks a new random target.
        /// </summary>
        private const double PROB_UPDATE_DIRECTION = 0.33;

        /// <summary>
        /// Dash speed range, in units per frame, since the dash adds m_Direction * speed to the
        /// position on every update without scaling by elapsed time.
        /// </summary>
        private const float MIN_SPEED = 0f;
        private const float MAX_SPEED = 2f;
        private const float ACCEL = 2f;

        /// <summary>
        /// Play-rate range matched to MIN_SPEED..MAX_SPEED by the two Calculate methods.
        /// BEFORE_MOVE_PLAYRATE is the rate the seek ramp ends on and the rate used while the clip
        /// finishes after a dash.
        /// </summary>
        private const float MIN_PLAYRATE = 0f;
        private const float BEFORE_MOVE_PLAYRATE = 0.8f;
        private const float MAX_PLAYRATE = 3f;
        #endregion

        #region actions
        private Action<Vector3> onShipPos;
        #endregion

        #region intervals
        private ExInterval waitToAppearInv;
        private ExInterval seekInv;
        private ExInterval destroyAccelInv;
        private ExInterval destroyDecelInv;
        private ExInterval wanderInv;

        /// <summary>
        /// Kept as separate references so their wait times can be set at run time, right before the
        /// sequences that contain them reach them.
        /// </summary>
        private ExWaitInterval waitAnimToFinishInv;
        private ExWaitInterval animRemainingTimeInv;
        #endregion

        #region collision
        private ExColBounce bounceWallColHandler;
        private ExColBounce bounceTriColHandler;
        private ExColSlide wallSlider;
        #endregion

        #region member variables
        /// <summary>
        /// Overwritten from the current play rate when a dash starts; the initial value is not used
        /// by the dash code.
        /// </summary>
        private float speed = 1f;

        private Vector3 shipPos;
        /// <summary>
        /// Latch that makes UpdateDestroyDecel do nothing once the stop sequence has been started,
        /// so it is started only once.
        /// </summary>
        private bool endDestroy;
        #endregion

        #region effect
        private ParticleEffect m_SignEffect;
        private ParticleEffect m_BounceEffect;
        #endregion

        public override ScoreData.Source GetScoreType()
        {
            return ScoreData.Source.Enemy_3;
        }

        public override void Init(string type, bool test)
        {
            // LoadInterval runs after base.Init because the sequences bind delegates to
            // m_Model.Play and m_FSM.SetState, which need those objects to be set already.
            base.Init(type, test);

            LoadInterval();
            m_Model.SetAlphaBlending(ExAlphaBlendingMode.AdditiveBlending, true);
        }

        protected override void LoadFSM()
        {
            base.LoadFSM();

            m_FSM.AddState(STATE_WAIT_TO_APPEAR, EnterWaitToAppear, UpdateWaitToAppear, LeaveWaitToAppear);
            m_FSM.AddState(STATE_SEEK, EnterSeek, UpdateSeek, LeaveSeek);
            m_FSM.AddState(STATE_DESTROY_ACCEL, EnterDestroyAccel, UpdateDestroyAccel, LeaveDestroyAccel);
            m_FSM.AddState(STATE_DESTROY_DECEL, EnterDestroyDecel, UpdateDestroyDecel, LeaveDestroyDecel);
            m_FSM.AddState(STATE_WANDER, EnterWander, UpdateWander, LeaveWander);
        }

        protected override void LoadAction()
        {
            base.LoadAction();

            this.onShipPos = OnShipPos;
        }

        private void LoadInterval()
        {
            // Wait 0.5 s, freeze the animation, start the looping "seak" clip, then raise the play
            // rate from 0 to 0.8 over 1 s before dashing. EnterDestroyAccel derives the starting
            // dash speed from that final rate.
            this.seekInv = new ExSequence(
                new ExWaitInterval(0.5),
                new ExFuncInterval<float>(SetAnimSpeedRate, 0f),
                new ExFuncInterval<string, bool>(m_Model.Play, "seak", true),
                new ExLerpSingle(SetAnimSpeedRate, 1f, 0f, BEFORE_MOVE_PLAYRATE),
                new ExFuncInterval<string>(m_FSM.SetState, STATE_DESTROY_ACCEL)
                );

            this.destroyAccelInv = new ExSequence(
                new ExWaitInterval(5f),
                new ExFuncInterval<string>(m_FSM.SetState, STATE_DESTROY_DECEL)
                );

            this.waitAnimToFinishInv = new ExWaitInterval(0d);
            // Turns looping off and waits for the clip to end before wandering; UpdateDestroyDecel
            // sets the wait time just before playing this.
            this.destroyDecelInv = new ExSequence(
                new ExFuncInterval<bool>(SetLoopEnabled, false),
                waitAnimToFinishInv,
                new ExFuncInterval<string>(m_FSM.SetState, STATE_WANDER)
                );

            this.animRemainingTimeInv = new ExWaitInterval(0d);
            // Wanders for 1 s, then waits out whatever remains of the swim clip with looping off,
            // so seeking starts at a clip boundary.
            this.wanderInv = new ExSequence(
                new ExWaitInterval(1d),
                new ExFuncInterval(UpdateAnimRemainingTime),
                animRemainingTimeInv,
                new ExFuncInterval<string>(m_FSM.SetState, STATE_SEEK)
                );

            this.waitToAppearInv = new ExSequence(
                new ExWaitInterval(WAIT_TO_APPEAR_TIME - 0.22f),
                new ExLerpSingle(SetModelAlpha, 0.22f, 0f, 1f),
                new ExFuncInterval<string>(m_FSM.SetState, STATE_WANDER)
                );
        }

        public override void Begin(Vector3 pos)
        {
            base.Begin(pos);
            // A fresh spawn always goes through the hidden fade-in state first.
            Init(true);
        }

        public override void End()
        {
            base.End();

            if (m_SignEffect != null)
            {
                m_SignEffect.Stop(m_Root);
                m_SignEffect = null;
            }
            if (m_BounceEffect != null)
            {
                m_BounceEffect.Stop(ExScene.Render);
                m_BounceEffect = null;
            }
        }

        private void Init(bool appear)
        {
            // Resets the model's facing to the first entry of the content's direction table on
            // every (re)start.
            this.m_Model.SetLocalRotate(m_Content.DIRECTIONS[0]);

            if (appear)
            {
                m_Model.Stop();
                this.SetModelAlpha(0f);
                this.m_FSM.SetState(STATE_WAIT_TO_APPEAR);
            }
            else
            {
                m_FSM.SetState(STATE_WANDER);
            }
        }

        protected override void OnTriangleBroken(Triangle triangle)
        {
            // Only reacts when this enemy is trapped inside the triangle that broke. The base
            // End/Begin pair resets base state at the current position, Init(false) skips the
            // fade-in and goes straight to wandering, and the item type is saved before the reset
            // and restored after it.
            if ((m_FSM.GetState() == STATE_TRAPPED) && (m_Triangle == triangle))
            {
                var type = m_ItemType;
                base.End();
                base.Begin(GetPos());
                this.Init(false);
                this.SetItemType(type);
                m_Triangle = null;
            }
        }

        protected override void SetCollision()
        {
            base.SetCollision();

            this.bounceWallColHandler = new ExColBounce(m_Root, this.OnBounceWall);
            this.bounceTriColHandler = new ExColBounce(m_Root, this.OnBounceTri);
            this.wallSlider = new ExColSlide(m_Root);
        }

        /// <summary>
        /// While dashing, hits from walls and triangles reflect the direction. Turning bounce off
        /// puts the triangle slider back.
        /// </summary>
        private void EnableBounce(bool enable)
        {
            // The wall handler is added on ENEMY_WALL. The TRIANGLE_BREAKER id is added to the
            // node so other colliders can detect it. The ENEMY_TRIANGLE handler is cleared before
            // the bounce handler is added, so only one handler is registered on that id.
            if (enable)
            {
                m_OuterColNode.AddFromID((int)Config.COL_ID.ENEMY_WALL, bounceWallColHandler);
                m_OuterColNode.AddIntoID((int)Config.COL_ID.TRIANGLE_BREAKER);
                m_OuterColNode.RemoveFromID((int)Config.COL_ID.ENEMY_TRIANGLE);
                m_OuterColNode.AddFromID((int)Config.COL_ID.ENEMY_TRIANGLE, bounceTriColHandler);
            }
            else
            {
                // This also removes the wall slider, because both use the ENEMY_WALL id.
                m_OuterColNode.RemoveFromID((int)Config.COL_ID.ENEMY_WALL);
                m_OuterColNode.RemoveIntoID((int)Config.COL_ID.TRIANGLE_BREAKER);
                m_OuterColNode.RemoveFromID((int)Config.COL_ID.ENEMY_TRIANGLE);
                m_OuterColNode.AddFromID((int)Config.COL_ID.ENEMY_TRIANGLE, m_EnemyTriangleSlider);
            }
        }

        private void EnableSlide(bool enable)
        {
            if (enable)
            {
                m_OuterColNode.AddFromID((int)Config.COL_ID.ENEMY_WALL, wallSlider);
            }
            else
            {
                m_OuterColNode.RemoveFromID((int)Config.COL_ID.ENEMY_WALL);
            }
        }

        private void SetLoopEnabled(bool enable)
        {
            m_Model.LoopEnabled = enable;
        }

        /// <summary>
        /// Linear map from play rate 0..3 to speed 0..2. For example, the seek ramp ends at 0.8,
        /// and 0.8 / 3 ≈ 0.267 gives a dash start speed of about 0.533.
        /// </summary>
        private float CalculateSpeedFromAnimRate(float animRate)
        {
            float normalized = (animRate - MIN_PLAYRATE) / (MAX_PLAYRATE - MIN_PLAYRATE);

            return (1f - normalized) * MIN_SPEED + normalized * MAX_SPEED;
        }

        /// <summary>
        /// Inverse of the map above. Speed 2 gives rate 3 and speed 1 gives 1.5, so the clip plays
        /// faster as the dash speeds up.
        /// </summary>
        private float CalculateAnimRateFromSpeed(float speed)
        {
            float normalized = (speed - MIN_SPEED) / (MAX_SPEED - MIN_SPEED);

            return (1f - normalized) * MIN_PLAYRATE + normalized * MAX_PLAYRATE;
        }

        private void OnBounceWall(ref ExColInfo colInfo)
        {
            // Mirrors the travel direction about the contact normal, so the dash keeps its speed
            // and changes only its heading.
            m_Direction = Vector3.Reflect(m_Direction, colInfo.Normal);

            ExSingleton<SoundMan>.Instance.PlaySoundFX(SoundMan.SoundFX_Type.TRIANGLE_BREAKER_HITWALL);

            // Each bounce takes a new effect and keeps only the latest in m_BounceEffect, which is
            // the one End stops.
            m_BounceEffect = ExSingleton<EffectMan>.Instance.GetEffect(GameEffect.Type.TRIANGLE_BREAKER_BOUNCE) as ParticleEffect;
            m_BounceEffect.Play(ExScene.Render, m_Root.GetWorldPosition());
        }

        /// <summary>
        /// Same reflection and effect as a wall bounce, but without the wall-hit sound.
        /// </summary>
        private void OnBounceTri(ref ExColInfo colInfo)
        {
            m_Direction = Vector3.Reflect(m_Direction, colInfo.Normal);

            m_BounceEffect = ExSingleton<EffectMan>.Instance.GetEffect(GameEffect.Type.TRIANGLE_BREAKER_BOUNCE) as ParticleEffect;
            m_BounceEffect.Play(ExScene.Render, m_Root.GetWorldPosition());
        }

        /**
         * Helper functions -----------------------------------------------
         */
        private void RequestShipPos()
        {
            // The reply comes back through the cached onShipPos delegate, which stores it in
            // shipPos.
            ExSingleton<ExMessenger>.Instance.Send("MSG_REQ_SHIP_POS", onShipPos);
        }

        /**
        * Action<T>'s ----------------------------------------------------
        */
        public void OnShipPos(Vector3 pos)
        {
            this.shipPos = pos;
        }

        /**
         * ExInterval's ---------------------------------------------------
         */
        private void SetAnimSpeedRate(float speedRate)
        {
            m_Model.Speed = speedRate;
        }

        private void SetModelAlpha(float alpha)
        {
            var cs = m_Model.ColorScale;
            cs.W = alpha;

            m_Model.ColorScale = cs;
        }

        /// <summary>
        /// Turns looping off and sets the wait to the clip time left. For example, a 2 s clip at
        /// 1.5 s gives a 0.5 s wait. Without a current clip the wait is 0, so the sequence moves
        /// straight on.
        /// </summary>
        private void UpdateAnimRemainingTime()
        {
            m_Model.LoopEnabled = false;
            if (m_Model.CurrentAnimationClip == null)
            {
                this.animRemainingTimeInv.SetTime(0d);
            }
            else
            {
                this.animRemainingTimeInv.SetTime((m_Model.CurrentAnimationClip.Duration - m_Model.Time).TotalSeconds);
            }
        }

        /**
         * FuncMachine's --------------------------------------------------
         */

        private void EnterWaitToAppear()
        {
            this.m_Model.Hide = true;
            m_Model.Stop();
            m_Model.Speed = 1f;

            // After general collision is switched off, the triangle slider and bomb callback are
            // added back, so the waiting enemy still reacts to those two ids.
            this.EnableCollision(false);
            m_OuterColNode.AddFromID((int)Config.COL_ID.ENEMY_TRIANGLE, m_EnemyTriangleSlider);
            m_OuterColNode.AddFromID((int)Config.COL_ID.BOMB_ENEMY, m_BombEnemyCallback);

            this.waitToAppearInv.Play();

            this.m_SignEffect = ExSingleton<EffectMan>.Instance.GetEffect(GameEffect.Type.TRIANGLE_BREAKER_SIGN) as ParticleEffect;
            this.m_SignEffect.Play(m_Root, Vector3.Zero);

            ExSingleton<SoundMan>.Instance.PlaySoundFX(SoundMan.SoundFX_Type.TRIANGLE_BREAKER_SPAWN);
        }

        private void UpdateWaitToAppear(GameTime gameTime)
        {
        }

        private void LeaveWaitToAppear()
        {
            this.m_Model.Hide = false;
            this.waitToAppearInv.Stop();
            this.m_SignEffect.Stop(m_Root, 0.6f);
        }

        private void EnterSeek()
        {
            // Direction is random in the XY plane and then unit length. Z keeps the 0 that
            // wandering set.
            m_Direction.X = ExMathHelper.Random(-1f, 1f);
            m_Direction.Y = ExMathHelper.Random(-1f, 1f);
            m_Direction.Normalize();

            this.seekInv.Play();
        }

        private void UpdateSeek(GameTime time)
        {
        }

        private void LeaveSeek()
        {
            this.seekInv.Stop();
        }

        private void EnterDestroyAccel()
        {
            // The dash starts from the speed matching the current play rate, so motion and
            // animation do not jump between seek and dash.
            this.speed = CalculateSpeedFromAnimRate(m_Model.Speed);
            EnableBounce(true);

            this.destroyAccelInv.Play();
        }

        private void UpdateDestroyAccel(GameTime time)
        {
            // With ACCEL 2 per second, speed climbs from about 0.533 to the cap of 2 in about 0.73
            // s, well inside the 5 s dash.
            speed += ACCEL * (float)time.ElapsedGameTime.TotalSeconds;
            if (speed > MAX_SPEED)
            {
                speed = MAX_SPEED;
            }
            m_Model.Speed = CalculateAnimRateFromSpeed(speed);

            m_Root.AddTranslate(m_Direction * speed);
        }

        private void LeaveDestroyAccel()
        {
            EnableBounce(false);

            this.destroyAccelInv.Stop();
        }

        private void EnterDestroyDecel()
        {
            // EnableBounce is needed again because LeaveDestroyAccel turned it off on the way out.
            endDestroy = false;

            EnableBounce(true);
        }

        private void UpdateDestroyDecel(GameTime time)
        {
            if (endDestroy)
            {
                return;
            }

            // From the capped speed of 2, slowing by 2 per second reaches zero after about 1 s.
            speed -= ACCEL * (float)time.ElapsedGameTime.TotalSeconds;
            if (speed <= MIN_SPEED)
            {
                m_Model.Speed = BEFORE_MOVE_PLAYRATE;

                // Clip time left divided by the play rate gives the real time to wait. For
                // example, 0.8 s left at rate 0.8 gives a 1 s wait.
                var timeTaken = m_Model.CurrentAnimationClip.Duration - m_Model.Time;
                waitAnimToFinishInv.WaitTime = timeTaken.TotalSeconds / m_Model.Speed;

                this.destroyDecelInv.Play();

                endDestroy = true;
            }
            else
            {
                m_Model.Speed = CalculateAnimRateFromSpeed(speed);
                if (m_Model.Speed <= MAX_PLAYRATE)
                {
                    // Looping is turned off so the clip stops at its end rather than starting over
                    // as the enemy slows.
                    m_Model.LoopEnabled = false;
                }

                m_Root.AddTranslate(m_Direction * speed);
            }
        }

        private void LeaveDestroyDecel()
        {
            EnableBounce(false);

            this.destroyDecelInv.Stop();
        }

        private void EnterWander()
        {
            // EnableSlide registers the wall slider on ENEMY_WALL. It has to come after the dash
            // states, since turning bounce off also clears that id.
            EnableCollision(true);
            EnableSlide(true);

            m_Model.Play("swim", true);
            m_Model.Speed = 1f;

            this.wanderInv.Play();
        }

        private void UpdateWander(GameTime time)
        {
            // The new target is an integer point in the world rectangle centred on the origin.
            // Subtracting the local position turns it into an unnormalised heading for Steer.
            if (Main.random.NextDouble() <= PROB_UPDATE_DIRECTION)
            {
                m_Direction.X = Main.random.Next((int)(-Config.WORLD_WIDTH * 0.5f), (int)(Config.WORLD_WIDTH * 0.5f));
                m_Direction.Y = Main.random.Next((int)(-Config.WORLD_HEIGHT * 0.5f), (int)(Config.WORLD_HEIGHT * 0.5f));
                m_Direction.Z = 0f;

                m_Direction -= m_Root.GetLocalTranslate();
            }

            Steer(time, m_Content.ANGULAR_SPEED);
            Move(time, m_Content.SPEED);
        }

        private void LeaveWander()
        {
            EnableSlide(false);

            // Pausing holds the swim pose, which the seek sequence then freezes and replaces with
            // the "seak" clip.
            m_Model.Pause();
            this.wanderInv.Stop();
        }
    }
}
