/*
 * Shows a full-screen image at the end of each chapter, as one state of a finite-state machine.
 * The image is a texture card, loaded the first time its chapter is shown and kept in a
 * per-chapter list that is indexed by LevelMan.Instance.CurrentChapter. Enter makes sure the
 * current chapter's card exists, then plays the final fade-in on the last chapter and the regular
 * fade-in on any other. The A button (once EnableKeys registers it) or a left mouse click plays a
 * menu sound and switches from fade-in to fade-out. Leave stops all three fades, unregisters the
 * button and detaches the current card.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using ExEngine;
using ExEngine.Graphics;
using ExEngine.SceneGraph;

namespace GarteRio
{
    partial class ChapterOutro : ExFSM.IState
    {
        private const float WAIT_TIME = 1.0f;
        private const float SHOW_TIME = 5.0f;

        /// <summary>
        /// Holds one slot per chapter, each null until CheckCards loads that chapter's image.
        /// </summary>
        private List<ExTextureCardNode> m_ListCard;
        private ExInterval m_FadeInInv;
        private ExInterval m_FadeInFinalInv;
        private ExInterval m_FadeOutInv;
        private Action m_OnAButtonDown;
        /// <summary>
        /// While true, Update only clears this flag and returns, so the first Update after
        /// construction never polls the mouse.
        /// </summary>
        private bool isFirst = true;

        public ChapterOutro()
        {
            LoadCards();
            LoadIntervals();
            LoadActions();
        }
        private void LoadCards()
        {
            m_ListCard = new List<ExTextureCardNode>(Game.MAX_CHAPTER);
            // Capacity alone creates no elements, so these null entries are what make
            // m_ListCard[chapter] valid; without them the indexing in CheckCards and Show would
            // throw.
            for (int i = 0; i != Game.MAX_CHAPTER; ++i)
            {
                m_ListCard.Add(null);
            }
        }

        private void LoadActions()
        {
            // Caches the delegate so that EnableKeys and DisableKeys pass the same instance to
            // Register and UnRegister.
            m_OnAButtonDown = OnAButtonDown;
        }
        private void EnableKeys()
        {
            ExInput.Instance.Register(User.Index, Microsoft.Xna.Framework.Input.Buttons.A, ExInput.HandlerType.Down, m_OnAButtonDown);
        }


        
        private void DisableKeys()
        {
            ExInput.Instance.UnRegister(User.Index, Microsoft.Xna.Framework.Input.Buttons.A, ExInput.HandlerType.Down, m_OnAButtonDown);
        }

        public void OnAButtonDown()
        {
            SoundMan.Instance.PlaySoundFX(SoundMan.SoundFX_Type.MENU_PRESS);
            m_FadeInInv.Stop();
            m_FadeOutInv.Play();
        }
        /// <summary>
        /// Works only on the card of the current chapter, so detaching in Leave reaches the
        /// attached card only if CurrentChapter has not changed since it was attached.
        /// </summary>
        private void Show(bool attach)
        {
            if (attach)
            {
                ExScene.Render2d.AttachChild(m_ListCard[LevelMan.Instance.CurrentChapter]);
            }
            else
            {
                ExScene.Render2d.DetachChild(m_ListCard[LevelMan.Instance.CurrentChapter]);
            }
        }
        private void SendOutroStart()
        {
            ExMessenger.Instance.Send("MSG_CHAPTER_OUTRO_START", LevelMan.Instance.CurrentChapter);
        }
        private void SendOutroEnd()
        {
            ExMessenger.Instance.Send("MSG_CHAPTER_OUTRO_END", LevelMan.Instance.CurrentChapter);
        }
        private void CheckCards()
        {

            // Loads each chapter's card once; the path is built from the chapter number, so
            // chapter 2 loads "Images\\UI\\chapter_outro_2".
            if (m_ListCard[LevelMan.Instance.CurrentChapter] == null)
            {
                Texture2D texture = ExContent.Instance.Load<Texture2D>(string.Format("Images\\UI\\chapter_outro_{0}", LevelMan.Instance.CurrentChapter));
                m_ListCard[LevelMan.Instance.CurrentChapter] = new ExTextureCardNode(texture);
                m_ListCard[LevelMan.Instance.CurrentChapter].SetAlphaBlending(ExAlphaBlendingMode.Translucent, true);
                m_ListCard[LevelMan.Instance.CurrentChapter].SetRenderState(ExRenderState.None, false);

                // The scale from StateUtil.CalculateScale is applied to X and Y separately, so
                // width and height can be scaled by different factors.
                Vector2 scale = StateUtil.CalculateScale(texture);
                m_ListCard[LevelMan.Instance.CurrentChapter].SetLocalScaleX(scale.X);
                m_ListCard[LevelMan.Instance.CurrentChapter].SetLocalScaleY(scale.Y);
            }
        }
        private void FadeInFinalBGM()
        {
            // The track is muted as it starts and then handed to FadeOtherBGM, so it is not heard
            // at full volume at once.
            SoundMan.Instance.PlayOtherBGM(SoundMan.Other_BGM_Type.GAME_OVER_BGM);
            SoundMan.Instance.MuteOtherBGM(SoundMan.Other_BGM_Type.GAME_OVER_BGM, true);
            SoundMan.Instance.FadeOtherBGM(SoundMan.Other_BGM_Type.GAME_OVER_BGM, 1.0f, true);
        }

        public void Enter()
        {
            CheckCards();

            // The last valid chapter index is MAX_CHAPTER - 1; with MAX_CHAPTER 5, only chapter 4
            // takes the final fade-in.
            if (LevelMan.Instance.CurrentChapter == Game.MAX_CHAPTER - 1) // game complete
            {
                m_FadeInFinalInv.Play();
            }
            else // intermission screen
            {
                m_FadeInInv.Play();
            }
        }
        public void Leave()
        {
            // All three fades are stopped whichever one Enter started, so none keeps running after
            // the state is left.
            m_FadeInInv.Stop();
            m_FadeOutInv.Stop();
            m_FadeInFinalInv.Stop();
            DisableKeys();
            Show(false);
        }
        public void Update(GameTime time)
        {
            if (isFirst)
            {
                isFirst = !isFirst;
                return;
            }

            // button down check
            if (Main.IsMouseLeftClicked())
            {
                OnAButtonDown();
            }
        }
    }
}
