/*
 * A map point places a node under a given parent at a local position and stores a separate center
 * vector as given. The convex point extends it with five states, each shown by its own actor model
 * loaded by index, with particle effects, tutorial tip steps and messenger broadcasts as it moves
 * between them. Begin enables a collision queue and enters the empty state; outside callers then
 * drive it with SetDisable, Activate, DeActivate, SetPoint and SetEnable. While enabled, each
 * update checks the collision queue and switches between the enable and player states. A list of
 * Point objects keeps the point state in place until all have been removed. End hides the models,
 * stops the effect sequences, resets the state machine and clears the list.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

using ExEngine;
using ExEngine.SceneGraph;
using ExEngine.Graphics;

namespace GarteRio
{
    public class MapPoint
    {
        protected ExNode m_Root;
        /// <summary>
        /// Stored as given; nothing here ties it to the node's position.
        /// </summary>
        protected Vector3 m_Center;

        public ExNode Root   { get { return m_Root; } }
        public ExNode Parent { get { return m_Root.Parent; } }
        public Vector3 Center { get { return m_Center; } }

        public MapPoint(ExNode parent, Vector3 pos, Vector3 center)
        {
            m_Root = new ExNode("MapPointRootNode");
            parent.AttachChild(m_Root);

            m_Root.SetLocalTranslate(pos);

            m_Center = center;
        }

        public Vector3 GetWorldPos()
        {
            return m_Root.GetWorldPosition();
        }

        public Vector3 GetLocalPos()
        {
            return m_Root.GetLocalTranslate(); 
        }
    }

    public class ConvexPoint : MapPoint
    {
        /// <summary>
        /// Length of the activate effect sequence, against the fixed 2 s of the init sequence.
        /// </summary>
        const float ACTIVATE_EFFECT_TIME = 0.5f; // sec.

        public const string STATE_EMPTY   = "STATE_EMPTY";
        public const string STATE_DISABLE = "STATE_DISABLE";
        public const string STATE_ENABLE  = "STATE_ENABLE";
        public const string STATE_PLAYER  = "STATE_PLAYER";
        public const string STATE_POINT   = "STATE_POINT";

        static ConvexPointContent m_Content;

        /// <summary>
        /// Keyed by state name; Show and Hide depend on every state the machine enters having an
        /// entry here.
        /// </summary>
        Dictionary<string, ExActorNode>  m_ModelMap;

        ExColNode               m_ColNode;
        /// <summary>
        /// Collisions for ID 1 collect here; its count alone decides between the enable and player
        /// states.
        /// </summary>
        ExColQueue              m_PointShipQueue;

        ExSequence              m_InitEffectInv; 
        ExSequence              m_ActivateEffectInv; 

        /// <summary>
        /// Points currently set on this map point; Add does not check for duplicates, so the same
        /// point can appear more than once.
        /// </summary>
        List<Point>             m_listPoint;

        // effect
        ParticleEffect          m_InitEffect;
        ParticleEffect          m_AtcivateEffect;
        ParticleEffect          m_BlinkEffect;
        ParticleEffect          m_EnableEffect;
        RotatingQuadEffect      m_PlayerEffect;
        ParticleEffect          m_PointEffect;

        ExFSM                   m_FSM;

        ConvexTip m_Tip;

        public static void LoadConfig()
        {
            m_Content = ExContent.Instance.Load<ConvexPointContent>("Config\\ConvexPoint");
        }

        public int NumberOfUserPoints { get { return m_listPoint.Count; } }

        /// <summary>
        /// m_Root comes from the base constructor, and LoadModel, LoadTip and SetCollision attach
        /// children to it; no state is set until Begin.
        /// </summary>
        public ConvexPoint(ExNode parent, Vector3 pos, Vector3 center)
        : base(parent, pos, center)
        {
            LoadFSM();
            LoadModel();
            LoadTip();
            SetCollision();
            LoadInterval();

            m_listPoint = new List<Point>();
        }

        void LoadFSM()
        {
            m_FSM = new ExFSM(true);

            m_FSM.AddState(STATE_EMPTY   , EnterEmpty, UpdateEmpty, LeaveEmpty);
            m_FSM.AddState(STATE_DISABLE , EnterDisable, UpdateDisable, LeaveDisable);
            m_FSM.AddState(STATE_ENABLE  , EnterEnable, UpdateEnable, LeaveEnable);
            m_FSM.AddState(STATE_PLAYER  , EnterPlayer, UpdatePlayer, LeavePlayer);
            m_FSM.AddState(STATE_POINT   , EnterPoint, UpdatePoint, LeavePoint);
        }

        void LoadModel()
        {
            m_ModelMap = new Dictionary<string,ExActorNode>();

            m_ModelMap[STATE_DISABLE] = GetActor(0);
            m_ModelMap[STATE_ENABLE]  = GetActor(1);
            m_ModelMap[STATE_PLAYER]  = GetActor(2);
            m_ModelMap[STATE_POINT]   = GetActor(3);
            m_ModelMap[STATE_EMPTY]   = GetActor(4);
        }

        ExActorNode GetActor(int index)
        {
            // NAME is used as a format string whose placeholder receives the index, so one config
            // entry names all five models; each actor starts hidden with additive blending.
            ExActorNode actor = ExContent.Instance.Load<ExActorNode>(String.Format(m_Content.NAME, index)); 
            
            actor.SetLocalTranslate(m_Content.TRANSLATION);
            actor.SetLocalRotate(m_Content.ROTATION);
            actor.SetLocalScale(m_Content.SCALE);
            actor.SetAlphaBlending(ExAlphaBlendingMode.AdditiveBlending, true);
            actor.Hide = true;
            m_Root.AttachChild(actor);

            return actor;
        }

        void LoadTip()
        {
            m_Tip = new ConvexTip(m_Root, TutorialTip.DEFAULT_TIP_SCALE,
                                          TutorialTip.DEFAULT_TIP_POS); 
        }

        void SetCollision()
        {
            m_PointShipQueue = new ExColQueue();

            m_ColNode = new ExColNode("ConvexPointColNode");
            m_ColNode.SetColSolid(new ExColSphere("ConvexPointColSphere", m_Content.CENTER, m_Content.RADIUS));

            m_Root.AttachChild(m_ColNode);
        }

        void LoadInterval()
        {
            // Each sequence stores the effect it starts in a field so its last step stops that
            // same instance; the init one runs 2 s and the activate one ACTIVATE_EFFECT_TIME, both
            // with the CONVEX_ACTIVATED effect type.
            m_InitEffectInv = new ExSequence(
                new ExFuncInterval(() =>
                {
                    m_InitEffect = ExSingleton<EffectMan>.Instance.GetEffect(GameEffect.Type.CONVEX_ACTIVATED) as ParticleEffect;
                    m_InitEffect.Play(m_Root, Vector3.Zero);
                }),
                new ExWaitInterval(2.0),
                new ExFuncInterval(() => 
                {
                    m_InitEffect.Stop(m_Root);
                })
                );

            m_ActivateEffectInv = new ExSequence(
                new ExFuncInterval(() =>
                {
                    m_AtcivateEffect = ExSingleton<EffectMan>.Instance.GetEffect(GameEffect.Type.CONVEX_ACTIVATED) as ParticleEffect;
                    m_AtcivateEffect.Play(m_Root, Vector3.Zero);
                }),
                new ExWaitInterval(ACTIVATE_EFFECT_TIME),
                new ExFuncInterval(() => 
                {
                    m_AtcivateEffect.Stop(m_Root);
                })
                );
        }

        public void Begin()
        {
            EnableCollision(true);

            if(m_Tip != null) m_Tip.Begin();

            // Empty is the starting state; leaving it takes an outside call such as SetDisable,
            // Activate or SetPoint.
            m_FSM.SetState(STATE_EMPTY);
        }

        public void End()
        {
            if (m_Tip.IsTutorial)
            {
                m_Tip.SetState(ConvexTip.States.Length);
            }
            
            Hide();

            if(m_Tip != null) m_Tip.End(false);

            EnableCollision(false);
            m_InitEffectInv.Stop(); 
            m_ActivateEffectInv.Stop(); 
            
            m_FSM.ResetState();
            // Clearing the list lets a later Begin start with no points set.
            m_listPoint.Clear();
        }

        public void EndTip(bool immediately)
        {
            if (m_Tip != null) m_Tip.End(immediately);
        }

        public string GetState()
        {
            return m_FSM.GetState();
        }

        public void SetDisable()
        {
            m_FSM.SetState(STATE_DISABLE);
        }

        /// <summary>
        /// Only the first call switches state, so the point effect and message do not repeat; later
        /// calls just add to the list, so SetPoint(a) then SetPoint(b) enters the state once and
        /// holds two points.
        /// </summary>
        public void SetPoint(Point point)
        {
            if (m_FSM.GetState() != STATE_POINT)
            {
                m_FSM.SetState(STATE_POINT);
            }

            m_listPoint.Add(point);
        }

        /// <summary>
        /// Remove drops one occurrence, and the state returns to enable only from the point state
        /// with an empty list: after SetPoint(a), SetPoint(b), a call with a keeps the point state
        /// and a call with b moves to enable. Outside the point state it only edits the list.
        /// </summary>
        public void SetEnable(Point point)
        {
            m_listPoint.Remove(point);
            if (m_FSM.GetState() == STATE_POINT && m_listPoint.Count == 0)
            {
                m_FSM.SetState(STATE_ENABLE);
            }
        }

        public void Activate()
        {
            m_ActivateEffectInv.Play();
            m_FSM.SetState(STATE_ENABLE);
        }

        /// <summary>
        /// The sequence may be stopped between its start and stop steps, so the effect is stopped
        /// directly as well; nulling it lets a repeated call skip this.
        /// </summary>
        public void DeActivate()
        {
            m_ActivateEffectInv.Stop();
            if (m_AtcivateEffect != null)
            {
                m_AtcivateEffect.Stop(m_Root);
                m_AtcivateEffect = null;
            }
            m_FSM.SetState(STATE_DISABLE);
        }

        void EnableCollision(bool enable)
        {
            if (enable)
            {
                // Collisions for ID 1 go into the queue rather than to a callback; the update
                // methods poll it.
                m_ColNode.AddFromID(1, m_PointShipQueue);
            }
            else
            {
                m_ColNode.RemoveFromID(1);
            }
        }

        /// <summary>
        /// Hiding every model first leaves only the given state's model visible and animated.
        /// </summary>
        void Show(string state)
        {
            Hide();

            m_ModelMap[state].Hide = false;
            m_ModelMap[state].Play("swim", true);
        }

        void Hide()
        {
            foreach (ExActorNode actor in m_ModelMap.Values)
            {
                actor.Stop();
                actor.Hide = true;
            }
        }

        bool CheckShipInPoint()
        {
            // True when at least one collision entry is queued.
            if (m_PointShipQueue.GetColInfoCount() > 0)
                return true;

            return false;
        }

        public void PlayInitEffect()
        {
            m_InitEffectInv.Play();
        }

        void EnterEmpty()
        {
            Show(STATE_EMPTY);
        }

        void UpdateEmpty(GameTime gameTime)
        {
        }

        void LeaveEmpty()
        {
            Hide();
        }

        void EnterDisable()
        {
            Show(STATE_DISABLE);

            // Only in tutorial mode does entering this state advance the tip and send the disable
            // message; LeaveDisable then moves the tip to Length.
            if (m_Tip.IsTutorial)
            {
                m_Tip.SetState(ConvexTip.States.FillUpOthers);

                ExSingleton<ExMessenger>.Instance.Send("MSG_CONVEXPOINT_DISABLE");
            }

            // The effect is held so LeaveDisable stops the same instance and then clears it.
            m_BlinkEffect = ExSingleton<EffectMan>.Instance.GetEffect(GameEffect.Type.CP_WAIT_BLINK) as ParticleEffect;
            m_BlinkEffect.Play(m_Root, Vector3.Zero);
        }

        void UpdateDisable(GameTime gameTime)
        {
        }

        void LeaveDisable()
        {
            if (m_Tip.IsTutorial)
            {
                m_Tip.SetState(ConvexTip.States.Length);
            }

            m_BlinkEffect.Stop(m_Root);
            m_BlinkEffect = null;
            Hide();
        }

        void EnterEnable()
        {
            Show(STATE_ENABLE);

            // Boss levels use a different effect; either one is stopped in LeaveEnable.
            if (ExSingleton<LevelMan>.Instance.IsBossLevel)
            {
                m_EnableEffect = ExSingleton<EffectMan>.Instance.GetEffect(GameEffect.Type.CONVEX_ACTIVATED_BOSS) as ParticleEffect;
            }
            else
            {
                m_EnableEffect = ExSingleton<EffectMan>.Instance.GetEffect(GameEffect.Type.CONVEX_ARROW) as ParticleEffect;
            }

            m_EnableEffect.Play(m_Root, Vector3.Zero);
            // Sent with this point on every entry into the enable state.
            ExSingleton<ExMessenger>.Instance.Send<ConvexPoint>("MSG_CONVEXPOINT_ENABLE", this);

            if (m_Tip.IsTutorial)
            {
                m_Tip.SetState(ConvexTip.States.ConnectUs);
            }
        }

        void UpdateEnable(GameTime gameTime)
        {
            // Enable and player alternate with the queue: any queued collision moves to player,
            // and UpdatePlayer moves back once the queue is empty.
            if (CheckShipInPoint())
            {
                m_FSM.SetState(STATE_PLAYER);
            }
        }

        void LeaveEnable()
        {
            Hide();
            m_EnableEffect.Stop(m_Root);
            m_EnableEffect = null;
        }

        void EnterPlayer()
        {
            Show(STATE_PLAYER);

            m_PlayerEffect = ExSingleton<EffectMan>.Instance.GetEffect(GameEffect.Type.CONVEX_NEAR) as RotatingQuadEffect;
            m_PlayerEffect.Play(m_Root);
        }

        void UpdatePlayer(GameTime gameTime)
        {
            if (CheckShipInPoint() == false)
            {
                m_FSM.SetState(STATE_ENABLE);
            }
        }

        void LeavePlayer()
        {
            Hide();
            m_PlayerEffect.Stop(m_Root);
            m_PlayerEffect = null;
        }

        void EnterPoint()
        {
            Show(STATE_POINT);

            m_PointEffect = ExSingleton<EffectMan>.Instance.GetEffect(GameEffect.Type.CONVEX_PUTDOWN) as ParticleEffect;
            // The effect is held so LeavePoint stops the same instance and then clears it.
            m_PointEffect.Play(m_Root, Vector3.Zero);

            // Sent with this point each time the point state is entered.
            ExSingleton<ExMessenger>.Instance.Send<ConvexPoint>("MSG_CONVEXPOINT_POINT", this);

            if (m_Tip.IsTutorial)
            {
                m_Tip.SetState(ConvexTip.States.Length);
            }
        }

        void UpdatePoint(GameTime gameTime)
        {
        }

        void LeavePoint()
        {
            Hide();
            m_PointEffect.Stop(m_Root);
            m_PointEffect = null;
        }
    }
}
