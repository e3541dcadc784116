/*
 * A pickup that gives the ship bonus points: it shows a pulsating bubble model, waits out its
 * lifetime, fades, and dies, unless the ship touches it first. Three states are driven partly by a
 * timed sequence started when entering stay and partly by the collision callback, which jumps to
 * eaten. Settings come from one static content object, so LoadConfig must run before Init,
 * LoadModel or POOL_COUNT.
 */
using System;
using Microsoft.Xna.Framework;
using ExEngine;
using ExEngine.Graphics;
using ExEngine.SceneGraph;

namespace GarteRio
{
    public class ScoreItem : Item
    {
        const string STATE_STAY = "STATE_STAY";
        const string STATE_EATEN = "STATE_EATEN";
        const string STATE_FADEOUT = "STATE_FADEOUT";

        /// <summary>
        /// Static and shared by every ScoreItem, so it is loaded once by LoadConfig.
        /// </summary>
        static ScoreItemContent m_Content;

        int m_Score = 0;
        public static int POOL_COUNT { get { return m_Content.POOL_COUNT; } }

        ExColNode m_ColNode = null;
        ExColCallBack m_EnergyShipCallback = null;
        ExSequence m_WaitInv = null;

        PulsatingBubbles m_Model;

        public static void LoadConfig()
        {
            m_Content = ExSingleton<ExContent>.Instance.Load<ScoreItemContent>("Config\\ScoreItem");
        }

        public override void Init()
        {
            base.Init();

            // The sequence binds m_FSM.SetState, so this must run after base.Init has set up the
            // state machine.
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
            m_Tip = new ItemTip(m_Root, TutorialTip.DEFAULT_TIP_SCALE, TutorialTip.DEFAULT_TIP_POS, Type.SCORE, "Bonus");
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
            // The total run is LIFE_TIME: with LIFE_TIME 10 and FADEOUT_TIME 2, the item stays for
            // 8, fades for 2, then enters STATE_DIE.
            m_WaitInv = new ExSequence(
                new ExWaitInterval(m_Content.LIFE_TIME - m_Content.FADEOUT_TIME),
                new ExFuncInterval<string>(m_FSM.SetState, STATE_FADEOUT),
                new ExWaitInterval(m_Content.FADEOUT_TIME),
                new ExFuncInterval<string>(m_FSM.SetState, STATE_DIE)
            );
        }

        public void SetScore(int nEnemyScore)
        {
            //0 ~ 50(100) / 51(101) ~ 100(200) / 101(201) ~ 200(400) / 201(401) ~ 400
            if (nEnemyScore < 100)
            {
                m_Model.SetScale(m_Content.SCALE * 0.7f); //Small
            }
            else if (nEnemyScore < 200)
            {
                m_Model.SetScale(m_Content.SCALE * 1.0f); //Normal
            }
            else if (nEnemyScore < 400)
            {
                m_Model.SetScale(m_Content.SCALE * 1.3f); //Big
            }
            else
            {
                m_Model.SetScale(m_Content.SCALE * 1.6f); //Huge
            }
            // Integer division halves the score, so an enemy score of 151 awards 75, and 250
            // awards 125 with the 1.3× model.
            m_Score = nEnemyScore / 2;

        }
        public int GetScore()
        {
            return m_Score;
        }

        public override void Begin(Vector3 pos)
        {
            base.Begin(pos);

            m_ColNode.ColSolid.InvalidatePreviousPosition();

            m_Model.Start(m_Content.TEXTURE);

            // The ship callback is registered here and removed in End through
            // EnableCollision(false).
            EnableCollision(true);
            m_FSM.SetState(STATE_STAY);

            ExSingleton<SoundMan>.Instance.PlaySoundFX(SoundMan.SoundFX_Type.EP_CREATED, 0.1f);
        }

        public override void End()
        {
            base.End();

            EnableCollision(false);

            m_Model.End();

            // Stops the timer so a pending fade or die step cannot fire on an ended item.
            m_WaitInv.Stop();
        }

        public void EnableCollision(bool enable)
        {
            if (enable == true)
                m_ColNode.AddFromID(5, m_EnergyShipCallback);
            else
                m_ColNode.RemoveFromID(5);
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
            // Stops the lifetime sequence first so it cannot later switch an eaten item into fade
            // or die.
            m_WaitInv.Stop();

            ExSingleton<ExMessenger>.Instance.Send<Type, Item>("MSG_ITEM_EATEN", Type.SCORE, this);
            // Score, stats and the score popup are applied only while level time remains, but the
            // eaten message, sound and particle always run.
            if (!ExSingleton<LevelMan>.Instance.IsTimeOver)
            {
                ExSingleton<ExMessenger>.Instance.Send<int>("MSG_SCORE_UPDATE", m_Score);

                ExSingleton<ScoreData>.Instance.AddScoreStat(ScoreData.Source.Item, m_Score);

                ScoreEffect score = ExSingleton<EffectMan>.Instance.GetEffect(GameEffect.Type.SCORE) as ScoreEffect;
                score.Play(GetPos(), m_Score, 0);
            }
                                    
            ExSingleton<SoundMan>.Instance.PlaySoundFX(SoundMan.SoundFX_Type.ORANGE_EP_EATEN, 0.1f);

            ParticleEffect particle = ExSingleton<EffectMan>.Instance.GetEffect(GameEffect.Type.EP_EATEN_ORANGE) as ParticleEffect;
            particle.Play(ExScene.Render, m_Root.GetWorldPosition());

            // Eating passes straight to STATE_DIE, so the empty eaten update never runs a tick.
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
