/*
 * Base render node for particle systems that runs a playback state machine and turns elapsed time
 * into particle spawns. Update advances fades into fadeControl and counts down a finite
 * SystemDuration. It then calls the subclass's UpdateSystem and spawns particles along the node's
 * movement since the last frame, one every birthRate seconds. Subclasses provide the particles
 * through the abstract hooks: BeginSystem on Play or FadeIn, AddParticle for each spawn, and
 * EndSystem on Stop. prevPlaybackState records the state before the last transition and controls
 * fade-out scaling and Resume.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ExEngine.SceneGraph
{
    #region ExParticleSystemNode
    public abstract class ExParticleSystemNode : ExRenderNode
    {
        #region Constant and Static Fields

        private enum PlaybackState
        {
            FadingIn = 0, Playing = 1, Paused = 2, Stopped = 3, FadingOut = 4
        };
        #endregion

        #region Field Region
        /// <summary>
        /// Infinity means the system never expires. A finite value is counted down in place by
        /// Update, so it is used up and not restored by Stop or Play.
        /// </summary>
        protected float systemDuration = float.PositiveInfinity;
        /// <summary>
        /// Seconds between spawns, not particles per second; see UpdateTimingSystem.
        /// </summary>
        protected float birthRate;
        /// <summary>
        /// fadeControl as captured when a fade-out starts. It is the starting level when fading out
        /// interrupts a fade-in.
        /// </summary>
        private float savedFadeControl = 1.0f;
        private float fadeControl = 1.0f;
        private float speedRate;
        /// <summary>
        /// The part of a spawn interval carried to the next frame, so spawns stay evenly spaced
        /// across frame boundaries.
        /// </summary>
        private float timeLeftOver;
        /// <summary>
        /// Makes the first spawning frame after a start or Stop use zero displacement instead of a
        /// jump from a stale position.
        /// </summary>
        private bool firstUpdate = true;
        private float fadeInTime;
        private float fadeInElapsedTime;
        private float fadeOutTime;
        private float fadeOutElapsedTime;
        private PlaybackState playbackState = PlaybackState.Stopped;
        private PlaybackState prevPlaybackState = PlaybackState.Stopped;
        /// <summary>
        /// Saved by Pause so that Resume can put prevPlaybackState back as it was before pausing.
        /// </summary>
        private PlaybackState prevPlaybackStateBeforePause = PlaybackState.Stopped;
        private Vector3 currPosition;
        private Vector3 prevPosition;
        private ExParticleEmitterShape emitter;
        private bool attachToEmitter;
        private int frame;
        #endregion

        #region Properties Region


        public float FadeControl
        {
            get { return fadeControl; }
        }

        public virtual float SystemDuration
        {
            set { systemDuration = value; }
            get { return systemDuration; }
        }

        public virtual float BirthRate
        {
            get { return birthRate; }
            set { birthRate = value; }
        }

        public float SpeedRate
        {
            set
            {
                speedRate = value;
            }
            get
            {
                return speedRate;
            }
        }

        public bool IsPlaying
        {
            get { return playbackState == PlaybackState.Playing; }
        }

        public bool IsPaused
        {
            get { return playbackState == PlaybackState.Paused; }
        }

        public bool IsStopped
        {
            get { return playbackState == PlaybackState.Stopped; }
        }

        public bool IsFadingIn
        {
            get { return playbackState == PlaybackState.FadingIn; }
        }

        public bool IsFadingOut
        {
            get { return playbackState == PlaybackState.FadingOut; }
        }

        public ExParticleEmitterShape Emitter
        {
            get { return emitter; }
            set { emitter = value; }
        }

        public bool AttachToEmitter
        {
            get { return attachToEmitter; }
            set { attachToEmitter = value; }
        }

        #endregion

        #region Constructor Region

        protected ExParticleSystemNode(string name)
            : base(name)
        {
        }

        protected ExParticleSystemNode(string name, ExParticleEmitterShape emitter)
            : base(name)
        {
            this.emitter = emitter;
        }

        #endregion

        #region Method Region

        public sealed override void Update(GameTime gameTime)
        {
            if (IsStopped || IsPaused)
                return;

            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;

            if (IsFadingIn)
            {
                // For example, a fadeInTime of 2 s with 0.5 s frames gives fadeControl 0.25, 0.5
                // and 0.75, then 1 and Playing on the fourth frame. A fadeInTime of 0 goes
                // straight to Playing without dividing.
                fadeInElapsedTime += dt;
                if (fadeInElapsedTime >= fadeInTime)
                {
                    fadeControl = 1;
                    SetPlaybackState(PlaybackState.Playing);
                }
                else
                {
                    fadeControl = fadeInElapsedTime / fadeInTime;
                }
            }

            if (IsFadingOut)
            {
                // Counts down from fadeOutTime, so fadeControl falls linearly to 0, and Stop runs
                // when the countdown reaches zero.
                fadeOutElapsedTime -= dt;

                if (fadeOutElapsedTime <= 0)
                {
                    fadeControl = 0;
                    fadeOutElapsedTime = 0;
                    Stop();
                    return;
                }

                // A fade-out that interrupts a fade-in starts from the level already reached, not
                // from 1. For example, savedFadeControl 0.6 becomes 0.3 halfway through.
                if (prevPlaybackState == PlaybackState.FadingIn)
                {
                    fadeControl = savedFadeControl * fadeOutElapsedTime / fadeOutTime;
                }
                else
                {
                    fadeControl = fadeOutElapsedTime / fadeOutTime;
                }

                // A fade-out started while paused dims the system but does not simulate or spawn.
                if (prevPlaybackState == PlaybackState.Paused)
                    return;
            }

            // Skips the simulation for this frame once a finite duration has run out.
            if (!UpdateStateBasedOnTime(dt))
                return;

            UpdateSystem(gameTime);

            UpdateTimingSystem(gameTime);
        }

        /// <summary>
        /// Subtracts dt from a finite duration. When it reaches zero or below, it clamps to 0,
        /// stops the system and returns false. For example, 1.0 with 0.4 s frames goes 0.6, 0.2,
        /// then stops on the third frame.
        /// </summary>
        protected bool UpdateStateBasedOnTime(float dt)
        {
            if (!float.IsInfinity(systemDuration))
            {
                systemDuration -= dt;

                if (systemDuration <= 0.0f)
                {
                    systemDuration = 0.0f;
                    Stop();
                    return false;
                }
            }

            return true;
        }
        
        public void Play(float timeElapsed)
        {
            // Only a stopped system starts; calls in any other state are ignored. fadeControl
            // jumps straight to 1, and timeElapsed is passed to BeginSystem.
            if (IsStopped)
            {
                SetPlaybackState(PlaybackState.Playing);
                fadeControl = 1;
                BeginSystem(timeElapsed);
            }
        }

        public void Play()
        {
            Play(0);
        }
        
        public void Pause()
        {
            // Fading states can be paused too. The state before the current one is saved first,
            // because SetPlaybackState is about to overwrite it.
            if (IsPlaying || IsFadingIn || IsFadingOut)
            {
                prevPlaybackStateBeforePause = prevPlaybackState;
                SetPlaybackState(PlaybackState.Paused);
            }
        }
        
        public void Resume()
        {
            if (IsPaused)
            {
                // Returns to the state that was active at Pause. That call sets prevPlaybackState
                // to Paused, so the next line restores the older value.
                SetPlaybackState(prevPlaybackState);
                prevPlaybackState = prevPlaybackStateBeforePause;
            }
        }

        public void Stop()
        {
            // Does nothing when already stopped, so EndSystem runs once per run. Resetting
            // firstUpdate stops the next run from spawning along a line from where this one ended.
            if (!IsStopped)
            {
                SetPlaybackState(PlaybackState.Stopped);
                firstUpdate = true;
                EndSystem();
            }
        }
        
        public void FadeIn(float time)
        {
            // Only starts from Stopped; BeginSystem gets zero elapsed time.
            if (IsStopped)
            {
                fadeInTime = time;
                fadeInElapsedTime = 0;
                SetPlaybackState(PlaybackState.FadingIn);
                BeginSystem(0.0f);
            }
        }
        
        public void FadeOut(float time)
        {
            // Ignored when stopped or already fading out, so a second call cannot restart the
            // fade. The current level is kept as the starting point.
            if (!IsStopped && !IsFadingOut)
            {
                SetPlaybackState(PlaybackState.FadingOut);
                fadeOutTime = time;
                fadeOutElapsedTime = time;
                savedFadeControl = fadeControl;
            }
        }

        public virtual void SetMaxParticles(int num)
        {
        }

        private void SetPlaybackState(PlaybackState playbackState)
        {
            prevPlaybackState = this.playbackState;
            this.playbackState = playbackState;
        }

        private void SetFadeControl(float fadeControl)
        {
            savedFadeControl = this.fadeControl;
            this.fadeControl = fadeControl;
        }

        /// <summary>
        /// Spawns along the straight path from last frame's position to this one. For example, with
        /// birthRate 0.1, dt 0.25 and no leftover, it spawns at t 0.1 and 0.2 (lerp factors 0.4 and
        /// 0.8) and carries 0.05 s over.
        /// </summary>
        private void UpdateTimingSystem(GameTime gameTime)
        {
            frame++;

            // Uses the node's local translation, not a world position.
            currPosition = GetLocalTranslate();

            if (firstUpdate)
            {
                prevPosition = currPosition;
                firstUpdate = false;
            }

            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // A zero-length frame spawns nothing and avoids dividing by dt. prevPosition is still
            // updated.
            if (dt > 0.0f)
            {
                // Every particle spawned this frame gets the same velocity, the frame's average.
                Vector3 velocity = (currPosition - prevPosition) / dt;

                float spawnDt = timeLeftOver + dt;

                float t = -timeLeftOver;

                while (spawnDt > birthRate)
                {
                    t += birthRate;

                    spawnDt -= birthRate;

                    Vector3 position = Vector3.Lerp(prevPosition, currPosition, t / dt);

                    // When AddParticle returns false, spawning stops for this frame, and the
                    // unspent time is kept in timeLeftOver.
                    if (!AddParticle(position, velocity))
                        break;
                }

                timeLeftOver = spawnDt;
            }
            prevPosition = currPosition;
        }

        protected abstract void UpdateSystem(GameTime gameTime);
        protected abstract bool AddParticle(Vector3 position, Vector3 velocity);
        protected abstract void BeginSystem(float elapsedTime);
        protected abstract void EndSystem();
        public abstract void CommitChanges();
        protected abstract Vector3 GetNextLocation();
        #endregion
    }
    #endregion
}
