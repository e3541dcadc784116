/*
 * Drives the player ship: one model/collider set per chapter, a three-state machine (move, die,
 * blink), and steering from stick or mouse input. Call the constructor, then LoadContent, which
 * creates the root, the per-chapter data and the tip, before any other call. LevelStart picks the
 * chapter's model and enters blink. Leaving blink turns on collision, and an enemy hit or a
 * capture message moves the machine to die. Each frame, move consumes the accumulated direction
 * input and then clears it.
 */
using ExEngine;
using ExEngine.Graphics;
using ExEngine.SceneGraph;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;

namespace GarteRio
{
	public class Ship
	{
		// For supporting multiple ships with different properties
		public class Data
		{
			public Data( ShipContent content )
			{
				m_Content = content;
				LoadModel();
				SetShader();
			}

			public ExActorNode Model { get { return m_Model; } }
			public ExColNode ColNode { get { return m_ColNode; } }
			public List<Vector3> DIRECTIONS { get { return m_Content.DIRECTIONS; } }
			public float ANGULAR_SPEED { get { return m_Content.ANGULAR_SPEED; } }
			public float SPEED { get { return m_Content.SPEED; } }
			public float RADIUS { get { return m_Content.RADIUS; } }

			void LoadModel()
			{
				m_Model = ExSingleton<ExContent>.Instance.Load<ExActorNode>( m_Content.NAME );
				m_Model.Interpolation = ExInterpolationMode.Linear;
				m_Model.SetLocalTranslate( m_Content.TRANSLATION );
                // The first entry in DIRECTIONS serves as the model's starting rotation.
                m_Model.SetLocalRotate(m_Content.DIRECTIONS[0]);
				m_Model.SetLocalScale( m_Content.SCALE );
				ExSingleton<NextGenUtil>.Instance.TagNode( m_Model, RenderTag.Glow );
			}
            
			void SetShader()
			{
				m_Shader = new ShipShader( m_Model, ExSingleton<ExContent>.Instance.Load<Texture2D>( m_Content.GLOSSMAP ) );
			}

			public void SetCollision( ExNode root, ExRefAction<ExColInfo> OnColEnemy )
			{
				// Collider
				m_ColNode = new ExColNode( "ShipColNode" );
				ExColSphere sphere = new ExColSphere( "ShipColSphere", m_Content.CENTER, m_Content.RADIUS );
				m_ColNode.SetColSolid( sphere );

				// Handler
				m_TrinoWorldSlider = new ExColSlide( root );
				m_TrinoEnemyCallback = new ExColCallBack( OnColEnemy );

				// The collider is attached under a joint of the model, so it follows that joint
				// rather than the root.
				m_Model.GetJointNode( m_Content.JOINT ).AttachChild( m_ColNode );
			}

			public void EnableCollision( bool enable )
			{
				// Attaches the world slide and the enemy callback under their IDs, and adds the
				// ship to the convex-point and item IDs. Disabling removes all four again.
				if ( enable )
				{
					m_ColNode.AddFromID( (int) Config.COL_ID.WORLD, m_TrinoWorldSlider );
					m_ColNode.AddFromID( (int) Config.COL_ID.SHIP_ENEMY, m_TrinoEnemyCallback );
					m_ColNode.AddIntoID( (int) Config.COL_ID.CONVEXPOINT_SHIP );
					m_ColNode.AddIntoID( (int) Config.COL_ID.ITEM_SHIP );
				}
				else
				{
					m_ColNode.RemoveFromID( (int) Config.COL_ID.WORLD );
					m_ColNode.RemoveFromID( (int) Config.COL_ID.SHIP_ENEMY );
					m_ColNode.RemoveIntoID( (int) Config.COL_ID.CONVEXPOINT_SHIP );
					m_ColNode.RemoveIntoID( (int) Config.COL_ID.ITEM_SHIP );
				}
			}

			ShipContent m_Content;

			// parent transform
			ExActorNode m_Model;

			// children transform
			ExColNode m_ColNode;

			// handlers
			ExColSlide m_TrinoWorldSlider;
			ExColCallBack m_TrinoEnemyCallback;

			ShipShader m_Shader;
		}

		public const string STATE_MOVE	= "STATE_MOVE";
		public const string STATE_DIE	= "STATE_DIE";
		public const string STATE_BLINK	= "STATE_BLINK";
        private const float BLINK_TIME = 1.0f;

        const int COLLISION_PRIORITY = 100;

		public ExFSM FSM { get { return m_FSM; } }

		public ExNode Root { get { return m_Root; } }

        public Ship()
        {
            m_Direction = new Vector3(0.0f);

            // Capacity is one entry per chapter, which LoadModel fills in order.
            m_listData = new List<Data>(Game.MAX_CHAPTER);

            LoadFSM();

            m_OnMapExtended = OnMapExtended;
            m_OnShipCaptured = OnShipCaptured;
            ExSingleton<ExMessenger>.Instance.Register("MSG_MAP_EXTENEDED", m_OnMapExtended);
            ExSingleton<ExMessenger>.Instance.Register("MSG_SHIP_CAPTURED", m_OnShipCaptured);

            m_cursor = new ExTextureCardNode(ExSingleton<ExContent>.Instance.Load<Texture2D>("Images\\UI\\cursor\\trino_cursor_pointer"), ExTextureCardHint.KeepSizeRenderPx, ExPivotHint.Center);
            m_cursor.SetAlphaBlending(ExAlphaBlendingMode.Translucent, true);
            m_cursor.SetRenderState(ExRenderState.DepthBufferEnable, false);
            m_cursor.SetLocalTranslate(new Vector3(Config.WINDOW_WIDTH / 2f, Config.WINDOW_HEIGHT / 2f, 0.0f));
            // The handler uses m_Tip, which LoadContent creates, so this message must not arrive
            // before LoadContent has run.
            ExSingleton<ExMessenger>.Instance.Register("MSG_UPDATE_CONTROL_OPTION", () =>
            {
                m_Tip.End(true);
                LoadTip();
                m_Tip.Begin();
            });
        }

		void OnShipCaptured()
		{
			Die();
		}

		void OnMapExtended()
		{
			// Turns on collision for the current model; this needs SetModel to have set m_Data
			// first.
			m_Data.EnableCollision( true );
		}

		void LoadFSM()
		{
			m_FSM = new ExFSM( true );
			m_FSM.AddState( STATE_MOVE,		EnterMove,	UpdateMove,		LeaveMove );
			m_FSM.AddState( STATE_DIE,		EnterDie,	UpdateDie,		LeaveDie );
			m_FSM.AddState( STATE_BLINK,	EnterBlink,	UpdateBlink,	LeaveBlink );

		}

		public void LoadContent()
		{
			LoadModel();
			LoadBlinkEffect();
			LoadTip();
		}

		void LoadModel()
		{
			// initialize
			m_Root = new ExNode( "ShipRootNode" );
			m_Dummy = new ExNode( "ShipDummyNode" );
			m_Root.AttachChild( m_Dummy );

			// load
			for ( int i = 0; i != Game.MAX_CHAPTER; ++i )
			{
				// List index equals chapter number, which SetModel relies on when it looks up
				// m_listData[nChapter].
				Data data = new Data( ExSingleton<ExContent>.Instance.Load<ShipContent>( string.Format( "Ship\\Ship_{0}", i ) ) );
				data.SetCollision( m_Root, OnColEnemy );
				data.Model.Name = "Ship" + i;

				m_listData.Add( data );
			}

			// Keeps the ship out of the scene until GameStart.
			Show( false );
		}

		void LoadBlinkEffect()
		{
            // When looped, this toggles visibility every 0.02 seconds.
            ExSequence BlinkEffect = new ExSequence(
                    new ExWaitInterval(0.02f),
                    new ExFuncInterval(() => { m_Root.Hide = !m_Root.Hide; })
            );

            // Waits for the spawn delay, blinks for one second, then forces the ship visible.
            // UpdateBlink treats this sequence reaching Stop as the end of the blink state.
            ExSequence BlinkTimer = new ExSequence(
                    new ExWaitInterval(User.SPAWN_DELAY),
                    new ExFuncInterval(BlinkEffect.Loop),
                    new ExWaitInterval(1),               
                    new ExFuncInterval(BlinkEffect.Stop),
                    new ExFuncInterval(() => { m_Root.Hide = false; })
            );

            m_BlinkEffect = BlinkTimer;
		}

		void LoadTip()
		{
			m_Tip = new ShipTip( m_Root, TutorialTip.DEFAULT_TIP_SCALE, ShipTip.TIP_POS );
		}

		public Vector3 GetPos()
		{
			return m_Root.GetLocalTranslate();
		}

		public Vector3 GetDir()
		{
			// m_Dummy carries the steered rotation, so its world Right axis is the heading.
			return m_Dummy.GetWorldTransform().Right;
		}

		public float GetWorldRadius()
		{
			// Uses the X scale only. For example, scale 2 with radius 5 gives 10.
			return m_Root.GetLocalScale().X * m_Data.RADIUS;
		}

		void ResetTransform()
		{
			m_Root.SetLocalTranslate( new Vector3( 0.0f, 0.0f, 0.0f ) );
			m_Root.SetLocalRotate( new Vector3( 0.0f, 0.0f, 0.0f ) );

			// m_Data may be null, for example at GameStart after GameEnd.
			if ( m_Data != null )
				m_Data.ColNode.ColSolid.InvalidatePreviousPosition();
		}

		void EnableCollisionPriority( bool enable )
		{
			// Boss levels give the ship's collider priority 100; other levels give it 0.
			if ( enable )
				m_Data.ColNode.ColSolid.Priority = COLLISION_PRIORITY;
			else
				m_Data.ColNode.ColSolid.Priority = 0;
		}

		public void Show( bool show )
		{
			if ( show )
				ExScene.Render.AttachChild( m_Root );
			else
				ExScene.Render.DetachChild( m_Root );
		}

		public void ShowUI( bool show )
		{
			if ( show )
			{
				// The parent check keeps the cursor from being attached twice.
				if ( m_cursor.Parent == null )
					ExScene.RenderPx.AttachChild( m_cursor );
			}
			else
				ExScene.RenderPx.DetachChild( m_cursor );
		}

		public void GameStart()
		{
			Show( true );
			ResetTransform();
		}

		public void GameEnd()
		{
			Show( false );
			ResetModel();
			m_FSM.ResetState();
		}

		public void LevelStart()
		{
			ResetTransform();
			// SetModel does not enable collision. Collision turns on when blink ends, on a map
			// extension, or through Transformation.
			SetModel( ExSingleton<LevelMan>.Instance.CurrentChapter );
			m_FSM.SetState( STATE_BLINK );

			m_Tip.Begin();

			// Must come after SetModel, because it reads m_Data.
			EnableCollisionPriority( ExSingleton<LevelMan>.Instance.IsBossLevel );
		}

		public void LevelEnd()
		{
			m_Tip.End( true );
		}

		public void SetModel( int nChapter )
		{
			// Disables collision on the previous chapter's data before swapping models.
			ResetModel();
			m_Data = m_listData[nChapter];
			m_Root.AttachChild( m_Data.Model );
			m_Data.Model.Play( "swim", true );
		}

		void ResetModel()
		{
			if ( m_Data == null )
				return;

			m_Data.EnableCollision( false );
			m_Root.DetachChild( m_Data.Model );
			m_Data = null;
		}

		/// <summary>
		/// Swaps models mid-level and enables collision immediately, without a blink.
		/// </summary>
		public void Transformation( int chapter )
		{
			SetModel( chapter );
			m_Data.EnableCollision( true );
		}

		void Steer( GameTime time )
		{
			// Near-zero input leaves the heading unchanged.
			if ( m_Direction.Length() <= 0.0001f )
				return;

			// 시간이 지남에 따라 보정된 target 방향으로 회전합니다. ( 보간 )
			ModelDirection.Steer( time, m_Dummy, m_Direction, m_Data.ANGULAR_SPEED * Config.SPEED_SCALE );

			// Model 의 방향을 Default 방향과 비슷한 쪽으로 보정합니다.
			ModelDirection.Correction( m_Dummy.GetLocalRotate(), m_Data.Model, m_Data.DIRECTIONS );
		}

		void Move( GameTime time )
		{
			Vector3 direction = m_Dummy.GetLocalTransform().Right;
			direction.Normalize();	// scaling 된 Right 벡터의 길이는 1이 아닙니다.
			// Speed scales with input length. For example, a half-tilted stick (length 0.5) moves
			// at half speed.
			direction *= m_Data.SPEED * Config.SPEED_SCALE * m_Direction.Length(); // normalized direction vector scaling
			ModelDirection.Move( time, m_Root, direction );
		}

		public void OnLeftStick( Vector2 dir )
		{
			// Input is cleared by ResetDir after every move, so it must be supplied each frame.
			m_Direction.X = dir.X;
			m_Direction.Y = dir.Y;
		}
		
		void OnColEnemy( ref ExColInfo info )
		{
			Die();
		}

		void Die()
		{
			m_FSM.SetState( STATE_DIE );
		}

		void ResetDir()
		{
			m_Direction.X = 0.0f;
			m_Direction.Y = 0.0f;
		}
        
		void EnterMove()
		{
			m_Data.Model.Play( "swim", true );
		}

		private static Vector2 viewToScreenTranslation(Vector3 modelPos)
		{
			// Maps view X from -233 (screen left) across 465 units, and view Y from 127 (screen
			// top) downward across 256 units. For example, view (-233, 127) maps to screen (0, 0).
			return new Vector2((modelPos.X + 233.0f) * Config.WINDOW_WIDTH / 465.0f, (127.0f - modelPos.Y) * Config.WINDOW_HEIGHT / 256.0f);
		}

		private static Vector3 screenToViewTransform(Vector2 viewPos)
		{
			return new Vector3(viewPos.X * 465.0f / Config.WINDOW_WIDTH - 233.0f, 127.0f - viewPos.Y * 256.0f / Config.WINDOW_HEIGHT, 0.0f);
        }

		private static Vector3 screenToNDCTransform(Vector2 viewPos)
        {
            // Maps the window center to (0, 0) and the edges to ±1, with Y flipped so that up is
            // positive.
            return new Vector3((viewPos.X - Config.WINDOW_WIDTH / 2f) / Config.WINDOW_WIDTH * 2, -(viewPos.Y - Config.WINDOW_HEIGHT / 2f) / Config.WINDOW_HEIGHT * 2, 0.0f);
        }

        private void move(GameTime time)
        {
            if (ExSingleton<DataMan>.Instance.ControlConfig == DataMan.ControlOption.Mouse)
            {
			    Vector2 trinoPos = viewToScreenTranslation(m_Root.GetLocalTranslate());
                Vector2 mousePos, dir;
				MouseState mouseState = Mouse.GetState();
                mousePos = new Vector2(mouseState.X, Mouse.GetState().Y);
                dir = mousePos - trinoPos;

                Vector2 unitVector = dir;
                unitVector.Normalize();

                // set direction input
                if (!(mousePos.X < 0.0f || mousePos.X > Config.WINDOW_WIDTH || mousePos.Y < 0.0f || mousePos.Y > Config.WINDOW_HEIGHT)
                    && inputEnabled)
                {
                    // Each axis adds the mouse offset divided by 50, clamped to ±1, with Y negated
                    // because screen Y grows downward. For example, 25 px right adds 0.5, and 100
                    // px adds 1. This adds to any stick input already stored this frame.
                    m_Direction.X += Math.Max(Math.Min(1.0f, dir.X / 50.0f), -1.0f);
                    m_Direction.Y += Math.Max(Math.Min(1.0f, -dir.Y / 50.0f), -1.0f);

                    // Limits the length to 1. For example, (1, 1) becomes about (0.707, 0.707).
                    if (m_Direction.Length() > 1.0f)
                        m_Direction.Normalize();
                }

                // The cursor rotation is taken from the offset between the mouse and the ship.
                float radian = (float)Math.Atan2(-dir.X, -dir.Y);

                // The flag means the texture is reloaded only when the distance crosses 20 px. At
                // exactly 20 px the current texture stays.
                if (dir.Length() < 20 && !(isBlurShowed))
                {
                    isBlurShowed = true;
					m_cursor.Texture = ExSingleton<ExContent>.Instance.Load<Texture2D>("Images\\UI\\cursor\\trino_cursor_pointer_transparent");
                }
                else if (dir.Length() > 20 && isBlurShowed)
                {
                    isBlurShowed = false;
					m_cursor.Texture = ExSingleton<ExContent>.Instance.Load<Texture2D>("Images\\UI\\cursor\\trino_cursor_pointer");
                }

                m_cursor.Hide = false;
                // The translation uses WINDOW_HEIGHT minus the mouse Y, flipping the
                // downward-growing mouse coordinate.
                m_cursor.TransformLocal(Matrix.Invert(m_cursor.GetLocalTransform()) * Matrix.CreateFromAxisAngle(new Vector3(0.0f, 0.0f, 1.0f), radian)
				                        * Matrix.CreateTranslation(new Vector3(mousePos.X, Config.WINDOW_HEIGHT - mousePos.Y, 0)));
            }
			else
				m_cursor.Hide = true;

			// Order matters: steer toward the input, move along the new heading, then clear the
			// input for the next frame.
			Steer( time );
			Move( time );
			ResetDir();
        }

		public void EnableInput( bool enable )
		{
			inputEnabled = enable;
		}

		void UpdateMove( GameTime time )
		{
			move( time );
		}

		void LeaveMove()
		{
			// m_Data is null after ResetModel.
			if ( m_Data != null )
				m_Data.Model.Stop();
		}

		void EnterDie()
		{
			ExSingleton<SoundMan>.Instance.PlaySoundFX( SoundMan.SoundFX_Type.PLAYER_DIE );
			ParticleEffect effect = ExSingleton<EffectMan>.Instance.GetEffect( GameEffect.Type.PLAYER_DIE ) as ParticleEffect;
			effect.Play( ExScene.Render, GetPos() );
			// Removing the enemy handler keeps further enemy hits from re-entering this state.
			m_Data.ColNode.RemoveFromID( (int) Config.COL_ID.SHIP_ENEMY );
			ExSingleton<ExMessenger>.Instance.Send("MSG_SHIP_DIE");
		}

		void UpdateDie( GameTime time )
		{
		}

		void LeaveDie()
		{
		}

		void EnterBlink()
		{
			m_Data.Model.Play( "swim", true );
			// Starts hidden; the blink sequence then toggles visibility and finally shows the
			// ship. Movement still runs during blink, through UpdateBlink.
			m_Root.Hide = true;
			m_BlinkEffect.Play();
		}

		void UpdateBlink( GameTime time )
		{
			move( time );

			// Stop means the blink sequence has completed its run.
			if ( m_BlinkEffect.GetStatus() == ExInterval.Status.Stop )
				m_FSM.SetState( STATE_MOVE );
		}

		void LeaveBlink()
		{
			if ( m_Data != null )
			{
				// Collision is turned on only here, so the ship cannot collide while it blinks.
				m_Data.EnableCollision( true );
				m_Data.Model.Stop();
			}
		}

		ExFSM m_FSM;

		ExNode m_Root;
		/// <summary>
		/// A child of m_Root that holds the steering rotation. The root itself keeps the position.
		/// </summary>
		ExNode m_Dummy;

		// multiple data
		Data m_Data;
		List<Data> m_listData;

		// control
		Vector3 m_Direction;

		// effects
		ExSequence m_BlinkEffect;

		// handle event on map extended
		Action m_OnMapExtended;
		Action m_OnShipCaptured;

		ShipTip m_Tip;

		ExTextureCardNode m_cursor;
		bool inputEnabled;
		/// <summary>
		/// True while the transparent cursor texture is shown, that is, while the mouse is within
		/// 20 px of the ship.
		/// </summary>
		bool isBlurShowed;
	}
}
