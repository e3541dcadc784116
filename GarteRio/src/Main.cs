/*
 * Runs the game's top-level loop as an ExGame subclass. LoadContent reads config and saved
 * options, sets up the window, camera and sound, builds every screen as a named state in one
 * ExFSM, subscribes to messenger events and starts in STATE_LOGO; the remaining screens load their
 * content only when MSG_START_LOADING arrives. Each Update moves the on-screen cursor to the
 * mouse, reports focus changes, updates the Steam wrapper and the engine, then stores this frame's
 * mouse and keyboard state for click edge detection. When keyboard control is selected, key
 * presses are re-sent as messages with PAD_INPUT names.
 */
using System.Linq;

using System;
using System.Diagnostics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using ExEngine;
using ExEngine.Graphics;
using ExEngine.SceneGraph;
using SteamWrapper;

namespace GarteRio
{
	/// <summary>
	/// Screen changes go through the FSM, either by MSG_SET_STATE or MSG_SET_STATE_GAME, or
	/// directly in LoadContent; only the MSG_SET_STATE path attaches or detaches the cursor.
	/// </summary>
	public class Main : ExGame
	{
		// Autogen FSM
		private ExFSM m_FSM;
		
		// STATE_LOGO
		private Logo m_Logo;
		
		// STATE_LOADING
		private Loading m_Loading;
		
		// STATE_TITLESCREEN
		private TitleScreen m_TitleScreen;
		
		// STATE_MAINMENU
		private MainMenu m_MainMenu;
		
		// STATE_BUYTHISGAME
		private BuyThisGame m_BuyThisGame;
		
		// STATE_GAME
		private Game m_Game;
		
		// STATE_OVER
		private Over m_Over;
		
		// STATE_WIN
		private Win m_Win;
		
		// STATE_SAVING
		private Saving m_Saving;
		
		// STATE_GAME_LOADING
		private GameLoading m_GameLoading;
		
		/// <summary>
		/// Copy of IsActive from the last check, so CheckGameStatus sends a message only when focus
		/// actually changes.
		/// </summary>
		private static bool isGameActive;
		private static bool isTrialMode;
		
		public static bool IsGameActive
		{
			get { return isGameActive; }
		}
		
		public static bool IsTrialMode
		{
			get { return isTrialMode; }
		}
		
		/// <summary>
		/// Shared random source, seeded once in Initialize and readable from any class.
		/// </summary>
		public static Random random;
		
		/// <summary>
		/// Created in LoadContent, so it is null until then; Update uses it every frame and
		/// therefore depends on LoadContent having run first.
		/// </summary>
		public static ExTextureCardNode cursor = null;
		private static Texture2D cursor_normal = null;
		private static Texture2D cursor_glow = null;
		
		/// <summary>
		/// Holds the mouse state from the end of the previous Update; the click tests compare the
		/// live state against it.
		/// </summary>
		private static MouseState  prevMouseState;
		public static KeyboardState prevKeyboardState;
		/// <summary>
		/// Reset to false at the start of each Update and set by SetCursorGlow during the frame, so
		/// the glow texture shows only for frames in which some code asked for it.
		/// </summary>
		private static bool isCursorGlow;

		/// <summary>
		/// Tracks whether the arrow, A, B and Z handlers are currently registered, so the per-frame
		/// enable or disable call registers or removes them once instead of every frame.
		/// </summary>
		private bool isKeyboardRegistered = false;
		
		public Main()
		{
			// Starting from the current focus value means no MSG_GAME_ACTIVE_CHANGE is sent on the
			// first frame unless focus changes.
			isGameActive = IsActive;
		}
		
		protected override void Initialize()
		{
			// The seed is the millisecond part of the current time, so it always falls between 0
			// and 999.
			random = new Random(DateTime.Now.Millisecond);

			// Set before base.Initialize so the clear color is in place before content loads or
			// the first frame draws.
			SetClearColor(Color.Black);

			// Reaches the Windows Forms window behind the game window to hook closing and lock its
			// size.
			System.Windows.Forms.Form form = (System.Windows.Forms.Form)System.Windows.Forms.Form.FromHandle(Window.Handle);
			form.FormClosing += new System.Windows.Forms.FormClosingEventHandler(form_FormClosing);
			// A fixed border and no maximize button stop the user from resizing the window away
			// from the configured width and height.
			form.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			form.MaximizeBox = false;

			base.Initialize();
		}

		void form_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			// The close is not cancelled here; the STATE_EXITCONFIRM message is sent as the window
			// closes.
			e.Cancel = false;

			ExSingleton<ExMessenger>.Instance.Send("STATE_EXITCONFIRM");
		}
		
		protected override void LoadContent()
		{
			base.LoadContent();
			
			// Static config values are read first because the window size, options and state
			// classes below use them.
			LoadConfig();
			
			ExSingleton<DataMan>.Instance.LoadOptions();
			// A saved gamepad setting falls back to mouse when no pad is connected on player one
			// at startup, so the player is not left without a working control scheme.
			if(GamePad.GetState(PlayerIndex.One).IsConnected == false && ExSingleton<DataMan>.Instance.ControlConfig == DataMan.ControlOption.GamePad)
			{
				ExSingleton<DataMan>.Instance.ControlConfig = DataMan.ControlOption.Mouse;
			}
			
			SetupCollisionSensitivity();
			
			// Runs after LoadOptions because the full-screen flag comes from the saved options.
			SetupWindow(Config.WINDOW_TITLE, Config.WINDOW_WIDTH, Config.WINDOW_HEIGHT, ExSingleton<DataMan>.Instance.IsFullScreen);
			ExSingleton<NextGenUtil>.Instance.SetupNextGen();
			
			SetupEffects();
			
			// camera
			ExSingleton<Camera>.Instance.LoadContent();
			
			ExSingleton<SoundMan>.Instance.LoadContent();
			
			// States must exist before SetEvents, because the event handlers use the state fields
			// and could otherwise run against nulls.
			CreateStates();
			SetKeyboardKeys();
			
			SetEvents();
			
			// Only the logo and loading screens load here; the rest load in OnStartLoading so the
			// loading screen can be shown meanwhile.
			m_Logo.LoadContent();
			m_Loading.LoadContent();
			
			m_FSM.SetState("STATE_LOGO");
			
			// Both cursor textures are loaded once; Update swaps between them instead of
			// reloading.
			cursor_normal = ExSingleton<ExContent>.Instance.Load<Texture2D>("Images\\UI\\cursor\\trino_cursor_pointer");
			cursor_glow = ExSingleton<ExContent>.Instance.Load<Texture2D>("Images\\UI\\cursor\\trino_cursor_glow");
			cursor = new ExTextureCardNode(cursor_normal, ExTextureCardHint.KeepSizeRenderPx, ExPivotHint.TopLeft);
			cursor.SetAlphaBlending(ExAlphaBlendingMode.Translucent, true);
			cursor.SetRenderState(ExRenderState.DepthBufferEnable, false);
			// The cursor starts at the window center and is attached to the scene only later,
			// through OnSetState.
			cursor.SetLocalTranslate(new Vector3(Config.WINDOW_WIDTH / 2f, Config.WINDOW_HEIGHT / 2f, 0));
		}
		
		private void SetupEffects()
		{
			ExSingleton<ScreenFaderEffect>.Instance.SetFadeColor(new Vector3(0, 0, 0));
		}

		private void SetupCollisionSensitivity()
		{
			ExSingleton<ExTraverser>.Instance.EnableEmbeddedCorrection(6, false);
			ExSingleton<ExTraverser>.Instance.SetEmbeddedCorrectionThreshold(7, 0.01f);
		}
		
		protected override void UnloadContent()
		{
			// STATES
			m_Logo.UnloadContent();
			// Each created state unloads its content before the engine's own unload.
			m_Loading.UnloadContent();
			m_TitleScreen.UnloadContent();
			m_MainMenu.UnloadContent();
			m_BuyThisGame.UnloadContent();
			m_Game.UnloadContent();
			m_Over.UnloadContent();
			m_Win.UnloadContent();
			
			base.UnloadContent();
		}
		
		private void LoadConfig()
		{
			// Every class reads its static config in turn, starting with the global Config.
			Config.LoadConfig();
			Game.LoadConfig();
			User.LoadConfig();
			Point.LoadConfig();
			Triangle.LoadConfig();
			EvolutionItem.LoadConfig();
			ScoreItem.LoadConfig();
			CPItem.LoadConfig();
			BombItem.LoadConfig();
			LifeItem.LoadConfig();
			ConvexPoint.LoadConfig();
			GameUI.LoadConfig();
		}
		
		public void SetEvents()
		{
			// These handlers are the only way other code drives screen changes in this class; the
			// string and int overloads carry the target state name or the start level key.
			ExSingleton<ExMessenger>.Instance.Register ("MSG_START_LOADING", OnStartLoading);
			ExSingleton<ExMessenger>.Instance.Register<string>("MSG_SET_STATE", OnSetState);
			ExSingleton<ExMessenger>.Instance.Register<int>("MSG_SET_STATE_GAME", OnSetStateGame);
		}
		
		private void InitSound()
		{

		}
		
		private void CreateStates()
		{
			// STATES
			m_Logo = new Logo();
			m_Loading = new Loading();
			m_TitleScreen = new TitleScreen();
			m_MainMenu = new MainMenu();
			m_BuyThisGame = new BuyThisGame();
			m_Game = new Game();
			m_Over = new Over();
			m_Win = new Win();
			m_Saving = new Saving();
			m_GameLoading = new GameLoading();
			
			// States are registered by name, and MSG_SET_STATE messages must use exactly these
			// names.
			m_FSM = new ExFSM(true);
			m_FSM.AddState("STATE_LOGO", m_Logo);
			m_FSM.AddState("STATE_LOADING", m_Loading);
			m_FSM.AddState("STATE_TITLESCREEN", m_TitleScreen);
			m_FSM.AddState("STATE_MAINMENU", m_MainMenu);
			m_FSM.AddState("STATE_BUYTHISGAME", m_BuyThisGame);
			m_FSM.AddState("STATE_GAME_LOADING", m_GameLoading);
			m_FSM.AddState("STATE_GAME", m_Game);
			m_FSM.AddState("STATE_OVER", m_Over);
			m_FSM.AddState("STATE_WIN", m_Win);
			m_FSM.AddState("STATE_SAVING", m_Saving);
			// The exit state uses Exit as its handler with no other callbacks, so entering it ends
			// the game.
			m_FSM.AddState("STATE_EXIT", Exit, null, null);
		}
		
		private void OnStartLoading()
		{
			m_TitleScreen.LoadContent();
			m_MainMenu.LoadContent();
			m_BuyThisGame.LoadContent();
			// The game-loading screen receives the game state so it can load that state's content
			// itself.
			m_GameLoading.LoadContent(m_Game);
			m_Over.LoadContent();
			m_Win.LoadContent();
			m_Saving.LoadContent();
			
			// Effect loading starts after every screen has begun loading.
			ExSingleton<EffectMan>.Instance.StartLoading();
		}
		
		private void OnSetState(string state)
		{
			m_FSM.SetState(state);
			
			if (state == "STATE_GAME")
			{
				// The cursor is hidden during play by removing it from the render scene.
				ExScene.RenderPx.DetachChild(cursor);
			}
			else
			{
				// The parent check avoids attaching the cursor twice when moving between menu
				// screens.
				if(cursor.Parent == null)
				{
					ExScene.RenderPx.AttachChild(cursor);
				}
			}
		}
		
		public void OnSetStateGame(int nStartLevelKey)
		{
			// If the game state has loaded, the start level goes straight to LevelMan; if not, the
			// key goes to GameLoading, which holds it until loading finishes. For example, key 3
			// with content not yet loaded enters STATE_GAME_LOADING with key 3 stored.
			if(m_Game.Loaded)
			{
				ExSingleton<LevelMan>.Instance.SetStartLevelKey(nStartLevelKey);
				m_FSM.SetState("STATE_GAME");
			}
			else
			{
				m_GameLoading.SetStartLevelKey(nStartLevelKey);
				m_FSM.SetState("STATE_GAME_LOADING");
			}
		}
		
		private void SetClearColor(Color color)
		{
			// Walks the draw passes in order and sets the color only on the first one whose
			// function is a clear functor; any later clear passes keep their color.
			for (int pass = 0; pass < ExSingleton<ExFunction>.Instance.DrawPassesCount; pass++)
			{
				ExClearFunctor functor = ExSingleton<ExFunction>.Instance.GetDrawPass(pass).Func as ExClearFunctor;
				if (functor != null)
				{
					functor.ClearColor = color;
					break;
				}
			}
		}
		
		/// <summary>
		/// Because of the Conditional attribute, calls to this method are compiled in only when
		/// TRACE is defined.
		/// </summary>
		[Conditional("TRACE")]
		private void SetHotKeys()
		{
			ExSingleton<ExInput>.Instance.Register(User.Index, Buttons.Y, ExInput.HandlerType.Down, LogGameInfo);
			ExSingleton<ExInput>.Instance.Register(User.Index, new Buttons[]{Buttons.A, Buttons.B}, ExInput.HandlerType.Down, ExSingleton<ExLogger>.Instance.Toggle);
			ExSingleton<ExInput>.Instance.Register(User.Index, new Buttons[]{Buttons.A, Buttons.X}, ExInput.HandlerType.Down, ToggleFPS);
			ExSingleton<ExInput>.Instance.Register(User.Index, Buttons.RightShoulder, ExInput.HandlerType.Down, m_Game.GoNextLevel);
			ExSingleton<ExInput>.Instance.Register(User.Index, Buttons.LeftShoulder, ExInput.HandlerType.Down, m_Game.HotEvolve);
		}
		
		private void LogGameInfo()
		{
		}
		
		private void ToggleFPS()
		{
			// Flips the engine's frame-rate display.
			ShowFPS = !ShowFPS;
		}
		
		public static void SetCursorGlow()
		{
			isCursorGlow = true;
		}

		public static bool IsMouseLeftClicked()
		{
			// True only on the first frame the button is down: pressed now and released in the
			// state saved at the end of the previous Update.
			return Mouse.GetState().LeftButton == ButtonState.Pressed
				&& prevMouseState.LeftButton == ButtonState.Released;
		}

		public static bool IsMouseRightClicked()
		{
			return Mouse.GetState().RightButton == ButtonState.Pressed
				&& prevMouseState.RightButton == ButtonState.Released;
		}
		
		protected override void Update(GameTime gameTime)
		{
			isCursorGlow = false;

			// Save previous states
			MouseState prevMouseState = Main.prevMouseState;
			// These locals hide the static fields only inside Update; the click tests still read
			// the static fields.
			KeyboardState prevKeyboardState = Main.prevKeyboardState;

			Vector2 mousePosition;
			MouseState mouseState = Mouse.GetState();
			// Converts the mouse position into the cursor's space by flipping Y, so a mouse at the
			// top of the window (Y = 0) maps to WINDOW_HEIGHT.
			mousePosition = new Vector2(mouseState.X, Mouse.GetState().Y);
			// Multiplying by the inverse of the current local transform cancels it, so the cursor
			// ends at the absolute mouse position instead of adding a new offset each frame.
			cursor.TransformLocal(
				Matrix.Invert(cursor.GetLocalTransform())
				*
				Matrix.CreateTranslation(new Vector3(mousePosition.X, Config.WINDOW_HEIGHT - mousePosition.Y, 0))
			);
			
			CheckGamerTag();
			CheckGameStatus();
			
			// The Steam wrapper is updated once per frame, before the engine and states update.
			TrinoSteamWrapper.Update();
			
			// Update base
			base.Update(gameTime);

			// Update previous states
			Main.prevMouseState = Mouse.GetState();
			// Saved after base.Update so code running inside that update compares against the
			// previous frame; saving earlier would make every click test return false.
			Main.prevKeyboardState = Keyboard.GetState();

			// The texture is chosen after base.Update so a SetCursorGlow call made by any state
			// this frame takes effect now.
			if (isCursorGlow)
			{
				cursor.Texture = cursor_glow;
			}
			else
			{
				cursor.Texture = cursor_normal;
			}
			
			// Checked every frame, so changing the control option in menus registers or removes
			// the keyboard handlers on the next Update.
			if (ExSingleton<DataMan>.Instance.ControlConfig == DataMan.ControlOption.Keyboard)
			{
				EnableKeyboardKeys();
			}
			else
			{
				DisableKeyboardKeys();
			}
		}

		private void CheckGamerTag()
		{
		}
		
		private void CheckGameStatus()
		{
			// Sends MSG_GAME_ACTIVE_CHANGE only when focus flips, with the new value, instead of
			// every frame.
			if(IsActive != isGameActive)
			{
				isGameActive = IsActive;
				ExSingleton<ExMessenger>.Instance.Send<bool>("MSG_GAME_ACTIVE_CHANGE", isGameActive);
			}
		}
		
		private void EnableKeyboardKeys()
		{
			if(isKeyboardRegistered)
			{
				return;
			}
			
			isKeyboardRegistered = true;
			
			ExSingleton<ExInput>.Instance.Register (Keys.A, ExInput.HandlerType.Down, OnAKeyDown);
			ExSingleton<ExInput>.Instance.Register (Keys.B, ExInput.HandlerType.Down, OnBKeyDown);
			// Z sends the same message as B.
			ExSingleton<ExInput>.Instance.Register (Keys.Z, ExInput.HandlerType.Down, OnBKeyDown);
			ExSingleton<ExInput>.Instance.Register (Keys.Up, ExInput.HandlerType.Update, OnUpKeyUpdate);
			ExSingleton<ExInput>.Instance.Register (Keys.Left, ExInput.HandlerType.Update, OnLeftKeyUpdate);
			ExSingleton<ExInput>.Instance.Register (Keys.Right, ExInput.HandlerType.Update, OnRightKeyUpdate);
			ExSingleton<ExInput>.Instance.Register (Keys.Down, ExInput.HandlerType.Update, OnDownKeyUpdate);
			// Key-pair registrations let diagonals send one combined direction.
			ExSingleton<ExInput>.Instance.Register (new Keys[]{Keys.Up, Keys.Left}, ExInput.HandlerType.Update, OnUpLeftKeyUpdate);
			ExSingleton<ExInput>.Instance.Register (new Keys[]{Keys.Up, Keys.Right}, ExInput.HandlerType.Update, OnUpRightKeyUpdate);
			ExSingleton<ExInput>.Instance.Register (new Keys[]{Keys.Down, Keys.Left}, ExInput.HandlerType.Update, OnDownLeftKeyUpdate);
			ExSingleton<ExInput>.Instance.Register (new Keys[]{Keys.Down, Keys.Right}, ExInput.HandlerType.Update, OnDownRightKeyUpdate);
		}
		
		private void DisableKeyboardKeys()
		{
			if(!isKeyboardRegistered)
			{
				return;
			}
			
			isKeyboardRegistered = false;
			
			// Each removal must match its registration in EnableKeyboardKeys exactly: the same
			// key, handler type and method.
			ExSingleton<ExInput>.Instance.UnRegister (Keys.A, ExInput.HandlerType.Down, OnAKeyDown);
			ExSingleton<ExInput>.Instance.UnRegister (Keys.B, ExInput.HandlerType.Down, OnBKeyDown);
			ExSingleton<ExInput>.Instance.UnRegister (Keys.Z, ExInput.HandlerType.Down, OnBKeyDown);
			ExSingleton<ExInput>.Instance.UnRegister (Keys.Up, ExInput.HandlerType.Update, OnUpKeyUpdate);
			ExSingleton<ExInput>.Instance.UnRegister (Keys.Left, ExInput.HandlerType.Update, OnLeftKeyUpdate);
			ExSingleton<ExInput>.Instance.UnRegister (Keys.Right, ExInput.HandlerType.Update, OnRightKeyUpdate);
			ExSingleton<ExInput>.Instance.UnRegister (Keys.Down, ExInput.HandlerType.Update, OnDownKeyUpdate);
			ExSingleton<ExInput>.Instance.UnRegister (new Keys[]{Keys.Up, Keys.Left}, ExInput.HandlerType.Update, OnUpLeftKeyUpdate);
			ExSingleton<ExInput>.Instance.UnRegister (new Keys[]{Keys.Up, Keys.Right}, ExInput.HandlerType.Update, OnUpRightKeyUpdate);
			ExSingleton<ExInput>.Instance.UnRegister (new Keys[]{Keys.Down, Keys.Left}, ExInput.HandlerType.Update, OnDownLeftKeyUpdate);
			ExSingleton<ExInput>.Instance.UnRegister (new Keys[]{Keys.Down, Keys.Right}, ExInput.HandlerType.Update, OnDownRightKeyUpdate);
		}
		
		/// <summary>
		/// Calls are compiled in only for WINDOWS builds; it binds Escape, both Shift keys, Space
		/// and S.
		/// </summary>
		[Conditional("WINDOWS")]
		private void SetKeyboardKeys()
		{
			ExSingleton<ExInput>.Instance.Register (Keys.Escape, ExInput.HandlerType.Down, OnEscapeKeyDown);
			ExSingleton<ExInput>.Instance.Register (Keys.RightShift, ExInput.HandlerType.Down, OnRightShiftKeyDown);
			ExSingleton<ExInput>.Instance.Register (Keys.LeftShift, ExInput.HandlerType.Down, OnLeftShiftKeyDown);
			ExSingleton<ExInput>.Instance.Register (Keys.Space, ExInput.HandlerType.Down, OnLeftShiftKeyDown);
			ExSingleton<ExInput>.Instance.Register (Keys.S, ExInput.HandlerType.Down, OnRightShiftKeyDown);
		}
		
		/// <summary>
		/// Calls are compiled in only when DEBUG is defined.
		/// </summary>
		[Conditional("DEBUG")]
		private void SetKeyboardCheatKeys()
		{
			ExSingleton<ExInput>.Instance.Register (Keys.F1, ExInput.HandlerType.Down, ExSingleton<ExLogger>.Instance.Toggle);
			ExSingleton<ExInput>.Instance.Register (Keys.F2, ExInput.HandlerType.Down, ToggleFPS);
			ExSingleton<ExInput>.Instance.Register (Keys.Z, ExInput.HandlerType.Down, m_Game.GoNextLevel);
			ExSingleton<ExInput>.Instance.Register (Keys.X, ExInput.HandlerType.Down, m_Game.HotEvolve);
		}

		private void OnEscapeKeyDown()
		{
			// Escape sends the message named for the Back button.
			ExSingleton<ExMessenger>.Instance.Send("PAD_INPUT_One_Down_False_False_Back");
		}
		
		private void OnAKeyDown()
		{
			ExSingleton<ExMessenger>.Instance.Send("PAD_INPUT_One_Down_False_False_A");
		}
		
		private void OnBKeyDown()
		{
			ExSingleton<ExMessenger>.Instance.Send("PAD_INPUT_One_Down_False_False_B");
		}
		
		private void OnUpKeyUpdate(KeyState state)
		{
			// Sends only while the key reports Down; other states send nothing.
			if(state == KeyState.Down)
				ExSingleton<ExMessenger>.Instance.Send<Vector2>("PAD_INPUT_One_Update_False_True_LeftStick", new Vector2(0, 1));
		}
		
		private void OnLeftKeyUpdate(KeyState state)
		{
			if(state == KeyState.Down)
				ExSingleton<ExMessenger>.Instance.Send<Vector2>("PAD_INPUT_One_Update_False_True_LeftStick", new Vector2(-1, 0));
		}
		
		private void OnRightKeyUpdate(KeyState state)
		{
			if(state == KeyState.Down)
				ExSingleton<ExMessenger>.Instance.Send<Vector2>("PAD_INPUT_One_Update_False_True_LeftStick", new Vector2(1, 0));
		}
		
		private void OnDownKeyUpdate(KeyState state)
		{
			if(state == KeyState.Down)
				ExSingleton<ExMessenger>.Instance.Send<Vector2>("PAD_INPUT_One_Update_False_True_LeftStick", new Vector2(0, -1));
		}
		
		private void OnUpLeftKeyUpdate(KeyState state)
		{
			// Diagonal vectors use cos and sin of 45 degrees, about 0.707 each, so their length is
			// 1 like the single-axis ones.
			if(state == KeyState.Down)
				ExSingleton<ExMessenger>.Instance.Send<Vector2>("PAD_INPUT_One_Update_False_True_LeftStick", new Vector2(-(float)Math.Cos(Math.PI / 4), (float)Math.Sin(Math.PI / 4)));
		}
		
		private void OnUpRightKeyUpdate(KeyState state)
		{
			if(state == KeyState.Down)
				ExSingleton<ExMessenger>.Instance.Send<Vector2>("PAD_INPUT_One_Update_False_True_LeftStick", new Vector2((float)Math.Cos(Math.PI / 4), (float)Math.Sin(Math.PI / 4)));
		}
		
		private void OnDownLeftKeyUpdate(KeyState state)
		{
			if(state == KeyState.Down)
				ExSingleton<ExMessenger>.Instance.Send<Vector2>("PAD_INPUT_One_Update_False_True_LeftStick", new Vector2(-(float)Math.Cos(Math.PI / 4), -(float)Math.Sin(Math.PI / 4)));
		}
		
		private void OnDownRightKeyUpdate(KeyState state)
		{
			if(state == KeyState.Down)
				ExSingleton<ExMessenger>.Instance.Send<Vector2>("PAD_INPUT_One_Update_False_True_LeftStick", new Vector2((float)Math.Cos(Math.PI / 4), -(float)Math.Sin(Math.PI / 4)));
		}

		private void OnRightShiftKeyDown()
		{
			// Right Shift and S both send the right-trigger message.
			ExSingleton<ExMessenger>.Instance.Send("PAD_INPUT_One_Down_False_False_RightTrigger");
		}

		private void OnLeftShiftKeyDown()
		{
			// Left Shift and Space both send the left-trigger message.
			ExSingleton<ExMessenger>.Instance.Send("PAD_INPUT_One_Down_False_False_LeftTrigger");
		}
	}
}
