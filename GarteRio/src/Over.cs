/*
 * Runs the game-over screen as a state of a finite-state machine. LoadContent builds the text
 * nodes and the fade sequences once. Enter caches the chapter's background image, then fills in
 * the player's scores (received through a messenger callback), the stored hi scores and the
 * chapter-level label. It then plays the fade-in, which attaches the nodes and turns input on only
 * at its end. Gamepad A or the first mouse rectangle retries the level, while B, keyboard Enter or
 * the second rectangle goes to the main menu; both share one fade-out, whose last step is swapped
 * to pick the destination.
 */
using System;
using System.Collections.Generic;
using ExEngine.SceneGraph;
using ExEngine;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using ExEngine.Graphics;
using Microsoft.Xna.Framework.Graphics;
using System.Text;


namespace GarteRio {

internal class Over : ExFSM.IState {

  const float LEVEL_KEY_SCALE = 0.7f;
  const float SMALL_SCALE = 0.5f;
  const float BIG_SCALE = 0.8f;


  Vector2      LEVEL_KEY_POS = new Vector2( 913f, 116f );
  /// <summary>
  /// One slot per chapter plus a final total, so Game.MAX_CHAPTER + 1 must not exceed the four
  /// entries.
  /// </summary>
  Vector2[]    USER_POS = new Vector2[] { new Vector2( 356f, 437f ), new Vector2( 600f, 437f ), new Vector2( 835f, 437f ), new Vector2( 1074f, 437f ) };
  Vector2[]    HI_POS = new Vector2[] { new Vector2( 356f, 558f ), new Vector2( 600f, 558f ), new Vector2( 835f, 558f ), new Vector2( 1074f, 558f ) }; 
  /// <summary>
  /// Indexed by chapter; slots start null and CheckImages fills each the first time that chapter's
  /// screen is entered.
  /// </summary>
  List<ExTextureCardNode> m_CardList;
  ExTextNode   m_LevelKey;

  List<ExTextNode> m_UserScore;
  List<ExTextNode> m_HiScore;

  Action m_OnAButtonDown;
  Action m_OnBButtonDown;
  ExFuncInterval  m_GoToMenuInv;
  ExFuncInterval  m_GoToGameInv;
  Action<List<int>> m_RetrieveUserScore;
  ExSequence      m_FadeInInv;
  ExSequence      m_FadeOutInv;
  StringBuilder   m_StringBuidler;

  #region Utility Functions
  /// <summary>
  /// Treats (640, 360) as the centre and flips Y to point up: the level key at (913, 116) becomes
  /// (273/640, 244/360) ≈ (0.427, 0.678).
  /// </summary>
  static Vector3 ConvertPos( Vector2 posInPixel ) {
    return new Vector3( ( posInPixel.X - 640f ) / 640f, ( 360f - posInPixel.Y ) / 360f, 0f );
  }
  #endregion
  #region Load
  public void LoadContent( ) {
    LoadImages( );
    LoadText( );
    LoadActions( );
    LoadIntervals( );
    m_StringBuidler = new StringBuilder( 32 );
  }
  void LoadImages( ) {
    m_CardList = new List<ExTextureCardNode>( Game.MAX_CHAPTER );
    for ( int i = 0;i != Game.MAX_CHAPTER;i++ ) {
      m_CardList.Add( null );
    }
  }
  void LoadText( ) {
    m_LevelKey = LoadText( LEVEL_KEY_SCALE, ConvertPos( LEVEL_KEY_POS ), ExPivotHint.Right );
    m_UserScore = new List<ExTextNode>( Game.MAX_CHAPTER + 1);
    for ( int i = 0;i != Game.MAX_CHAPTER + 1;i++ ) {
      m_UserScore.Add( LoadText( SMALL_SCALE, ConvertPos( USER_POS[ i ] ), ExPivotHint.Left ) );
    }
    m_HiScore = new List<ExTextNode>( Game.MAX_CHAPTER + 1 );
    for ( int i = 0;i != Game.MAX_CHAPTER + 1;i++ ) {
      m_HiScore.Add( LoadText( SMALL_SCALE, ConvertPos( HI_POS[ i ] ), ExPivotHint.Left ) );
    }
  }
  void LoadIntervals( ) {
    m_FadeInInv = new ExSequence(
        new ExFuncInterval<bool>( Show, true ),
        new ExFuncInterval<float>( ExSingleton<ScreenFaderEffect>.Instance.FadeIn, 1f ),
        new ExWaitInterval( 1f ),
        new ExFuncInterval( EnableKeys ) );
    m_GoToMenuInv = new ExFuncInterval( GoToMenu );
    m_GoToGameInv = new ExFuncInterval( GoToGame );
    // Input is dropped before fading and nodes are detached after; the last child is a placeholder
    // that OnAButtonDown and OnBButtonDown overwrite before each play.
    m_FadeOutInv = new ExSequence(
        new ExFuncInterval( DisableKeys ),
        new ExFuncInterval<float>( ExSingleton<ScreenFaderEffect>.Instance.FadeOut, 1f ),
        new ExWaitInterval( 1f ),
        new ExFuncInterval<bool>( Show, false ),
        m_GoToGameInv );
  }
  void LoadActions( ) {
    // Created once so Register, UnRegister and the messenger receive the same delegate objects.
    m_RetrieveUserScore = RetrieveUserScore;
    m_OnAButtonDown = OnAButtonDown;
    m_OnBButtonDown = OnBButtonDown;
  }
  ExTextNode LoadText( float scale, Vector3 pos, ExPivotHint hint ) {
    ExTextNode text;
    text = new ExTextNode( "GameOverHiScore", ExSingleton<ExContent>.Instance.Load<ExSpriteFont>( "Fonts\\misoRegular" ), "", true, ExTextHint.Text3D, hint );
    text.SetRenderState( ExRenderState.DepthBufferEnable, false );
    text.SetLocalScale( scale );
    text.SetLocalTranslate( pos );
    return text;
  }
  public void UnloadContent( ) {
  }
  void CheckImages( ) {
    // Each chapter's image is loaded once and reused; the asset name ends with the chapter index.
    if ( m_CardList[ ExSingleton<LevelMan>.Instance.CurrentChapter ] == null ) {
      Texture2D img = ExSingleton<ExContent>.Instance.Load<Texture2D>( "Images\\UI\\gameOverScreen" + ExSingleton<LevelMan>.Instance.CurrentChapter );
      ExTextureCardNode card = new ExTextureCardNode( "GameOverTC", img, ExTextureCardHint.FullscreenRender2d, ExPivotHint.Center );
      card.SetRenderState( ExRenderState.DepthBufferEnable, false );
      Vector2 scale = StateUtil.CalculateScale( img );
      card.SetLocalScaleX( scale.X );
      card.SetLocalScaleY( scale.Y );
      m_CardList[ ExSingleton<LevelMan>.Instance.CurrentChapter ] = card;
    }
  }
  #endregion
  #region State change methods
  public void Enter( ) {
    ExSingleton<LightingMan>.Instance.Reset( );
    CheckImages( );
    // The reply arrives in RetrieveUserScore, which fills the player-score labels.
    ExSingleton<ExMessenger>.Instance.Send( "MSG_REQ_USER_SCORE", m_RetrieveUserScore );
    SetLevelKey( );
    SetHiScore( );
    m_FadeInInv.Play( );

    User.SetRichPresence( Microsoft.Xna.Framework.GamerServices.GamerPresenceMode.GameOver );
  }
  void RetrieveUserScore( List<int> userScore ) {
    int i = 0;
    for ( ; i != Game.MAX_CHAPTER; i++ ) {
      SetScore( m_UserScore[ i ], userScore[ i ], ExSingleton<ScoreData>.Instance.GetHiScoreUpdated( i ) );
    }
    // Sums every entry the reply holds, e.g. [1200, 800, 500] gives 2500; the total is enlarged
    // when it equals the stored game-total hi score, so a tie also counts.
    int total = 0;
    for ( int j = 0;j != userScore.Count;j++ ) {
      total += userScore[ j ];
    }
    SetScore( m_UserScore[ i ], total, total == ExSingleton<ScoreData>.Instance.GetLocalHiScore( ScoreData.Type.GameTotal ) );
  }
  void SetHiScore( ) {
    int i = 0;
    bool hiscoreUpdated = false;
    for ( ; i != Game.MAX_CHAPTER; i++ ) {
      // Casting chapter index i to ScoreData.Type relies on the enum's first values following
      // chapter order.
      SetScore( m_HiScore[ i ], ExSingleton<ScoreData>.Instance.GetLocalHiScore( (ScoreData.Type)i ), ExSingleton<ScoreData>.Instance.GetHiScoreUpdated( i ) );
      hiscoreUpdated |= ExSingleton<ScoreData>.Instance.GetHiScoreUpdated( i );
    }
    // The hi-score total is enlarged if any chapter's hi score was updated.
    SetScore( m_HiScore[ i ], ExSingleton<ScoreData>.Instance.GetLocalHiScore( ScoreData.Type.GameTotal ), hiscoreUpdated );
  }
  void SetScore( ExTextNode text, int score, bool updated ) {
    m_StringBuidler.Remove( 0, m_StringBuidler.Length );
    StateUtil.AppendNum( m_StringBuidler, score );
    text.SetText( m_StringBuidler );
    text.SetLocalScale( updated ? BIG_SCALE : SMALL_SCALE );
  }
  void SetLevelKey( ) {
    m_StringBuidler.Remove( 0, m_StringBuidler.Length );
    // Shown 1-based: chapter 0, level 2 reads "1-3".
    StateUtil.AppendNum( m_StringBuidler, ExSingleton<LevelMan>.Instance.CurrentChapter + 1 );
    m_StringBuidler.Append( '-' );
    StateUtil.AppendNum( m_StringBuidler, ExSingleton<LevelMan>.Instance.CurrentLevel + 1 );
    m_LevelKey.SetText( m_StringBuidler );
  }
  public void Leave( ) {
    User.SetRichPresence( Microsoft.Xna.Framework.GamerServices.GamerPresenceMode.None );
    // Both sequences are stopped wherever they are, and input and nodes are removed directly
    // rather than through the fade-out.
    m_FadeInInv.Stop( );
    m_FadeOutInv.Stop( );
    DisableKeys( );
    Show( false );
  }
  public void Update( GameTime time ) {
    MouseState currentMouseState = Mouse.GetState( );
    Microsoft.Xna.Framework.Point mousePoint = new Microsoft.Xna.Framework.Point( currentMouseState.X, Mouse.GetState( ).Y );
    // Handle mouse signal
    Rectangle[] mouseRect = Config.GetMouseRect( typeof( Over ));
    // Hovering lights the cursor even while input is disabled.
    foreach ( Rectangle rect in mouseRect ) {
      if ( rect.Contains( mousePoint ) ) {
        Main.SetCursorGlow( );
      }
    }
    // Clicks count only between the end of the fade-in and the start of a fade-out or Leave; the
    // configuration must supply at least two rectangles.
    if ( inputEnabled &&  Main.IsMouseLeftClicked() ) {
      Rectangle restartRect = mouseRect[ 0 ];
      Rectangle levelselectRect = mouseRect[ 1 ];

      if ( restartRect.Contains( mousePoint ) ) {
        OnAButtonDown();
      }
      else if ( levelselectRect.Contains( mousePoint ) ) {
        OnBButtonDown();

      }
    }
  }
  bool inputEnabled = false;
  void EnableKeys( ) {
    inputEnabled = true;
    ExSingleton<ExInput>.Instance.Register( User.Index, Buttons.A, ExInput.HandlerType.Down, m_OnAButtonDown );
    ExSingleton<ExInput>.Instance.Register( User.Index, Buttons.B, ExInput.HandlerType.Down, m_OnBButtonDown );
    ExSingleton<ExInput>.Instance.Register( Keys.Enter, ExInput.HandlerType.Down, m_OnBButtonDown );
  }
  void DisableKeys( ) {
    inputEnabled = false;
    ExSingleton<ExInput>.Instance.UnRegister( User.Index, Buttons.A, ExInput.HandlerType.Down, m_OnAButtonDown );
    ExSingleton<ExInput>.Instance.UnRegister( User.Index, Buttons.B, ExInput.HandlerType.Down, m_OnBButtonDown );
    ExSingleton<ExInput>.Instance.UnRegister( Keys.Enter, ExInput.HandlerType.Down, m_OnBButtonDown );
  }
  void OnAButtonDown( ) {
    // Replacing the final child picks where the fade-out ends, here a restart with the current
    // level key.
    m_FadeOutInv.Children[ m_FadeOutInv.Children.Count - 1 ] = m_GoToGameInv;
    m_FadeOutInv.Play( );
  }
  void OnBButtonDown( ) {
    m_FadeOutInv.Children[ m_FadeOutInv.Children.Count - 1 ] = m_GoToMenuInv;
    m_FadeOutInv.Play( );
  }
  void GoToMenu() {
    ExSingleton<ExMessenger>.Instance.Send( "MSG_SET_STATE", "STATE_MAINMENU" );
  }
  void GoToGame() {
    ExSingleton<ExMessenger>.Instance.Send( "MSG_SET_STATE_GAME", ExSingleton<LevelMan>.Instance.CurrentLevelKey );
  }
  void Show( bool show ) {
    if ( show ) {
      // Uses the current chapter's cached card, so CheckImages must have run, as Enter does.
      ExScene.Render2d.AttachChild( m_CardList[ ExSingleton<LevelMan>.Instance.CurrentChapter ] );
      for ( int i = 0;i != m_UserScore.Count;i++ ) {
        ExScene.Render2d.AttachChild( m_UserScore[ i ] );
      }
      for ( int i = 0;i != m_HiScore.Count;i++ ) {
        ExScene.Render2d.AttachChild( m_HiScore[ i ] );
      }
      ExScene.Render2d.AttachChild( m_LevelKey );
      
    }
    else {
      ExScene.Render2d.DetachChild( m_CardList[ ExSingleton<LevelMan>.Instance.CurrentChapter ] );
      for ( int i = 0;i != m_UserScore.Count;i++ ) {
        ExScene.Render2d.DetachChild( m_UserScore[ i ] );
      }
      for ( int i = 0;i != m_HiScore.Count;i++ ) {
        ExScene.Render2d.DetachChild( m_HiScore[ i ] );
      }
      ExScene.Render2d.DetachChild( m_LevelKey );
    }
  }
  #endregion
}

}
