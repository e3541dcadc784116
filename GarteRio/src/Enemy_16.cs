/*
 * Enemy that chases the ship, switches to chasing a triangle while any are alive, bounces off the
 * nearest triangle edge when guided, and plays a pulsing eat animation when its outer collider
 * eats a triangle. A four-state FSM drives it. The triangle create, shrink, broken and eaten
 * callbacks keep m_listTriangle in step. Two interval sequences return the FSM to STATE_CHASE_SHIP
 * after eating or after the avoid timeout. The ship's position arrives through a messenger
 * callback that rewrites m_Direction.
 */
using System.Collections.Generic;
using ExEngine;
using Microsoft.Xna.Framework;

namespace GarteRio
{
	class Enemy_16 : Enemy
	{
		const string STATE_CHASE_SHIP = "STATE_CHASE_SHIP";
		const string STATE_CHASE_TRIANGLE = "STATE_CHASE_TRIANGLE";		
		const string STATE_EAT_TRIANGLE = "STATE_EAT_TRIANGLE";
		const string STATE_AVOID_TRIANGLE = "STATE_AVOID_TRIANGLE";

		/// <summary>
		/// Seconds spent in STATE_AVOID_TRIANGLE before m_ChaseStateInv switches back to chasing
		/// the ship.
		/// </summary>
		const float TIME_AVOID_TRIANGLE = 0.5f;
		const float AVOID_SPEED_SCALE = 1.5f;

		/// <summary>
		/// Live triangles as reported by the triangle callbacks, with capacity preset to
		/// Triangle.MAX.
		/// </summary>
		List<Triangle> m_listTriangle;
		ExSequence m_EatInv;
		ExSequence m_ChaseStateInv;

		/// <summary>
		/// Created once in LoadAction and reused for every ship-position request.
		/// </summary>
		System.Action<Vector3> m_OnShipPos;

		ParticleEffect m_Effect;

		public override ScoreData.Source GetScoreType()
		{
			return ScoreData.Source.Enemy_16;
		}

		public override void Init(string type, bool test)
		{
			base.Init(type, test);

			// LoadInterval binds m_Root and m_FSM.SetState into its intervals, so both must exist
			// by this point.
			m_listTriangle = new List<Triangle>(Triangle.MAX);

			LoadInterval();						
		}

		protected override void LoadFSM()
		{
			base.LoadFSM();

			m_FSM.AddState(STATE_CHASE_SHIP, EnterChaseShip, UpdateChaseShip, LeaveChaseShip);
			m_FSM.AddState(STATE_CHASE_TRIANGLE, EnterChaseTriangle, UpdateChaseTriangle, LeaveChaseTriangle);
			m_FSM.AddState(STATE_EAT_TRIANGLE, EnterEatTriangle, UpdateEatTriangle, LeaveEatTriangle);
			m_FSM.AddState(STATE_AVOID_TRIANGLE, EnterAvoidTriangle, UpdateAvoidTriangle, LeaveAvoidTriangle);
		}

		protected override void LoadAction()
		{
			base.LoadAction();
			m_OnShipPos = OnShipPos;
		}

		void LoadInterval()
		{
			m_EatInv = new ExSequence();
			// Each pass adds one shrink-and-grow pulse lasting SHRINK_TIME. For example, a
			// SHRINK_COUNT of 3 gives three pulses, 3 × SHRINK_TIME seconds in all, before the
			// final step sets STATE_CHASE_SHIP.
			for(int i=0; i!=Triangle.SHRINK_COUNT; ++i)
			{
				m_EatInv.Add(new ExScaInterval(m_Root, Triangle.SHRINK_TIME/2, Vector3.One, Vector3.One*Triangle.SHRINK_RATIO));
				m_EatInv.Add(new ExScaInterval(m_Root, Triangle.SHRINK_TIME/2, Vector3.One*Triangle.SHRINK_RATIO, Vector3.One));
			}
			m_EatInv.Add(new ExFuncInterval<string>(m_FSM.SetState, STATE_CHASE_SHIP));

			// Played only from EnterAvoidTriangle: it waits TIME_AVOID_TRIANGLE seconds and then
			// ends the dodge by switching to STATE_CHASE_SHIP.
			m_ChaseStateInv = new ExSequence(new ExWaitInterval(TIME_AVOID_TRIANGLE),
				new ExFuncInterval<string>(m_FSM.SetState, STATE_CHASE_SHIP));
		}
		
		public override void Begin(Vector3 pos)
		{
			base.Begin(pos);			
			// RequestShipPos sets m_Direction through OnShipPos; LookAtTarget follows it.
			RequestShipPos();			
			LookAtTarget();
			m_FSM.SetState(STATE_CHASE_SHIP);
		}
		
		public override void End()
		{
			base.End();

			// Stopping both sequences keeps a pending SetState from firing after the enemy has
			// ended.
			m_EatInv.Stop();
			m_ChaseStateInv.Stop();

			// m_Effect stays null until the first dodge.
			if(m_Effect!=null)
			{
				m_Effect.Stop(m_Root);
				m_Effect = null;
			}

			m_listTriangle.Clear();
		}

		protected override void EnableCollision(bool enable)
		{
			base.EnableCollision(enable);

			if(enable)
				m_OuterColNode.AddIntoID((int)Config.COL_ID.TRIANGLE_EATER);
			else
				m_OuterColNode.RemoveIntoID((int)Config.COL_ID.TRIANGLE_EATER);
		}

		void RequestShipPos()
		{
			ExSingleton<ExMessenger>.Instance.Send(Config.MSG_REQ_SHIP_POS, m_OnShipPos);
		}

		public void OnShipPos(Vector3 pos)
		{
			// Stored unnormalized, as the ship position minus this enemy's local translation.
			m_Direction = pos - m_Root.GetLocalTranslate();
		}

		protected override void OnTriangleCreate(Triangle triangle)
		{
			base.OnTriangleCreate(triangle);
			m_listTriangle.Add(triangle);
		}

		protected override void OnTriangleShrink(Triangle triangle)
		{
			base.OnTriangleShrink(triangle);
			m_listTriangle.Remove(triangle);
		}

		protected override void OnTriangleBroken(Triangle triangle)
		{
			base.OnTriangleBroken(triangle);
			m_listTriangle.Remove(triangle);
		}

		protected override void OnTriangleEaten(Triangle triangle, ExColNode colNode)
		{
			base.OnTriangleEaten(triangle, colNode);
			
			// This is a reference comparison. Only an eat by the outer collider starts the eat
			// state; any other node just drops the triangle from the list.
			if((object)colNode==(object)m_OuterColNode)
			{
				m_FSM.SetState(STATE_EAT_TRIANGLE);				
			}

			m_listTriangle.Remove(triangle);
		}

		protected override void OnTriangleGuide(List<Plane> listPlane) 
		{ 
			base.OnTriangleGuide(listPlane);

			CheckAvoidTriangle(listPlane);
		}

		/// <summary>
		/// Returns while already avoiding or eating, or when m_Targeted is false. Otherwise it
		/// picks the plane with the smallest signed distance to the outer collider's world
		/// position. It mirrors that position across the plane and aims from the root toward the
		/// mirror image. Example: for the plane y=0 with an upward normal and the collider at
		/// (0,2,0), the distance is 2 and the mirror point is (0,-2,0).
		/// </summary>
		void CheckAvoidTriangle(List<Plane> listPlane)
		{
			if(m_FSM.GetState()==STATE_AVOID_TRIANGLE ||
				m_FSM.GetState()==STATE_EAT_TRIANGLE
				)
				return;

			if(!m_Targeted)
				return;

			float minDist = float.MaxValue;
			Plane minPlane = listPlane[0];
			float dist;
			foreach(var plane in listPlane)
			{
				dist = plane.DotCoordinate(m_OuterColNode.GetWorldPosition());
				if(dist<minDist)
				{
					minDist = dist;
					minPlane = plane;
				}
			}

			Matrix refletionMatrix;
			Matrix.CreateReflection(ref minPlane, out refletionMatrix);
			Vector3 mirroredPos = Vector3.Transform(m_OuterColNode.GetWorldPosition(), refletionMatrix);
			m_Direction = mirroredPos - m_Root.GetWorldPosition();

			m_FSM.SetState(STATE_AVOID_TRIANGLE);
		}

		#region CHASE SHIP

		void EnterChaseShip()
		{
			m_Model.Speed=1;
			m_Model.Play("wiggle", true);

			m_OuterColNode.AddIntoID((int)Config.COL_ID.TRIANGLE_EATER);
			m_OuterColNode.AddFromID((int)Config.COL_ID.ENEMY_TRIANGLE, m_EnemyTriangleSlider);
		}

		void UpdateChaseShip(GameTime time)
		{			
			// Any live triangle takes priority over the ship.
			if(m_listTriangle.Count>0)
			{
				m_FSM.SetState(STATE_CHASE_TRIANGLE);
				return;
			}

			RequestShipPos();			
			// Chasing the ship uses a third of the configured turn and move speeds; chasing a
			// triangle uses the full values.
			Steer(time, m_Content.ANGULAR_SPEED/3);
			Move(time, m_Content.SPEED/3);			
		}
		void LeaveChaseShip()
		{
			m_Model.Stop();
		}

		#endregion

		#region CHASE TRIANGLE

		void EnterChaseTriangle()
		{
			m_Model.Speed=2;
			m_Model.Play("wiggle", true);

			// A random live triangle is picked once on entry, and m_Direction is not updated again
			// while in this state.
			m_Direction = m_listTriangle[Main.random.Next(m_listTriangle.Count)].GetPos() - m_Root.GetLocalTranslate();
		}
		void UpdateChaseTriangle(GameTime time)
		{
			// The list can empty through the triangle callbacks, so the enemy falls back to
			// chasing the ship.
			if(m_listTriangle.Count==0)
			{
				m_FSM.SetState(STATE_CHASE_SHIP);
				return;
			}

			Steer(time, m_Content.ANGULAR_SPEED);
			Move(time, m_Content.SPEED);
		}
		void LeaveChaseTriangle()
		{
			m_Model.Stop();
		}

		#endregion

		#region AVOID TRIANGLE

		void EnterAvoidTriangle()
		{
			m_Model.Play("wiggle", true);
			m_ChaseStateInv.Play();			
			// Stops sliding against enemy triangles during the dodge; EnterChaseShip adds this
			// link back.
			m_OuterColNode.RemoveFromID((int)Config.COL_ID.ENEMY_TRIANGLE);

			m_Effect = ExSingleton<EffectMan>.Instance.GetEffect(GameEffect.Type.TRIANGLE_DODGER_BOUNCE) as ParticleEffect;
			m_Effect.Play(m_Root, Vector3.Zero);
		}

		void UpdateAvoidTriangle(GameTime time)
		{			
			// Passes zero angular speed to Steer and moves at SPEED × AVOID_SPEED_SCALE (1.5×)
			// along the heading CheckAvoidTriangle set.
			Steer(time, 0);
			Move(time, m_Content.SPEED*AVOID_SPEED_SCALE);
		}

		void LeaveAvoidTriangle()
		{
			m_Model.Stop();
			m_Root.SetLocalRotate(Vector3.Zero);
			m_Effect.Stop(m_Root, 0.5f);
		}

		#endregion

		#region EAT TRIANGLE

		void EnterEatTriangle()
		{			
			m_Model.Play("wiggle", true);

			m_EatInv.Play();
			// Removes TRIANGLE_EATER while eating; EnterChaseShip adds it back once m_EatInv ends.
			m_OuterColNode.RemoveIntoID((int)Config.COL_ID.TRIANGLE_EATER);

			ExSingleton<SoundMan>.Instance.PlaySoundFX(SoundMan.SoundFX_Type.TRIANGLE_EATER);
		}

		void UpdateEatTriangle(GameTime time)
		{			
			Steer(time, 0);
		}

		void LeaveEatTriangle()
		{
			m_Model.Stop();
			m_EatInv.Stop();
			// Restores full scale in case the pulse was stopped part-way.
			m_Root.SetLocalScale(1);
		}
		
		#endregion

		protected override void EnterTrapped()
		{
			base.EnterTrapped();
			// Stops both sequences so neither switches state while the enemy is trapped.
			m_ChaseStateInv.Stop();			
			m_EatInv.Stop();
		}
	}
}
