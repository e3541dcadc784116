/*
 * Runs a pooled bomb pickup through a timed life. Begin shows the model and the waiting effect,
 * enables collision and enters STATE_STAY, which plays m_WaitInv to fade the item out and then
 * kill it. A collision registered under ID 5 enters STATE_EATEN instead. That state cancels the
 * timer, announces the pickup with MSG_ITEM_EATEN and goes straight to STATE_DIE. Every instance
 * reads the static m_Content, so LoadConfig must run before Init, LoadModel or POOL_COUNT are
 * used.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using ExEngine;
using ExEngine.Helper;
using ExEngine.SceneGraph;

namespace GarteRio
{
    public class BombItem : Item
    {
        #region FSM相關
        //FSM狀態
        const string STATE_STAY = "STATE_STAY";
        const string STATE_EATEN = "STATE_EATEN";
        const string STATE_FADEOUT = "STATE_FADEOUT";
        #endregion

        #region 物件配置佔存
        /// <summary>
        /// Shared by all instances and null until LoadConfig runs.
        /// </summary>
        static BombItemContent m_Content;

        ExEngine.ExColNode m_ColNode = null;
        ExEngine.ExColCallBack m_EnergyShipCallback;
        ExEngine.ExSequence m_WaitInv;

        ParticleEffect m_Effect;
        PulsatingBubbles m_Model;

        public static void LoadConfig()
        {
            m_Content = ExSingleton<ExContent>.Instance.Load<BombItemContent>("Config\\BombItem");
        }
        public static int POOL_COUNT
        {
            get { return m_Content.POOL_COUNT; }
        }
        #endregion

        #region Init
        public override void Init()
        {
            base.Init();
            // LoadInterval binds m_FSM.SetState into the sequence, so m_FSM must already exist
            // here; that is why this call follows base.Init.
            LoadInterval();

            SetCollision();
        }
        protected override void LoadModel()
        {
            base.LoadModel();
            m_Model = new PulsatingBubbles(m_Root);
            m_Model.SetPosition(m_Content.TRANSLATION);
            m_Model.SetScale(m_Content.SCALE);
        }
        protected override void LoadFSM()
        {
            base.LoadFSM();

            m_FSM.AddState(STATE_STAY, EnterStay, UpdateStay, LeaveStay);
            m_FSM.AddState(STATE_EATEN, EnterEaten, UpdateEaten, LeaveEaten);
            m_FSM.AddState(STATE_FADEOUT, EnterFadeOut, UpdateFadeOut, LeaveFadeOut);
        }

        void SetCollision()
        {
            m_ColNode = new ExColNode("EnergyColNode");

            m_ColNode.SetColSolid(new ExColSphere("EnergyColSphere", m_Content.CENTER, m_Content.RADIUS));

            // The callback is only created here. EnableCollision(true) registers it, so a freshly
            // initialised item ignores collisions until Begin.
            m_EnergyShipCallback = new ExColCallBack(OnColShip);

            m_Root.AttachChild(m_ColNode);
        }

        void LoadInterval()
        {
            // Total life is LIFE_TIME. For example, LIFE_TIME 10 and FADEOUT_TIME 2 switch to
            // STATE_FADEOUT at 8 s and to STATE_DIE at 10 s, so the fade fills exactly the final
            // wait.
            m_WaitInv = new ExSequence(
                new ExWaitInterval(m_Content.LIFE_TIME - m_Content.FADEOUT_TIME),
                new ExFuncInterval<string>(m_FSM.SetState, STATE_FADEOUT),
                new ExWaitInterval(m_Content.FADEOUT_TIME),
                new ExFuncInterval<string>(m_FSM.SetState, STATE_DIE)
                );
        }
        #endregion

        #region Item的狀態
        public override void Begin(Vector3 pos)
        {
            base.Begin(pos);

            // Clears the collider's stored previous position, because a pooled item may be
            // starting far from where it last was.
            m_ColNode.ColSolid.InvalidatePreviousPosition();

            m_Model.Start(m_Content.TEXTURE);

            EnableCollision(true);

            m_FSM.SetState(STATE_STAY);

            m_Effect = ExSingleton<EffectMan>.Instance.GetEffect(GameEffect.Type.BOMB_WAIT) as ParticleEffect;
            m_Effect.Play(ExScene.Render, m_Root.GetLocalTranslate());

            ExSingleton<SoundMan>.Instance.PlaySoundFX(SoundMan.SoundFX_Type.ITEM_GENERATED);
        }

        public override void End()
        {
            base.End();

            EnableCollision(false);
            m_Model.End();
            // Stopping the timer keeps a pending fade or die step from firing on an item that has
            // already ended.
            m_WaitInv.Stop();

            m_Effect.Stop(ExScene.Render);
        }

        public void EnableCollision(bool enable)
        {
            if (enable)
            {
                // Registration and removal both use ID 5, so Begin and End toggle the same single
                // entry.
                m_ColNode.AddFromID(5, m_EnergyShipCallback);
            }
            else
            {
                m_ColNode.RemoveFromID(5);
            }
        }
        void OnColShip(ref ExColInfo info)
        {
            m_FSM.SetState(STATE_EATEN);
        }
        void EnterStay()
        {
            m_WaitInv.Play();
        }
        void UpdateStay(GameTime time)
        {
        }
        void LeaveStay()
        {
        }

        void EnterEaten()
        {
            // Cancels the lifetime sequence so that its scheduled fade or die step cannot run
            // after the item is collected.
            m_WaitInv.Stop();

            ExSingleton<ExMessenger>.Instance.Send<Item.Type, Item>(Config.MSG_ITEM_EATEN, Item.Type.BOMB, this);

            BombUpEffect effect = ExSingleton<EffectMan>.Instance.GetEffect(GameEffect.Type.BOMB_UP) as BombUpEffect;
            effect.Play(m_Root.GetLocalTranslate());

            ExSingleton<SoundMan>.Instance.PlaySoundFX(SoundMan.SoundFX_Type.BOMB_ITEM_COLLECTED, 0.1f);

            // A collected item skips the fade and dies at once.
            m_FSM.SetState(STATE_DIE);
        }
        void UpdateEaten(GameTime time)
        {
        }
        void LeaveEaten()
        {
        }

        void EnterFadeOut()
        {
            // Uses the same FADEOUT_TIME that m_WaitInv waits before setting STATE_DIE, so the
            // model finishes fading as the item dies.
            m_Model.FadeOut(m_Content.FADEOUT_TIME);
        }
        void UpdateFadeOut(GameTime time)
        {
        }
        void LeaveFadeOut()
        {
        }
        #endregion
    }
}
