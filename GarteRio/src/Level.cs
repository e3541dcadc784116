/*
 * Runs one level: it loads the level content, the map and the enemy generators, and then between
 * Begin and End answers messenger events. These events drive a countdown, decide which item each
 * spawned enemy carries and start the boss ending. End must undo every registration Begin makes,
 * using the same delegate fields built in Init. The countdown task is registered only when a
 * map-extended message arrives, and only if the content sets a positive time limit. When time runs
 * out on a non-boss level a warning plays, and a later ship death grants 60 more seconds and stops
 * it.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using ExEngine;

namespace GarteRio
{
	public class Level
	{
		const float RESET_TIME_LIMIT		= 60f;
		const float WAIT_TIME_CP_CARRIER	= 60f;
		const float MAX_PROB_CP_CARRIER		= 0.5f;
		const float MAX_PROB_LIFE_ITEM		= 0.33f;	// 33%
		const float MAX_PROB_BOMB_ITEM		= 0.50f;	// 50%

		const float WAIT_TIME_BOSS_ENDING	= 3f;
		
		LevelContent m_Content;
		int m_nChapter;
		int m_nLevel;
		User m_User;
		LevelMap m_Map;
		List<EnemyGen> m_listEnemyGen;

		float m_TimeLimit;
		float m_TimeLeft;
		float m_TimePassed;

		int m_MaxCPItem;
		int m_MaxLifeItem;
		int m_MaxBombItem;

		ExSequence m_BossEndingInv;
		ExSequence m_FinalBossEndingInv;

		Action			m_OnMapExtended;
		Action 			m_OnShipDie;
		Action<Enemy> 	m_OnEnemySpawn;
		Action<Item.Type, Item> m_OnItemEaten;
		Action<Vector3, float, Action<int>>	m_OnCountEnemy;
		
		ExTask.TASK		m_UpdateTimer;
		
		WarningEffect m_WarningEffect;
		
		/// <summary>
		/// Packs chapter and level into one int, e.g. chapter 2, level 7 gives 207; GetLevel and
		/// GetChapter split it back, which only round-trips while the level stays below 100.
		/// </summary>
		public static int MakeKey( int nChapter, int nLevel )
		{
			return nChapter * 100 + nLevel;
		}
		
		public static int GetLevel( int nKey )
		{
			return nKey % 100; 
		}
		
		public static int GetChapter( int nKey )
		{
			return nKey / 100;
		}

		public int CHAPTER
		{
			get { return m_nChapter; }
		}
		
		public int LEVEL
		{
			get { return m_nLevel; }
		}
		
		public int KEY
		{
			get { return MakeKey( m_nChapter, m_nLevel ); }
		}
		
		public float TIME_LEFT
		{
			get { return m_TimeLeft; }
		}

		public float MAX_EP
		{
			get { return m_Content.MAX_EP; }
		}

		public bool IsBossLevel
		{
			get { return m_nLevel == Game.MAX_LEVEL-1; }
		}

		public int MaxCP
		{
			get { return m_Map.ConvexPointCount; }
		}

		public bool IsTimeOver
		{
			get { return m_TimeLeft <= 0f; }
		}

		public Level( int nChapter, int nLevel )
		{
			m_nChapter = nChapter;
			m_nLevel   = nLevel;

			// The level number is written as two digits, so chapter 2, level 7 loads
			// "Levels\level_2_07".
			LoadContent( string.Format( "Levels\\level_{0}_{1}{2}", m_nChapter, m_nLevel/10, m_nLevel%10 ) );
			Init();
		}

		/// <summary>
		/// Loads the content by file name from the Test\Levels folder and passes true to the map
		/// and each generator.
		/// </summary>
		public Level( string testFile, int nChapter, int nLevel )
		{
			m_nChapter = nChapter;
			m_nLevel   = nLevel;

			LoadTestContent( testFile );
			Init();
		}

		/// <summary>
		/// Stores each handler in a field once, so that Begin and End register and unregister the
		/// same delegate instances.
		/// </summary>
		private void Init()
		{
			m_TimeLimit = m_Content.TIME_LIMIT;
			m_OnMapExtended	= OnMapExtended;
			m_OnShipDie		= OnShipDie;
			m_OnEnemySpawn	= OnEnemySpawn;
			m_OnItemEaten	= OnItemEaten;
			m_UpdateTimer	= UpdateTimer;
			m_OnCountEnemy	= OnCountEnemy;
			
			// Boss ending runs in order: PlayBossEnding, a 3-second wait, then the level-clear
			// message.
			m_BossEndingInv = new ExSequence();
			m_BossEndingInv.Add( new ExFuncInterval( PlayBossEnding ) );
			m_BossEndingInv.Add( new ExWaitInterval( WAIT_TIME_BOSS_ENDING ) );
			m_BossEndingInv.Add( new ExFuncInterval( SendLevelClear ) );
		}
		
		private void LoadContent( string contentFile )
		{
			m_Content = ExSingleton<ExContent>.Instance.Load<LevelContent>( contentFile );
			m_Map = new LevelMap( m_Content.MAP, false );
			m_listEnemyGen = new List<EnemyGen>( m_Content.NUM_ENEMY_GEN );
			foreach ( string enemyGenFile in m_Content.LIST_ENEMY_GEN )
			{
				m_listEnemyGen.Add( new EnemyGen( enemyGenFile, false ) );
			}
		}

		private void LoadTestContent( string contentFile )
		{
			m_Content = ExSingleton<ExContent>.Instance.LoadFromFile<LevelContent>( "Test\\Levels\\" + contentFile );
			m_Map = new LevelMap( m_Content.MAP, true );
			m_listEnemyGen = new List<EnemyGen>();
			foreach ( string enemyGenFile in m_Content.LIST_ENEMY_GEN )
			{
				m_listEnemyGen.Add( new EnemyGen( enemyGenFile, true ) );
			}
		}

		/// <summary>
		/// Resets the time counters, starts the map and generators and sizes the item caps before
		/// subscribing, so that handlers never see stale counters.
		/// </summary>
		public void Begin( User user )
		{
			if ( ExSingleton<LevelMan>.Instance.IsBossLevel )
			{
				User.SetRichPresence( GamerPresenceMode.FINAL_BOSSFIGHT );
			}
			else
			{
				User.SetLevelRichPresence( ExSingleton<LevelMan>.Instance.CurrentLevel + 1 );
			}

			ExSingleton<TutorialMan>.Instance.Begin();

			m_User = user;
			m_TimePassed = 0;
			m_TimeLeft = m_TimeLimit;
			m_Map.Begin();
			ExSingleton<ExMessenger>.Instance.Send<int>( "MSG_LEVEL_START", KEY );
			foreach ( EnemyGen enemyGen in m_listEnemyGen )
			{
				enemyGen.Start();
			}

			// Caps are recomputed on every Begin, which undoes the decrements OnItemEaten made
			// during an earlier run.
			UpdateMaxCPItem();
			UpdateMaxLifeItem();
			UpdateMaxBombItem();

			ExSingleton<ExMessenger>.Instance.Register( "MSG_MAP_EXTENEDED", m_OnMapExtended );
			ExSingleton<ExMessenger>.Instance.Register( "MSG_SHIP_DIE", m_OnShipDie );
			ExSingleton<ExMessenger>.Instance.Register<Enemy>( "MSG_ENEMY_SPAWN", m_OnEnemySpawn );
			ExSingleton<ExMessenger>.Instance.Register<Item.Type, Item>( "MSG_ITEM_EATEN", m_OnItemEaten );
			ExSingleton<ExMessenger>.Instance.Register<Vector3, float, Action<int>>( "MSG_COUNT_ENEMY", m_OnCountEnemy );
		}

		public void End()
		{
			User.SetRichPresence( GamerPresenceMode.UNKNOWN );

			ClearAllEnemies();
			m_Map.End();
			
			ExSingleton<ExMessenger>.Instance.UnRegister( "MSG_MAP_EXTENEDED", m_OnMapExtended );
			ExSingleton<ExMessenger>.Instance.UnRegister( "MSG_SHIP_DIE", m_OnShipDie );
			ExSingleton<ExMessenger>.Instance.UnRegister<Enemy>( "MSG_ENEMY_SPAWN", m_OnEnemySpawn );
			ExSingleton<ExMessenger>.Instance.UnRegister<Item.Type, Item>( "MSG_ITEM_EATEN", m_OnItemEaten );
			ExSingleton<ExMessenger>.Instance.UnRegister<Vector3, float, Action<int>>( "MSG_COUNT_ENEMY", m_OnCountEnemy );
			
			// Mirrors OnMapExtended, which registers the timer only under the same condition.
			if ( m_TimeLimit > 0f ) {
				ExSingleton<ExTask>.Instance.UnRegister( m_UpdateTimer );
			}
			
			ExSingleton<TutorialMan>.Instance.End();

			m_BossEndingInv.Stop();
			
			StopWarningEffect();
		}

		/// <summary>
		/// Passes true to the map whatever value is given for immediately.
		/// </summary>
		public void EndTip( bool immediately )
		{
			m_Map.EndTip( true );
		}

		private void ClearAllEnemies()
		{
			foreach ( EnemyGen enemyGen in m_listEnemyGen )
			{
				enemyGen.Clear();
				enemyGen.Stop();
			}
		}

		private void OnMapExtended()
		{
			if ( m_TimeLimit > 0f ) {
				ExSingleton<ExTask>.Instance.Register( m_UpdateTimer );
			}
		}

		private void OnCountEnemy( Vector3 pos, float distance, Action<int> action )
		{
			action.Invoke( GetNumOfEnemyCloseBy( pos, distance ) );
		}
		
		/// <summary>
		/// Only acts after the timer has clamped to exactly 0 on a non-boss level: it grants 60
		/// seconds, announces the end of the warning and stops the warning effect.
		/// </summary>
		private void OnShipDie()
		{
			if ( ( m_TimeLeft == 0f ) && !IsBossLevel ) {
				m_TimeLeft = RESET_TIME_LIMIT;
				ExSingleton<ExMessenger>.Instance.Send( "MSG_LEVEL_ENDWARNING" );
				StopWarningEffect();
			}
		}

		private void StopWarningEffect()
		{
			if ( m_WarningEffect != null ) {
				m_WarningEffect.Stop();
				m_WarningEffect = null;
			}
		}
		
		private void OnEnemySpawn( Enemy enemy )
		{
			SetItemType( enemy );
		}
	
		/// <summary>
		/// Drop priority is life, then bomb, then evolution while the user is not evolved, then CP,
		/// with score as the fallback; each random check runs only if every earlier one failed.
		/// </summary>
		private void SetItemType( Enemy enemy )
		{
			if ( CheckLifeItem( enemy ) ) {
				enemy.SetItemType( Item.Type.LIFE );
				return;
			}
			if ( CheckBombItem( enemy ) ) {
				enemy.SetItemType( Item.Type.BOMB );
				return;
			}
			if ( !m_User.Evolved ) {
				enemy.SetItemType( Item.Type.EVOLUTION );
				return;
			}
			if ( CheckCPItem( enemy ) ) {
				enemy.SetItemType( Item.Type.CP );
				return;
			}
			enemy.SetItemType( Item.Type.SCORE );
		}

		/// <summary>
		/// CP drops are off on boss levels and once the map is activated; otherwise the chance
		/// grows with elapsed time, e.g. 15 s gives 0.25, and from 30 s on it is capped at 0.5, and
		/// the drop also needs fewer live CP carriers than m_MaxCPItem.
		/// </summary>
		private bool CheckCPItem( Enemy enemy )
		{
			if ( IsBossLevel ) {
				return false;
			}
			if ( m_Map.IsActivated ) {
				return false;
			}

			float prob = m_TimePassed / WAIT_TIME_CP_CARRIER;
			if ( prob > MAX_PROB_CP_CARRIER ) {
				prob = MAX_PROB_CP_CARRIER;
			}

			if ( Main.random.NextDouble() <= prob && GetNumItemCarrier( Item.Type.CP ) < m_MaxCPItem ) {
				return true;
			}

			return false;
		}

		/// <summary>
		/// The chance rises as life drops: at full life it is 0, at half life it is 0.5 × 0.33 =
		/// 0.165; a cap of zero or less turns the drop off.
		/// </summary>
		private bool CheckLifeItem( Enemy enemy )
		{
			if ( m_MaxLifeItem <= 0 ) {
				return false;
			}

			float prob = 1f - (float)m_User.Life / (float)User.MAX_LIFE;
			   prob *= MAX_PROB_LIFE_ITEM;
			if ( Main.random.NextDouble() <= prob && GetNumItemCarrier( Item.Type.LIFE ) < m_MaxLifeItem ) {
				return true;
			}
			
			return false;
		}

		/// <summary>
		/// Chapter 0 never drops bombs; otherwise the chance grows as the user's bombs fall below
		/// User.MAX_BOMB and is also limited by the remaining cap.
		/// </summary>
		private bool CheckBombItem( Enemy enemy )
		{
			if ( m_nChapter < 1 ) {
				return false;
			}
			
			if ( m_MaxBombItem <= 0 ) {
				return false;
			}

			float prob = 1f - (float)m_User.Bomb / (float)User.MAX_BOMB;
			   prob *= MAX_PROB_LIFE_ITEM;
			if ( Main.random.NextDouble() <= prob && GetNumItemCarrier( Item.Type.BOMB ) < m_MaxBombItem ) {
				return true;
			}
			
			return false;
		}

		/// <summary>
		/// At most one CP carrier per convex point on the map.
		/// </summary>
		private void UpdateMaxCPItem()
		{
			m_MaxCPItem = m_Map.ConvexPointCount;
		}

		/// <summary>
		/// Scales the cap with the level through integer division, so early levels round down, e.g.
		/// level 0 gives 0, which is raised to the minimum of 1.
		/// </summary>
		private void UpdateMaxLifeItem()
		{
			m_MaxLifeItem = User.MAX_LIFE * m_nLevel / Game.MAX_LEVEL;
			if ( m_MaxLifeItem < 1 ) {
				m_MaxLifeItem = 1;
			}
		}

		private void UpdateMaxBombItem()
		{
			m_MaxBombItem = User.MAX_BOMB * m_nLevel / Game.MAX_LEVEL;
			if ( m_MaxBombItem < 1 ) {
				m_MaxBombItem = 1;
			}
		}

		/// <summary>
		/// Eating a life or bomb lowers the matching cap, so fewer such carriers are assigned later
		/// in the level; eating the boss EP item starts the boss ending sequence.
		/// </summary>
		private void OnItemEaten( Item.Type type, Item item )
		{
			switch ( type ) {
			case Item.Type.LIFE:		m_MaxLifeItem--;			break;
			case Item.Type.BOMB:		m_MaxBombItem--;			break;
			case Item.Type.BOSS_EP:		m_BossEndingInv.Play();		break;
			}
		}

		/// <summary>
		/// In the last chapter the transformation is skipped, but the wait and the level-clear
		/// message in the sequence still run.
		/// </summary>
		private void PlayBossEnding()
		{
			if ( ExSingleton<LevelMan>.Instance.CurrentChapter == Game.MAX_CHAPTER-1 ) {
				return;
			}

			m_User.Transformation();
		}

		private void SendLevelClear()
		{
			ExSingleton<ExMessenger>.Instance.Send( "MSG_LEVEL_CLEAR" );
		}

		/// <summary>
		/// Sums the carriers of the given type over all generators.
		/// </summary>
		public int GetNumItemCarrier( Item.Type type )
		{
			int count = 0;
			for ( int i=0; i!=m_listEnemyGen.Count; ++i ) {
				count += m_listEnemyGen[i].GetNumItemCarrier( type );
			}
			return count;
		}

		public int GetNumOfEnemyCloseBy( Vector3 pos, float distance )
		{
			int count = 0;
			for ( int i=0; i<m_listEnemyGen.Count; ++i ) {
				count += m_listEnemyGen[i].GetNumOfEnemyCloseBy( pos, distance );
			}
			return count;
		}
		
		/// <summary>
		/// Elapsed time counts only while time remains, and the remaining time is clamped at 0. The
		/// warning therefore fires once, on the frame the time reaches 0, and does not fire again
		/// until OnShipDie resets the time. Returning Continue keeps the task registered until End
		/// unregisters it.
		/// </summary>
		private ExTask.ReturnType UpdateTimer( GameTime gameTime )
		{
			if ( m_TimeLeft > 0f )
			{
				m_TimePassed += (float)gameTime.ElapsedGameTime.TotalSeconds;
				m_TimeLeft -= (float)gameTime.ElapsedGameTime.TotalSeconds;
				if ( m_TimeLeft < 0f )
				{
					m_TimeLeft = 0f;
				}
				if ( ( m_TimeLeft == 0f ) && !IsBossLevel )
				{
					m_WarningEffect = ExSingleton<EffectMan>.Instance.GetEffect( GameEffect.Type.WARNING ) as WarningEffect;
					m_WarningEffect.Play();
					ExSingleton<ExMessenger>.Instance.Send( "MSG_LEVEL_BEGINWARNING" );
					ExSingleton<SoundMan>.Instance.PlaySoundFX( SoundMan.SoundFX_Type.TIMES_UP );
				}
			}
			return ExTask.ReturnType.Continue;
		}
	}
}
