/*
 * Shows a combo counter image in the 2D scene. Ten additive-blended cards are built once, and Play
 * picks the card for the combo count and attaches it. One shared scale sequence then pops the card
 * in, holds it and shrinks it away, and Stop detaches it. IsWaiting reports the sequence as
 * stopped, so the effect can be reused.
 */
using ExEngine;
using ExEngine.Graphics;
using ExEngine.Helper;
using ExEngine.SceneGraph;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using SteamWrapper;
using System;
using System.Collections.Generic;
namespace GarteRio
{
    class ComboEffect : GameEffect
    {
        private const int MAX_COMBO = 10;
        private const float WAIT_TIME = 1f;
        private ExAtlasCardNode m_Card;
        private List<ExAtlasCardNode> m_CardList;
        private ExSequence m_PlayInv;
        public override bool IsWaiting()
        {
            // True once the sequence has stopped, either at its end or through Stop.
            return m_PlayInv.GetStatus() == ExInterval.Status.Stop;
        }

        public ComboEffect()
        {
            LoadImage();
            LoadInterval();
        }
      
        private void LoadImage()
        {
            ExTextureAtlas atlas = ExSingleton<ExContent>.Instance.Load<ExTextureAtlas>("Images\\Evolution\\evolutionAtlas");
            m_CardList = new List<ExAtlasCardNode>(MAX_COMBO);
            for (int i = 0; i != MAX_COMBO; ++i)
            {
                // Card i uses frame combo_{i+2}, so the list covers combos 2 to 11.
                ExAtlasCardNode card = new ExAtlasCardNode(atlas, string.Format("combo_{0}", i + 2), ExTextureCardHint.KeepSizeRender2d, ExPivotHint.Center);
                card.SetAlphaBlending(ExAlphaBlendingMode.AdditiveBlending, true);
                card.SetRenderState(ExRenderState.DepthBufferWriteEnable, false);
                card.SetLocalTranslate(new Vector3(0, -0.7f, 0));
                m_CardList.Add(card);
            }
        }

        private void LoadInterval()
        {
            ExSequence scaleUpInv = new ExSequence(new ExInterval[] {
                new ExGenInterval<Vector3>(SetScale, 0.1f, new Vector3(0.001f, 0.001f, 1), new Vector3(1.1f, 1.1f, 1)),
                new ExGenInterval<Vector3>(SetScale, 0.025f, new Vector3(1.1f, 1.1f, 1), new Vector3(0.9f, 0.9f, 1)),
                new ExGenInterval<Vector3>(SetScale, 0.025f, new Vector3(0.9f,0.9f,1), new Vector3(1, 1, 1))
            });

            ExSequence scaleDownInv = new ExSequence(new ExInterval[] {
                new ExGenInterval<Vector3>(SetScale, 0.05f, new Vector3(1, 1,1), new Vector3(1.1f, 1.1f, 1)),
                new ExGenInterval<Vector3>(SetScale, 0.2f, new Vector3(1.1f, 1.1f,1), new Vector3(0, 0, 0))
            });
            // Scale-up takes 0.15, the hold 1 and scale-down 0.25, so the card is detached about
            // 1.4 after Play.
            m_PlayInv = new ExSequence(new ExInterval[] {
                scaleUpInv,
                new ExWaitInterval(WAIT_TIME),
                scaleDownInv,
                new ExFuncInterval(()=>{Stop();})
            });
        }

        private void SetScale(Vector3 start, Vector3 end, float t)
        {
            m_Card.SetLocalScale(Vector3.SmoothStep(start, end, t));
        }
        
        public void Play(int combo)
        {
            // Detaches any card still shown from an earlier combo before switching to a new one.
            Stop();

            // Only combos 2 to 7 unlock an achievement, named COMBO_ plus the count.
            if (1 < combo && combo < 8)
                TrinoSteamWrapper.UnlockAchievements("COMBO_" + combo);

            // Combo 2 maps to index 0. Combo 15 gives 13 and is clamped to 9, the combo_11 card.
            int index = combo - 2;
            if (index >= m_CardList.Count)
            {
                index = m_CardList.Count - 1;
            }
            m_Card = m_CardList[index];
            // Starts at zero size to match the start of the scale-up.
            m_Card.SetLocalScale(0);
            ExScene.Render2d.AttachChild(m_Card);
            m_PlayInv.Play();
        }

        public override void Stop()
        {
            m_PlayInv.Stop();
            // m_Card is null until the first Play, and it is not cleared here.
            if (m_Card != null)
            {
                ExScene.Render2d.DetachChild(m_Card);
            }
        }
    }
}
