/*
 * Tracks how often each tutorial hint has been triggered and answers messenger queries about
 * whether to show it. A counter below its show count means shown. ShowItem and ShowEnemy set a
 * counter to 0 to show or to the limit to hide, eaten items and enemy deaths raise it, and
 * reaching the limit sends a tutorial-end message. Begin picks the tutorial chapter from
 * LevelMan's chapter and level and registers handlers; End unregisters them and sends
 * MSG_TUTORIAL_END on tutorial levels.
 */
using System;
using ExEngine;

namespace GarteRio {
  public class TutorialMan : ExSingleton<TutorialMan> {
    public enum TutState {
      Show, Hide
    }
    #region Item Tutorial
    const int ITEM_TUT_SHOWCOUNT = 3;
    /// <summary>
    /// One counter per item type, so each Item.Type used as an index must be below 6.
    /// </summary>
    int[] itemTutCount = new int[ 6 ];
    #endregion
    #region Enemy Tutorial
    const int ENEMY_TUT_SHOWCOUNT = 3;
    int enemyTutCount = ENEMY_TUT_SHOWCOUNT;
    #endregion

    /// <summary>
    /// -1 means no tutorial; 0 to 2 name the chapter whose first level is running.
    /// </summary>
    int currentTutChapter = -1;

    System.Action<System.Action<int>> onReqTutorialChapter;
    System.Action<System.Action<TutorialMan.TutState>, Item.Type> onReqItemTutState;
    System.Action<Item.Type, Item> onItemEaten;
    System.Action<System.Action<TutorialMan.TutState>> onReqEnemyTutState;
    System.Action<Enemy> onEnemyDie;
    #region Move Action
    void OnReqItemTutState( System.Action<TutorialMan.TutState> action, Item.Type itemType ) {
      // The tutorial is shown for an item type until its tutorial has ended after
      // ShowItem(true).
      action.Invoke( itemTutCount[ (int)itemType ] < ITEM_TUT_SHOWCOUNT ? TutState.Show : TutState.Hide );
    }

    void OnItemEaten( Item.Type itemType, Item item ) {
      // Counts at the limit are ignored, so the end message goes out once per show. EVOLUTION ends
      // on its third item (0→1→2→3), while CP ends on its first, jumping straight to 3.
      if ( itemTutCount[ (int)itemType ] < ITEM_TUT_SHOWCOUNT ) {
        itemTutCount[ (int)itemType ]++;
        if ( itemTutCount[ (int)itemType ] == ITEM_TUT_SHOWCOUNT || itemType == Item.Type.CP ) {
          itemTutCount[ (int)itemType ] = ITEM_TUT_SHOWCOUNT;
          ExSingleton<ExMessenger>.Instance.Send( "MSG_TUT_ITEM_END", itemType );
        }
      }
    }

    void ShowItem( Item.Type itemType, bool show ) {
      ShowItem( (int)itemType, show );
    }

    void ShowItem( int itemIndex, bool show ) {
      // true restarts at 0; false marks the tutorial finished without sending an end message.
      itemTutCount[ itemIndex ] = show ? 0 : ITEM_TUT_SHOWCOUNT;
    }
    #endregion
    #region Enemy Action
    void OnReqEnemyTutState( System.Action<TutorialMan.TutState> action ) {
      action.Invoke( enemyTutCount < ENEMY_TUT_SHOWCOUNT ? TutState.Show : TutState.Hide );
    }
    void OnEnemyDie( Enemy enemy ) {
      if ( enemyTutCount < ENEMY_TUT_SHOWCOUNT ) {
        enemyTutCount++;
        // The end message is sent on the third kill; later deaths leave the count at its limit.
        if ( enemyTutCount == ENEMY_TUT_SHOWCOUNT ) {

          ExSingleton<ExMessenger>.Instance.Send( "MSG_TUT_ENEMY_END" );
        }
      }
    }
    void ShowEnemy( bool show ) {
      enemyTutCount = show ? 0 : ENEMY_TUT_SHOWCOUNT;
    }
    #endregion

    public TutorialMan() {
      currentTutChapter = -1;
      // Every tutorial starts hidden until Begin enables some.
      ResetTutState( );
      LoadFSM( );
      LoadAction( );
    }
    void ResetTutState( ) {
      ShowEnemy( false );
      for ( int i = 0; i < itemTutCount.Length; i++ ) {
        ShowItem( i, false );
      }
    }
    void LoadAction( ) {
      // Cached so End unregisters the same delegate objects Begin registered.
      onReqTutorialChapter = OnReqTutorialChapter;
      onReqEnemyTutState = OnReqEnemyTutState;
      onEnemyDie = OnEnemyDie;
      onReqItemTutState = OnReqItemTutState;
      onItemEaten = OnItemEaten;
    }

    void LoadFSM( ) {

    }
    public void Begin() {
      ResetTutState( );
      int currentChapter = ExSingleton<LevelMan>.Instance.CurrentChapter;
      int currentLevel = ExSingleton<LevelMan>.Instance.CurrentLevel;
      // Only chapter 0, level 0 listens for enemy and item events and turns on the enemy,
      // EVOLUTION and CP hints; chapters 1 and 2 only set the chapter number.
      if ( currentChapter == 0 && currentLevel == 0 ) {
        ExSingleton<ExMessenger>.Instance.Register( "MSG_TUT_REQ_ENEMY_STATE", onReqEnemyTutState );
        ExSingleton<ExMessenger>.Instance.Register( "MSG_ENEMY_DIE", onEnemyDie );
        ExSingleton<ExMessenger>.Instance.Register( "MSG_TUT_REQ_ITEM_STATE", onReqItemTutState );
        ExSingleton<ExMessenger>.Instance.Register( "MSG_ITEM_EATEN", onItemEaten );
        currentTutChapter = 0;
        ShowEnemy( true );
        ShowItem( Item.Type.EVOLUTION, true );
        ShowItem( Item.Type.CP, true );
      }
      else if ( currentChapter == 1 && currentLevel == 0 ) {
        currentTutChapter = 1;
      }
      else if ( currentChapter == 2 && currentLevel == 0 ) {
        currentTutChapter = 2;
      }
      else {
        currentTutChapter = -1;
      }
      // Registered on every level, so the query gets -1 outside tutorial levels.
      ExSingleton<ExMessenger>.Instance.Register( "MSG_REQ_TUTORIAL_CHAPTER", onReqTutorialChapter );
    }
    public void End( ) {
      // Chapter and level are read again, so LevelMan must report the level Begin saw, or the
      // chapter-0 handlers stay registered.
      int currentChapter = ExSingleton<LevelMan>.Instance.CurrentChapter;
      int currentLevel = ExSingleton<LevelMan>.Instance.CurrentLevel;
      if ( currentChapter == 0 && currentLevel == 0 ) {
        ExSingleton<ExMessenger>.Instance.UnRegister( "MSG_TUT_REQ_ENEMY_STATE", onReqEnemyTutState );
        ExSingleton<ExMessenger>.Instance.UnRegister( "MSG_ENEMY_DIE", onEnemyDie );
        ExSingleton<ExMessenger>.Instance.UnRegister( "MSG_TUT_REQ_ITEM_STATE", onReqItemTutState );
        ExSingleton<ExMessenger>.Instance.UnRegister( "MSG_ITEM_EATEN", onItemEaten );
        currentTutChapter = -1;
        ExSingleton<ExMessenger>.Instance.Send( "MSG_TUTORIAL_END" );

      }
      else if ( currentChapter == 1 && currentLevel == 0 ) {
        currentTutChapter = -1;
        ExSingleton<ExMessenger>.Instance.Send( "MSG_TUTORIAL_END" );
      }
      else if ( currentChapter == 2 && currentLevel == 0 ) {
        currentTutChapter = -1;
        ExSingleton<ExMessenger>.Instance.Send( "MSG_TUTORIAL_END" );
      }
      ExSingleton<ExMessenger>.Instance.UnRegister( "MSG_REQ_TUTORIAL_CHAPTER", onReqTutorialChapter );
    }

    void OnReqTutorialChapter( Action<int> action ) {
      action.Invoke( currentTutChapter );
    }
  }


}
