/*
 * Runs the in-game pause menu as a 2D overlay driven by gamepad, mouse and timed interval
 * sequences. The constructor loads the card nodes, lays out the menu, caches the handler
 * delegates, builds the enter, leave and end-game sequences, and adds the sub-screen states to an
 * FSM. Enter pauses the game and plays a sequence that attaches the cards, fades them and the
 * screen in, and only then registers input. A, a mouse click or the stick moves or acts on
 * currentOption; B or resume plays the leave sequence, which ends by sending MSG_PAUSEMENU_EXIT.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using ExEngine;
using ExEngine.SceneGraph;
using ExEngine.Graphics;

namespace GarteRio
{
	#region Pause Class
	public class Pause
	{
		#region Constant
		const string PAUSE_EXITCONFIRM = "PAUSE_EXITCONFIRM";
		const string PAUSE_EXITGAME = "pause_exitGame";
		const string PAUSE_HOWTOPLAY = "pause_howToPlay";
		const string PAUSE_OPTIONS = "pause_options";
		const string PAUSE_RESUMEGAME = "pause_resumeGame";
		const string PAUSE_SCOREBOARD = "pause_scoreboard";
		const string PAUSE_TITLE = "pause_title";
		const string PAUSE_UNLOCKGAME = "pause_unlockGame";

		const float FADE_TIME = 0.25f;
		const float MIN_ALPHA_SCALE = 0.0f;
		/// <summary>
		/// Screen dimming stops at this level while the menu is open; only the end-game sequence
		/// fades on to full 1.0.
		/// </summary>
		const float MAX_ALPHA_SCALE = 0.8f;
		#endregion

		#region Field
		/// <summary>
		/// Index into options, not into the visible items, so the unlock entry keeps index 1 even
		/// when it is not shown.
		/// </summary>
		int currentOption;
		/// <summary>
		/// This order sets both the on-screen layout and the fixed indices that Update maps mouse
		/// rectangles to.
		/// </summary>
		string[] options = 
		{
			PAUSE_RESUMEGAME,
			PAUSE_UNLOCKGAME,
			PAUSE_HOWTOPLAY,
			PAUSE_OPTIONS,
			PAUSE_SCOREBOARD,
			PAUSE_EXITGAME,
		};
		ExNode m_Root; 
		Dictionary<string, ExAtlasCardNode> menuItemDict;
		ExAtlasCardNode menuBg;
		ExAtlasCardNode buttonBNode;
		ExAtlasCardNode menuPointer; 
		/// <summary>
		/// Places the pointer dot to the left of the selected item.
		/// </summary>
		Vector3 MENU_POINTER_OFFSET = new Vector3(-0.185f, 0, 0); 
		/// <summary>
		/// Y position of the first item; BuildScene moves each later item another 0.1 down.
		/// </summary>
		Vector3 MENU_ITEM_OFFSET = new  Vector3(0, -0.1f, 0);

		/// <summary>
		/// Throttles stick and D-pad repeats: set to 300 ms after each move and counted down in
		/// Update.
		/// </summary>
		TimeSpan timeDelay;
		#endregion

		#region Event
		/// <summary>
		/// Delegates are built once in LoadAction and reused by the input registration, the
		/// intervals and the messenger.
		/// </summary>
		Action m_OnDpadUp;
		Action m_OnDpadDown;
		Action<float> m_OnFadeScreen;
		Action<float> m_OnFadeScene;
		Action<Vector2> m_HandleLeftThumbstick;
		Action m_OnAButtonDown;
		Action m_OnBButtonDown;
		Action m_ResumeGame;
		Action m_EndGame;
		Action<bool> m_OnTrialModeChanged;
		Action<float> m_OnFadeButtonB;
		#endregion

		#region Interval
		SequenceInf m_EnterInv;
		SequenceInf m_LeaveInv;
		SequenceInf m_EndGameInv;
        internal LerpSingleInf FadeInSceneInv { get { return m_FadeInSceneInv; } }
		LerpSingleInf m_FadeInSceneInv;
        internal LerpSingleInf FadeOutSceneInv { get { return m_FadeOutSceneInv; } }
		LerpSingleInf m_FadeOutSceneInv;
		LerpSingleInf m_FadeButtonBInv;
		SequenceInf m_ButtonBInv;
		#endregion

		#region Fsm
		ExFSM m_Fsm;
		#endregion

		bool inputEnabled;
		#region Public And Internal Method
		/// <summary>
		/// Order matters: BuildScene needs the nodes from LoadScene, the intervals capture
		/// delegates that LoadAction must already have created, and the messenger registration uses
		/// m_OnTrialModeChanged from LoadAction.
		/// </summary>
		public Pause()
		{
			// * Scene *
			LoadScene();
			BuildScene();
			// * Action *
			LoadAction();
			// * Interval *
			LoadInterval();
			// * FSM *
			LoadFSM();

			ExSingleton<ExMessenger>.Instance.Register<bool>("MSG_GAME_TRIALMODE_CHANGE", m_OnTrialModeChanged);
		}

		/// <summary>
		/// Each sub-screen state gets this menu so it can reach its public and internal members.
		/// </summary>
		void LoadFSM()
		{
			m_Fsm = new ExFSM(false);
			m_Fsm.AddState(PAUSE_HOWTOPLAY, new PauseInstruction(this));
			m_Fsm.AddState(PAUSE_EXITCONFIRM, new PauseExitConfirm(this));
			m_Fsm.AddState(PAUSE_SCOREBOARD, new PauseScoreBoard(this));
			m_Fsm.AddState(PAUSE_OPTIONS, new PauseOptions(this));
		}

		void LoadAction()
		{
			m_HandleLeftThumbstick = new Action<Vector2>(HandleLeftThumbstick);
			m_OnAButtonDown = new Action(OnAButtonDown);
			m_OnBButtonDown = new Action(OnBButtonDown);
			m_ResumeGame = new Action(ResumeGame);
			m_EndGame = new Action(EndGame);
			m_OnFadeScreen = new Action<float>(OnFadeScreen);
			m_OnFadeScene = new Action<float>(OnFadeScene);
			m_OnDpadDown = new Action(OnDpadDown);
			m_OnDpadUp = new Action(OnDpadUp);
			m_OnTrialModeChanged = new Action<bool>(OnTrialModeChanged);
			m_OnFadeButtonB = new Action<float>(OnFadeButtonB);
		}
		void LoadInterval()
		{
			// These two lerps are shared: they run inside the enter and leave sequences and are
			// exposed through the internal properties above.
			m_FadeInSceneInv = new LerpSingleInf(m_OnFadeScene, FADE_TIME, 0.0f, 1.0f);
			m_FadeOutSceneInv = new LerpSingleInf(m_OnFadeScene, FADE_TIME, 1.0f, 0.0f);

			// * Enter Interval *
			m_EnterInv = new SequenceInf(
						new FuncInf<float>(new Action<float>(OnFadeScene), 0),
						new FuncInf<bool>(new Action<bool>(AttachCards), true),
						new ParallelInf(
						new LerpSingleInf(m_OnFadeScreen, FADE_TIME, 0, MAX_ALPHA_SCALE),
						m_FadeInSceneInv),
						new FuncInf<bool>(new Action<bool>(EnableKeys), true));

			// * Leave Interval *
			m_LeaveInv = new SequenceInf(
				new FuncInf<bool>(new Action<bool>(EnableKeys), false),
				new ParallelInf(
				new LerpSingleInf(m_OnFadeScreen, FADE_TIME, MAX_ALPHA_SCALE, 0.0f),
				m_FadeOutSceneInv),
				new FuncInf<bool>(new Action<bool>(AttachCards), false),
				new FuncInf(new Action(ResumeGame)));


			// Hides the menu at once, then fades the screen from the dimmed level to fully dark
			// before sending the main-menu state message.
			m_EndGameInv = new SequenceInf(
				new FuncInf<bool>(new Action<bool>(EnableKeys), false),
				new FuncInf<float>(m_OnFadeScene, 0),
				new FuncInf<bool>(new Action<bool>(AttachCards), false),
				new LerpSingleInf(m_OnFadeScreen, FADE_TIME, MAX_ALPHA_SCALE, 1.0f),
				new FuncInf(new Action(EndGame)));

			// Start and end of 0 are placeholders; ShowButtonB sets both before each play.
			m_FadeButtonBInv = new LerpSingleInf(m_OnFadeButtonB, FADE_TIME, 0.0f, 0.0f);
			// The hide sequence fades the B card first and sets its Hide flag only when the fade
			// ends.
			m_ButtonBInv = new SequenceInf(m_FadeButtonBInv, new FuncInf<bool>(new Action<bool>(HideButtonBCard), true));
		}

		/// <summary>
		/// The unlock entry is shown only in trial mode, so the layout is rebuilt and the pointer
		/// returns to the first option.
		/// </summary>
		void OnTrialModeChanged(bool trialMode)
		{
			BuildScene();
			SetOption(options[0]);	  
		}

		void OnFadeScreen(float t)
		{
			ExSingleton<ScreenFaderEffect>.Instance.SetFadeScale(t);
		}
		/// <summary>
		/// Only direct ExAtlasCardNode children of the root are faded; the B button card is not
		/// under the root and has its own fade.
		/// </summary>
		void OnFadeScene(float t)
		{
		   for (int i = 0; i < m_Root.GetChildrenCount(); i++)
			{ 
                ExAtlasCardNode node = m_Root.GetChild(i) as ExAtlasCardNode;
				if (node != null) 
				{
					Vector4 colorScale = node.ColorScale;
					colorScale.W = t;
					node.ColorScale = colorScale;
				}
			}
		}

		public void ResetState()
		{
			m_Fsm.ResetState();
		}
		public void SetState(string state)
		{
			m_Fsm.SetState(state);
		}

		void ResumeGame()
		{
			ExSingleton<ExMessenger>.Instance.Send("MSG_PAUSEMENU_EXIT");
		}

		void EndGame()
		{
			ExSingleton<ExMessenger>.Instance.Send<string>("MSG_SET_STATE", "STATE_MAINMENU");
		}
		void AttachCards(bool attach)
		{
			if(attach)
			{
                ExSingleton<NextGenUtil>.Instance.PostRender2d.AttachChild(m_Root);
                ExSingleton<NextGenUtil>.Instance.PostRender2d.AttachChild(buttonBNode);
				ExScene.RenderPx.AttachChild(Main.cursor);
			}
			else
			{
                ExSingleton<NextGenUtil>.Instance.PostRender2d.DetachChild(m_Root);
                ExSingleton<NextGenUtil>.Instance.PostRender2d.DetachChild(buttonBNode);
				ExScene.RenderPx.DetachChild(Main.cursor);
			}
		}
		/// <summary>
		/// inputEnabled also gates mouse clicks in Update, so turning keys off blocks both kinds of
		/// input.
		/// </summary>
		public void EnableKeys(bool enable)
		{
			inputEnabled = enable;
			if (enable)
			{
				ExSingleton<ExInput>.Instance.Register(User.Index, Buttons.A, ExInput.HandlerType.Down, m_OnAButtonDown);
				ExSingleton<ExInput>.Instance.Register(User.Index, Buttons.B, ExInput.HandlerType.Down, m_OnBButtonDown);
				ExSingleton<ExInput>.Instance.Register(User.Index, Buttons.LeftStick, ExInput.HandlerType.Update, m_HandleLeftThumbstick);
				ExSingleton<ExInput>.Instance.Register(User.Index, Buttons.DPadUp, ExInput.HandlerType.Down, m_OnDpadUp);
				ExSingleton<ExInput>.Instance.Register(User.Index, Buttons.DPadDown, ExInput.HandlerType.Down, m_OnDpadDown);
			}
			else
			{
				ExSingleton<ExInput>.Instance.UnRegister(User.Index, Buttons.A, ExInput.HandlerType.Down, m_OnAButtonDown);
				ExSingleton<ExInput>.Instance.UnRegister(User.Index, Buttons.B, ExInput.HandlerType.Down, m_OnBButtonDown);
				ExSingleton<ExInput>.Instance.UnRegister(User.Index, Buttons.LeftStick, ExInput.HandlerType.Update, m_HandleLeftThumbstick);
				ExSingleton<ExInput>.Instance.UnRegister(User.Index, Buttons.DPadUp, ExInput.HandlerType.Down, m_OnDpadUp);
				ExSingleton<ExInput>.Instance.UnRegister(User.Index, Buttons.DPadDown, ExInput.HandlerType.Down, m_OnDpadDown);
			}
		}
		/// <summary>
		/// Both sequences are stopped before replaying enter, so a leave still in progress cannot
		/// finish and resume the game after the menu reopens.
		/// </summary>
		public void Enter()
		{
			ShowButtonB(false);
			ExSingleton<ScreenFaderEffect>.Instance.SetFadeScale(0.0f);
			SetOption(PAUSE_RESUMEGAME);
			Game.Pause();

			m_LeaveInv.Stop();
			m_EnterInv.Stop();
			m_EnterInv.Play();
		}
		/// <summary>
		/// Tears down without any fade: the FSM returns to its reset state, the sequences stop and
		/// the screen dimming is cleared before the game resumes.
		/// </summary>
		public void Leave()
		{
			ShowButtonB(false);
			m_Fsm.ResetState();
			m_LeaveInv.Stop();
			m_EnterInv.Stop();
			ExSingleton<ScreenFaderEffect>.Instance.SetFadeScale(0.0f);
			Game.Resume();
		}

		public void Update(GameTime time)
		{
			// The countdown runs only while non-negative, so after expiry timeDelay rests slightly
			// below zero.
			if (timeDelay >= TimeSpan.Zero)
			{
				timeDelay -= time.ElapsedGameTime;
			}
			MouseState mouseState = Mouse.GetState();
			Microsoft.Xna.Framework.Point mousePoint = new Microsoft.Xna.Framework.Point(mouseState.X, Mouse.GetState().Y);
			
			Rectangle[] rect = Config.GetMouseRect(typeof(Pause));
			foreach (Rectangle r in rect)
			{
				if (r.Contains(mousePoint))
				{
					Main.SetCursorGlow();
				}
			}
			
			// Clicks are ignored until the enter sequence enables input and while the exit
			// confirmation is open.
			if (inputEnabled && Main.IsMouseLeftClicked() && m_Fsm.GetState() != PAUSE_EXITCONFIRM)
			{
				// Config must supply at least six rectangles in this order; index 5 is the back
				// area.
				Rectangle rect_resume = rect[0];
				Rectangle rect_howToPlay = rect[1];
				Rectangle rect_options = rect[2];
				Rectangle rect_scoreboard = rect[3];
				Rectangle rect_exit = rect[4];
				Rectangle rect_back = rect[5];

				if (rect_resume.Contains(mousePoint))
				{
					currentOption = 0;
					m_OnAButtonDown();
				}
				else if (rect_howToPlay.Contains(mousePoint))
				{
					// Option indices follow the options array: 1 is the unlock entry, which has no
					// click rectangle, so how-to-play is 2.
					currentOption = 2;
					m_OnAButtonDown();
				} 
				else if (rect_options.Contains(mousePoint))
				{
					currentOption = 3;
					m_OnAButtonDown();
				}
				else if (rect_scoreboard.Contains(mousePoint))
				{
					currentOption = 4;
					m_OnAButtonDown();
				}
				else if (rect_exit.Contains(mousePoint))
				{
					currentOption = 5;
					m_OnAButtonDown();
				}
				else if (rect_back.Contains(mousePoint))
				{
					m_OnBButtonDown();
				}
			}
		}

		/// <summary>
		/// Replaces the last step of the leave sequence, so the chosen action runs after the
		/// fade-out and detach.
		/// </summary>
		void Leave(Action action)
		{
			m_LeaveInv.Stop();
			(m_LeaveInv.Children[3] as FuncInf).Action = action;
			m_LeaveInv.Play();
		}

		internal void ExitGame()
		{
			m_EndGameInv.Stop();
			m_EndGameInv.Play();
		}

		void OnAButtonDown()
		{
			// Moving the pointer first keeps it in step when a mouse click set currentOption
			// directly.
			SetOption(options[currentOption]);
			ExSingleton<SoundMan>.Instance.PlaySoundFX(SoundMan.SoundFX_Type.MENU_PRESS);
			switch (options[currentOption])
			{
				case PAUSE_RESUMEGAME:
					Leave(m_ResumeGame);
					break;
				case PAUSE_HOWTOPLAY:
					m_Fsm.SetState(PAUSE_HOWTOPLAY);
					break;
				case PAUSE_OPTIONS:
					m_Fsm.SetState(PAUSE_OPTIONS);
					break;
				case PAUSE_SCOREBOARD:
					// In trial mode the press sound still plays but the scoreboard does not open.
					if (!Main.IsTrialMode)
					{
						m_Fsm.SetState(PAUSE_SCOREBOARD);
					}
					break;
				case PAUSE_UNLOCKGAME:
					User.ShowMarketplace();
					break;
				case PAUSE_EXITGAME:
					m_Fsm.SetState(PAUSE_EXITCONFIRM);
					break;
			}
		}

		void OnBButtonDown()
		{
			Leave(m_ResumeGame);
		}

		/// <summary>
		/// D-pad presses become unit stick vectors so they share the stick's sound and 300 ms
		/// throttle.
		/// </summary>
		void OnDpadDown()
		{
			HandleLeftThumbstick(new Vector2(0, -1));
		}

		void OnDpadUp()
		{
			HandleLeftThumbstick(new Vector2(0, 1));
		}

		void HandleLeftThumbstick(Vector2 direction)
		{
			if (timeDelay <= TimeSpan.Zero)
			{
				// Any non-zero vector counts; after normalising only the sign of Y matters, so
				// (0.3, -0.9) moves down, and a purely horizontal push plays no sound but still
				// starts the delay.
				if (direction.Length() != 0)
				{
					direction.Normalize();
					
					if (direction.Y < 0)
					{
						ExSingleton<SoundMan>.Instance.PlaySoundFX(SoundMan.SoundFX_Type.MENU_PRESS);
						MoveOptionDown();
					}
					else if (direction.Y > 0)
					{
						ExSingleton<SoundMan>.Instance.PlaySoundFX(SoundMan.SoundFX_Type.MENU_PRESS);
						MoveOptionUp();
					}
					timeDelay = TimeSpan.FromMilliseconds(300);
				}
			}
		}

		#endregion 

		#region Private Method
		/// <summary>
		/// Cards are centred, blended with premultiplied alpha, and drawn without depth testing or
		/// counter-clockwise culling.
		/// </summary>
		ExAtlasCardNode LoadAtlasNode(ExTextureAtlas atlas, string textureKey)
		{
			ExAtlasCardNode node;
			node = new ExAtlasCardNode(atlas, textureKey, ExTextureCardHint.KeepSizeRender2d, ExPivotHint.Center);
			node.SetAlphaBlending(ExAlphaBlendingMode.PremultipliedAlpha, true);
			node.SetRenderState(ExRenderState.DepthBufferEnable, false);
			node.SetRenderState(ExRenderState.CullCounterClockwiseFace, false);
			return node;
        } 

		/// <summary>
		/// Every card is created once here; BuildScene only decides which are attached and where.
		/// </summary>
		void LoadScene()
		{
			ExTextureAtlas atlas = ExSingleton<ExContent>.Instance.Load<ExTextureAtlas>("Images\\UI\\gameMenus\\gameMenusAtlas");
			menuBg = LoadAtlasNode(atlas, "pauseMenuBG");									   
							   
			m_Root = new ExNode("PauseRootNode");

			menuItemDict = new Dictionary<string, ExAtlasCardNode>();
			menuItemDict[PAUSE_EXITGAME] = LoadAtlasNode(atlas, PAUSE_EXITGAME);
			menuItemDict[PAUSE_HOWTOPLAY] = LoadAtlasNode(atlas, PAUSE_HOWTOPLAY);
			menuItemDict[PAUSE_OPTIONS] = LoadAtlasNode(atlas, PAUSE_OPTIONS);
			menuItemDict[PAUSE_RESUMEGAME] = LoadAtlasNode(atlas, PAUSE_RESUMEGAME);
			menuItemDict[PAUSE_SCOREBOARD] = LoadAtlasNode(atlas, PAUSE_SCOREBOARD);
			menuItemDict[PAUSE_TITLE] = LoadAtlasNode(atlas, PAUSE_TITLE);
			menuItemDict[PAUSE_UNLOCKGAME] = LoadAtlasNode(atlas, PAUSE_UNLOCKGAME);

			menuPointer = LoadAtlasNode(atlas, "mainMenuScreenDot");
			menuPointer.SetLocalScale(menuPointer.GetLocalScale() * 0.6f);

            atlas = ExSingleton<ExContent>.Instance.Load<ExTextureAtlas>("Images\\UI\\MainMenu\\mainMenuAtlas");
            buttonBNode = new ExAtlasCardNode(atlas, "mainMenu_Bbutton", ExTextureCardHint.KeepSizeRender2d, ExPivotHint.Center);
            buttonBNode.SelectTexture("mainMenu_Bbutton");
            buttonBNode.SetAlphaBlending(ExAlphaBlendingMode.PremultipliedAlpha, true);
            // The B button sits near the bottom-right, starts hidden and is kept outside the root
            // so the scene fade leaves it alone.
            buttonBNode.SetLocalTranslate(new Vector3(0.8f, -0.85f, 0));
            buttonBNode.Hide = true;
		}   
		void BuildScene()
		{
			// Detaching everything first lets a trial-mode change rebuild the menu without
			// attaching nodes twice.
			m_Root.DetachAllChild();
			m_Root.AttachChild(menuBg);
			m_Root.AttachChild(menuItemDict[PAUSE_TITLE]);
			Vector3 offset = MENU_ITEM_OFFSET;
            // Starts at 1 for the title; the root is raised by 0.025 per entry, so five options
            // give 6 × 0.025 = 0.15 and six give 0.175.
            int realOptCount = 1;
			for (int i = 0; i < options.Length; i++)
			{
				// Outside trial mode the unlock node is left detached, and the next item takes its
				// place in the layout.
				if (options[i] == PAUSE_UNLOCKGAME && !Main.IsTrialMode)
				{
					continue;
				}
                ExAtlasCardNode node = menuItemDict[options[i]];
				node.SetLocalTranslate(offset);
				m_Root.AttachChild(node);
				offset.Y -= 0.1f;
                realOptCount++;
			} 
			m_Root.AttachChild(menuPointer);
            m_Root.SetLocalTranslateY(realOptCount * 0.025f);
			if(Main.IsTrialMode)
			{
				menuBg.SetLocalTranslateX(-0.01f);
				menuBg.SetLocalTranslateY(-0.3f);
				menuBg.SetLocalScaleX(1.17f);
				menuBg.SetLocalScaleY(1f);
			}
			else
			{
				menuBg.SetLocalTranslateX(-0.05f);
				menuBg.SetLocalTranslateY(-0.26f);
				menuBg.SetLocalScaleX(1.0f);
				menuBg.SetLocalScaleY(0.92f);
			}
		}

		public void ShowButtonB(bool show)
		{
			// A show request is honoured only when the card is hidden or the hide sequence is
			// still playing. Each fade starts from the current alpha so a reversal does not jump.
			if (m_ButtonBInv.GetStatus() == ExInterval.Status.Play || buttonBNode.Hide)
			{
				if (show)
				{
					m_ButtonBInv.Stop();
					buttonBNode.Hide = false;
					m_FadeButtonBInv.Start = buttonBNode.ColorScale.W;
					m_FadeButtonBInv.End = 1.0f;
					m_FadeButtonBInv.Play();
				}
			}
			else if (m_FadeButtonBInv.GetStatus() == ExInterval.Status.Play || !buttonBNode.Hide)
			{
				if (!show)
				{ 
					m_FadeButtonBInv.Stop(); 
					m_FadeButtonBInv.Start = buttonBNode.ColorScale.W;
					m_FadeButtonBInv.End = 0.0f;
					// m_ButtonBInv wraps m_FadeButtonBInv, so the retargeted fade runs first and
					// the card is hidden only when alpha reaches 0.
					m_ButtonBInv.Play(); 
				} 
			}
		}
		void OnFadeButtonB(float t)
		{
			if (buttonBNode != null)
			{
				Vector4 colorScale = buttonBNode.ColorScale;
				colorScale.W = t;
				buttonBNode.ColorScale = colorScale;
			}
		}
		void HideButtonBCard(bool hide)
		{
			if (buttonBNode != null)
			{
				buttonBNode.Hide = hide;
			}
		}

		/// <summary>
		/// The pointer follows the item's current position, and currentOption is set by looking the
		/// string up in options.
		/// </summary>
		void SetOption(string optionStr)
		{
			Vector3 offset = menuItemDict[optionStr].GetLocalTranslate();
			offset += MENU_POINTER_OFFSET;
			menuPointer.SetLocalTranslate(offset);
			currentOption = Array.IndexOf(options, optionStr);
		}
		void MoveOptionUp()
		{
			// Wraps backwards: from 0 with six options, (0 - 1 + 6) % 6 = 5.
			currentOption = ((currentOption - 1) + options.Length) % options.Length;
			if (!Main.IsTrialMode && options[currentOption] == PAUSE_UNLOCKGAME)
			{
				// Outside trial mode the unlock entry is skipped by stepping once more; only one
				// entry is ever skipped, so this ends.
				MoveOptionUp();
				return;
			}
			SetOption(options[currentOption]);
		}

		void MoveOptionDown()
		{
			// Wraps forwards: from 5, (5 + 1) % 6 = 0.
			currentOption = (currentOption + 1) % options.Length;
			if (!Main.IsTrialMode && options[currentOption] == PAUSE_UNLOCKGAME)
			{
				MoveOptionDown();
				return;
			}
			SetOption(options[currentOption]);
		}
		#endregion
	}
	#endregion
}
