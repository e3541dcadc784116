/*
 * Builds and updates the in-game heads-up display: chapter and level, score, high score, time,
 * life, bomb, shadow, EP bar and triangle images. Layout, scales and image names come from the
 * static UIContent that LoadConfig loads, so LoadConfig must run before the constructor or
 * GetEPBarPos. The constructor creates every node hidden under the 2D render root. Show toggles
 * the whole display, while each Set method rewrites a text or picks which image of a group is
 * visible. A single StringBuilder is reused to format every number.
 */
using System;
using System.Text;
using System.Collections.Generic;

using Microsoft.Xna.Framework;

using ExEngine;
using ExEngine.SceneGraph;
using ExEngine.Graphics;


namespace GarteRio
{
    public class GameUI
    {
        //--------------------
        // Data.
        
        private static UIContent m_Content;
        
        /// <summary>
        /// Must be loaded first in the constructor, because LoadTexture builds every card from it.
        /// </summary>
        private ExTextureAtlas m_TextureAtlas;
        
        // Chapter - Level
        private ExAtlasCardNode m_ChLevelImg;
        private ExTextNode m_ChpaterTxt;
        private ExTextNode m_LevelTxt;

        // Score
        private ExAtlasCardNode m_ScoreImg;
        private ExTextNode m_ScoreTxt;
        
        // High Score
        private ExAtlasCardNode m_HiScoreImg;
        private ExTextNode m_HiScoreTxt;

        // Time
        private ExAtlasCardNode m_TimeImg;
        private ExTextNode m_TimeTxt;

        // Life
        private List<ExAtlasCardNode> m_listTrino;
        private ExAtlasCardNode m_MulImg;
        private ExTextNode m_LifeTxt;

        // Bomb
        private List<ExAtlasCardNode> m_listBomb;

        // Shadow
        private List<ExAtlasCardNode> m_listShadow;
        
        // EP
        private ExAtlasCardNode m_epBG;
        /// <summary>
        /// Parent of the bar and glow images. Its X scale, from 0 to 1, is the displayed EP fill.
        /// </summary>
        private ExNode m_epBar;
        private ExAtlasCardNode m_epBarGlowImg;       
        private ExAtlasCardNode m_epBarImg;

        // Triangle
        private List<List<ExAtlasCardNode>> m_listTriangleList;

        // EP Interval.
        private ExSequence m_epScaleInv;
        /// <summary>
        /// Waits the same fly time as m_epScaleInv, then shows the glow image for EP_BAR_TIME
        /// before restoring the plain bar.
        /// </summary>
        private ExSequence m_epBlinkInv;

        // String buidler
        private StringBuilder m_StringBuidler;

        // Load.
        public static void LoadConfig()
        {
            // The content is static and shared by all instances, and every layout lookup in this
            // class reads it.
            m_Content = ExContent.Instance.Load<UIContent>(@"Config\UI");
        }
        
        // Convert pixel position to numeric device coordinate.
        private static Vector3 ConvertPos(Vector2 posInPixel)
        {
            // Pixel positions are on a 1280x720 screen centred at (640, 360), with Y flipped. For
            // example, (0, 0) maps to (-1, 1), (640, 360) to (0, 0), and (1280, 720) to (1, -1).
            return new Vector3((posInPixel.X - 640.0f) / 640.0f, (360.0f - posInPixel.Y) / 360.0f, 0);
        }

        // In-game player info data.
        public static Vector3 GetEPBarPos()
        {
            // Offsets the EP background position by 24 pixels on each axis before conversion. For
            // example, a background at (100, 50) gives pixel (124, 74), which maps to about
            // (-0.81, 0.79).
            Vector2 originPos = m_Content.EP_BG_POS;

            originPos.X += 24;
            originPos.Y += 24;

            return ConvertPos(originPos);
        }
        
        public GameUI()
        {
            // LoadTextureAtlas must come before the other loaders, since they all create atlas
            // cards.
            LoadTextureAtlas();
            LoadChapterLevel();
            LoadScore();
            LoadHighScore();
            LoadTime();
            LoadLife();
            LoadBomb();
            LoadShadow();
            LoadEP();
            LoadTriangle();
            LoadString();
        }
        
        private void LoadTextureAtlas()
        {
            m_TextureAtlas = ExContent.Instance.Load<ExTextureAtlas>(@"Images\UI\inGame\inGameAtlas");
        }
        
        private void LoadChapterLevel()
        {
            m_ChLevelImg = LoadTexture(m_Content.CHAPTER_LEVEL_IMG, ConvertPos(m_Content.CHAPTER_LEVEL_POS), true);
            m_ChpaterTxt = LoadTextNode(string.Empty, true, m_Content.CHAPTER_TXT_SCALE, ConvertPos(m_Content.CHAPTER_TXT_POS));
            m_LevelTxt = LoadTextNode(string.Empty, true, m_Content.LEVEL_TXT_SCALE, ConvertPos(m_Content.LEVEL_TXT_POS));
        }

        private void LoadScore()
        {
            m_ScoreImg = LoadTexture(m_Content.SCORE_IMG, ConvertPos(m_Content.SCORE_IMG_POS), true);
            m_ScoreTxt = LoadTextNode(string.Empty, true, m_Content.SCORE_TXT_SCALE, ConvertPos(m_Content.SCORE_TXT_POS));
        }
        
        private void LoadHighScore()
        {
            m_HiScoreImg = LoadTexture(m_Content.HISCORE_IMG, ConvertPos(m_Content.HISCORE_IMG_POS), true);
            m_HiScoreTxt = LoadTextNode(string.Empty, true, m_Content.HISCORE_TXT_SCALE, ConvertPos(m_Content.HISCORE_TXT_POS));
        }

        private void LoadTime()
        {
            m_TimeImg = LoadTexture(m_Content.TIME_IMG, ConvertPos(m_Content.TIME_IMG_POS), true);
            m_TimeTxt = LoadTextNode(string.Empty, true, m_Content.TIME_TXT_SCALE, ConvertPos(m_Content.TIME_TXT_POS));
        }

        private void LoadLife()
        {
            // One life image per chapter, all at the same position. The image name is LIFE_IMG
            // formatted with the chapter index, and SetTrino leaves only the current chapter's
            // image unhidden.
            m_listTrino = new List<ExAtlasCardNode>(Game.MAX_CHAPTER);
            
            // Trino.
            for (int i = 0; i != Game.MAX_CHAPTER; ++i)
            {
                m_listTrino.Add(LoadTexture(string.Format(m_Content.LIFE_IMG, i), ConvertPos(m_Content.LIFE_IMG_POS), true));
            }
            
            // x.
            m_MulImg = LoadTexture(m_Content.LIFE_X_IMG, ConvertPos(m_Content.LIFE_X_IMG_POS), true);

            // Num.
            m_LifeTxt = LoadTextNode(string.Empty, true, m_Content.LIFE_TXT_SCALE, ConvertPos(m_Content.LIFE_TXT_POS));
        }

        private void LoadEP()
        {
            // BG.
            m_epBG = LoadTexture(m_Content.EP_BG_IMG, ConvertPos(m_Content.EP_BG_POS), true);
            
            // Bar.
            m_epBar = new ExNode("EPBar");
            m_epBar.SetLocalTranslate(ConvertPos(m_Content.EP_BAR_POS));
            // A zero X scale makes the bar start empty until SetEP animates it.
            m_epBar.SetLocalScaleX(0.0f);
            
            ExScene.Render2d.AttachChild(m_epBar);

            // These cards are not attached to Render2d. As children of m_epBar at its origin, they
            // follow its translation and scale.
            m_epBarImg = LoadTexture(m_Content.EP_BAR_IMG, Vector3.Zero, false);
            m_epBarGlowImg = LoadTexture(m_Content.EP_BAR_GLOW_IMG, Vector3.Zero, false);
            
            m_epBar.AttachChild(m_epBarImg);
            m_epBar.AttachChild(m_epBarGlowImg);
            
            // The two Vector3.Zero values are placeholders: SetEP overwrites Start and End on this
            // interval before each Play. The interval's position as the second child is what SetEP
            // relies on.
            m_epScaleInv = new ExSequence(new ExWaitInterval(EvolutionItem.UI_FLY_TIME), 
                                          new ExScaInterval(m_epBar, m_Content.EP_BAR_TIME, Vector3.Zero, Vector3.Zero));
            m_epBlinkInv = new ExSequence(new ExWaitInterval(EvolutionItem.UI_FLY_TIME), 
                                          new ExFuncInterval(SetEPBarBlinkTexture), 
                                          new ExWaitInterval(m_Content.EP_BAR_TIME), 
                                          new ExFuncInterval(SetOriginalEPBarTexture));
        }
        
        private void LoadTriangle()
        {
            // For level i (1 to MAX_LEVEL) the list holds i + 1 images, j = 0..i, stored at index
            // i - 1. Level 3, for example, gets images 0 to 3.
            m_listTriangleList = new List<List<ExAtlasCardNode>>(User.MAX_LEVEL);

            for (int i = 1; i <= User.MAX_LEVEL; ++i)
            {
                List<ExAtlasCardNode> list = new List<ExAtlasCardNode>();
                
                for (int j = 0; j <= i; ++j)
                {
                    ExAtlasCardNode node = LoadTexture(string.Format(m_Content.TRIANGLE_IMG, i, j), ConvertPos(m_Content.TRIANGLE_POS), true);
                    list.Add(node);
                }

                m_listTriangleList.Add(list);
            }
        }

        private void LoadBomb()
        {
            // Holds 2 * MAX_BOMB images indexed from 0, and SetBomb shows exactly one of them.
            m_listBomb = new List<ExAtlasCardNode>(User.MAX_BOMB * 2);

            for (int i = 0; i < (User.MAX_BOMB * 2); ++i)
            {
                m_listBomb.Add(LoadTexture(string.Format(m_Content.BOMB_IMG, i), ConvertPos(m_Content.BOMB_IMG_POS), true));
            }
        }

        private void LoadShadow()
        {
            m_listShadow = new List<ExAtlasCardNode>(User.MAX_SHADOW + 1);

            // Holds MAX_SHADOW + 1 images, one for each count from 0 to MAX_SHADOW inclusive.
            for (int i = 0; i <= User.MAX_SHADOW; ++i)
            {
                m_listShadow.Add(LoadTexture(string.Format(m_Content.SHADOW_IMG, i), ConvertPos(m_Content.SHADOW_IMG_POS), true));
            }
        }

        private void LoadString()
        {
            // Every Set method clears and refills this single builder before handing it to a text
            // node.
            m_StringBuidler = new StringBuilder(32);
        }

        private void SetEPBarBlinkTexture()
        {
            m_epBarImg.Hide = true;
            m_epBarGlowImg.Hide = false;
        }

        private void SetOriginalEPBarTexture()
        {
            m_epBarImg.Hide = false;
            m_epBarGlowImg.Hide = true;
        }
      
        /// <summary>
        /// Creates a top-left pivoted text node in the misoBold font, attaches it to Render2d and
        /// hides it until Show.
        /// </summary>
        private ExTextNode LoadTextNode(string text, bool mayChange, float scale, Vector3 pos)
        {
            ExTextNode textNode = new ExTextNode("GameUITextNode", 
                                                 ExContent.Instance.Load<ExSpriteFont>(@"Fonts\misoBold"), 
                                                 text, 
                                                 mayChange,
                                                 ExTextHint.Text3D,
                                                 ExPivotHint.TopLeft);
            
            textNode.SetLocalScale(scale);
            textNode.SetLocalTranslate(pos);

            ExScene.Render2d.AttachChild(textNode);

            textNode.Hide = true;
            
            return textNode;
        }
       
        /// <summary>
        /// Creates a translucent, top-left pivoted atlas card, hidden at first. It is attached to
        /// Render2d only when requested, so callers can parent it elsewhere.
        /// </summary>
        private ExAtlasCardNode LoadTexture(string name, Vector3 pos, bool attachToRender2d)
        {
            ExAtlasCardNode node = new ExAtlasCardNode(m_TextureAtlas,
                                                       name, 
                                                       ExTextureCardHint.KeepSizeRender2d,
                                                       ExPivotHint.TopLeft);

            node.SetAlphaBlending(ExAlphaBlendingMode.Translucent, true);
            node.SetRenderState(ExRenderState.None, false);
            
            node.SetLocalTranslate(pos);
            node.Hide = true;

            if (attachToRender2d == true)
            {
                ExScene.Render2d.AttachChild(node);
            }
            
            return node;
        }
        
        // Interface functions.       
        public void SetChapterLevel()
        {
            m_StringBuidler.Remove(0, m_StringBuidler.Length);
            // Chapter and level are zero-based and are shown plus one, so chapter 0 reads 1.
            StateUtil.AppendNum(m_StringBuidler, LevelMan.Instance.CurrentChapter + 1);
            m_ChpaterTxt.SetText(m_StringBuidler);

            m_StringBuidler.Remove(0, m_StringBuidler.Length);
            StateUtil.AppendNum(m_StringBuidler, LevelMan.Instance.CurrentLevel + 1);
            m_LevelTxt.SetText(m_StringBuidler);
        }
        
        public void SetTrino()
        {
            for (int i = 0; i != m_listTrino.Count; ++i)
            {
                // Exactly one life image stays visible: the one whose index equals the current
                // chapter.
                m_listTrino[i].Hide = (i == LevelMan.Instance.CurrentChapter) ? false : true;
            }
        }

        public void SetLife(int life)
        {
            m_StringBuidler.Remove(0, m_StringBuidler.Length);
            StateUtil.AppendNum(m_StringBuidler, life);
            m_LifeTxt.SetText(m_StringBuidler);
        }

        public void SetTriangle(int userLevel, int triangleCount)
        {
            foreach (List<ExAtlasCardNode> list in m_listTriangleList)
            {
                foreach (ExAtlasCardNode node in list)
                {
                    node.Hide = true;
                }
            }
             
            // The count is clamped to userLevel. userLevel must be 1..MAX_LEVEL and triangleCount
            // at least 0 for the indices below to exist.
            if (triangleCount > userLevel)
            {
                triangleCount = userLevel;
            }
           
            // For example, userLevel 3 uses list 2. A count of 1 shows image 2, a count of 3 shows
            // image 0, a count of 5 is clamped to 3 and also shows image 0, and a count of 0 shows
            // the last image, 3.
            m_listTriangleList[userLevel - 1][userLevel - triangleCount].Hide = false;
        }
        
        public void SetScore(int score)
        {
            m_StringBuidler.Remove(0, m_StringBuidler.Length);
            StateUtil.AppendNum(m_StringBuidler, score);
            m_ScoreTxt.SetText(m_StringBuidler);

            // High score.
            m_StringBuidler.Remove(0, m_StringBuidler.Length);
            StateUtil.AppendNum(m_StringBuidler, ScoreData.Instance.GetLocalHiScore(ScoreData.Type.GameTotal));
            m_HiScoreTxt.SetText(m_StringBuidler);
        }

        public void SetEP(float epCurrent, float epMax)
        {
            // An epMax of 0 counts as a full bar. Otherwise, epCurrent 30 with epMax 120 gives a
            // ratio of 0.25.
            float ratio = (float)((epMax == 0) ? 1.0f : (epCurrent / epMax));

            // Stopping both sequences lets a new update restart them cleanly, even when the
            // previous animation is still running.
            m_epScaleInv.Stop();
            m_epBlinkInv.Stop();

            ExScaInterval sca = m_epScaleInv.Children[1] as ExScaInterval;
                
            // Starting from the current scale makes the bar grow or shrink from where it is now,
            // not from empty.
            sca.Start = m_epBar.GetLocalScale();
            sca.End = new Vector3(ratio, 1.0f, 1.0f);
            m_epScaleInv.Play();
            
            // At a full ratio the glow image is shown at once and stays, because the blink
            // sequence that would restore the plain bar is not played.
            if (ratio == 1.0f)
            {
                SetEPBarBlinkTexture();
                return;
            }

            m_epBlinkInv.Play();
        }

        public void SetTimeLeft(float timeLeft)
        {            
            // For example, 125.5 gives minute 2, second 5 and hundredths 50, which displays as
            // "02: 05: 50".
            int minute = (int)timeLeft / 60;
            int second = (int)timeLeft % 60;
            int miliSecond = (int)((timeLeft - (int)timeLeft) * 100);
            
            m_StringBuidler.Remove(0, m_StringBuidler.Length);
            m_StringBuidler.Append(StateUtil.GetChar(minute / 10));
            m_StringBuidler.Append(StateUtil.GetChar(minute % 10));
            m_StringBuidler.Append(": ");
            m_StringBuidler.Append(StateUtil.GetChar(second / 10));
            m_StringBuidler.Append(StateUtil.GetChar(second % 10));            
            m_StringBuidler.Append(": ");
            m_StringBuidler.Append(StateUtil.GetChar(miliSecond / 10));
            m_StringBuidler.Append(StateUtil.GetChar(miliSecond % 10));
            m_TimeTxt.SetText(m_StringBuidler);
        }

        public void SetBomb(int bomb)
        {
            // Values above the last image are clamped to it. A negative count matches no index and
            // leaves every bomb image hidden.
            if (bomb >= m_listBomb.Count)
            {
                bomb = m_listBomb.Count - 1;
            }

            // Bomb images are updated only from the second chapter on, matching the gate in Show.
            if (LevelMan.Instance.CurrentChapter > 0)
            {
                for (int i = 0; i != m_listBomb.Count; ++i)
                {
                    m_listBomb[i].Hide = (i == bomb) ? false : true;
                }
            }
        }

        public void SetShadow(int shadow)
        {
            // Shadow images are updated only from the third chapter on. A value outside
            // 0..MAX_SHADOW matches no image and leaves them all hidden.
            if (LevelMan.Instance.CurrentChapter > 1)
            {
                for (int i = 0; i != m_listShadow.Count; ++i)
                {
                    m_listShadow[i].Hide = (i == shadow) ? false : true;
                }
            }
        }
        
        public void Show(bool show)
        {            
            m_ChLevelImg.Hide = !show;
            m_ChpaterTxt.Hide = !show;
            m_LevelTxt.Hide = !show;
            
            m_ScoreImg.Hide = !show;
            m_ScoreTxt.Hide = !show;

            m_HiScoreImg.Hide = !show;
            m_HiScoreTxt.Hide = !show;

            m_TimeImg.Hide = !show;
            m_TimeTxt.Hide = !show;

            for (int i = 0; i != m_listTrino.Count; ++i)
            {
                m_listTrino[i].Hide = !show;
            }
            m_MulImg.Hide = !show;
            m_LifeTxt.Hide = !show;

            // The chapter gates here match SetBomb and SetShadow, so bomb and shadow images stay
            // hidden in the chapters where those Set methods do nothing.
            if (LevelMan.Instance.CurrentChapter > 0)
            {
                for (int i = 0; i != m_listBomb.Count; ++i)
                {
                    m_listBomb[i].Hide = !show;
                }
            }

            if (LevelMan.Instance.CurrentChapter > 1)
            {
                for (int i = 0; i != m_listShadow.Count; ++i)
                {
                    m_listShadow[i].Hide = !show;
                }
            }

            m_epBG.Hide = !show;
            m_epBar.Hide = !show;

            // Every triangle image of every level is toggled. Calling SetTriangle afterwards
            // narrows the display to one image.
            foreach (List<ExAtlasCardNode> list in m_listTriangleList)
            {
                foreach (ExAtlasCardNode node in list)
                {
                    node.Hide = !show;
                }
            }
        }
    }
}
