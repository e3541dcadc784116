/*
 * Shows an intro card for each chapter as a finite-state-machine state. Entering loads the card
 * for LevelMan's next chapter the first time it is needed, then either plays the fade-in interval
 * when the next level is 0 or sends the intro start and end messages back to back. Each chapter's
 * texture is loaded once, because cards are cached in a list with one slot per chapter. Pressing A
 * plays a menu sound, stops the fade-in and plays the fade-out. Leaving stops both fades,
 * unregisters the A handler and detaches the current card from the 2D scene.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using ExEngine;
using ExEngine.Graphics;
using ExEngine.SceneGraph;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace GarteRio
{
    partial class ChapterIntro : ExFSM.IState
    {
        private const float WAIT_TIME = 1f;
        private const float SHOW_TIME = 4f;

        private List<ExTextureCardNode> m_ListCard;
        private ExInterval m_FadeInInv;
        private ExInterval m_FadeOutInv;

        private Action m_OnAButtonDown;

        /// <summary>
        /// Initializes a new instance of the ChapterIntro class.
        /// </summary>
        public ChapterIntro()
        {
            LoadCards();
            LoadIntervals();
            LoadActions();            
        }

        private void LoadCards()
        {
            // Every slot starts as null and is filled by CheckCards on first entry. NextChapter
            // must stay within 0 to MAX_CHAPTER - 1, or the list indexers in Show and CheckCards
            // throw.
            m_ListCard = new List<ExTextureCardNode>(Game.MAX_CHAPTER);
            //add item
            for (int i = 0; i != Game.MAX_CHAPTER; ++i)
            {
                m_ListCard.Add(null);
            }
        }

        private void LoadActions()
        {
            // The same cached delegate is passed to both Register and UnRegister, so DisableKeys
            // names exactly the handler that EnableKeys added.
            m_OnAButtonDown = OnAButtonDown;
        }

        private void EnableKeys()
        {
            ExInput.Instance.Register(User.Index, Buttons.A, ExInput.HandlerType.Down, m_OnAButtonDown);
        }

        private void DisableKeys()
        {
            ExInput.Instance.UnRegister(User.Index, Buttons.A, ExInput.HandlerType.Down, m_OnAButtonDown);
        }  

        public void OnAButtonDown()
        {
            SoundMan.Instance.PlaySoundFX(SoundMan.SoundFX_Type.MENU_PRESS);

			//Press A to skip the intro
            m_FadeInInv.Stop();
            // The fade-in is stopped before the fade-out plays, so a press during the fade-in cuts
            // straight to the fade-out.
            m_FadeOutInv.Play();
        }

        private void Show(bool attach)
        {
            if (attach)
            {
                ExScene.Render2d.AttachChild(m_ListCard[LevelMan.Instance.NextChapter]);
            }
            else
            {
                ExScene.Render2d.DetachChild(m_ListCard[LevelMan.Instance.NextChapter]);
            }
        }     

        private void SendIntroStart()
        {
            ExMessenger.Instance.Send("MSG_CHAPTER_INTRO_START", LevelMan.Instance.NextChapter);
        }

        private void SendIntroEnd()
        {
            ExMessenger.Instance.Send("MSG_CHAPTER_INTRO_END", LevelMan.Instance.NextChapter);
        }

        private void CheckCards()
        {
				// A card is built only once per chapter, and later entries reuse it. For example,
				// NextChapter 2 loads Images\UI\chapter_intro_2 and scales it with
				// StateUtil.CalculateScale.
				if (m_ListCard[LevelMan.Instance.NextChapter] == null)
				{
					Texture2D texture = ExContent.Instance.Load<Texture2D>(string.Format("Images\\UI\\chapter_intro_{0}", LevelMan.Instance.NextChapter));
					ExTextureCardNode dollarSign = new ExTextureCardNode(texture);
					dollarSign.SetAlphaBlending(ExAlphaBlendingMode.Multiply);
					dollarSign.SetRenderState(ExRenderState.DepthBufferEnable, false);


					Vector2 newScale = StateUtil.CalculateScale(texture);
					dollarSign.SetLocalScaleX(newScale.X);
					dollarSign.SetLocalScaleY(newScale.Y);

					m_ListCard[LevelMan.Instance.NextChapter] = dollarSign;
				}
        }

        public void Enter()
        {
			CheckCards();

            // The animated intro plays only when the next level is 0. Otherwise the start and end
            // messages go out together, so listeners see a complete intro with nothing shown.
            if (LevelMan.Instance.NextLevel == 0)
            {
                m_FadeInInv.Play();
            }
            else
            {
                SendIntroStart();
                SendIntroEnd();
            }
        }

        public void Leave()
        {
            // Leave undoes everything the state may have set up: both fades halt, the A handler is
            // dropped and the current chapter's card is removed from Render2d.
            m_FadeInInv.Stop();
            m_FadeOutInv.Stop();

            DisableKeys();
            Show(false);
        }

        public void Update(GameTime time)
        {
        }

    }
}
