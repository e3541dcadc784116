/*
 * Runs a timed behaviour for an Enemy_13 that ends after Duration seconds or as soon as the
 * ShouldStop predicate returns true, then restarts or stops depending on the inherited loop flag.
 * Play, Loop and Stop each call the base method and then ResetVar, so every run starts with a full
 * countdown. Update calls IntervalUpdate only while playing; IntervalUpdate is virtual, so
 * subclasses can add per-frame work and call the base to keep the countdown.
 */
using System;

using ExEngine;

using Microsoft.Xna.Framework;

namespace GarteRio {
	abstract class Enemy_13_Interval : ExInterval {

		public delegate bool StopCondition(GameTime time, Enemy_13_Interval enemyInv);

		Enemy_13 enemy;

		float duration;
		float speed;
		float angularSpeed;

		/// <summary>
		/// Seconds left in the current run. A duration of positive infinity turns the countdown
		/// off, so only ShouldStop can end the run.
		/// </summary>
		float remainingDuration;

		public StopCondition ShouldStop;

		public Enemy_13 Boss {
			get { return enemy; }
			set { enemy = value; }
		}

		public float Duration {
			get { return duration; }
			set { duration = value; }
		}

		public float Speed {
			get { return speed; }
			set { speed = value; }
		}

		public float AngularSpeed {
			get { return angularSpeed; }
			set { angularSpeed = value; }
		}

		public Enemy_13_Interval(Enemy_13 enemy, float duration, float speed, float angularSpeed) {
			this.enemy = enemy;
			this.duration = duration;
			this.speed = speed;
			this.angularSpeed = angularSpeed;
		}

		#region API
		public override void Stop() {
			base.Stop();
			ResetVar();
		}

		public override void Play() {
			base.Play();
			ResetVar();
		}

		public override void Loop() {
			base.Loop();
			ResetVar();
		}

		protected virtual void ResetVar() {
			remainingDuration = duration;
		}

		protected void IntervalComplete() {
			if (loop) {
				Loop();
			}
			else {
				Stop();
			}
		}

		protected virtual void IntervalUpdate(GameTime time) {
			if (!Single.IsPositiveInfinity(remainingDuration)) {
				// With a duration of 2 and frames of about 0.0167 s, this reaches zero after about
				// 120 updates; ShouldStop is then skipped for that frame.
				remainingDuration -= (float)time.ElapsedGameTime.TotalSeconds;
				if (remainingDuration <= 0) {
					this.IntervalComplete();
					return;
				}
			}

			if (ShouldStop != null && ShouldStop.Invoke(time, this)) {
				this.IntervalComplete();
			}
		}
		#endregion

		#region Implement ExInterval

		override public ExTask.ReturnType Update(GameTime time) {
			switch (status) {
				case Status.Play:
					IntervalUpdate(time);
					return ExTask.ReturnType.Continue;

				case Status.Pause:
				// Reports Continue even when stopped, so a parent sequence never sees this interval
				// finish on its own.
				case Status.Stop:
					return ExTask.ReturnType.Continue;
			}

			return ExTask.ReturnType.Done;
		} 
		#endregion
	}
}
