/*
 * Holds one player's run: the ship, lives, bombs, shadows, per-chapter score, EP, and the points,
 * triangles and traces the player builds on the map. Static members read the player config and
 * look up the signed-in gamer. LoadConfig must run before any instance is built, because the
 * constructor reads that config. An instance then needs LoadContent, after which GameStart,
 * LevelStart, LevelEnd and GameEnd drive it by registering and unregistering handlers on the input
 * and messenger singletons. Button presses add points, fire bombs or cast shadows, while messenger
 * callbacks remove shrunk, broken or eaten triangles and answer queries about the ship.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

using ExEngine;
using ExEngine.Helper;

namespace GarteRio
{
	public class User
	{
		/// <summary>
		/// Static, so every instance registers input with the same controller index, and it also
		/// decides which signed-in gamer is reported.
		/// </summary>
		public static PlayerIndex Index = PlayerIndex.One;

		private static UserContent		m_Content;
		public static void LoadConfig()
		{
			// Every MAX_* and SPAWN_DELAY property dereferences m_Content, so reading any of them
			// before this call throws a NullReferenceException.
			m_Content = ExSingleton<ExContent>.Instance.Load<UserContent>("Config\\User");
		}
		/// <summary>
		/// The life count comes from the content's LIFE field, not from a MAX_LIFE field.
		/// </summary>
		public static int MAX_LIFE			{ get { return m_Content.LIFE; } }
		public static int MAX_BOMB			{ get { return m_Content.MAX_BOMB; } }
		public static int MAX_SHADOW		{ get { return m_Content.MAX_SHADOW; } }
		public static int MAX_LEVEL			{ get { return m_Content.MAX_LEVEL; } }
		public static float SPAWN_DELAY		{ get { return m_Content.SPAWN_DELAY; } }

		/// <summary>
		/// Falls back to Config.LOCAL_PLAYER_NAME when no signed-in gamer matches Index.
		/// </summary>
		public static string GetSignedInGamerTag()
		{
			SignedInGamer player = GetSignedInGamer();
			return (null == player) ? Config.LOCAL_PLAYER_NAME : player.Gamertag;
		}
		public static SignedInGamer GetSignedInGamer()
		{
			// The first signed-in gamer whose PlayerIndex equals Index is returned, and null when
			// none matches.
			foreach (SignedInGamer player in Gamer.SignedInGamers) {
				if (player.PlayerIndex == Index) {
					return player;
				}
			}

			return null;
		}
		public static void SetRichPresence(GamerPresenceMode presenceMode)
		{
		}
		public static void SetLevelRichPresence(int currentLevel)
		{
		}
		public static void ShowMarketplace()
		{
		}


		/// <summary>
		/// Static counters shared by all instances; GameStart sets both to 0, so handles start at 0
		/// in each game. AddPoint post-increments PointHandle and CreateTriangle post-increments
		/// TriangleHandle, while shadow triangles use its negation before incrementing it.
		/// </summary>
		private static int					PointHandle = 1;
		private static int					TriangleHandle = 1;

		/* member point functions */
		#region Ship
		private Ship						m_Ship				= null;
		#endregion

		#region Numeric data
		private int							m_Life				= 0;
		private List<int>					m_listScore			= null;

		/// <summary>
		/// Number of points the current set may hold before CheckPointMax closes it; Level and the
		/// triangle cap in CheckAddPoint are derived from it, and Evolve raises it by one.
		/// </summary>
		private int							m_PointMaxInSet		= 0;
		/// <summary>
		/// Points added since the set was last stopped; reaching Point.MAX creates the first
		/// triangle, and each further point creates one more.
		/// </summary>
		private int							m_PointCountInSet	= 0;
		/// <summary>
		/// EP gathered from evolution items; it never passes m_EPMax, because reaching it calls
		/// Evolve, which pins it to m_EPMax.
		/// </summary>
		private float						m_EPCurrent			= 0f;
		private float						m_EPMax				= 0f;
		private int							m_BombCount			= 0;
		private int							m_ShadowCount		= 0;
		/// <summary>
		/// Set true when a normal triangle is made and false once the next shadow triangle has used
		/// it, so only the first shadow triangle after a normal one gets true as its second Begin
		/// argument.
		/// </summary>
		private bool						m_FirstShadowTriangle=false;
		#endregion

		#region List
		/// <summary>
		/// Holds every live point, both loose points of the current set and triangle corners;
		/// AddPoint appends the newest point last, which CheckCreateTriangle and OnReqPointPos rely
		/// on.
		/// </summary>
		private List<Point>					m_listPoint			= null;
		private List<Triangle>				m_listTriangle		= null;
		private List<Point>					m_listTrianglePoint	= null;	// temporal list for making triangle
		/// <summary>
		/// Traces left by shrinking triangles in chapter 2 and later; the left trigger turns each
		/// one into a shadow triangle.
		/// </summary>
		private List<Trace>					m_listTrace			= null;
		/// <summary>
		/// The last non-empty convex point list received; LevelEnd sets it back to null.
		/// </summary>
		private List<ConvexPoint>			m_listConvexPoint	= null;
		#endregion

		#region Map point stuff
		private Bomb						m_Bomb				= null;
		private OutLine						m_OutLine			= null;
		private GuideLine					m_GuideLine			= null;
		private ConvexPoint					m_ConvexPoint		= null;
		#endregion

		#region Interval
		/// <summary>
		/// Played when the last life is lost; it waits SPAWN_DELAY, then sends the game-over state.
		/// </summary>
		private ExSequence					m_GameEndInv		= null;
		/// <summary>
		/// Played on level start and on respawn; it waits SPAWN_DELAY, then re-enables input, so
		/// input stays off during that delay.
		/// </summary>
		private ExSequence					m_SpwanInv			= null;
		#endregion

		/* member functions for event */
		#region Action
		private Action<Triangle>					m_OnTriangleShrink		= null;
		private Action<Triangle>					m_OnTriangleBroken		= null;
		private Action<Triangle, ExColNode>			m_OnTriangleEaten		= null;
		
		/// <summary>
		/// Request handlers receive a callback and answer by calling it with the current value; for
		/// example, MSG_REQ_SHIP_POS gets the ship position pushed into the supplied Action.
		/// </summary>
		private Action<Action<int>>					m_OnReqBombCount		= null;
		private Action<Action<Vector3>>				m_OnReqShipPos			= null;
		private Action<Action<float>>				m_OnReqShipRadius		= null;
		private Action<Action<Vector3>>				m_OnReqShipDir			= null;
		private Action<Action<bool>>				m_OnReqShipEvolve		= null;
		private Action<Action<Vector3, bool>>		m_OnReqPointPos			= null;
		private Action<Point>						m_OnPointDie			= null;
		private Action								m_OnShipDie				= null;
		
		private Action<Vector2>						m_OnLeftStick			= null;
		private Action								m_OnPressA				= null;
		private Action								m_OnPressLeftTrigger	= null;
		private Action								m_OnPressRightTrigger	= null;
		
		private Action<Trace>						m_OnTraceShrink			= null;
		private Action								m_OnMapDeactivated		= null;
		private Action<List<ConvexPoint>>			m_OnUpdateConvexPointList
																			= null;

		private Action								m_OnBombExplodeStart	= null;
		private Action								m_OnBombExplodeEnd		= null;
		private Action						m_OnEnemyKilledByShadow = null;
		private Action<Enemy>					m_OnEnemyDie	= null;
		#endregion


		/// <summary>
		/// Registered with the task runner in GameStart and removed in GameEnd.
		/// </summary>
		private ExTask.TASK						m_Update				= null;

		/* member struct */
		private Pool<Point>						m_PointPool				= null;
		private Pool<Triangle>					m_TrianglePool			= null;
		private Pool<Trace>						m_TracePool				= null;

		/* member object */
		private Cue								m_sndGuideLines			= null;
		/// <summary>
		/// Mirrors the last argument passed to EnableInput.
		/// </summary>
		private bool							inputEnabled	= false;
		/// <summary>
		/// Counts enemy-death messages from the start of a bomb explosion to its finish.
		/// </summary>
		private int							bombEnemyCount		= 0;

		/// <summary>
		/// Counts shadow kills since the last CreateShadow.
		/// </summary>
		private int							shadowEnemyCount	= 0;

		#region Pool Count
		public int PointPoolCount { get { return m_PointPool.Count; } }
		public int TrianglePoolCount { get { return m_TrianglePool.Count; } }
		public int TracePoolCount { get { return m_TracePool.Count; } }
		#endregion

		/* constructor */
		public User()
		{
			m_Ship					= new Ship();
			// Pre-filled with one zero per chapter, so AddScore and ResetScore can index by
			// chapter directly.
			m_listScore				= new List<int>(Game.MAX_CHAPTER);
			for (int i = 0; i != Game.MAX_CHAPTER; ++i)
			{
				m_listScore.Add(0);
			}
			m_listPoint				= new List<Point>(m_Content.MAX_LEVEL + Point.MAX);
			m_listTriangle			= new List<Triangle>(Triangle.MAX);
			m_listTrianglePoint		= new List<Point>(Point.MAX);

			m_listTrace				= new List<Trace>(Triangle.MAX);
			m_OutLine				= new OutLine(this);
			m_GuideLine				= new GuideLine(this);

			// The point pool holds MAX_LEVEL times Point.MAX objects, and the triangle and trace
			// pools hold MAX_LEVEL each.
			m_PointPool				= new Pool<Point>(MAX_LEVEL * Point.MAX);
			m_TrianglePool			= new Pool<Triangle>(MAX_LEVEL);
			m_TracePool				= new Pool<Trace>(MAX_LEVEL);

			m_Bomb					= new Bomb();
		}

		/* getter */
		#region Propertys
		public List<int> ScoreList { get { return m_listScore; } }
		public int PointMaxInSet { get { return m_PointMaxInSet; } }
		public int PointCountInSet { get { return m_PointCountInSet; } }
		public int TriangleCount { get { return m_listTriangle.Count; } }
		/// <summary>
		/// Exact float equality works because Evolve pins m_EPCurrent to m_EPMax; with an m_EPMax
		/// of 0 at level start, this is true immediately.
		/// </summary>
		public bool Evolved { get { return (m_EPCurrent == m_EPMax); } }
		public float EPCurrent { get { return m_EPCurrent; } }
		public float EPMax { get { return m_EPMax; } set { m_EPMax = value; } }
		/// <summary>
		/// Equals 1 when m_PointMaxInSet equals Point.MAX and rises by one with each Evolve;
		/// CheckAddPoint refuses new points once the triangle count reaches this value.
		/// </summary>
		public int Level { get { return (m_PointMaxInSet - Point.MAX + 1); } }
		public int Life { get { return m_Life; } }
		public int Bomb { get { return m_BombCount; } }
		public int Shadow { get { return m_ShadowCount; } }
		public List<Point> PointList { get { return m_listPoint; } }
		public List<Triangle> TriangleList { get { return m_listTriangle; } }
		/// <summary>
		/// Must run before GameStart, because LoadActions fills the delegate fields that
		/// EnableInput and EnableEvent pass to the registries.
		/// </summary>
		public void LoadContent()
		{
			m_Ship.LoadContent();
			m_Bomb.LoadContent();

			LoadInterval();
			LoadActions();
		}
		public void LoadInterval()
		{
			m_GameEndInv		= new ExSequence(
									new ExWaitInterval(m_Content.SPAWN_DELAY)
								,	new ExFuncInterval(SendGameOver)
								);
			m_SpwanInv			= new ExSequence(
									new ExWaitInterval(m_Content.SPAWN_DELAY)
								,	new ExFuncInterval<bool>(EnableInput, true)
								);
		}
		/// <summary>
		/// Binding each handler once into a field gives Register and UnRegister the same delegate
		/// instance on every call; the left stick goes straight to the ship's handler.
		/// </summary>
		private void LoadActions()
		{
			m_OnTriangleShrink			= OnTriangleShrink;
			m_OnTriangleBroken			= OnTriangleBroken;
			m_OnTriangleEaten			= OnTriangleEaten;

			m_OnReqBombCount			= OnReqBombCount;
			m_OnReqShipPos				= OnReqShipPos;
			m_OnReqShipRadius			= OnReqShipRadius;
			m_OnReqShipDir				= OnReqShipDir;
			m_OnReqShipEvolve			= OnReqShipEvolve;
			m_OnReqPointPos				= OnReqPointPos;
			m_OnPointDie				= OnPointDie;
			m_OnShipDie					= OnShipDie;

			m_OnLeftStick				= m_Ship.OnLeftStick;
			m_OnPressA					= OnPressA;
			m_OnPressRightTrigger		= OnPressRightTrigger;
			m_OnPressLeftTrigger		= OnPressLeftTrigger;

			m_OnTraceShrink				= OnTraceShrink;
			m_OnMapDeactivated			= OnMapDeactivated;
			m_OnUpdateConvexPointList	= OnUpdateConvexPointList;

			m_OnBombExplodeStart		= OnBombExplodeStart;
			m_OnBombExplodeEnd			= OnBombExplodeEnd;
			m_OnEnemyDie				= OnEnemyDie;
			m_OnEnemyKilledByShadow		= ONEmemyKilledByShadow;

			m_Update					= Update;
		}
		#endregion
		public bool InputEnabled { get { return inputEnabled; } }

		#region Enable
		/// <summary>
		/// Turning input on registers the stick, A and trigger handlers, plus the bomb and enemy
		/// messages used for achievement counting; turning it off zeroes the stick and removes them
		/// again.
		/// </summary>
		public void EnableInput(bool enable)
		{
			inputEnabled = enable;
			m_Ship.EnableInput(enable);
			if (enable)
			{
				ExSingleton<ExInput>.Instance.Register(Index, Buttons.LeftStick, ExInput.HandlerType.Update, m_OnLeftStick);
				ExSingleton<ExInput>.Instance.Register(Index, Buttons.A, ExInput.HandlerType.Down, m_OnPressA);
				ExSingleton<ExInput>.Instance.Register(Index, Buttons.RightTrigger, ExInput.HandlerType.Down, m_OnPressRightTrigger);
				ExSingleton<ExInput>.Instance.Register(Index, Buttons.LeftTrigger, ExInput.HandlerType.Down, m_OnPressLeftTrigger);
				
				ExSingleton<ExMessenger>.Instance.Register<Enemy>("MSG_ENEMY_DIE", m_OnEnemyDie);
				ExSingleton<ExMessenger>.Instance.Register("MSG_BOMB_EXPLODE", m_OnBombExplodeStart);
				ExSingleton<ExMessenger>.Instance.Register("MSG_BOMB_EXPLODE_FINISH", m_OnBombExplodeEnd);
				ExSingleton<ExMessenger>.Instance.Register("MSG_ENEMY_KILLED_BY_SHADOW", m_OnEnemyKilledByShadow);
			}
			else
			{
				/* sometimes user clicked restart during moving
				 * so, it's moving in new enter.
				 * this code prevent user moving in the beginning state */
				m_Ship.OnLeftStick(new Vector2(0));
				
				ExSingleton<ExInput>.Instance.UnRegister(Index, Buttons.LeftStick, ExInput.HandlerType.Update, m_OnLeftStick);
				ExSingleton<ExInput>.Instance.UnRegister(Index, Buttons.A, ExInput.HandlerType.Down, m_OnPressA);
				ExSingleton<ExInput>.Instance.UnRegister(Index, Buttons.RightTrigger, ExInput.HandlerType.Down, m_OnPressRightTrigger);
				ExSingleton<ExInput>.Instance.UnRegister(Index, Buttons.LeftTrigger, ExInput.HandlerType.Down, m_OnPressLeftTrigger);

				ExSingleton<ExMessenger>.Instance.UnRegister<Enemy>("MSG_ENEMY_DIE", OnEnemyDie);
				ExSingleton<ExMessenger>.Instance.UnRegister("MSG_BOMB_EXPLODE", m_OnBombExplodeStart);
				ExSingleton<ExMessenger>.Instance.UnRegister("MSG_BOMB_EXPLODE_FINISH", m_OnBombExplodeEnd);
				ExSingleton<ExMessenger>.Instance.UnRegister("MSG_ENEMY_KILLED_BY_SHADOW", m_OnEnemyKilledByShadow);
			}
		}
		/// <summary>
		/// Registers or removes the gameplay message handlers: triangle shrink, broken and eaten,
		/// the ship and bomb queries, point and ship death, trace shrink and map deactivation.
		/// GameStart turns them on and GameEnd turns them off, so unlike the input handlers they
		/// stay active across levels and respawns.
		/// </summary>
		public void EnableEvent(bool enable)
		{
			if (enable)
			{
				ExSingleton<ExMessenger>.Instance.Register		<Triangle>("MSG_TRIANGLE_SHRINK", m_OnTriangleShrink);
				ExSingleton<ExMessenger>.Instance.Register		<Triangle>("MSG_TRIANGLE_BROKEN", m_OnTriangleBroken);
				ExSingleton<ExMessenger>.Instance.Register		<Triangle, ExColNode>("MSG_TRIANGLE_EATEN", m_OnTriangleEaten);
				
				ExSingleton<ExMessenger>.Instance.Register		<Action<int>>("MSG_REQ_BOMB_COUNT", m_OnReqBombCount);
				ExSingleton<ExMessenger>.Instance.Register		<Action<Vector3>>("MSG_REQ_SHIP_POS", m_OnReqShipPos);
				ExSingleton<ExMessenger>.Instance.Register		<Action<float>>("MSG_REQ_SHIP_RADIUS", m_OnReqShipRadius);
				ExSingleton<ExMessenger>.Instance.Register		<Action<Vector3>>("MSG_REQ_SHIP_DIR", m_OnReqShipDir);
				ExSingleton<ExMessenger>.Instance.Register		<Action<bool>>("MSG_REQ_SHIP_EVOLVE", m_OnReqShipEvolve);
				ExSingleton<ExMessenger>.Instance.Register		<Action<Vector3, bool>>("MSG_REQ_POINT_POS", m_OnReqPointPos);
				ExSingleton<ExMessenger>.Instance.Register		<Point>("MSG_POINT_DIE", m_OnPointDie);
				ExSingleton<ExMessenger>.Instance.Register		("MSG_SHIP_DIE", m_OnShipDie);

				ExSingleton<ExMessenger>.Instance.Register		<Trace>("MSG_TRACE_SHRINK", m_OnTraceShrink);
				ExSingleton<ExMessenger>.Instance.Register		("MSG_MAP_DEACTIVATED", m_OnMapDeactivated);
			}
			else
			{
				ExSingleton<ExMessenger>.Instance.UnRegister	<Triangle>("MSG_TRIANGLE_SHRINK", m_OnTriangleShrink);
				ExSingleton<ExMessenger>.Instance.UnRegister	<Triangle>("MSG_TRIANGLE_BROKEN", m_OnTriangleBroken);
				ExSingleton<ExMessenger>.Instance.UnRegister	<Triangle, ExColNode>("MSG_TRIANGLE_EATEN", m_OnTriangleEaten);
				
				ExSingleton<ExMessenger>.Instance.UnRegister	<Action<int>>("MSG_REQ_BOMB_COUNT", m_OnReqBombCount);
				ExSingleton<ExMessenger>.Instance.UnRegister	<Action<Vector3>>("MSG_REQ_SHIP_POS", m_OnReqShipPos);
				ExSingleton<ExMessenger>.Instance.UnRegister	<Action<float>>("MSG_REQ_SHIP_RADIUS", m_OnReqShipRadius);
				ExSingleton<ExMessenger>.Instance.UnRegister	<Action<Vector3>>("MSG_REQ_SHIP_DIR", m_OnReqShipDir);
				ExSingleton<ExMessenger>.Instance.UnRegister	<Action<bool>>("MSG_REQ_SHIP_EVOLVE", m_OnReqShipEvolve);
				ExSingleton<ExMessenger>.Instance.UnRegister	<Action<Vector3, bool>>("MSG_REQ_POINT_POS", m_OnReqPointPos);
				ExSingleton<ExMessenger>.Instance.UnRegister	<Point>("MSG_POINT_DIE", m_OnPointDie);
				ExSingleton<ExMessenger>.Instance.UnRegister	("MSG_SHIP_DIE", m_OnShipDie);

				ExSingleton<ExMessenger>.Instance.UnRegister	<Trace>("MSG_TRACE_SHRINK", m_OnTraceShrink);
				ExSingleton<ExMessenger>.Instance.UnRegister	("MSG_MAP_DEACTIVATED", m_OnMapDeactivated);
			}
		}
		#endregion

		/* process */
		private void ResetScore()
		{
			for (int i = 0; i != Game.MAX_CHAPTER; ++i)
			{
				m_listScore[i] = 0;
			}
			
			ExSingleton<ScoreData>.Instance.ResetScoreUpdated();
		}
		/// <summary>
		/// Total over every chapter slot.
		/// </summary>
		public int GetScore()
		{
			int iScore = 0;
			for (int i = 0; i != Game.MAX_CHAPTER; ++i)
			{
				iScore += m_listScore[i];
			}
			return iScore;
		}
		/// <summary>
		/// Only the current chapter's slot grows, and that chapter's running total, not the sum
		/// over chapters, is passed to UpdateHiScore.
		/// </summary>
		public void AddScore(int score)
		{
			m_listScore[ExSingleton<LevelMan>.Instance.CurrentChapter]			+= score;
			ExSingleton<ScoreData>.Instance.UpdateHiScore(m_listScore[ExSingleton<LevelMan>.Instance.CurrentChapter]);
		}
		
		/* handle function for user game/level status */
		public void GameStart()
		{
			// Resets the handle counters, lives, bombs, shadows and scores, enables events and
			// starts the per-frame update; input stays off here until a spawn sequence turns it
			// on.
			PointHandle				= 0;
			TriangleHandle			= 0;

			m_Life					= m_Content.LIFE;
			m_BombCount				= m_Content.MAX_BOMB;
			m_ShadowCount			= 0;
			ResetScore();
			
			// Start with a set size of Point.MAX, which is Level 1.
			m_PointMaxInSet			= Point.MAX;
			m_PointCountInSet		= 0;


			EnableEvent(true);
			m_GuideLine.Show(true);
			m_Ship.GameStart();

			// Clears any rumble left on the controller.
			ExSingleton<ExInput>.Instance.SetVibration(Index, 0f, 0f);
			ExSingleton<ExTask>.Instance.Register(m_Update);
		}
		/// <summary>
		/// Reverses GameStart: handlers are removed, all points, triangles and traces are ended,
		/// both pending sequences are stopped, and the update task is unregistered.
		/// </summary>
		public void GameEnd()
		{
			EnableInput(false);
			EnableEvent(false);
			m_Ship.GameEnd();
			ClearAllPoints();
			ClearAllTriangles();
			ClearAllTraces();

			StopMakingSet();

			m_GameEndInv.Stop();
			m_SpwanInv.Stop();
			
			m_GuideLine.Show(false);
			
			ExSingleton<ExTask>.Instance.UnRegister(m_Update);
		}
		public void ShowUI(bool show)
		{
			m_Ship.ShowUI(show);
		}
		/// <summary>
		/// Order matters: old objects are ended, input is disabled and the spawn sequence started,
		/// and EP is set before SetInitialLevel because that method tests m_EPMax to size the set.
		/// </summary>
		public void LevelStart(float maxEP)
		{
			ClearAllPoints();
			ClearAllTriangles();
			ClearAllTraces();

			StopMakingSet();

			m_Bomb.End();

			EnableInput(false);
			m_SpwanInv.Play();

			SetInitialEP(maxEP);
			SetInitialLevel();
			
			m_Ship.LevelStart();
		}
		public void LevelEnd()
		{
			// Cleared so that the next SetInitialLevel only sees a list if the convex point
			// request fills it again.
			m_listConvexPoint		= null;
			ClearAllPoints();
			ClearAllTriangles();
			ClearAllTraces();

			StopMakingSet();

			m_Ship.LevelEnd();

			ExSingleton<ExInput>.Instance.UnRegister(Index, Buttons.A, ExInput.HandlerType.Down, m_OnPressA);
		}

		/* local functions */
		private void ReqConvexPointList()
		{
			// The reply comes back through OnUpdateConvexPointList.
			ExSingleton<ExMessenger>.Instance.Send<Action<List<ConvexPoint>>>("MSG_REQ_CONVEX_POINT_LIST", m_OnUpdateConvexPointList);
		}
		private void OnUpdateConvexPointList(List<ConvexPoint> listConvexPoint)
		{
			// An empty reply is ignored, so the previously stored list, or null, is kept.
			if (listConvexPoint.Count > 0)
			{
				m_listConvexPoint = listConvexPoint;
			}
		}

		private void SetInitialEP(float maxEP)
		{
			m_EPCurrent = 0;
			m_EPMax		= maxEP;
		}
		/// <summary>
		/// Chooses the set size from the convex points. With no list, m_PointMaxInSet is MAX_LEVEL
		/// + Point.MAX - 2, which makes Level equal MAX_LEVEL - 1. With a list of 5 and an m_EPMax
		/// of 0 it is 5; with an m_EPMax above 0 it is 4, and one Evolve brings it to 5.
		/// </summary>
		private void SetInitialLevel()
		{
			ReqConvexPointList();
			if (m_listConvexPoint == null)
			{
				m_PointMaxInSet = MAX_LEVEL + Point.MAX - 2;
			}
			else if (m_EPMax == 0)
			{
				m_PointMaxInSet = m_listConvexPoint.Count;
			}
			else
			{
				m_PointMaxInSet = m_listConvexPoint.Count - 1;
			}
		}

		#region Create Object
		/// <summary>
		/// Takes a pooled point and links the given convex point back to it; shadow points pass
		/// null and so get no convex link.
		/// </summary>
		private Point CreatePoint(int handle, Vector3 pos, ConvexPoint convexPoint)
		{
			Point point = m_PointPool.GetObject();
			point.Begin(handle, pos, convexPoint);

			if (convexPoint != null)
			{
				convexPoint.SetPoint(point);
			}

			return point;
		}
		#endregion

		#region Clear
		/// <summary>
		/// Each object is ended before the list is cleared.
		/// </summary>
		private void ClearAllPoints()
		{
			for (int i = 0; i != m_listPoint.Count; ++i)
			{
				m_listPoint[i].End();
			}
			m_listPoint.Clear();
		}
		private void ClearAllTriangles()
		{
			for (int i = 0; i != m_listTriangle.Count; ++i)
			{
				m_listTriangle[i].End();
			}
			m_listTriangle.Clear();
		}
		private void ClearAllTraces()
		{
			for (int i = 0; i != m_listTrace.Count; ++i)
			{
				m_listTrace[i].End();
			}
			m_listTrace.Clear();
		}
		#endregion
		
		#region Action Button Handle
		private void OnPressA()
		{
			AddPoint();
		}
		private void OnPressRightTrigger()
		{
			// Bombs are unavailable in chapter 0.
			if (ExSingleton<LevelMan>.Instance.CurrentChapter < 1)
			{
				return;
			}

			// Needs a bomb in stock and a bomb that reports ready; firing stops the combo and
			// starts the blast at the ship.
			if (m_BombCount > 0 && m_Bomb.IsReady())
			{
				ExSingleton<Combo>.Instance.Stop();
				m_Bomb.Begin(m_Ship.GetPos());
				--m_BombCount;
				SteamWrapper.TrinoSteamWrapper.UnlockAchievements("BOMB");
			}
		}
		private void OnPressLeftTrigger()
		{
			// Shadows need chapter 2 or later, at least one trace and a shadow charge.
			if (ExSingleton<LevelMan>.Instance.CurrentChapter < 2)
			{
				return;
			}

			if (m_listTrace.Count == 0) return;
			if (m_ShadowCount == 0) return;
			
			--m_ShadowCount;

			// Open triangles are forced to shrink first, then every trace becomes a shadow
			// triangle, and the traces are ended afterwards so none is used twice.
			CompleteTriangles();
			CreateShadow();
			ClearAllTraces();

			StopMakingSet();

			ExSingleton<SoundMan>.Instance.PlaySoundFX(SoundMan.SoundFX_Type.SPARK);
		}
		private void CreateShadow()
		{
			// Resets the shadow-kill counter for this cast.
			shadowEnemyCount = 0;
			for (int i = 0; i != m_listTrace.Count; ++i)
			{
				// Each trace yields Point.MAX new points and one triangle, and the achievement
				// unlock call repeats for each trace.
				CreateShadowPoints(m_listTrace[i]);
				CreateShadowTriangle();
				SteamWrapper.TrinoSteamWrapper.UnlockAchievements("SHADOW");
			}
		}
		private void CreateShadowPoints(Trace trace)
		{
			m_listTrianglePoint.Clear();
			for (int i = 0; i != Point.MAX; ++i)
			{
				// Negated trace handles mark these as shadow points; they are appended to
				// m_listPoint, and the last Point.MAX entries become the triangle's corners.
				Point point = CreatePoint(-trace.GetHandle(i), trace.GetPos(i), null);
				m_listPoint.Add(point);
			}

			m_listTrianglePoint.AddRange(m_listPoint.GetRange(m_listPoint.Count - Point.MAX, Point.MAX));
		}
		private void CreateShadowTriangle()
		{
			Triangle triangle = m_TrianglePool.GetObject();
			// The negative handle separates shadow triangles from normal ones, and TriangleHandle
			// still advances so each shadow handle differs.
			triangle.Begin(-TriangleHandle, m_FirstShadowTriangle, m_listTrianglePoint);
			++TriangleHandle;

			m_listTriangle.Add(triangle);

			CheckShirnk(triangle);

			ExSingleton<ExMessenger>.Instance.Send<Triangle>("MSG_TRIANGLE_CREATE", triangle);

			m_FirstShadowTriangle = false;
		}
		private void CompleteTriangles()
		{
			foreach (Triangle triangle in m_listTriangle)
			{
				triangle.ForceShrink();
			}
			
			// A set that has started but not yet reached a triangle leaves loose points, and those
			// not on any triangle are ended and removed. The index only advances when nothing was
			// removed, so the element that shifts into slot i is not skipped.
			if (m_PointCountInSet > 0 && m_PointCountInSet < Point.MAX)
			{
				for (int i = 0; i != m_listPoint.Count;)
				{
					if (m_listPoint[i].IsOnTriangle == false)
					{
						m_listPoint[i].End();
						m_listPoint.RemoveAt(i);
					}
					else
					{
						++i;
					}
				}
			}

			StopMakingSet();
			
			StopGuideLinesSnd();
		}
		/// <summary>
		/// When the ship stands inside any triangle, every triangle is forced to shrink and true is
		/// returned.
		/// </summary>
		private bool CheckShrinkTriangle()
		{
			if (CheckInsideTriangle(m_Ship.GetPos()))
			{
				foreach (Triangle triangle in m_listTriangle)
				{
					triangle.ForceShrink();
				}
				return true;
			}
			return false;
		}
		#endregion
		
		#region Point Management
		public void AddPoint()
		{
			// We need to retrieve a list of selectable convex points since that can jump backwards
			//    along the chain.  (Since it no longer has to be strictly sequential)
			SetConvexPoint();

			// SetConvexPoint runs first because both this check and the new point's position read
			// m_ConvexPoint.
			if (!CheckAddPoint())
			{
				ExSingleton<SoundMan>.Instance.PlaySoundFX(SoundMan.SoundFX_Type.NO_POINT);
				return;
			}

			// The point snaps to the convex point in STATE_PLAYER when there is one, and otherwise
			// sits at the ship.
			Point point = CreatePoint(PointHandle++, m_ConvexPoint != null ? m_ConvexPoint.GetWorldPos() : m_Ship.GetPos(), m_ConvexPoint);

			m_listPoint.Add(point);
			++m_PointCountInSet;

			PlayAddPointSound(point);
			CheckCreateTriangle();
			CheckGuidLinesSound();
			CheckPointMax();
		}
		private void SetConvexPoint()
		{
			m_ConvexPoint = null;

			ReqConvexPointList();
			if (m_listConvexPoint != null)
			{
				for (int i = 0; i != m_listConvexPoint.Count; ++i)
				{
					// Only the first convex point in STATE_PLAYER is taken; if there is none,
					// m_ConvexPoint stays null.
					if (m_listConvexPoint[i].GetState() == "STATE_PLAYER")
					{
						m_ConvexPoint = m_listConvexPoint[i];
						return;
					}
				}
			}
		}
		private void CheckCreateTriangle()
		{
			if (m_PointCountInSet >= Point.MAX)
			{
				Triangle triangle			= CreateTriangle();

				// The outline starts from the newest point, which is last in m_listPoint.
				Point startPoint = m_listPoint[m_listPoint.Count - 1];
				m_OutLine.AddLines(triangle, startPoint);
				
				SteamWrapper.TrinoSteamWrapper.UnlockAchievements("TRIANGLE");
			}
		}
		private void CheckGuidLinesSound()
		{
			// The guide sound starts with the first point of a set.
			if (m_PointCountInSet == 1)
			{
				PlayGuideLinesSound();
			}
		}
		private bool CheckAddPoint()
		{
			// Rejects a point when the live triangle count equals Level; for example, at Level 1 a
			// single triangle blocks new points until it is gone.
			if (m_listTriangle.Count == (m_PointMaxInSet - Point.MAX + 1)) return false;
			if (m_GuideLine.PointCount == (Point.MAX - 1) && m_GuideLine.PlaneCount == 0) return false;
			// No two points may share a position, which is checked for both the ship spot and the
			// convex point spot, and no point may lie inside an existing triangle.
			if (CheckSamePos(m_Ship.GetPos())) return false;
			if (CheckInsideTriangle(m_Ship.GetPos())) return false;
			if (m_ConvexPoint != null && CheckSamePos(m_ConvexPoint.GetWorldPos())) return false;

			return true;
		}
		private void PlayAddPointSound(Point point)
		{
			if (point.IsOnConvexPoint)
			{
				ExSingleton<SoundMan>.Instance.PlaySoundFX(SoundMan.SoundFX_Type.CONVEX_POINT);
			}
			else
			{
				ExSingleton<SoundMan>.Instance.PlaySoundFX(SoundMan.SoundFX_Type.POINT);
			}
		}
		private void PlayGuideLinesSound()
		{
			// The previous cue is stopped at once and disposed, so only one guide cue is held.
			if (m_sndGuideLines != null)
			{
				m_sndGuideLines.Stop(AudioStopOptions.Immediate);
				m_sndGuideLines.Dispose();
			}
			m_sndGuideLines = ExSingleton<ExSound>.Instance.GetCue("guide_sound");
			m_sndGuideLines.Play();
		}
		private void StopGuideLinesSnd()
		{
			if (m_sndGuideLines != null)
			{
				// Stops the cue but keeps the reference; the next PlayGuideLinesSound disposes it.
				m_sndGuideLines.Stop(AudioStopOptions.AsAuthored);
			}
		}
		private bool CheckSamePos(Vector3 pos)
		{
			foreach (Point point in m_listPoint)
			{
				if (ExMathHelper.Equals(point.GetWorldPos(), pos))
					return true;
			}
			return false;
		}
		public bool CheckInsideTriangle(Vector3 pos)
		{
			foreach (Triangle triangle in m_listTriangle)
			{
				if (triangle.CheckInside(pos, 0f))
					return true;
			}
			return false;
		}
		/// <summary>
		/// Ends the set once it holds m_PointMaxInSet points.
		/// </summary>
		private void CheckPointMax()
		{
			if (m_PointCountInSet == m_PointMaxInSet)
			{
				StopMakingSet();
			}
		}
		/// <summary>
		/// Closing a set resets the count, clears the outline and marks every existing triangle
		/// completed; OnTriangleBroken uses that flag to leave the count alone for triangles from
		/// closed sets.
		/// </summary>
		private void StopMakingSet()
		{
			m_PointCountInSet = 0;	// user register next point

			m_OutLine.Clear();

			foreach (Triangle triangle in m_listTriangle)
			{
				triangle.SetCompleted = true;
			}
			
			StopGuideLinesSnd();
		}
		#endregion
		
		#region Triangle Management
		/// <summary>
		/// Each new normal triangle restores m_ShadowCount to MAX_SHADOW and arms
		/// m_FirstShadowTriangle.
		/// </summary>
		public Triangle CreateTriangle()
		{
			SetTrianglePoints();
			
			Triangle triangle = m_TrianglePool.GetObject();
			// The second Begin argument is true only for the first triangle of a set, when the
			// count is exactly Point.MAX.
			triangle.Begin(TriangleHandle++, m_PointCountInSet == Point.MAX, m_listTrianglePoint);

			m_listTriangle.Add(triangle);

			CheckShirnk(triangle);
			
			ExSingleton<ExMessenger>.Instance.Send<Triangle>("MSG_TRIANGLE_CREATE", triangle);
			ExSingleton<SoundMan>.Instance.PlaySoundFX(SoundMan.SoundFX_Type.SPARK);

			m_FirstShadowTriangle = true;
			m_ShadowCount = m_Content.MAX_SHADOW;
			return triangle;
		}
		private void CheckShirnk(Triangle newTriangle)
		{
			// A new map triangle resets the map shrink time on every triangle, itself included,
			// while a normal triangle added while the oldest one is a map triangle forces all of
			// them to shrink. The list is never empty here, because the new triangle was added
			// before this call.
			if (newTriangle.IsMapTriangle)
			{
				foreach (Triangle triangle in m_listTriangle)
				{
					triangle.ResetMapShrinkTime();
				}
			}
			else
			{
				if (m_listTriangle[0].IsMapTriangle)
				{
					foreach (Triangle triangle in m_listTriangle)
					{
						triangle.ForceShrink();
					}
				}
			}
		}
		private void SetTrianglePoints()
		{
			m_listTrianglePoint.Clear();

			// For the second and later triangles of a set, copies of the guide line points are
			// inserted just before the newest point, so the last Point.MAX entries are those
			// copies plus the new point.
			if (m_PointCountInSet > Point.MAX)
			{
				m_GuideLine.Update(m_Ship.GetPos());
				
				foreach (Point temp in m_GuideLine.PointList)
				{
					Point point = CreatePoint(temp.Handle, temp.GetWorldPos(), temp.ConvexPoint);
					m_listPoint.Insert(m_listPoint.Count - 1, point);
				}
			}

			m_listTrianglePoint.AddRange(m_listPoint.GetRange(m_listPoint.Count - Point.MAX, Point.MAX));
		}
		/// <summary>
		/// The trace is recorded before the triangle's points are removed, since CreateTrace reads
		/// them from the triangle.
		/// </summary>
		private void OnTriangleShrink(Triangle triangle)
		{
			CreateTrace(triangle);
			
			RemovePoints(triangle);
			
			m_OutLine.DelLines(triangle);
			
			m_listTriangle.Remove(triangle);

			// Shadow charges are dropped once no triangle or trace is left.
			if (m_listTrace.Count == 0 && m_listTriangle.Count == 0)
			{
				m_ShadowCount = 0;
			}
		}
		private void OnTriangleBroken(Triangle triangle)
		{
			RemovePoints(triangle);

			// Only triangles of the open set adjust the count: one broken at exactly Point.MAX
			// points closes the set, and otherwise one point is taken off.
			if (!triangle.SetCompleted)
			{
				if (m_PointCountInSet == Point.MAX)
				{
					StopMakingSet();
				}
				else
				{
					--m_PointCountInSet;
				}
			}

			m_OutLine.DelLines(triangle);
			m_listTriangle.Remove(triangle);

			if (m_listTrace.Count == 0 && m_listTriangle.Count == 0)
			{
				m_ShadowCount = 0;
			}
		}
		/// <summary>
		/// Eaten triangles are handled as broken, and the collision node is not used.
		/// </summary>
		private void OnTriangleEaten(Triangle triangle, ExColNode colNode)
		{
			OnTriangleBroken(triangle);
		}
		private void CreateTrace(Triangle triangle)
		{
			if (ExSingleton<LevelMan>.Instance.CurrentChapter < 2)
			{
				return;
			}

			if (triangle.IsClearMap) return;
			// Clear-map triangles never leave a trace, shadow triangles leave one only when an
			// enemy was trapped, and no trace is left without a shadow charge.
			if (triangle.IsShadow && !triangle.EnemyTrapped) return;
			if (m_ShadowCount == 0) return;
			
			Trace trace = m_TracePool.GetObject();

			for (int i = 0; i != triangle.ListPoint.Count; ++i)
			{
				// The trace keeps each corner's handle and world position as values, independent
				// of the pooled points.
				trace.AddPoint(triangle.ListPoint[i].Handle, triangle.ListPoint[i].GetWorldPos());
			}
			
			m_listTrace.Add(trace);
			
			trace.Begin();
		}
		private void OnTraceShrink(Trace shadowTriangle)
		{
			m_listTrace.Remove(shadowTriangle);

			if (m_listTrace.Count == 0 && m_listTriangle.Count == 0)
			{
				m_ShadowCount = 0;
			}
		}
		public void GetClosestLinePoints(Vector3 pos, out Point begin, out Point end)
		{
			m_OutLine.GetClosestLinePoints(pos, out begin, out end);
		}
		#endregion

		#region Point/Outline Factory
		/// <summary>
		/// Points leave m_listPoint but are not ended here, and an empty list closes the set.
		/// </summary>
		private void RemovePoints(Triangle triangle)
		{
			foreach (Point point in triangle.ListPoint)
			{
				m_listPoint.Remove(point);
			}

			if (m_listPoint.Count == 0)
			{
				StopMakingSet();
			}
		}
		#endregion

		#region Message Function
		public void OnReqBombCount(Action<int> action)
		{
			action(m_BombCount);
		}
		public void OnReqShipPos(Action<Vector3> action)
		{
			action(m_Ship.GetPos());
		}
		public void OnReqShipRadius(Action<float> action)
		{
			action(m_Ship.GetWorldRadius());
		}
		public void OnReqShipDir(Action<Vector3> action)
		{
			action(m_Ship.GetDir());
		}
		public void OnReqShipEvolve(Action<bool> action)
		{
			action(this.Evolved);
		}
		public void OnReqPointPos(Action<Vector3, bool> action)
		{
			// Reports the newest point only while it is still loose; otherwise it reports a zero
			// vector with false.
			if (m_listPoint.Count > 0 &&
				m_listPoint[m_listPoint.Count - 1].IsOnTriangle == false)
			{
				action(m_listPoint[m_listPoint.Count - 1].GetWorldPos(), true);
			}
			else
			{
				action(new Vector3(), false);
			}
		}
		public void OnPointDie(Point point)
		{
			// this point will be die in other points' guide line
			--m_PointCountInSet;

			// An empty list also stops the guide sound.
			m_listPoint.Remove(point);
			if (m_listPoint.Count == 0)
			{
				StopGuideLinesSnd();
			}
		}
		public void OnShipDie()
		{
			ClearAllPoints();
			ClearAllTriangles();
			ClearAllTraces();
			
			StopMakingSet();

			EnableInput(false);
			
			// With a LIFE of 3, the ship respawns after the first three deaths (3 to 2, 1, 0); the
			// fourth death drives it below zero, clamps it to 0, hides the ship and plays the
			// game-over sequence.
			--m_Life;
			if (m_Life < 0)
			{
				m_Life = 0;

				m_Ship.Show(false);
				m_GameEndInv.Play();
			}
			else
			{
				// A respawn re-enables input after SPAWN_DELAY through the spawn sequence, and
				// bombs refill to MAX_BOMB.
				m_SpwanInv.Play();

				m_Ship.FSM.SetState("STATE_BLINK");

				m_BombCount = m_Content.MAX_BOMB;
			}

			m_ShadowCount = 0;
		}
		private void SendGameOver()
		{
			ExSingleton<ExMessenger>.Instance.Send<string>("MSG_SET_STATE", "STATE_OVER");
		}
		/// <summary>
		/// Score items change nothing here.
		/// </summary>
		public void OnItemEaten(Item.Type type, Item item)
		{
			switch (type)
			{
			case Item.Type.EVOLUTION	:OnEvoltionItem(item as EvolutionItem);	break;
			case Item.Type.LIFE		:OnLifeItem();			break;
			case Item.Type.BOMB		:OnBombItem();			break;
			case Item.Type.SCORE		:														break;
			}
		}
		private void OnEvoltionItem(EvolutionItem item)
		{
			// Items are ignored once EP is full. Example: with m_EPMax 10, m_EPCurrent 8 and an
			// item worth 5, the sum is 13, so Evolve runs and pins it to 10.
			if (m_EPCurrent < m_EPMax)
			{
				m_EPCurrent += item.GetEP();
				if (m_EPCurrent >= m_EPMax)
				{
					Evolve();
				}
			}
		}
		private void OnLifeItem()
		{
			++m_Life;
		}
		private void OnBombItem()
		{
			++m_BombCount;
		}
		private void OnMapDeactivated()
		{
			foreach (Triangle triangle in m_listTriangle)
			{
				if (triangle.IsMapTriangle)
				{
					triangle.ForceShrink();
				}
			}

			// Loose points sitting on a convex point lose that link.
			for (int i = 0; i != m_listPoint.Count; ++i)
			{
				if (m_listPoint[i].IsOnTriangle == false &&
					m_listPoint[i].IsOnConvexPoint == true)
				{
					m_listPoint[i].ResetConvexPoint();
				}
			}
		}
		#endregion

		/// <summary>
		/// Raises the set size by one, which also raises Level and the triangle cap, then plays the
		/// effect and broadcasts the new size; it sets m_EPCurrent to m_EPMax even when called
		/// directly.
		/// </summary>
		public void Evolve()
		{
			m_EPCurrent				= m_EPMax;
			++m_PointMaxInSet;

			ParticleEffect effect	= ExSingleton<EffectMan>.Instance.GetEffect(GameEffect.Type.PLAYER_EVOLVE) as ParticleEffect;
			effect.Play(m_Ship.Root, Vector3.Zero);

			ExSingleton<ExMessenger>.Instance.Send<int>("MSG_USER_EVOLVED", m_PointMaxInSet);
		}
		public void Transformation()
		{
			ParticleEffect effect	= ExSingleton<EffectMan>.Instance.GetEffect(GameEffect.Type.PLAYER_EVOLVE) as ParticleEffect;
			effect.Play(m_Ship.Root, Vector3.Zero);

			// The ship's new form is the current chapter plus one.
			m_Ship.Transformation(ExSingleton<LevelMan>.Instance.CurrentChapter + 1);
		}

		public void PauseSound()
		{
			// Pause and resume touch only the guide cue, and only when it is in the matching
			// state.
			if (m_sndGuideLines != null && m_sndGuideLines.IsPlaying)
			{
				m_sndGuideLines.Pause();
			}
		}
		public void ResumeSound()
		{
			if (m_sndGuideLines != null && m_sndGuideLines.IsPaused)
			{
				m_sndGuideLines.Resume();
			}
		}

		#region for steam achievements
		private void OnBombExplodeStart()
		{
			bombEnemyCount = 0;
		}
		private void OnBombExplodeEnd()
		{
			// Ten or more enemy deaths between the start and finish of one explosion unlock the
			// bomb achievement.
			if (bombEnemyCount >= 10)
			{
				SteamWrapper.TrinoSteamWrapper.UnlockAchievements("BOMB_10");
			}
		}
		private void OnEnemyDie(Enemy enemy)
		{
			// Counts every enemy-death message while input is enabled; the count is reset when
			// each explosion starts and checked when it finishes.
			++bombEnemyCount;
		}
		private void ONEmemyKilledByShadow()
		{
			++shadowEnemyCount;

			// From the sixth shadow kill onward, the unlock call is made again on every kill.
			if (shadowEnemyCount >= 6)
			{
				SteamWrapper.TrinoSteamWrapper.UnlockAchievements("SHADOW_6");
			}
		}
		#endregion

		private static Vector2 viewToScreenTranslation(Vector3 modelPos)
		{
			return new Vector2((modelPos.X + 233) * Config.WINDOW_WIDTH / 465,
							(127 - modelPos.Y) * Config.WINDOW_HEIGHT / 256);
		}
		
		/* update function */
		public ExTask.ReturnType Update(GameTime time)
		{
			// Runs each frame while registered, keeping the guide line on the ship; returning
			// Continue keeps the task alive.
			m_GuideLine.Update(m_Ship.GetPos());

			return ExTask.ReturnType.Continue;
		}
	}
}
