/*
 * Drives a boss-type enemy that alternates between chasing the ship and standing still, and dies
 * when the map it owns is cleared. Begin faces it toward the ship, starts a looping sequence that
 * switches the state machine between chase and standby, activates its EnemyMap and subscribes to
 * map messages. End undoes each of these steps. Each ship-position reply sets m_Direction to the
 * offset toward the ship. Map messages move it to trapped or die, and EnterDie plays the explosion
 * and calls End.
 */
using System;
using System.Collections.Generic;

using ExEngine;
using ExEngine.SceneGraph;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GarteRio {
	class Enemy_8 : Enemy {
		const string STATE_CHASE_SHIP = "STATE_CHASE_SHIP";
		const string STATE_STANDBY = "STATE_STANDBY";

		/// <summary>
		/// One chase-standby cycle lasts TERM_CHASING + TERM_STANDBY = 1.5 seconds.
		/// </summary>
		const float TERM_CHASING = 1f;
		const float TERM_STANDBY = 0.5f;
		const float ANIM_PLAY_RATE = 2.0f;

		ExSequence m_StateInv;

		/// <summary>
		/// The delegates are created once in LoadAction, so Register in Begin and UnRegister in End
		/// receive the same delegate objects.
		/// </summary>
		Action<Vector3> m_OnShipPos;
		Action<EnemyMap> m_OnEnemyMapTrapped;
		Action<EnemyMap> m_OnEnemyMapClear;

		EnemyMap m_Map;

		public override ScoreData.Source GetScoreType() {
			return ScoreData.Source.Enemy_8;
		}

		public override void Init(string type, bool test) {
			base.Init(type, test);
            
			// LoadInterval binds m_FSM.SetState, so m_FSM must already be non-null here.
			LoadInterval();
			LoadMap();
		}

		protected override void LoadFSM() {
			base.LoadFSM();

			m_FSM.AddState(STATE_CHASE_SHIP, EnterChaseShip, UpdateChaseShip, LeaveChaseShip);
			m_FSM.AddState(STATE_STANDBY, EnterStandby, UpdateStandby, LeaveStandby);
		}

		protected override void LoadAction() {
			base.LoadAction();
			
			m_OnShipPos = OnShipPos;
			m_OnEnemyMapTrapped = OnEnemyMapTrapped;
			m_OnEnemyMapClear = OnEnemyMapClear;
		}

		private void LoadMap() {
			m_Map = new EnemyMap(m_Root, @"Maps\enemy_map_0", false);
		}

		#region API
		public override void SetItemType(Item.Type type) {
			// The argument is ignored, and this enemy always carries BOSS_EP.
			m_ItemType = Item.Type.BOSS_EP;
		}

		public override void Begin(Vector3 pos) {
			base.Begin(pos);

			// initialize FSM.
			RequestShipPos();
			LookAtTarget();
			m_FSM.SetState(STATE_CHASE_SHIP);

			// initialize animation
			m_Model.Play("swim", true);

			// initialize interval
			m_StateInv.Loop();

			// register
			m_Map.Begin();
			m_Map.Activate();
			ExMessenger.Instance.Register<EnemyMap>("MSG_ENEMY_MAP_TRAPPED", m_OnEnemyMapTrapped);
			ExMessenger.Instance.Register<EnemyMap>("MSG_ENEMY_MAP_CLEAR", m_OnEnemyMapClear);

			// Boss start.
			ExMessenger.Instance.Send("MSG_BOSS_START");
		}

		public override void End() {
			base.End();

			// Stop interval
			m_StateInv.Stop();

			m_Model.Stop();

			// unregister
			m_Map.End();
			ExMessenger.Instance.UnRegister<EnemyMap>("MSG_ENEMY_MAP_TRAPPED", m_OnEnemyMapTrapped);
			ExMessenger.Instance.UnRegister<EnemyMap>("MSG_ENEMY_MAP_CLEAR", m_OnEnemyMapClear);

			// Boss end.
			ExMessenger.Instance.Send("MSG_BOSS_END");
		}

		protected override ExTask.ReturnType UpdateDummyJoint(GameTime time) {
			// Always returns Done.
			return ExTask.ReturnType.Done;
		}

		#endregion

		// ==========
		// INTERVAL
		// ==========

		void LoadInterval() {
			// The sequence chases for 1 s, switches to standby, waits 0.5 s, then switches back to
			// chase.
			m_StateInv = new ExSequence(
				new ExWaitInterval(TERM_CHASING),
				new ExFuncInterval<string>(m_FSM.SetState, STATE_STANDBY),
				new ExWaitInterval(TERM_STANDBY),
				new ExFuncInterval<string>(m_FSM.SetState, STATE_CHASE_SHIP)
			);
		}

		// ====================
		// FSM :: CHASE SHIP
		// ====================

		void RequestShipPos() {
			ExMessenger.Instance.Send<Action<Vector3>>("MSG_REQ_SHIP_POS", m_OnShipPos);
		}

		public void OnShipPos(Vector3 pos) {
			// This is the unnormalized offset from the boss's local position. For example, a boss
			// at (0,0,0) and a ship at (3,0,4) give (3,0,4).
			m_Direction = pos - m_Root.GetLocalTranslate();
		}

		void EnterChaseShip() {

		}

		void UpdateChaseShip(GameTime time) {
			// Chase does not request a new ship position, so it steers toward the offset last
			// stored.
			Steer(time, m_Content.ANGULAR_SPEED);
			Move(time, m_Content.SPEED);
		}

		void LeaveChaseShip() {

		}

		// ==========
		// FSM :: STANDBY
		// ==========
		void EnterStandby() { }
		
		void UpdateStandby(GameTime time) {
			// Steer to target.
			RequestShipPos();
			Steer(time, m_Content.ANGULAR_SPEED);
		}

		void LeaveStandby() { }

		protected override void EnterTrapped() {
			// Force Stop interval.
			m_StateInv.Stop();
			base.EnterTrapped();
		}

		protected override void EnableCollision(bool enable) {
			if (enable) {
				m_InnerColNode.AddIntoID(2);
			}
			else {
				m_InnerColNode.RemoveIntoID(2);
			}
		}

		/// <summary>
		/// The triangle hooks do nothing, because this enemy reacts to capture only through
		/// EnemyMap messages.
		/// </summary>
		protected override void OnTriangleCreate(Triangle triangle) { }
		protected override void OnTriangleGuide(List<Plane> listPlane) { }
		protected override void OnTriangleShrink(Triangle triangle) { }

		// ==================
		// MSG Callbacks
		// ==================

		void OnEnemyMapTrapped(EnemyMap map) {
			// Other EnemyMap instances can raise the same message, so only m_Map's is handled.
			if (map == m_Map) {
				m_Triangle = map.GetTriangle();
				m_Triangle.EnemyTrapped = true;
				m_FSM.SetState(STATE_TRAPPED);
			}
		}

		void OnEnemyMapClear(EnemyMap map) {
			if (map == m_Map) {
				m_FSM.SetState(STATE_DIE);
			}
		}

		// ==========
		// FSM :: DIE
		// ==========
		protected override void EnterDie() {
			SendScore();

			// All boss in this stage killed
			ExMessenger.Instance.Send("MSG_BOSS_DIE");
			ExMessenger.Instance.Send<Enemy>("MSG_ENEMY_DIE", this);

			ParticleEffect effect;
			effect = EffectMan.Instance.GetEffect(GameEffect.Type.BOSS_EXPLOSION_FLASH) as ParticleEffect;
			effect.Play(ExScene.Render, m_Root.GetWorldPosition(), 0.8f);

			effect = EffectMan.Instance.GetEffect(GameEffect.Type.BOSS_EXPLOSION_RAYS) as ParticleEffect;
			effect.Play(ExScene.Render, m_Root.GetWorldPosition());

			effect = EffectMan.Instance.GetEffect(GameEffect.Type.BOSS_EXPLOSION_BRIGHTFLAME) as ParticleEffect;
			effect.Play(ExScene.Render, m_Root.GetWorldPosition());

			effect = EffectMan.Instance.GetEffect(GameEffect.Type.BOSS_EXPLOSION_FADECIRCLE) as ParticleEffect;
			effect.Play(ExScene.Render, m_Root.GetWorldPosition(), 1.0f);

			effect = EffectMan.Instance.GetEffect(GameEffect.Type.BOSS_EXPLOSION_SMOKE) as ParticleEffect;
			effect.Play(ExScene.Render, m_Root.GetWorldPosition(), 1.5f);

			ExSingleton<SoundMan>.Instance.PlayOtherBGM(SoundMan.Other_BGM_Type.BOSS_KILLED_BGM);

			// End stops the cycle, unsubscribes and sends MSG_BOSS_END, after MSG_BOSS_DIE has
			// already gone out.
			End();
		}
	}
}
