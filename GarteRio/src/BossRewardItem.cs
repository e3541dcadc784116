/*
 * Spawns a collectible worth a fixed score that waits in place until the ship collides with it.
 * Init sets the model and collision fields, then builds a collision sphere from them, so it must
 * run before Begin uses that node. Begin resets the sphere, registers the ship callback, enters
 * the stay state and starts a ball effect and a smoke effect. A ship hit moves the state machine
 * to eaten, which sends messages, adds score, plays feedback and moves on to the die state. End
 * unregisters the callback and stops both effects that Begin started.
 */
using System;
using Microsoft.Xna.Framework;
using ExEngine;
using ExEngine.SceneGraph;

namespace GarteRio
{
    public class BossRewardItem : Item
    {
        // states
        private const string STATE_STAY = "STATE_STAY";
        private const string STATE_EATEN = "STATE_EATEN";

        // collision to energy ship
        private ExColNode m_ColNode;
        private ExColCallBack m_EnergyShipCallback;

        // item effect
        BossRewardBall m_BallEffect;
        ParticleEffect m_SmokeEffect;

        // model parameters
        public string NAME;
        public Vector3 TRANSLATION;
        public Vector3 ROTATION;
        public Vector3 SCALE;

        // collision parameter
        public Vector3 CENTER;
        public float RADIUS;

        // score parameters
        public int SCORE;

        /// <summary>
        /// Always returns 1 and reads no instance state.
        /// </summary>
        public static int POOL_COUNT
        {
            get { return 1; }
        }

        #region overridden method

        /// <summary>
        /// SetContent must precede SetCollision, because the sphere is built from the CENTER and
        /// RADIUS values that SetContent assigns.
        /// </summary>
        public override void Init()
        {
            base.Init();

            // init item parameters
            SetContent();

            // init item collision
            SetCollision();
        }

        private void SetContent()
        {
            NAME = "Models\\point\\sphere"; // ball item
            TRANSLATION = Vector3.Zero; // ball item

            ROTATION = Vector3.Zero;

            SCALE = new Vector3(2.5f); // ball item

            CENTER = Vector3.Zero; // ball item
            // RADIUS is the collision sphere radius around CENTER, in the same units as the
            // model's 2.5 scale.
            RADIUS = 15.0f;

            SCORE = 1000;
        }

        protected override void LoadModel()
        {
            base.LoadModel();
        }

        protected override void LoadFSM()
        {
            base.LoadFSM();

            m_FSM.AddState(STATE_STAY, EnterStay, UpdateStay, LeaveStay);
            m_FSM.AddState(STATE_EATEN, EnterEaten, UpdateEaten, LeaveEaten);
        }

        protected override void LoadTip()
        {
            base.LoadTip();

            m_Tip = new ItemTip(m_Root, TutorialTip.DEFAULT_TIP_SCALE, TutorialTip.DEFAULT_TIP_POS, Item.Type.BOSS_EP, "EatMe");
        }

        #endregion

        #region methods for collision

        private void SetCollision()
        {
            // init mesh collision
            m_ColNode = new ExColNode("BossEPColNode");
            // The sphere copies CENTER and RADIUS once, when it is built, so changing those fields
            // after Init has no effect on collision.
            m_ColNode.SetColSolid(new ExColSphere("BossEPColSphere", CENTER, RADIUS));

            // callbacks for collision to ship
            m_EnergyShipCallback = new ExColCallBack(OnColShip);

            // attach collision node to item root
            m_Root.AttachChild(m_ColNode);
        }

        #endregion

        #region virtual methods for Pool Interface

        public override void Begin(Vector3 pos)
        {
            base.Begin(pos);

            // clear collision
            m_ColNode.ColSolid.InvalidatePreviousPosition();

            // enable collision
            EnableCollision(true);

            // enter state
            m_FSM.SetState(STATE_STAY);

            // play item effect
            m_BallEffect = ExSingleton<EffectMan>.Instance.GetEffect(GameEffect.Type.BOSS_EP) as BossRewardBall;
            // The effect is fetched again on each Begin and kept so End stops this same instance;
            // if the manager returns a different type, the `as` cast gives null and this call
            // throws.
            m_BallEffect.Play(m_Root, 1.0f);

            // play boss ep smoke effect
            m_SmokeEffect = ExSingleton<EffectMan>.Instance.GetEffect(GameEffect.Type.BOSSEP_SMOKE) as ParticleEffect;
            // The smoke starts at the root's world position at spawn time in the render scene and
            // is not attached to the item.
            m_SmokeEffect.Play(ExScene.Render, m_Root.GetWorldPosition(), 1.8f); 
        }

        public override void End()
        {
            base.End();

            EnableCollision(false);

            // End assumes Begin already ran, since both effect fields are only assigned there.
            m_BallEffect.Stop(m_Root);

            m_SmokeEffect.Stop(ExScene.Render);
        }

        #endregion

        #region member methods for collision callbak

        public void EnableCollision(bool enable)
        {
            if (enable)
            {
                // Begin enables collision and End disables it, and disabling removes every
                // ITEM_SHIP callback on the node.
                m_ColNode.AddFromID((int)Config.COL_ID.ITEM_SHIP, m_EnergyShipCallback);
            }
            else
            {
                // Removes every ITEM_SHIP callback on this node.
                m_ColNode.RemoveFromID((int)Config.COL_ID.ITEM_SHIP);
            }
        }

        private void OnColShip(ref ExColInfo info)
        {
            // EnterEaten runs on this transition, and it switches straight to STATE_DIE.
            m_FSM.SetState(STATE_EATEN);
        }

        #endregion

        #region state methods

        void EnterStay() { }

        void UpdateStay(GameTime time) { }

        void LeaveStay() { }

        void EnterEaten()
        {
            // inform items manager
            ExSingleton<ExMessenger>.Instance.Send<Type, Item>("MSG_ITEM_EATEN", Type.BOSS_EP, this);

            // update score for player
            ExSingleton<ExMessenger>.Instance.Send<Int32>("MSG_SCORE_UPDATE", SCORE);
            ExSingleton<ScoreData>.Instance.AddScoreStat(ScoreData.Source.Item, SCORE);

            // effect for score
            ScoreEffect score = ExSingleton<EffectMan>.Instance.GetEffect(GameEffect.Type.SCORE) as ScoreEffect;
            // The score popup shows SCORE at the item's current position.
            score.Play(GetPos(), SCORE, 0);

            // eaten effect EP_EATEN_ORANGE
            ParticleEffect eaten = ExSingleton<EffectMan>.Instance.GetEffect(GameEffect.Type.EP_EATEN_ORANGE) as ParticleEffect;
            // This uses the root's local translation, whereas the smoke effect uses the world
            // position.
            eaten.Play(ExScene.Render, m_Root.GetLocalTranslate());

            // play boss reward item eaten sound
            ExSingleton<SoundMan>.Instance.PlaySoundFX(SoundMan.SoundFX_Type.BOSS_EAT_GIANT_EP);

            // Eaten is left within its own enter handler, so UpdateEaten never does any work.
            m_FSM.SetState(STATE_DIE);
        }

        void UpdateEaten(GameTime time) { }

        void LeaveEaten() { }

        #endregion
    }
}
