/*
 * A collectible energy item sits in the scene for a set lifetime, then fades and dies, unless a
 * collision or an evolution message ends it first. Init binds the evolution handler, builds a
 * timed sequence that drives the state machine and attaches a collision sphere. Begin registers
 * for the evolution message, scales the pulsating model by the energy value set earlier through
 * SetEP, enables collision and enters the stay state, which starts the sequence. A collision moves
 * it to the eaten state, which announces the item, plays sound and effects carrying the energy
 * value and calls End. End undoes what Begin set up.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using ExEngine;
using ExEngine.SceneGraph;
using ExEngine.Graphics;

namespace GarteRio
{
    public class EvolutionItem : Item
    {
        const float CREATE_SOUND_INTERVAL = 0.1f;

        const string STATE_STAY    = "STATE_STAY";
        const string STATE_EATEN   = "STATE_EATEN";
        const string STATE_FADEOUT = "STATE_FADEOUT"; 

        /// <summary>
        /// Static and shared by every instance; LoadConfig must run before Init, Begin or the
        /// static properties, since they all read from it.
        /// </summary>
        static EvolutionItemContent m_Content;

        /// <summary>
        /// Energy value set by SetEP before Begin; it scales the model and is handed to the flying
        /// UI effect when the item is eaten.
        /// </summary>
        float m_EP;
        /// <summary>
        /// Kept in a field so Begin and End register and unregister the same delegate instance.
        /// </summary>
        Action<int>             m_OnUserEvolved;

        ExColNode               m_ColNode;
        ExColCallBack           m_EnergyShipCallback;
        ExSequence              m_WaitInv;

        PulsatingBubbles        m_Model;

        public static void LoadConfig()
        {
            m_Content = ExContent.Instance.Load<EvolutionItemContent>("Config\\EvolutionItem");
        }

        public static float UI_RADIUS   { get { return m_Content.UI_RADIUS; } }
        public static int POOL_COUNT    { get { return m_Content.POOL_COUNT; } }
        public static float UI_FLY_TIME { get { return m_Content.UI_FLY_TIME; } }
        
        public override void Init()
        {
            base.Init();

            // LoadInterval binds m_FSM.SetState into its steps, so the state machine must already
            // exist when it runs.
            LoadActions();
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

        protected override void LoadTip()
        {
            base.LoadTip();

            m_Tip = new ItemTip(m_Root, TutorialTip.DEFAULT_TIP_SCALE,
                                        TutorialTip.DEFAULT_TIP_POS,
                                        Item.Type.EVOLUTION, 
                                        "EatMe");
        }

        void LoadActions()
        {
            m_OnUserEvolved = OnUserEvolved;
        }

        void SetCollision()
        {
            m_ColNode = new ExColNode("EnergyColNode");
            m_ColNode.SetColSolid(new ExColSphere("EnergyColSphere", m_Content.CENTER, m_Content.RADIUS));
            m_EnergyShipCallback = new ExColCallBack(OnColShip);

            m_Root.AttachChild(m_ColNode);
        }

        void LoadInterval()
        {
            // The steps add up to LIFE_TIME overall: with LIFE_TIME 10 and FADEOUT_TIME 2 it waits
            // 8 s, enters fade-out, waits 2 s more, then sets STATE_DIE.
            m_WaitInv = new ExSequence(
                new ExWaitInterval(m_Content.LIFE_TIME - m_Content.FADEOUT_TIME),
                new ExFuncInterval<string>(m_FSM.SetState, STATE_FADEOUT),
                new ExWaitInterval(m_Content.FADEOUT_TIME),
                new ExFuncInterval<string>(m_FSM.SetState, STATE_DIE));
        }

        public float GetEP()
        {
            return m_EP;
        }

        /// <summary>
        /// Score bands: below 100 gives 0.7, 100 to 199 gives 1.0, 200 to 399 gives 1.3, 400 and
        /// above 1.6; a score of 250 fails the first two tests and gets 1.3, and any negative score
        /// lands in the first band.
        /// </summary>
        public void SetEP(int nEnemyScore)
        {
            if (nEnemyScore < 100)
            {
                m_EP = 0.7f;
            }
            else if (nEnemyScore < 200)
            {
                m_EP = 1.0f;
            }
            else if (nEnemyScore < 400)
            {
                m_EP = 1.3f;
            }
            else
            {
                m_EP = 1.6f;
            }
        }

        public override void Begin(Vector3 pos)
        {
            base.Begin(pos);

            m_ColNode.ColSolid.InvalidatePreviousPosition();
            ExSingleton<ExMessenger>.Instance.Register<int>("MSG_USER_EVOLVED", m_OnUserEvolved);

            // With m_EP at 1.3 the model is drawn 30% larger than the configured SCALE.
            m_Model.SetScale(m_Content.SCALE * m_EP);
            m_Model.Start(m_Content.TEXTURE);

            EnableCollision(true);
            m_FSM.SetState(STATE_STAY);

            ExSingleton<SoundMan>.Instance.PlaySoundFX(SoundMan.SoundFX_Type.EP_CREATED, CREATE_SOUND_INTERVAL);
        }

        public override void End()
        {
            base.End();

            ExSingleton<ExMessenger>.Instance.UnRegister<int>("MSG_USER_EVOLVED", m_OnUserEvolved);

            EnableCollision(false);
            m_Model.End();
            m_WaitInv.Stop();
        }

        void EnableCollision(bool enable)
        {
            if (enable)
            {
                // Collisions reported for ID 5 invoke OnColShip; removing the same ID in the other
                // branch stops them.
                m_ColNode.AddFromID(5, m_EnergyShipCallback);
            }
            else
            {
                m_ColNode.RemoveFromID(5);
            }
        }

        /// <summary>
        /// Every live item of this kind dies on any evolution message, whatever pointMax is.
        /// </summary>
        void OnUserEvolved(int pointMax)
        {
            m_FSM.SetState(STATE_DIE);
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
            // Stopping the sequence first keeps a pending fade-out or die step from firing after
            // the item is eaten, and disabling collision stops further contacts from entering this
            // state again.
            m_WaitInv.Stop();

            EnableCollision(false);
            m_Tip.End(false);

            // eaten
            ExSingleton<ExMessenger>.Instance.Send<Item.Type, Item>("MSG_ITEM_EATEN", Item.Type.EVOLUTION, this);

            // sound & effect
            ExSingleton<SoundMan>.Instance.PlaySoundFX(SoundMan.SoundFX_Type.EP_EATEN, CREATE_SOUND_INTERVAL);

            var effect = ExSingleton<EffectMan>.Instance.GetEffect(GameEffect.Type.EP_EATEN) as ParticleEffect;
            // Both effects are placed at the world position read here, before End runs.
            effect.Play(ExScene.Render, m_Root.GetWorldPosition());

            var uiEffect = ExSingleton<EffectMan>.Instance.GetEffect(GameEffect.Type.EP_FLYING) as UIEffect_EP;
            uiEffect.Play(m_Root.GetWorldPosition(), UI_FLY_TIME, m_EP);

            End();
        }

        void UpdateEaten(GameTime time)
        {
        }

        void LeaveEaten()
        {
        }

        void EnterFadeOut()
        {
            m_Model.FadeOut(m_Content.FADEOUT_TIME);
        }

        void UpdateFadeOut(GameTime time)
        {
        }

        void LeaveFadeOut()
        {
        }
    }
}
