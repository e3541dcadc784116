/*
 * Plays a level-up animation of atlas cards on the 2D render layer, one prebuilt sequence per
 * level step. LoadTexture creates the cards, LoadInterval turns each list into an ExSequence that
 * shows the cards one by one, and ShowCard and HideCard attach and detach them. Play picks a
 * sequence from a point count, and Stop and IsStop act on the most recently chosen one.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using ExEngine;
using ExEngine.SceneGraph;

namespace GarteRio
{
    class EvolutionEffect : GameEffect
    {
        static Vector3 CARD_POS = new Vector3(0, 0.3f, 0);

        const float INTERVAL_TIME = 0.3f;
        const float REMAIN_TIME = 0.7f;
        const float BLINK_TIME = 0.15f;

        /// <summary>
        /// Index of the sequence in use. It starts at 0, so the first Stop called from Play acts on
        /// list 0.
        /// </summary>
        int m_nIndex;

        List<List<ExAtlasCardNode>> m_listCards;
        List<ExSequence> m_listPlayInv;

        public override bool IsWaiting() 
        {
            return true;
        }

        public EvolutionEffect()
        {
            LoadTexture();
            LoadInterval();
        }
        void LoadTexture()
        {
            m_listCards = new List<List<ExAtlasCardNode>>();

            var texAtlas = ExSingleton<ExContent>.Instance.Load<ExTextureAtlas>(@"Images\Evolution\evolutionAtlas");
            // Builds User.MAX_LEVEL - 1 lists. List b holds b + 3 cards named evo_{b+2}_{i}, so
            // list 0 has 3 cards and list 2 has 5.
            for (int baseCount = 0; baseCount != User.MAX_LEVEL - 1; baseCount++)
            {
                var listCard = new List<ExAtlasCardNode>(baseCount + 3);
                for (int count = 0; count != baseCount + 3; count++)
                {
                    var card = new ExAtlasCardNode(texAtlas, string.Format("evo_{0}_{1}", baseCount + 2, count), ExTextureCardHint.KeepSizeRender2d, ExPivotHint.Center);
                    card.SetAlphaBlending(ExEngine.Graphics.ExAlphaBlendingMode.AdditiveBlending, true);
                    card.SetRenderState(ExEngine.Graphics.ExRenderState.DepthBufferWriteEnable, false);
                    card.SetLocalTranslate(CARD_POS);
                    listCard.Add(card);
                }

                m_listCards.Add(listCard);
            }
        }
        void LoadInterval()
        {
            m_listPlayInv = new List<ExSequence>(User.MAX_LEVEL - 1);

            for (int count = 0; count != User.MAX_LEVEL - 1; count++)
            {
                var listCards = new ExSequence();

                for (int cardIndex = 0; cardIndex != m_listCards[count].Count; cardIndex++)
                {
                    listCards.Add(new ExFuncInterval<int, int>(ShowCard, count, cardIndex));
                    // The gap shrinks with the level: 0.3 s for list 0 and 0.3 / sqrt(4) = 0.15 s
                    // for list 3.
                    listCards.Add(new ExWaitInterval(INTERVAL_TIME / Math.Sqrt(count + 1)));
                }
                // After the last card is held for REMAIN_TIME, it blinks: hide, show, hide, show,
                // with 0.15 s gaps. The last show is held for 0.45 s before the final hide.
                listCards.Add(new ExWaitInterval(REMAIN_TIME));
                listCards.Add(new ExFuncInterval<ExTextureCardNode>(HideCard, m_listCards[count][m_listCards[count].Count - 1]));

                listCards.Add(new ExWaitInterval(BLINK_TIME));
                listCards.Add(new ExFuncInterval<int, int>(ShowCard, count, m_listCards[count].Count - 1));
                listCards.Add(new ExWaitInterval(BLINK_TIME));

                listCards.Add(new ExFuncInterval<ExTextureCardNode>(HideCard, m_listCards[count][m_listCards[count].Count - 1]));
                listCards.Add(new ExWaitInterval(BLINK_TIME));

                listCards.Add(new ExFuncInterval<int, int>(ShowCard, count, m_listCards[count].Count - 1));
                listCards.Add(new ExWaitInterval(BLINK_TIME));

                listCards.Add(new ExFuncInterval<ExTextureCardNode>(HideCard, m_listCards[count][m_listCards[count].Count - 1]));
                listCards.Add(new ExWaitInterval(BLINK_TIME));

                listCards.Add(new ExFuncInterval<int, int>(ShowCard, count, m_listCards[count].Count - 1));
                listCards.Add(new ExWaitInterval(BLINK_TIME * 3));

                listCards.Add(new ExFuncInterval<ExTextureCardNode>(HideCard, m_listCards[count][m_listCards[count].Count - 1]));

                m_listPlayInv.Add(listCards);
            }
        }
        void ShowCard(int indexList, int indexCard)
        {
            ExScene.Render2d.AttachChild(m_listCards[indexList][indexCard]);

            // Hides the previous card, so during the run only the newest card stays attached.
            if (indexCard > 0)
                HideCard(m_listCards[indexList][indexCard - 1]);
        }
        void HideCard(ExTextureCardNode card)
        {
            ExScene.Render2d.DetachChild(card);
        }
        public void Play(int pointMax)
        {
            // Stop runs while m_nIndex still names the earlier sequence, so whatever played before
            // is halted and its cards are removed before the new one starts.
            Stop();

            ExSingleton<SoundMan>.Instance.PlaySoundFX(SoundMan.SoundFX_Type.PLAYER_EVOLUTION);

            // Maps the point count to a list: pointMax = Point.MAX + 1 gives index 0, the
            // three-card list. Smaller values give a negative index.
            m_nIndex = pointMax - Point.MAX - 1;
            m_listPlayInv[m_nIndex].Play();
        }
        public override void Stop()
        {
            m_listPlayInv[m_nIndex].Stop();

            // Detaches every card of the list, not just the visible one, since blinking can stop
            // at any step.
            foreach (var card in m_listCards[m_nIndex])
            {
                ExScene.Render2d.DetachChild(card);
            }
        }
        public bool IsStop()
        {
            return m_listPlayInv[m_nIndex].GetStatus() == ExInterval.Status.Stop;
        }
    }
}
