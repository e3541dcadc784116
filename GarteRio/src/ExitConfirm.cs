/*
 * Shows a modal yes/no exit confirmation and serves as a state of an ExFSM. BuildScene puts a
 * question card, an option card and a pointer under one root node. Enter sets the pointer on No
 * and plays an enter sequence that the subclass builds in LoadInterval to fade the cards in,
 * attach them and register gamepad handlers. The d-pad and left stick move the pointer with a 300
 * ms repeat delay, and mouse clicks on rectangles from Config pick Yes, No or cancel. Each
 * subclass decides what Yes does: the main-menu variant hands STATE_SAVING to FadeOutAndLeave,
 * while the pause variant resets the pause screen and calls ExitGame.
 */
using System;
using System.Linq;

using ExEngine;
using ExEngine.SceneGraph;
using ExEngine.Graphics;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace GarteRio {
	abstract class ExitConfirm : ExEngine.ExFSM.IState {
		
		protected enum Option {
			Yes,
			No,
		}

		/// <summary>
		/// Each fade lasts FADE_TIME seconds, and the screen fader moves between alpha scales 0 and
		/// 0.8.
		/// </summary>
		protected const float FADE_TIME = 0.25f;
		protected const float MIN_ALPHA_SCALE = 0;
		protected const float MAX_ALPHA_SCALE = 0.8f;

		/// <summary>
		/// The int value of option indexes optionPos, so Yes (0) and No (1) must stay in the same
		/// order as those positions.
		/// </summary>
		protected Option option;

		Action m_OnAButton;
		Action m_OnBButton;
		Action m_OnUpDpad;
		Action m_OnDownDpad;
		Action<Vector2> m_OnLeftStick;
		protected Action<float, float, float> m_OnFadeScreen;
		protected Action<float, float, float> m_OnFadeScene;

		protected ExSequence m_EnterExitConfirmInv;
		protected ExSequence m_LeaveExitConfirmInv;

		ExNode m_Root;
		/// <summary>
		/// This is the cooldown before stick or d-pad input can move the pointer again. Update
		/// counts it down, and OnLeftStick sets it to 300 ms.
		/// </summary>
		TimeSpan m_TimeDelay;

		ExAtlasCardNode menuPointer;

		/// <summary>
		/// Index 0 is the pointer spot beside Yes and index 1 the spot beside No. The array length
		/// is also the modulus used for wrapping in MoveOptionUp and MoveOptionDown.
		/// </summary>
		Vector3[] optionPos = new Vector3[] {
			new Vector3(-0.1f, -0.12f,  0f),
			new Vector3(-0.1f, -0.25f,  0f),
		};

		/// <summary>
		/// This matches what EnableKeys last did. Mouse clicks are handled only while it is true,
		/// so they are ignored during the fades.
		/// </summary>
		bool inputEnabled;

		protected abstract void LoadInterval();
		protected abstract void OnAButton();
		protected abstract void OnBButton();

		/// <summary>
		/// All three cards share m_Root, so AttachCards and FadeScene act on them together. The
		/// option card sits 0.2 below the question, and the pointer is scaled to 75%.
		/// </summary>
		protected void BuildScene(string questionKey, string optionKey, string pointerKey) {
			m_Root = new ExNode("ExitConfirmMainMenu");

			ExTextureAtlas bg = ExContent.Instance.Load<ExTextureAtlas>("Images\\UI\\gameMenus\\gameMenusAtlas");

			{
				ExAtlasCardNode texture = new ExAtlasCardNode(bg, questionKey, ExTextureCardHint.KeepSizeRender2d, ExPivotHint.Center);
				texture.SetAlphaBlending(ExAlphaBlendingMode.Translucent, true);
				texture.SetRenderState(ExRenderState.None, false);
				texture.SetRenderState(ExRenderState.None, false);
				m_Root.AttachChild(texture);
			}

			{
				ExAtlasCardNode texture = new ExAtlasCardNode(bg, optionKey, ExTextureCardHint.KeepSizeRender2d, ExPivotHint.Center);
				texture.SetAlphaBlending(ExAlphaBlendingMode.Translucent, true);
				texture.SetRenderState(ExRenderState.None, false);
				texture.SetRenderState(ExRenderState.None, false);
				texture.SetLocalTranslate(new Vector3(0, -0.2f, 0));
				m_Root.AttachChild(texture);
			}

			menuPointer = new ExAtlasCardNode(bg, pointerKey, ExTextureCardHint.KeepSizeRender2d, ExPivotHint.Center);
			menuPointer.SetLocalScale(menuPointer.GetLocalScale() * 0.75f);
			menuPointer.SetAlphaBlending(ExAlphaBlendingMode.Translucent, true);
			menuPointer.SetRenderState(ExRenderState.None, false);
			menuPointer.SetRenderState(ExRenderState.None, false);
			m_Root.AttachChild(menuPointer);
		}

		protected void LoadAction() {
			// LoadAction must run before LoadInterval, because the intervals capture
			// m_OnFadeScreen and m_OnFadeScene when they are built. Keeping the input delegates in
			// fields means EnableKeys passes the same objects to Register and UnRegister.
			m_OnFadeScreen = new Action<float, float, float>(OnFadeScreen);
			m_OnFadeScene = new Action<float, float, float>(OnFadeScene);
			m_OnAButton = OnAButton;
			m_OnBButton = OnBButton;
			m_OnDownDpad = OnDownDpad;
			m_OnUpDpad = OnUpDpad;
			m_OnLeftStick = OnLeftStick;
		}

		#region IState Members

		public virtual void Enter() {
			// Starting on No means an immediate confirm press cancels rather than exits.
			SetOption(Option.No);

			// Both sequences are stopped first, so a leave sequence still in progress does not run
			// alongside the enter sequence.
			m_EnterExitConfirmInv.Stop();
			m_LeaveExitConfirmInv.Stop();
			m_EnterExitConfirmInv.Play();
		}

		public void Update(GameTime time) {
			// The countdown runs only while the delay is non-negative, and it can end slightly
			// below zero, which OnLeftStick treats as expired.
			if (m_TimeDelay >= TimeSpan.Zero) {
				m_TimeDelay -= time.ElapsedGameTime;
			}

			var mouseState = Mouse.GetState();
			Microsoft.Xna.Framework.Point mousePos = new Microsoft.Xna.Framework.Point(mouseState.X, Mouse.GetState().Y);
			// The clicks below assume that index 0 is Yes, 1 is No and 2 is the cancel area. The
			// cursor glows over any rectangle even while input is disabled.
			var mouseRects = Config.GetMouseRect(typeof(ExitConfirm));
			foreach (var r in mouseRects) {
				if (r.Contains(mousePos)) {
					Main.SetCursorGlow();
				}
			}

			if (inputEnabled) {
				if (Main.IsMouseLeftClicked()) {
					var yes = mouseRects[0];
					var no = mouseRects[1];
					var exit = mouseRects[2];

					if (yes.Contains(mousePos)) {
						this.SetOption(Option.Yes);
						// A click sets the option and then runs the A-button handler, so Yes and
						// No behave exactly as they do on the gamepad.
						m_OnAButton();
						return;
					}
					else if (no.Contains(mousePos)) {
						this.SetOption(Option.No);
						m_OnAButton();
						return;
					}
					else if (exit.Contains(mousePos)) {
						m_OnBButton();
					}
				}
			}
		}

		public virtual void Leave() {
			// Leave detaches the cards and unregisters input at once, with no fade.
			AttachCards(false);
			EnableKeys(false);
		}

		#endregion

		protected void EnableKeys(bool enable) {
			if (enable) {
				ExInput.Instance.Register(User.Index, Buttons.A, ExInput.HandlerType.Down, m_OnAButton);
				ExInput.Instance.Register(User.Index, Buttons.B, ExInput.HandlerType.Down, m_OnBButton);
				ExInput.Instance.Register(User.Index, Buttons.DPadDown, ExInput.HandlerType.Down, m_OnDownDpad);
				ExInput.Instance.Register(User.Index, Buttons.DPadUp, ExInput.HandlerType.Down, m_OnUpDpad);
				ExInput.Instance.Register(User.Index, Buttons.LeftStick, ExInput.HandlerType.Update, m_OnLeftStick);
			}
			else {
				ExInput.Instance.UnRegister(User.Index, Buttons.A, ExInput.HandlerType.Down, m_OnAButton);
				ExInput.Instance.UnRegister(User.Index, Buttons.B, ExInput.HandlerType.Down, m_OnBButton);
				ExInput.Instance.UnRegister(User.Index, Buttons.DPadDown, ExInput.HandlerType.Down, m_OnDownDpad);
				ExInput.Instance.UnRegister(User.Index, Buttons.DPadUp, ExInput.HandlerType.Down, m_OnUpDpad);
				ExInput.Instance.UnRegister(User.Index, Buttons.LeftStick, ExInput.HandlerType.Update, m_OnLeftStick);
			}
			inputEnabled = enable;
		}

		protected void AttachCards(bool attach) {
			if (attach) {
				NextGenUtil.Instance.PostRender2d.AttachChild(m_Root);
			}
			else {
				NextGenUtil.Instance.PostRender2d.DetachChild(m_Root);
			}
		}

		void OnFadeScreen(float start, float end, float t) {
			// SmoothStep eases toward both ends. For example, start 0, end 0.8 and t 0.5 give 0.4.
			ScreenFaderEffect.Instance.SetFadeScale(MathHelper.SmoothStep(start, end, t));
		}

		void OnFadeScene(float start, float end, float t) {
			float scale = MathHelper.SmoothStep(start, end, t);
			FadeScene(scale);
		}

		/// <summary>
		/// Only the alpha of each card's ColorScale changes, and the RGB values are kept. Children
		/// that are not ExAtlasCardNode are skipped.
		/// </summary>
		protected void FadeScene(float fadeScale) {
			for (int i = 0; i < m_Root.GetChildrenCount(); ++i) {
				ExAtlasCardNode sprite = m_Root.GetChild(i) as ExAtlasCardNode;
				if (sprite != null) {
					Vector4 col = sprite.ColorScale;
					col.W = fadeScale;
					sprite.ColorScale = col;
				}
			}
		}

		#region Input

		void OnUpDpad() {
			// D-pad presses reuse the stick handler with unit vectors, so they share its sound and
			// its 300 ms delay.
			OnLeftStick(new Vector2(0, 1));
		}

		void OnDownDpad() {
			OnLeftStick(new Vector2(0, -1));
		}

		void OnLeftStick(Vector2 direction) {
			// Zero-length input is ignored. Only the sign of Y picks the move, so a purely
			// horizontal push plays the sound and starts the delay without moving the pointer.
			if ((m_TimeDelay <= TimeSpan.Zero) && (direction.Length() != 0)) {
				ExSingleton<SoundMan>.Instance.PlaySoundFX(SoundMan.SoundFX_Type.MENU_PRESS);

				direction.Normalize();
				if (direction.Y < 0) {
					MoveOptionDown();
				}
				else if (direction.Y > 0) {
					MoveOptionUp();
				}
				m_TimeDelay = TimeSpan.FromMilliseconds(300);
			}
		}

		void MoveOptionDown() {
			// The index wraps: from No (1), (1 + 1) % 2 = 0 selects Yes.
			var newOption = (Option)(((int)option + 1) % optionPos.Length);
			SetOption(newOption);
		}

		void MoveOptionUp() {
			// Adding the length before % keeps the result non-negative: from Yes (0), (0 - 1 + 2)
			// % 2 = 1 selects No.
			var newOption = (Option)(((int)option - 1 + optionPos.Length) % optionPos.Length);
			SetOption(newOption);
		}

		void SetOption(Option option) {
			this.option = option;

			int index = (int)option;
			Vector3 newPos = optionPos[index];
			menuPointer.SetLocalTranslate(newPos);
		}

		#endregion
	}

	class MainMenuExitConfirm : ExitConfirm {

		MainMenu mainMenu;

		ExSequence m_ExitInv;

		/// <summary>
		/// The scene and the delegates must exist before LoadInterval captures them, which is why
		/// the calls run in this order.
		/// </summary>
		public MainMenuExitConfirm(MainMenu mainMenu) {
			this.mainMenu = mainMenu;

			BuildScene("mainMenuExitConfirm", "exitConfirm", "mainMenuScreenDot");
			LoadAction();
			LoadInterval();
		}

		// OVERRIDE

		protected override void LoadInterval() {
			// Enter darkens the screen while the cards fade in, and only afterwards enables keys
			// and attaches the cards.
			m_EnterExitConfirmInv = new ExSequence(
				new ExParallel(
					new ExGenInterval<float>(m_OnFadeScreen, FADE_TIME, MIN_ALPHA_SCALE, MAX_ALPHA_SCALE),
					new ExGenInterval<float>(m_OnFadeScene, FADE_TIME, 0, 1)
				),
				new ExFuncInterval<bool>(EnableKeys, true),
				new ExFuncInterval<bool>(AttachCards, true)
			);
			// Leave disables keys first, so no input lands during the fade-out, then detaches the
			// cards and returns the main menu to STATE_MAIN.
			m_LeaveExitConfirmInv = new ExSequence(
				new ExFuncInterval<bool>(EnableKeys, false),
				new ExParallel(
					new ExGenInterval<float>(m_OnFadeScreen, FADE_TIME, MAX_ALPHA_SCALE, MIN_ALPHA_SCALE),
					new ExGenInterval<float>(m_OnFadeScene, FADE_TIME, 1, 0)
				),
				new ExFuncInterval<bool>(AttachCards, false),
				new ExFuncInterval<bool>(mainMenu.FlyMenuSlice, false),
				new ExFuncInterval<string>(mainMenu.SetState, "STATE_MAIN")
			);
			// Exit uses the same fade-out as leave, but hands STATE_SAVING to FadeOutAndLeave
			// instead of going back to the menu.
			m_ExitInv = new ExSequence(
				new ExFuncInterval<bool>(EnableKeys, false),
				new ExParallel(
					new ExGenInterval<float>(m_OnFadeScreen, FADE_TIME, MAX_ALPHA_SCALE, MIN_ALPHA_SCALE),
					new ExGenInterval<float>(m_OnFadeScene, FADE_TIME, 1, 0)
				),
				new ExFuncInterval<bool>(AttachCards, false),
				new ExFuncInterval<string>(mainMenu.FadeOutAndLeave, "STATE_SAVING")
			);
		}

		protected override void OnAButton() {
			ExSingleton<SoundMan>.Instance.PlaySoundFX(SoundMan.SoundFX_Type.MENU_PRESS);

			switch (this.option) {
				case Option.Yes:
					// launch the exit sequence.
					m_ExitInv.Stop();
					m_ExitInv.Play();
					break;

				case Option.No:
					// No behaves like the B button and cancels back to the menu.
					this.OnBButton();
					break;
			}
		}

		protected override void OnBButton() {
			ExSingleton<SoundMan>.Instance.PlaySoundFX(SoundMan.SoundFX_Type.MENU_PRESS);

			// The enter sequence is stopped before leave plays, so the two do not run at once.
			m_EnterExitConfirmInv.Stop();
			m_LeaveExitConfirmInv.Stop();
			m_LeaveExitConfirmInv.Play();
		}
	}

	/// <summary>
	/// Shows the exit confirmation over the pause screen, reusing the pause screen's own fade
	/// intervals and turning the pause keys off while it is open.
	/// </summary>
	class PauseExitConfirm : ExitConfirm {

		Pause pause;

		SequenceInf m_ExitGameInv;

		public PauseExitConfirm(Pause pause) {
			this.pause = pause;

			BuildScene("pauseExitConfirm", "exitConfirm", "mainMenuScreenDot");
			LoadAction();
			LoadInterval();
		}

		// OVERRIDE

		protected override void LoadInterval() {
			// The pause keys go off, and the cards are set fully transparent before being
			// attached. The pause scene then fades out while the cards fade in, and only
			// afterwards are this screen's keys enabled.
			m_EnterExitConfirmInv = new SequenceInf(
				new FuncInf<bool>(pause.EnableKeys, false),
				new FuncInf<float>(FadeScene, 0),
				new FuncInf<bool>(AttachCards, true),
				new ParallelInf(
					pause.FadeOutSceneInv,
					new GenInf<float>(m_OnFadeScene, FADE_TIME, 0, 1)
				),
				new FuncInf<bool>(EnableKeys, true)
			);
			// This reverses the enter sequence: keys off, the pause scene fades back in as the
			// cards fade out, the cards are detached, the pause state is reset and the pause keys
			// are restored.
			m_LeaveExitConfirmInv = new SequenceInf(
				new FuncInf<bool>(EnableKeys, false),
				new ParallelInf(
					pause.FadeInSceneInv,
					new GenInf<float>(m_OnFadeScene, FADE_TIME, 1, 0)
				),
				new FuncInf<bool>(AttachCards, false),
				new FuncInf(pause.ResetState),
				new FuncInf<bool>(pause.EnableKeys, true)
			);
			// Exit runs without any fade: it disables keys, detaches the cards, resets the pause
			// state and then calls ExitGame.
			m_ExitGameInv = new SequenceInf(
				new FuncInf<bool>(EnableKeys, false),
				new FuncInf<bool>(AttachCards, false),
				new FuncInf(pause.ResetState),
				new FuncInf(pause.ExitGame)
			);
		}

		protected override void OnAButton() {
			ExSingleton<SoundMan>.Instance.PlaySoundFX(SoundMan.SoundFX_Type.MENU_PRESS);

			switch (this.option) {
				case Option.Yes:
					// launch the exit sequence.
					m_ExitGameInv.Stop();
					m_ExitGameInv.Play();
					break;

				case Option.No:
					// No behaves like the B button and returns to the pause screen.
					this.OnBButton();
					break;
			}
		}

		protected override void OnBButton() {
			ExSingleton<SoundMan>.Instance.PlaySoundFX(SoundMan.SoundFX_Type.MENU_PRESS);

			m_EnterExitConfirmInv.Stop();
			m_LeaveExitConfirmInv.Stop();
			m_LeaveExitConfirmInv.Play();
		}
	}
}
