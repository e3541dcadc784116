using System;
using Microsoft.Xna.Framework;
using ExEngine;
using ExEngine.SceneGraph;


namespace GarteRio
{
    /// <summary>This class throws life when excute.</summary>
    public class LifeItem : Item
    {
        private const string STATE_STAY     = "STATE_STAY";
        private const string STATE_EATEN    = "STATE_EATEN";
        private const string STATE_FADEOUT  = "STATE_FADEOUT";

        /// <summary>
        /// Shared by every instance; LoadConfig must run before any instance is created or
        /// POOL_COUNT is read.
        /// </summary>
        private static LifeItemContent m_Content;

        private ExColNode           m_ColNode;
        private ExColCallBack       m_EnergyShipCallback;

        private ExSequence          m_WaitInv;
        private PulsatingBubbles    m_Model;

        /// <summary>Reads the values of this item from the resource config file.</summary>
        public static void LoadConfig()
        {
            m_Content = ExSingleton<ExContent>.Instance.Load<LifeItemContent>(@"Config\LifeItem");
        }

        public static int POOL_COUNT { get { return m_Content.POOL_COUNT; } }

        /// <summary>
        /// Interval loading comes first because the sequence captures m_FSM, which base.Init is
        /// expected to prepare.
        /// </summary>
        public override void Init()
        {
            base.Init();

            LoadInterval();
            SetCollision();
        }

        /// <summary>Puts in all models with regards to this class into
        /// our array of models.</summary>
        protected override void LoadModel()
        {
            base.LoadModel();

            // Let root eater to perform all the transformations.------
            m_Model = new PulsatingBubbles(m_Root);
            m_Model.SetPosition(m_Content.TRANSLATION);
            m_Model.SetScale(m_Content.SCALE);
        }

        /// <summary>Input all states/commands for our state machine.</summary>
        protected override void LoadFSM()
        {
            base.LoadFSM();

            m_FSM.AddState(STATE_STAY, EnterStay, UpdateStay, LeaveStay);
            m_FSM.AddState(STATE_EATEN, EnterEaten, UpdateEaten, LeaveEaten);
            m_FSM.AddState(STATE_FADEOUT, EnterFadeOut, UpdateFadeOut, LeaveFadeOut);
        }

        /// <summary>Create and register collision against this object.
        /// Note that if this object are grouped, then it is
        /// usually collidable objects.</summary>
        private void SetCollision()
        {
            m_ColNode = new ExColNode("EnergyColNode");
            m_ColNode.SetColSolid(new ExColSphere("EnergyColSphere",
                m_Content.CENTER, m_Content.RADIUS));

            m_EnergyShipCallback = new ExColCallBack(OnColShip);

            m_Root.AttachChild(m_ColNode);
        }

        /// <summary>This will load the data into all the interval.</summary>
        private void LoadInterval()
        {
            // Total lifetime is LIFE_TIME: the item stays still for LIFE_TIME minus FADEOUT_TIME,
            // then fades for FADEOUT_TIME and dies. For example, 10 and 2 give 8 seconds still
            // plus 2 fading. FADEOUT_TIME larger than LIFE_TIME gives a negative wait.
            m_WaitInv = new ExSequence(
                new ExWaitInterval(m_Content.LIFE_TIME - m_Content.FADEOUT_TIME),
                new ExFuncInterval<string>(m_FSM.SetState, STATE_FADEOUT),
                new ExWaitInterval(m_Content.FADEOUT_TIME),
                new ExFuncInterval<string>(m_FSM.SetState, STATE_DIE)
                );
        }


        /// <summary>Set the position of this object.
        /// Will update the collider right away.</summary>
        /// <remarks>To get the position, use <see cref="ExEngine.SceneGraph.ExNode.LocalTranslate"/>.</remarks>
        /// <param name="pos">Position in world space.</param>
        public override void Begin(Vector3 pos)
        {
            base.Begin(pos);

            // Clears the collider's previous position so the jump from the pooled spot to pos is
            // not treated as movement through space.
            m_ColNode.ColSolid.InvalidatePreviousPosition();
            m_Model.Start(m_Content.TEXTURE);
            
            EnableCollision(true);
            // Entering STATE_STAY starts the lifetime sequence.
            m_FSM.SetState(STATE_STAY);
            ExSingleton<SoundMan>.Instance.PlaySoundFX(SoundMan.SoundFX_Type.ITEM_GENERATED);
        }

        public override void End()
        {
            base.End();
            
            EnableCollision(false);
            m_Model.End();
            // Stops the lifetime sequence so a pooled item cannot later switch itself into fade or
            // die.
            m_WaitInv.Stop();
        }

        public void EnableCollision(bool enable)
        {
            if (enable)
            {
                // Collides only against group ID 5; the same ID must be used when removing.
                m_ColNode.AddFromID(5,
                    m_EnergyShipCallback);
            }
            else
            {
                m_ColNode.RemoveFromID(5);
            }
        }

        private void OnColShip(ref ExColInfo info)
        {
            // Eating is handled in EnterEaten, which ends the lifetime timer and kills the item.
            m_FSM.SetState(STATE_EATEN);
        }

        private void EnterStay()
        {
            m_WaitInv.Play();
        }

        private void UpdateStay(GameTime time)
        {

        }

        private void LeaveStay()
        {

        }


        private void EnterEaten()
        {
            // Stops the timer first so a pending fade or die step cannot fire after the item is
            // eaten.
            m_WaitInv.Stop();

            ExSingleton<ExMessenger>.Instance.Send<Type, Item>("MSG_ITEM_EATEN",
             Type.LIFE, this);

            // add in lifeUp effect
            LifeUpEffect lifeUpEffect = ExSingleton<EffectMan>.Instance.GetEffect(
                GameEffect.Type.LIFE_UP)
                as LifeUpEffect;
            lifeUpEffect.Play(m_Root.GetLocalTranslate());

            // play life item collected sound
            ExSingleton<SoundMan>.Instance.PlaySoundFX(SoundMan.SoundFX_Type.LIFE_ITEM_COLLECTED);

            // Moves straight to STATE_DIE; the eaten state lasts no longer than its enter call.
            m_FSM.SetState(STATE_DIE);
        }

        private void UpdateEaten(GameTime time)
        {

        }

        private void LeaveEaten()
        {

        }


        private void EnterFadeOut()
        {
            m_Model.FadeOut(m_Content.FADEOUT_TIME);
        }

        private void UpdateFadeOut(GameTime time)
        {

        }

        private void LeaveFadeOut()
        {

        }
    }
}
