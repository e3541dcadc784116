/*
 * A loading-screen state for the game's state machine. LoadContent builds a 2D root under
 * ExScene.Render2d holding a screen-scaled loading card and a tips card. Enter plays the fade-in
 * sequence, and Leave stops both fades and detaches the cards. StartLoadLevel hands the start
 * level key, and any test level, to LevelMan, and GoToGame asks for STATE_GAME through
 * ExMessenger.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using ExEngine;
using ExEngine.Graphics;
using ExEngine.SceneGraph;
using Microsoft.Xna.Framework.Input;

namespace GarteRio
{
    partial class GameLoading : ExFSM.IState
    {
        private const float FADE_TIME = 0.5f;

        Game m_Game;

        /// <summary>
        /// Set by SetStartLevelKey and passed to LevelMan in StartLoadLevel.
        /// </summary>
        int m_StartLevelKey;

        ExNode loadingRootNode;
        ExTextureCardNode m_Card;
        ExTextureCardNode m_Tips;

        ExSequence m_FadeInInv;
        ExSequence m_FadeOutInv;

        public void LoadContent(Game game)
        {
            this.m_Game = game;
            loadingRootNode = new ExNode("loadingRootNode");
            ExScene.Render2d.AttachChild(loadingRootNode);
            

            Texture2D cardTex = ExSingleton<ExContent>.Instance.Load<Texture2D>("Images\\UI\\loadingHD");
            m_Card = new ExTextureCardNode(cardTex);
            ExTextureCardNode card = m_Card;
            card.SetAlphaBlending(ExAlphaBlendingMode.Translucent, true);
            card.SetRenderState(ExRenderState.CullCounterClockwiseFace, false);

            Texture2D tipTex = ExSingleton<ExContent>.Instance.Load<Texture2D>("Images\\UI\\loadingTips");
            m_Tips = new ExTextureCardNode(tipTex, ExTextureCardHint.None, ExPivotHint.TopLeft); 
            ExTextureCardNode tips = m_Tips;
            tips.SetAlphaBlending(ExAlphaBlendingMode.Translucent, true);
            tips.SetRenderState(ExRenderState.CullCounterClockwiseFace, false);


            // Only the card is scaled to the screen; the tips card keeps its texture size and has
            // a top-left pivot.
            Vector2 ratio = StateUtil.CalculateScale(cardTex);
            m_Card.SetLocalScaleX(ratio.X);
            m_Card.SetLocalScaleY(ratio.Y);

            LoadIntervals();
        }

        public void UnloadContent()
        {
        }

        public void SetStartLevelKey(int nStartLevelKey)
        {
            this.m_StartLevelKey = nStartLevelKey;
        }

        public void Enter()
        {
            m_FadeInInv.Play();
        }
        
        public void Leave()
        {
            // Both sequences are stopped so neither keeps running after the state is left, and
            // then both cards are detached.
            m_FadeInInv.Stop();
            m_FadeOutInv.Stop();
            AttachCard(false);
        }

        public void Update(GameTime time)
        {
        }

        private void AttachCard(bool attach)
        {
            if (attach)
            {
                loadingRootNode.AttachChild(m_Card);
                // Tips are shown only when the gamepad for User.Index is not connected; detaching
                // removes both cards either way.
                if (!GamePad.GetState(User.Index).IsConnected)
                {
                    loadingRootNode.AttachChild(m_Tips);
                }
            }
            else
            {
                loadingRootNode.DetachChild(m_Tips);
                loadingRootNode.DetachChild(m_Card);
            }
        }

        private void StartLoadLevel()
        {
            // A level given with -level_test takes its chapter and level's place in the pool.
            if (Config.TEST_LEVEL_FILE != "")
            {
                ExSingleton<LevelMan>.Instance.LoadTestLevel(Config.TEST_LEVEL_FILE, Config.TEST_CHAPTER, Config.TEST_LEVEL);
            }
            // The test level is loaded first, so the start key is set on the pool as that load
            // changed it.
            ExSingleton<LevelMan>.Instance.SetStartLevelKey(m_StartLevelKey);
        }

        private void GoToGame()
        {
            ExSingleton<ExMessenger>.Instance.Send<string>("MSG_SET_STATE", "STATE_GAME");
        }

    }
}
