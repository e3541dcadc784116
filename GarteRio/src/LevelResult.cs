/*
 * Runs the end-of-level results screen as a state with Enter, Update and Leave. The constructor
 * builds every card and text node once, hidden, and assembles one interval sequence. That sequence
 * flies the background in, then reveals enemy rows, combo, item bonus, time left and the level or
 * boss banner, one step at a time. Enter refills the enemy part of the sequence from the current
 * scores and plays it. Update waits for the sequence to stop, then shows the continue prompt and
 * registers the A button. Leave hides everything, unregisters input and starts a music fade-out.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ExEngine;
using ExEngine.SceneGraph;
using ExEngine.Graphics;
using SteamWrapper;

namespace GarteRio
{
	class LevelResult : ExEngine.ExFSM.IState
	{
		/// <summary>
		/// Length of each wait step placed between revealed rows.
		/// </summary>
		const float INTERVAL_SCORE_DATA = 0.3f;

		const float TEXT_TITLE_SCALE = 0.404f;
		const float TEXT_SCORE_SCALE = 0.404f;
		const float TEXT_COUNT_SCALE = 0.288f;

		/// <summary>
		/// Used both as the fade duration and as the wait before StopBGM, so the stop comes only
		/// once the fade has had its full time.
		/// </summary>
		const float BGM_FADE_TIME = 1.5f;

		/// Back Image
		const float BG_X = -0.671875f;
		/// <summary>
		/// Fly-in end point; the fly-in starts at y = 2.0, set in both LoadIntervals and Enter.
		/// </summary>
		const float BG_Y = 0.5972222f;
		const float BG_FLY_TIME = 0.3f;

		/// Show x Pos
		const float START_X			= -0.5953125f;
		/// <summary>
		/// Position of the first enemy row's symbol; every other enemy-row element is offset from
		/// its row's symbol.
		/// </summary>
		const float START_Y			= 0.50555557f;

		const float OFFSET_X		= 0.715625f;
		/// <summary>
		/// Row step: row n sits at START_Y + OFFSET_Y * n, so row 2 is at 0.50555557 - 0.35555556 =
		/// 0.15.
		/// </summary>
		const float OFFSET_Y		= -(0.17777778f + 0.0f);

		const float OFFSET_MULTIPLY_X	= 0.06875f;
		const float OFFSET_MULTIPLY_Y	= 0.0f;

		const float OFFSET_COUNT_X	= 0.1453125f;
		const float OFFSET_COUNT_Y	= -0.041666668f;

		/// <summary>
		/// Left-column score offset, used only by enemy rows.
		/// </summary>
		const float OFFSET_L_SCORE_X	= 0.2375f;
		const float OFFSET_L_SCORE_Y	= -0.025f;

		/// <summary>
		/// Right-column score offset, used by the combo, item and time rows relative to their
		/// label.
		/// </summary>
		const float OFFSET_R_SCORE_X	= 0.2609375f;
		const float OFFSET_R_SCORE_Y	= 0.016666668f;

		const float OFFSET_BONUS_SYMBOL_X = -0.0671875f;
		const float OFFSET_BONUS_SYMBOL_Y = 0.041666668f;

		const float OFFSET_TIME_SYMBOL_X = -0.0671875f;
		const float OFFSET_TIME_SYMBOL_Y = 0.025f;

		/// Level Complete x Pos
		const float LEVEL_COMPLETE_X = 0.065625f;
		/// <summary>
		/// Shared by the levelComplete and bossDefeated cards; ShowLevelComplete reveals only one
		/// of them.
		/// </summary>
		const float LEVEL_COMPLETE_Y = -0.03888889f;

		/// Continue x Pos
		const float CONTINUE_X = 0.396875f;
		const float CONTINUE_Y = -0.4861111f;

		Game m_Game;

		ExTextureCardNode m_BG;

		/// <summary>
		/// All four maps are keyed by ScoreData.Source with SourceComparer. Symbols cover sources
		/// 0..19 plus Item and Time, multiply cards cover 0..19, and count and score texts cover
		/// casts 0..22.
		/// </summary>
		Dictionary<ScoreData.Source, ExAtlasCardNode> m_MulMap;
		Dictionary<ScoreData.Source, ExAtlasCardNode> m_SymbolMap;
		Dictionary<ScoreData.Source, ExTextNode> m_CountMap;
		Dictionary<ScoreData.Source, ExTextNode> m_ScoreMap;

		ExTextNode m_ComboSymbol, m_BonusText, m_TimeLeft;

		ExAtlasCardNode m_LevelComplet, m_BossDefeated, m_AContinue;

		/// Intervals
		private ExSequence m_ResultInv;

		/// <summary>
		/// Rebuilt on every Enter; it is added to m_ResultInv only once, so the outer sequence
		/// always plays the current contents.
		/// </summary>
		private ExSequence m_EnemyScoreInv;
		/// <summary>
		/// Single instances that SetEnemyScoreInv adds repeatedly, once per scoring enemy source.
		/// </summary>
		private ExFuncInterval m_ShowEnemyScoreInv;
		private ExWaitInterval m_WaitEnemyScireInv;

		private ExSequence m_MusicFadeOutInv;

		/// <summary>
		/// Advanced by each ShowEnemyScore call, so the nth run of the shared show interval draws
		/// the nth entry of m_listEnemyScore.
		/// </summary>
		private int m_EnemyScoreIndex;
		private List<ScoreData.Source> m_listEnemyScore;

		/// <summary>
		/// The same delegate object is passed to both Register and UnRegister.
		/// </summary>
		private Action m_OnPressA;

		/// <summary>
		/// Reused for every dynamic text; it is cleared with Remove before each use.
		/// </summary>
		System.Text.StringBuilder m_StringBuidler;

		public LevelResult(Game game)
		{
			m_Game = game;
			// Nodes must exist before LoadIntervals, whose lambdas and intervals reference m_BG,
			// and before Hide.
			LoadImages();
			LoadTexts();
			LoadActions();
			LoadIntervals();
			Hide();

			m_listEnemyScore = new List<ScoreData.Source>(19);
			m_StringBuidler = new System.Text.StringBuilder(32);
		}

		public void LoadImages()
		{
			/// BG
			Texture2D tex = ExSingleton<ExContent>.Instance.Load<Texture2D>(@"Images\UI\inGame\resultsBG");
			m_BG = new ExTextureCardNode(tex, ExTextureCardHint.KeepSizeRender2d, ExPivotHint.Center);
			m_BG.SetAlphaBlending(ExAlphaBlendingMode.Translucent, true);
			m_BG.SetRenderState(ExRenderState.CullCounterClockwiseFace, false);
			ExScene.Render2d.AttachChild(m_BG);

			ExTextureAtlas atlas = ExSingleton<ExContent>.Instance.Load<ExTextureAtlas>(@"Images\UI\inGame\inGameAtlas");
			m_SymbolMap = new Dictionary<ScoreData.Source, ExAtlasCardNode>(23, new ScoreData.SourceComparer());
			m_MulMap = new Dictionary<ScoreData.Source, ExAtlasCardNode>(23, new ScoreData.SourceComparer());
			// Inclusive bound, so 20 enemy sources each get their own symbol card and multiply
			// card.
			for (int i = 0; i <= 19; i++)
			{
				m_SymbolMap.Add((ScoreData.Source)i, LoadTexture(atlas, string.Format("enemy_{0}", i)));
				m_MulMap.Add((ScoreData.Source)i, LoadTexture(atlas, "multiplyScore"));
			}

			// Dictionary.Add throws on a duplicate key, so Item and Time must lie outside sources
			// 0..19.
			m_SymbolMap.Add(ScoreData.Source.Item, LoadTexture(atlas, "orange_ball"));
			m_SymbolMap.Add(ScoreData.Source.Time, LoadTexture(atlas, "clock"));

			/// Misc
			m_LevelComplet = LoadTexture(atlas, "levelComplete");
			m_LevelComplet.SetLocalTranslate(new Vector3(LEVEL_COMPLETE_X, LEVEL_COMPLETE_Y, 0));
			m_BossDefeated = LoadTexture(atlas, "bossDefeated");
			m_BossDefeated.SetLocalTranslate(new Vector3(LEVEL_COMPLETE_X, LEVEL_COMPLETE_Y, 0));
			m_AContinue	= LoadTexture(atlas, "aContinue");
			m_AContinue.SetLocalTranslate(new Vector3(CONTINUE_X, CONTINUE_Y, 0));
		}

		private ExAtlasCardNode LoadTexture(ExTextureAtlas atlas, string name)
		{
			// Each call creates and attaches a new node, so repeated names such as multiplyScore
			// still give one independent card per source.
			ExAtlasCardNode cardNode = new ExAtlasCardNode(atlas, name, ExTextureCardHint.KeepSizeRender2d, ExPivotHint.Center);
			cardNode.SetAlphaBlending(ExAlphaBlendingMode.Translucent, true);
			ExScene.Render2d.AttachChild(cardNode);
			return cardNode;
		}

		public void LoadTexts()
		{
			m_CountMap = new Dictionary<ScoreData.Source, ExTextNode>(23, new ScoreData.SourceComparer());
			m_ScoreMap = new Dictionary<ScoreData.Source, ExTextNode>(23, new ScoreData.SourceComparer());
			for (int i = 0; i != 23; i++)
			{
				// Created with change set to true because SetText replaces their content later;
				// the fixed COMBO and BONUS labels pass false.
				m_CountMap.Add((ScoreData.Source)i, LoadText("", TEXT_COUNT_SCALE, true));
				m_ScoreMap.Add((ScoreData.Source)i, LoadText("", TEXT_SCORE_SCALE, true));
			}

			m_ComboSymbol = LoadText("COMBO", TEXT_SCORE_SCALE, false);
			m_BonusText	= LoadText("BONUS", TEXT_SCORE_SCALE, false);
			m_TimeLeft	 = LoadText("", TEXT_SCORE_SCALE, true);
		}

		private static ExTextNode LoadText(string text, float scale, bool change)
		{
			ExTextNode textNode = new ExTextNode("LevelResultTextNode",
																ExSingleton<ExContent>.Instance.Load<ExSpriteFont>(@"Fonts\misoBold"),
																text, change, ExTextHint.Text3D,
																ExPivotHint.Center);
			textNode.SetLocalScale(scale);
			ExScene.Render2d.AttachChild(textNode);
			return textNode;
		}

		public void LoadActions()
		{
			m_OnPressA = OnPressA;
		}

		public void LoadIntervals()
		{
			m_ResultInv = new ExSequence();

			/*
			 * wait -> hide->show-> fly BG
			 *		-> show enemy score -> show combo score -> show item counter->  show item score
			 *		-> show time  -> show level complete -> Bgm fade out stop -> show A continue -> if A pressed  load next level
			 */
			m_ResultInv.Add(new ExWaitInterval(Game.Content.LEVEL_INTERVAL));
			/// show bg
			m_ResultInv.Add(new ExFuncInterval(() => m_BG.Hide = false));
			// Slides the background straight down from y = 2.0 to BG_Y over BG_FLY_TIME.
			m_ResultInv.Add(new ExPosInterval(m_BG, BG_FLY_TIME,
				new Vector3(BG_X, 2.0f, 0.0f),
				new Vector3(BG_X, BG_Y, 0.0f)));
			
			/// show enemy score
			m_EnemyScoreInv = new ExSequence();
			// Empty at this point; SetEnemyScoreInv fills it in Enter, before m_ResultInv plays.
			m_ResultInv.Add(m_EnemyScoreInv);
			m_ShowEnemyScoreInv = new ExFuncInterval(ShowEnemyScore);
			m_WaitEnemyScireInv = new ExWaitInterval(INTERVAL_SCORE_DATA);

			/// show combo
			m_ResultInv.Add(new ExWaitInterval(INTERVAL_SCORE_DATA));
			m_ResultInv.Add(new ExFuncInterval(ShowComoboScore));
			/// show item count and score
			m_ResultInv.Add(new ExWaitInterval(INTERVAL_SCORE_DATA));
			m_ResultInv.Add(new ExFuncInterval(ShowItemScore));
			/// show time summary
			m_ResultInv.Add(new ExWaitInterval(INTERVAL_SCORE_DATA));
			m_ResultInv.Add(new ExFuncInterval(ShowTimeScore));
			/// show complete
			m_ResultInv.Add(new ExWaitInterval(INTERVAL_SCORE_DATA));
			m_ResultInv.Add(new ExFuncInterval(ShowLevelComplete));
			m_ResultInv.Add(new ExWaitInterval(INTERVAL_SCORE_DATA));
			
			// Played by Leave, separate from m_ResultInv, so Leave stopping the results sequence
			// does not cancel it.
			m_MusicFadeOutInv = new ExSequence();
			m_MusicFadeOutInv.Add(new ExFuncInterval(FadeOutBGM));
			m_MusicFadeOutInv.Add(new ExWaitInterval(BGM_FADE_TIME));
			m_MusicFadeOutInv.Add(new ExFuncInterval(StopBGM));
		}

		public void Enter()
		{
			// Must run before Play so the enemy rows reflect this level's scores; resetting the
			// background puts it back at its fly-in start.
			SetEnemyScoreInv();
			m_BG.SetLocalTranslate(new Vector3(BG_X, 2.0f, 0.0f));

			m_ResultInv.Play();

			ExSingleton<SoundMan>.Instance.FadeBGM(SoundMan.BGM_Type.BGM_EVOLUTION, ExSingleton<LevelMan>.Instance.CurrentChapter, 5.0f, false);

			// Data is saved only when CheckLevelKey reports true for the next level's key.
			if (ExSingleton<DataMan>.Instance.CheckLevelKey(ExSingleton<LevelMan>.Instance.NextLevelKey))
			{
				ExSingleton<DataMan>.Instance.SaveData();
			}
		}

		public void Leave()
		{
			// Hides every node and drops the A handler so the next Enter starts blank.
			Hide();
			EnableInput(false);

			m_ResultInv.Stop();
			m_MusicFadeOutInv.Play();
		}

		public void Update(GameTime gameTime)
		{
			m_Game.UpdateGameInfo();
			/// show complete state
			if (ExSingleton<DataMan>.Instance.IsComplete && m_ResultInv.GetStatus() == ExEngine.ExInterval.Status.Stop && m_AContinue.Hide)
			{
				EnableInput(true);

				ShowPressA();
			}

			/// Check Button Click
			MouseState mouseState = Mouse.GetState();
			Microsoft.Xna.Framework.Point mousePoint = new Microsoft.Xna.Framework.Point(mouseState.X, Mouse.GetState().Y);
			// Uses the first rectangle configured for this type as the clickable continue area.
			Rectangle screenRect = Config.GetMouseRect(typeof(LevelResult))[0];
			if (screenRect.Contains(mousePoint))
			{
				Main.SetCursorGlow();
				if (Main.IsMouseLeftClicked())
				{
					OnPressA();
				}
			}
		}

		public void EnableInput(bool enable)
		{
			if (enable)
			{
				ExSingleton<ExInput>.Instance.Register(User.Index, Buttons.A, ExInput.HandlerType.Down, m_OnPressA);
			}
			else
			{
				ExSingleton<ExInput>.Instance.UnRegister(User.Index, Buttons.A, ExInput.HandlerType.Down, m_OnPressA);
			}
		}

		#region Helper Methods

		private void SetEnemyScoreInv()
		{
			m_EnemyScoreIndex = 0;
			m_listEnemyScore.Clear();
			m_EnemyScoreInv.Children.Clear();
			// Sources with a zero score are skipped, so rows stay packed. If only sources 3 and 7
			// scored, the inner sequence becomes wait, show, wait, show, and the list becomes [3,
			// 7]; source 7 then lands on row 1, not row 7.
			for (int i = 0; i <= 19; i++)
			{
				if (ExSingleton<ScoreData>.Instance.GetScoreStat((ScoreData.Source)i) > 0)
				{
					m_EnemyScoreInv.Add(m_WaitEnemyScireInv);
					m_EnemyScoreInv.Add(m_ShowEnemyScoreInv);
					m_listEnemyScore.Add((ScoreData.Source)i);
				}
			}
		}

		private void ShowScore(ScoreData.Source type, float scoreX, float scoreY)
		{
			// Produces "= " followed by the score, then places and shows that source's score text.
			m_StringBuidler.Remove(0, m_StringBuidler.Length);
			m_StringBuidler.Append("= ");
			StateUtil.AppendNum(m_StringBuidler, ExSingleton<ScoreData>.Instance.GetScoreStat(type));
			m_ScoreMap[type].SetText(m_StringBuidler);
			m_ScoreMap[type].SetLocalTranslate(new Vector3(scoreX, scoreY, 0.0f));
			m_ScoreMap[type].Hide = false;
		}

		private void ShowEnemyScore()
		{
			ExSingleton<SoundMan>.Instance.PlaySoundFX(SoundMan.SoundFX_Type.RESULT_SCREEN_ENEMY);
			ScoreData.Source type = m_listEnemyScore[m_EnemyScoreIndex];
			float symbolX = START_X;
			// For row 0 the symbol is at (-0.5953125, 0.50555557), the multiply sign at x =
			// -0.5265625, the count at (-0.45, 0.4638889) and the score at (-0.3578125,
			// 0.48055557).
			float symbolY = START_Y + OFFSET_Y * m_EnemyScoreIndex;
			m_SymbolMap[type].SetLocalTranslate(new Vector3(symbolX, symbolY, 0.0f));
			m_SymbolMap[type].Hide = false;

			float mulX = symbolX + OFFSET_MULTIPLY_X;
			float mulY = symbolY + OFFSET_MULTIPLY_Y;
			m_MulMap[type].SetLocalTranslate(new Vector3(mulX, mulY, 0.0f));
			m_MulMap[type].Hide = false;

			float countX = symbolX + OFFSET_COUNT_X - 0.0f;
			float countY = symbolY + OFFSET_COUNT_Y;
			m_StringBuidler.Remove(0, m_StringBuidler.Length);
			StateUtil.AppendNum(m_StringBuidler, ExSingleton<ScoreData>.Instance.GetCountStat(type));
			m_CountMap[type].SetText(m_StringBuidler);
			m_CountMap[type].SetLocalTranslate(new Vector3(countX, countY, 0.0f));
			m_CountMap[type].Hide = false;
			
			float	 scoreX = symbolX + OFFSET_L_SCORE_X;
			float scoreY = symbolY + OFFSET_L_SCORE_Y;
			ShowScore(type, scoreX, scoreY);
			m_EnemyScoreIndex++;
		}

		private void ShowComoboScore()
		{
			ExSingleton<SoundMan>.Instance.PlaySoundFX(SoundMan.SoundFX_Type.RESULT_SCREEN_ENEMY);
			const float comboX = 0.1203125f;
			// Aligned with the first enemy row but in the right-hand column at comboX.
			float comboY = START_Y;
			m_ComboSymbol.SetLocalTranslate(new Vector3(comboX, comboY, 0.0f));
			m_ComboSymbol.Hide = false;

			float scoreX = comboX + OFFSET_R_SCORE_X;
			float scoreY = comboY + OFFSET_R_SCORE_Y;
			ShowScore(ScoreData.Source.Combo, scoreX, scoreY);
		}

		private void ShowItemScore()
		{
			ExSingleton<SoundMan>.Instance.PlaySoundFX(SoundMan.SoundFX_Type.RESULT_SCREEN_ENEMY);
			const float itemX = 0.1203125f;
			const float itemY = 0.32777777f;
			m_BonusText.SetLocalTranslate(new Vector3(itemX, itemY, 0.0f));
			m_BonusText.Hide = false;

			float symbolX = itemX + OFFSET_BONUS_SYMBOL_X;
			float symbolY = itemY + OFFSET_BONUS_SYMBOL_Y;
			m_SymbolMap[ScoreData.Source.Item].SetLocalTranslate(new Vector3(symbolX, symbolY, 0.0f));
			m_SymbolMap[ScoreData.Source.Item].Hide = false;

			float scoreX = itemX + OFFSET_R_SCORE_X;
			float scoreY = itemY + OFFSET_R_SCORE_Y;
			ShowScore(ScoreData.Source.Item, scoreX, scoreY);
		}

		private void ShowTimeScore()
		{
			ExSingleton<SoundMan>.Instance.PlaySoundFX(SoundMan.SoundFX_Type.RESULT_SCREEN_ENEMY);

			/// time left text
			int minutes = (int)m_Game.TimeLeft / 60;
			int second = (int)m_Game.TimeLeft % 60;
			int dsecond = (int)((m_Game.TimeLeft - (int)m_Game.TimeLeft) * 100);
			m_StringBuidler.Remove(0, m_StringBuidler.Length);
			m_StringBuidler.Append(StateUtil.GetChar(minutes / 10));
			m_StringBuidler.Append(StateUtil.GetChar(minutes % 10));
			m_StringBuidler.Append(" : ");
			m_StringBuidler.Append(StateUtil.GetChar(second / 10));
			m_StringBuidler.Append(StateUtil.GetChar(second % 10));
			m_StringBuidler.Append(" : ");
			m_StringBuidler.Append(StateUtil.GetChar(dsecond / 10));
			m_StringBuidler.Append(StateUtil.GetChar(dsecond % 10));
			m_TimeLeft.SetText(m_StringBuidler);

			const float timeX = 0.1203125f;
			const float timeY = 0.15f;
			m_TimeLeft.SetLocalTranslate(new Vector3(timeX, timeY, 0.0f));
			m_TimeLeft.Hide = false;

			float symbolX = timeX + OFFSET_TIME_SYMBOL_X;
			float symbolY = timeY + OFFSET_TIME_SYMBOL_Y;
			m_SymbolMap[ScoreData.Source.Time].SetLocalTranslate(new Vector3(symbolX, symbolY, 0.0f));
			m_SymbolMap[ScoreData.Source.Time].Hide = false;

			float scoreX = timeX + OFFSET_R_SCORE_X;
			float scoreY = timeY + OFFSET_R_SCORE_Y;
			ShowScore(ScoreData.Source.Time, scoreX, scoreY);
		}

		private void ShowLevelComplete()
		{
			ExSingleton<SoundMan>.Instance.PlaySoundFX(SoundMan.SoundFX_Type.RESULT_SCREEN_COMPLETE);
			// On boss levels, chapters 0, 1 and 2 each unlock their own achievement, and chapter 2
			// also unlocks CLEAR. Otherwise only chapter 0, level 0 unlocks ARTIST, and the
			// level-complete banner is shown.
			if (ExSingleton<LevelMan>.Instance.IsBossLevel)
			{
				m_BossDefeated.Hide = false;
				if (ExSingleton<LevelMan>.Instance.CurrentChapter == 0)
				{
					TrinoSteamWrapper.UnlockAchievements("BOSS_1");
				}
				else if (ExSingleton<LevelMan>.Instance.CurrentChapter == 1)
				{
					TrinoSteamWrapper.UnlockAchievements("BOSS_2");
				}
				else if (ExSingleton<LevelMan>.Instance.CurrentChapter == 2)
				{
					TrinoSteamWrapper.UnlockAchievements("BOSS_3");
					TrinoSteamWrapper.UnlockAchievements("CLEAR");
				}
			}
			else
			{
				if (ExSingleton<LevelMan>.Instance.CurrentChapter == 0 && ExSingleton<LevelMan>.Instance.CurrentLevel == 0)
				{
					TrinoSteamWrapper.UnlockAchievements("ARTIST");
				}
				m_LevelComplet.Hide = false;
			}
		}

		private void ShowPressA()
		{
			m_AContinue.Hide = false;
		}

		private void Hide()
		{
			// Covers every node, including map entries that never get shown, so no state leaks
			// into the next results screen.
			m_BG.Hide = true;
			foreach (KeyValuePair<ScoreData.Source, ExAtlasCardNode> iter in m_SymbolMap)
			{
				iter.Value.Hide = true;
			}

			foreach (KeyValuePair<ScoreData.Source, ExAtlasCardNode> iter in m_MulMap)
			{
				iter.Value.Hide = true;
			}

			foreach (KeyValuePair<ScoreData.Source, ExTextNode> iter in m_ScoreMap)
			{
				iter.Value.Hide = true;
			}

			foreach (KeyValuePair<ScoreData.Source, ExTextNode> iter in m_CountMap)
			{
				iter.Value.Hide = true;
			}

			m_ComboSymbol.Hide = true;
			m_BonusText.Hide = true;
			m_TimeLeft.Hide = true;

			m_BossDefeated.Hide = true;
			m_LevelComplet.Hide = true;
			m_AContinue.Hide = true;
		}

		#endregion

		#region Button Handlers

		private void OnPressA()
		{
			// Reached both from the registered A handler and from a mouse click inside the
			// configured rectangle.
			m_Game.GoNextLevel();
			ExSingleton<SoundMan>.Instance.PlaySoundFX(SoundMan.SoundFX_Type.MENU_PRESS);
		}

		#endregion

		#region BGM

		private void FadeOutBGM()
		{
			// Fades the BOSS_KILLED_BGM track over BGM_FADE_TIME; StopBGM then stops it after the
			// wait in m_MusicFadeOutInv.
			ExSingleton<SoundMan>.Instance.FadeOtherBGM(SoundMan.Other_BGM_Type.BOSS_KILLED_BGM, BGM_FADE_TIME, false);
		}

		private void StopBGM()
		{
			ExSingleton<SoundMan>.Instance.StopOtherBGM(SoundMan.Other_BGM_Type.BOSS_KILLED_BGM);
		}

		#endregion
	}
}
