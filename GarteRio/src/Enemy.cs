/*
 * Runs a pooled enemy whose lifetime goes from Begin to End. Init loads its content record, model,
 * collision spheres, state machine, message handlers and tip once. Begin and End then attach it to
 * and detach it from the render scene, collision ids, messenger and a per-frame task. Triangle
 * messages drive its states: a new triangle that contains it, or that was guided over it, traps
 * it; shrinking that triangle kills it; breaking or eating it resets the enemy in place. Dying
 * sends the death message, the score and the explosion effects, then calls End.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SteamWrapper;
using ExEngine;
using ExEngine.Graphics;
using ExEngine.SceneGraph;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace GarteRio
{

    /// <summary>
    /// Base for enemy subclasses such as Enemy_1, which extend LoadFSM, LoadAction and Begin to add
    /// their own movement state beside the trapped and die states here.
    /// </summary>
    public class Enemy : IPoolable
    {
        protected const string STATE_TRAPPED = "STATE_TRAPPED";
        protected const string STATE_DIE = "STATE_DIE";

        /// <summary>
        /// Holds only the trapped and die states here; End resets it so a reused instance starts
        /// over.
        /// </summary>
        protected ExFSM m_FSM;
        protected EnemyContent m_Content;

        /// <summary>
        /// Scene root moved by Move; whether it has a parent is what IsWaiting tests.
        /// </summary>
        protected ExActorNode m_Model;
        protected ExNode m_Root;
        /// <summary>
        /// Child of the root that carries only the steering rotation; Move reads its Right axis,
        /// while the model is turned separately by ModelDirection.Correction.
        /// </summary>
        protected ExNode m_Dummy;

        /// <summary>
        /// Attached to the render scene instead of the root, and moved each frame by
        /// UpdateDummyJoint to the world position of the inner collision joint, so item glows
        /// played on it follow that joint.
        /// </summary>
        protected ExNode m_DummyJoint;

        protected ExColNode m_InnerColNode;
        protected ExColNode m_OuterColNode;

        /// <summary>
        /// These sliders and the callback are bound to collision ids in EnableCollision.
        /// </summary>
        protected ExColSlide m_EnemyTriangleSlider;
        protected ExColSlide m_EnemyTriangleBombSlider;
        protected ExColSlide m_EnemyEnemySlider;
        protected ExColCallBack m_BombEnemyCallback;

        protected Vector3 m_Direction;
        protected Triangle m_Triangle;

        protected EnemyShader m_Shader;

        /// <summary>
        /// True while the enemy lies inside the current guide planes; OnTriangleCreate traps a
        /// targeted enemy even if its own inside test misses.
        /// </summary>
        protected bool m_Targeted;

        protected Item.Type m_ItemType;

        protected EnemyIndicatorEffect m_TargetEffect;

        protected EnemyIndicatorEffect m_ItemEffect;

        /// <summary>
        /// The handler delegates are built once in LoadAction, so RegisterMessages hands the same
        /// instances to Register and UnRegister.
        /// </summary>
        private Action<Triangle> m_OnTriangleCreate;

        protected Action<List<Plane>> m_OnTriangleGuide;

        private Action<Triangle> m_OnTriangleShrink;

        private Action<Triangle> m_OnTriangleBroken;

        private Action<Triangle, ExColNode> m_OnTriangleEaten;

        private Action<int> m_OnUserEvolved;

        /// <summary>
        /// Kept in a field so Begin and End register and unregister the same delegate.
        /// </summary>
        private ExTask.TASK m_UpdateDummyJoint;

        internal ExNode Root
        {
            get { return m_Root; }
        }

        internal ExNode Dummy
        {
            get { return m_Dummy; }
        }

        internal ExActorNode Model
        {
            get { return m_Model; }
        }

        internal EnemyContent EnemyContent
        {
            get { return m_Content; }
        }

        internal EnemyTip m_Tip;

        public string GetModelName()
        {
            return m_Content.NAME;
        }

        /// <summary>
        /// A null or empty name resets the machine instead of selecting a state.
        /// </summary>
        public void SetState(string state)
        {
            if (string.IsNullOrEmpty(state))
            {
                m_FSM.ResetState();
                return;
            }

            m_FSM.SetState(state);
        }

        public Vector3 GetDirection()
        {
            return m_Direction;
        }

        public int GetScore()
        {
            return m_Content.SCORE;
        }

        public Item.Type ItemType
        {
            get { return m_ItemType; }
        }

        public virtual Vector3 GetPos()
        {
            return m_Root.GetWorldPosition();
        }

        public virtual float GetRadius()
        {
            return m_Content.INNER_COL_RADIUS;
        }


        /// <summary>
        /// The base returns MAX; subclasses such as Enemy_1 return their own source, which
        /// SendScore uses for the score statistics.
        /// </summary>
        public virtual ScoreData.Source GetScoreType()
        {
            return ScoreData.Source.MAX;
        }

        /// <summary>
        /// Step order matters: the content record must exist before LoadModel and SetCollision,
        /// SetCollision attaches to the model and joint that LoadModel builds, and LoadAction must
        /// run before Begin registers messages. When test is true, content and model are read from
        /// the test folders.
        /// </summary>
        public virtual void Init(string type, bool test)
        {
            if(test)
                m_Content = ExSingleton<ExContent>.Instance.LoadFromFile<EnemyContent>("Test\\Enemies\\" + type);
            else
                m_Content = ExSingleton<ExContent>.Instance.Load<EnemyContent>("Enemies\\" + type);
            LoadModel(test);
            SetCollision();
            LoadFSM();
            LoadAction();
            LoadTip();

            m_UpdateDummyJoint = UpdateDummyJoint;
        }

        /// <summary>
        /// An enemy counts as waiting in the pool whenever its root is detached, which Show(false)
        /// in End causes.
        /// </summary>
        public virtual bool IsWaiting()
        {
            return m_Root.Parent == null;
        }

        protected virtual void LoadModel(bool test)
        {
            m_Root = new ExNode("EnemyRootNode");

            if(test)
                m_Model = ExSingleton<ExContent>.Instance.LoadFromFile<ExActorNode>("Test\\" + m_Content.NAME);
            else
                m_Model = ExSingleton<ExContent>.Instance.Load<ExActorNode>(m_Content.NAME);
            m_Model.Interpolation = ExInterpolationMode.Linear;
            // Initial facing comes from the first entry of DIRECTIONS, the same table that Steer
            // uses for correction.
            m_Model.SetLocalRotate(m_Content.DIRECTIONS[0]);
            m_Model.SetLocalScale(m_Content.SCALE);
            m_Root.AttachChild(m_Model);

            ExSingleton<NextGenUtil>.Instance.TagNode(m_Model, RenderTag.Glow);

            m_Dummy = new ExNode("EnemyDummyNode");

            m_DummyJoint = new ExNode("EnemyDummyJointNode");

            m_Root.AttachChild(m_Dummy);

            // The joint tracker stays attached to the scene even while the root is detached
            // between uses.
            ExScene.Render.AttachChild(m_DummyJoint);

            if (test)
                m_Shader = new EnemyShader(m_Model, ExSingleton<ExContent>.Instance.Load<Texture2D>("Test\\" + m_Content.GLOSSMAP));
            else
                m_Shader = new EnemyShader(m_Model, ExSingleton<ExContent>.Instance.Load<Texture2D>(m_Content.GLOSSMAP));
        }

        protected virtual void LoadFSM()
        {
            m_FSM = new ExFSM(true);

            m_FSM.AddState(STATE_TRAPPED, EnterTrapped, UpdateTrapped, LeaveTrapped);
            m_FSM.AddState(STATE_DIE, EnterDie, UpdateDie, LeaveDie);
        }

        protected virtual void LoadAction()
        {
            m_OnTriangleCreate = OnTriangleCreate;
            m_OnTriangleGuide = OnTriangleGuide;
            m_OnTriangleShrink = OnTriangleShrink;
            m_OnTriangleBroken = OnTriangleBroken;
            m_OnTriangleEaten = OnTriangleEaten;
            m_OnUserEvolved = OnUserEvolved;
        }

        protected void LoadTip()
        {
            m_Tip = new EnemyTip(m_Root, TutorialTip.DEFAULT_TIP_SCALE, EnemyTip.TIP_POS);
        }

        protected virtual void SetCollision()
        {
            m_InnerColNode = new ExColNode("EnemyInnerColNode");
            m_OuterColNode = new ExColNode("EnemyOutterColNode");

            m_InnerColNode.SetColSolid(new ExColSphere("EnemyInnerColSphere", m_Content.INNER_COL_CENTER, m_Content.INNER_COL_RADIUS));
            m_OuterColNode.SetColSolid(new ExColSphere("EnemyOutterColSphere", m_Content.OUTER_COL_CENTER, m_Content.OUTER_COL_RADIUS));

            m_EnemyTriangleSlider = new ExColSlide(m_Root);
            m_EnemyTriangleBombSlider = new ExColSlide(m_Root);
            m_EnemyEnemySlider = new ExColSlide(m_Root);
            m_BombEnemyCallback = new ExColCallBack(OnColBomb);
            
            m_Model.AttachChild(m_OuterColNode);
            // The inner sphere rides the named joint so it follows the animation, while the outer
            // sphere follows the whole model.
            m_Model.GetJointNode(m_Content.INNER_COL_JOINT).AttachChild(m_InnerColNode);
        }

        /// <summary>
        /// Each message name is paired with the same delegate field in both branches, so disabling
        /// removes exactly what enabling added.
        /// </summary>
        protected virtual void RegisterMessages(bool enable)
        {
            if(enable)
            {
                ExSingleton<ExMessenger>.Instance.Register("MSG_TRIANGLE_CREATE", m_OnTriangleCreate);
                ExSingleton<ExMessenger>.Instance.Register("MSG_TRIANGLE_GUIDE", m_OnTriangleGuide);
                ExSingleton<ExMessenger>.Instance.Register("MSG_TRIANGLE_SHRINK", m_OnTriangleShrink);
                ExSingleton<ExMessenger>.Instance.Register("MSG_TRIANGLE_BROKEN", m_OnTriangleBroken);
                ExSingleton<ExMessenger>.Instance.Register("MSG_TRIANGLE_EATEN", m_OnTriangleEaten);
                ExSingleton<ExMessenger>.Instance.Register("MSG_USER_EVOLVED", m_OnUserEvolved);
            }
            else
            {
                ExSingleton<ExMessenger>.Instance.UnRegister("MSG_TRIANGLE_CREATE", m_OnTriangleCreate);
                ExSingleton<ExMessenger>.Instance.UnRegister("MSG_TRIANGLE_GUIDE", m_OnTriangleGuide);
                ExSingleton<ExMessenger>.Instance.UnRegister("MSG_TRIANGLE_SHRINK", m_OnTriangleShrink);
                ExSingleton<ExMessenger>.Instance.UnRegister("MSG_TRIANGLE_BROKEN", m_OnTriangleBroken);
                ExSingleton<ExMessenger>.Instance.UnRegister("MSG_TRIANGLE_EATEN", m_OnTriangleEaten);
                ExSingleton<ExMessenger>.Instance.UnRegister("MSG_USER_EVOLVED", m_OnUserEvolved);
            }
        }
        
        public virtual void Begin(Vector3 pos)
        {
            m_Root.SetLocalTranslate(pos);

            // Starts the per-frame joint tracking; End unregisters it.
            ExSingleton<ExTask>.Instance.Register(m_UpdateDummyJoint);

            // Collision Test Start Location: InvalidPreviousPosition.
            if(m_OuterColNode != null)
                m_OuterColNode.ColSolid.InvalidatePreviousPosition();

            if(m_InnerColNode != null)
                m_InnerColNode.ColSolid.InvalidatePreviousPosition();

            // A reused instance starts untargeted and tied to no triangle.
            m_Targeted = false;

            m_Triangle = null;

            Show(true);

            EnableCollision(true);

            RegisterMessages(true);

            if(m_Shader != null)
                m_Shader.Begin();

            if (m_Tip != null)
                m_Tip.Begin();
        }

        /// <summary>
        /// Undoes Begin. It is called from EnterDie and from the reset in OnTriangleBroken as well
        /// as from outside. It leaves m_ItemType and m_Triangle as they are.
        /// </summary>
        public virtual void End()
        {
            Show(false);

            m_FSM.ResetState();

            EnableCollision(false);

            ExSingleton<ExTask>.Instance.UnRegister(m_UpdateDummyJoint);

            RegisterMessages(false);

            // Stops the target marker and the item glow, each on the node it was played on.
            StopEffect();

            if (m_Shader != null)
                m_Shader.End();

            if (m_Tip != null)
                m_Tip.End(false);
        }

        public void EndTip(bool immediately)
        {
            if(m_Tip != null)
                m_Tip.End(immediately);
        }

        protected virtual void StopEffect()
        {
            StopTargetEffect();
            StopItemEffect();
        }

        /// <summary>
        /// Stops the glow on the dummy joint it was played on and drops the reference, so a second
        /// call does nothing.
        /// </summary>
        protected virtual void StopItemEffect()
        {
            if(m_ItemEffect != null)
            {
                m_ItemEffect.Stop(m_DummyJoint);
                m_ItemEffect = null;
            }
        }

        /// <summary>
        /// Stops the marker on the root and drops the reference, so repeated calls are harmless.
        /// </summary>
        protected virtual void StopTargetEffect()
        {
            if(m_TargetEffect != null)
            {
                m_TargetEffect.Stop(m_Root);
                m_TargetEffect = null;
            }
        }

        protected void Show(bool bShow)
        {
            if (bShow)
            {
                ExScene.Render.AttachChild(m_Root);
            }
            else
            {
                ExScene.Render.DetachChild(m_Root);
            }
        }

        /// <summary>
        /// The inner sphere is placed into id 2 and the outer into id 6. Contacts from ids 7, 12
        /// and 6 slide the root away, and contacts from id 11 run OnColBomb.
        /// </summary>
        protected virtual void EnableCollision(bool enable)
        {
            if (enable)
            {
                m_InnerColNode.AddIntoID(2);
                m_OuterColNode.AddIntoID(6);

                m_OuterColNode.AddFromID(7, m_EnemyTriangleSlider);
                m_OuterColNode.AddFromID(12, m_EnemyTriangleBombSlider);
                m_OuterColNode.AddFromID(6, m_EnemyEnemySlider);
                m_OuterColNode.AddFromID(11, m_BombEnemyCallback);
            }
            else
            {
                // Mirrors every id added above, so an ended enemy drops out of all of them.
                m_InnerColNode.RemoveIntoID(2);
                m_OuterColNode.RemoveIntoID(6);
                
                m_OuterColNode.RemoveFromID(7);
                m_OuterColNode.RemoveFromID(12);
                m_OuterColNode.RemoveFromID(6);
                m_OuterColNode.RemoveFromID(11);
            }
        }

        public virtual void SetItemType(Item.Type type)
        {
            m_ItemType = type;

            // Snaps the dummy joint to the joint position before an effect is attached to it; the
            // time argument is not read, so null is accepted.
            UpdateDummyJoint(null);

            switch (type)
            {
                case Item.Type.CP:
                    m_ItemEffect = ExSingleton<EffectMan>.Instance.GetEffect(GameEffect.Type.ITEM_ENEMY_GLOW_GREEN) as EnemyIndicatorEffect;
                    m_ItemEffect.Play(m_DummyJoint, Vector3.Zero, GetRadius());
                    break;

                case Item.Type.BOMB:
                    m_ItemEffect = ExSingleton<EffectMan>.Instance.GetEffect(GameEffect.Type.ITEM_ENEMY_GLOW_YELLOW) as EnemyIndicatorEffect;
                    m_ItemEffect.Play(m_DummyJoint, Vector3.Zero, GetRadius());
                    break;

                case Item.Type.LIFE:
                    m_ItemEffect = ExSingleton<EffectMan>.Instance.GetEffect(GameEffect.Type.ITEM_ENEMY_GLOW_BLUE) as EnemyIndicatorEffect;
                    m_ItemEffect.Play(m_DummyJoint, Vector3.Zero, GetRadius());
                    break;

                // EVOLUTION, SCORE, BOSS_EP and NONE get no glow, and any glow from an earlier
                // type is stopped.
                default:
                    StopItemEffect();
                    break;
            }
        }

        protected virtual void EnterDie()
        {
            ExSingleton<ExMessenger>.Instance.Send("MSG_ENEMY_DIE", this);

            // Uses the runtime subclass name, which is also passed unchanged as the achievement id
            // for the listed types.
            string strEnemyType = GetType().Name;

            if (strEnemyType.Equals("Enemy_2") || strEnemyType.Equals("Enemy_3") || strEnemyType.Equals("Enemy_16") || strEnemyType.Equals("Enemy_14") || strEnemyType.Equals("Enemy_6") || strEnemyType.Equals("Enemy_17") || strEnemyType.Equals("Enemy_4") || strEnemyType.Equals("Enemy_18") || strEnemyType.Equals("Enemy_7") || strEnemyType.Equals("Enemy_9") || strEnemyType.Equals("Enemy_12"))
            {
                TrinoSteamWrapper.UnlockAchievements(strEnemyType);
            }

            // Once level time is over, the kill still explodes and ends but adds no score.
            if (!ExSingleton<LevelMan>.Instance.IsTimeOver)
                SendScore();

            PlayExplosionEffect();

            // End runs after the effects, which read GetPos for their placement.
            End();
        }

        /// <summary>
        /// The combo bonus is SCORE times one less than the combo count, or zero for counts of 0 or
        /// 1. For example, SCORE 50 and count 3 give nCombo 100, so 150 is sent, while the stats
        /// record 50 under this enemy's source and 100 under Combo.
        /// </summary>
        protected void SendScore()
        {
            int nCombo = m_Content.SCORE * ((ExSingleton<Combo>.Instance.Count > 1) ?
                                                        (ExSingleton<Combo>.Instance.Count-1) : 0);
            
            ExSingleton<ExMessenger>.Instance.Send("MSG_SCORE_UPDATE", m_Content.SCORE + nCombo);

            ExSingleton<ScoreData>.Instance.AddScoreStat(GetScoreType(), m_Content.SCORE);
            ExSingleton<ScoreData>.Instance.AddScoreStat(ScoreData.Source.Combo, nCombo);

            ScoreEffect effect = ExSingleton<EffectMan>.Instance.GetEffect(GameEffect.Type.SCORE) as ScoreEffect;
            effect.Play(GetPos(), m_Content.SCORE, ExSingleton<Combo>.Instance.Count);
        }

        /// <summary>
        /// A CP carrier uses the green pair whatever its score. Otherwise scores below 200 get the
        /// small flame and circle, and 200 or more the full-size pair: 150 gives small, 250 gives
        /// full. A smoke effect with an extra 0.35 argument follows in every case.
        /// </summary>
        protected void PlayExplosionEffect()
        {
            ParticleEffect effect;
            if(m_ItemType == Item.Type.CP)
            {
                effect = ExSingleton<EffectMan>.Instance.GetEffect(GameEffect.Type.EXPLOSION_BRIGHTFLAME_GREEN) as ParticleEffect;
                effect.Play(ExScene.Render, GetPos());
                effect = ExSingleton<EffectMan>.Instance.GetEffect(GameEffect.Type.EXPLOSION_FADECIRCLE_GREEN) as ParticleEffect;
                effect.Play(ExScene.Render, GetPos());
            }
            else if(GetScore() < 100)
            {
                effect = ExSingleton<EffectMan>.Instance.GetEffect(GameEffect.Type.EXPLOSION_BRIGHTFLAME_SMALL) as ParticleEffect;
                effect.Play(ExScene.Render, GetPos());
                effect = ExSingleton<EffectMan>.Instance.GetEffect(GameEffect.Type.EXPLOSION_FADECIRCLE_SMALL) as ParticleEffect;
                effect.Play(ExScene.Render, GetPos());
            }
            else if(GetScore() < 200)
            {
                effect = ExSingleton<EffectMan>.Instance.GetEffect(GameEffect.Type.EXPLOSION_BRIGHTFLAME_SMALL) as ParticleEffect;
                effect.Play(ExScene.Render, GetPos());
                effect = ExSingleton<EffectMan>.Instance.GetEffect(GameEffect.Type.EXPLOSION_FADECIRCLE_SMALL) as ParticleEffect;
                effect.Play(ExScene.Render, GetPos());
            }
            else if(GetScore() < 400)
            {
                effect = ExSingleton<EffectMan>.Instance.GetEffect(GameEffect.Type.EXPLOSION_BRIGHTFLAME) as ParticleEffect;
                effect.Play(ExScene.Render, GetPos());
                effect = ExSingleton<EffectMan>.Instance.GetEffect(GameEffect.Type.EXPLOSION_FADECIRCLE) as ParticleEffect;
                effect.Play(ExScene.Render, GetPos());
            }
            else
            {
                effect = ExSingleton<EffectMan>.Instance.GetEffect(GameEffect.Type.EXPLOSION_BRIGHTFLAME) as ParticleEffect;
                effect.Play(ExScene.Render, GetPos());
                effect = ExSingleton<EffectMan>.Instance.GetEffect(GameEffect.Type.EXPLOSION_FADECIRCLE) as ParticleEffect;
                effect.Play(ExScene.Render, GetPos());
            }

            effect = ExSingleton<EffectMan>.Instance.GetEffect(GameEffect.Type.EXPLOSION_SMOKE) as ParticleEffect;
            effect.Play(ExScene.Render, GetPos(), 0.35f);
        }

        protected virtual void UpdateDie(GameTime time)
        {
        }

        protected virtual void LeaveDie()
        {
        }

        /// <summary>
        /// A trapped enemy leaves collision and stops listening for guide planes, so it no longer
        /// slides or gets targeted. Its model turns half transparent and plays the death animation.
        /// </summary>
        protected virtual void EnterTrapped()
        {
            EnableCollision(false);

            ExSingleton<ExMessenger>.Instance.UnRegister("MSG_TRIANGLE_GUIDE", m_OnTriangleGuide);

            m_Model.SetAlphaBlending(ExAlphaBlendingMode.Translucent, true);
            m_Model.ColorScale = new Vector4(1f, 1f, 1f, 0.5f);

            m_Model.Play("death", true);

            m_Model.Speed = 1f;

            m_Tip.End(false);
        }

        protected virtual void UpdateTrapped(GameTime time)
        {
        }

        /// <summary>
        /// Restores full opacity and stops the animation; collision and the guide message come back
        /// only through the End and Begin reset in OnTriangleBroken.
        /// </summary>
        protected virtual void LeaveTrapped()
        {
            m_Model.SetAlphaBlending(ExAlphaBlendingMode.Translucent, false);
            m_Model.ColorScale = new Vector4(1f, 1f, 1f, 1f);
            m_Model.Stop();
        }

        /// <summary>
        /// An evolution item becomes a score item once the user has evolved; the argument is not
        /// read.
        /// </summary>
        protected virtual void OnUserEvolved(int nPointMax)
        {
            if (m_ItemType == Item.Type.EVOLUTION)
                m_ItemType = Item.Type.SCORE;

            m_Tip.End(false);
        }

        /// <summary>
        /// Only the triangle that trapped this enemy kills it; shrink messages for other triangles
        /// are ignored.
        /// </summary>
        protected virtual void OnTriangleShrink(Triangle triangle)
        {
            if(m_Triangle == triangle)
            {
                m_FSM.SetState(STATE_DIE);

                // If this enemy is killed by shadow bullet
                if (m_Triangle.IsShadow)
                    ExSingleton<ExMessenger>.Instance.Send("MSG_ENEMY_KILLED_BY_SHADOW");

                m_Triangle = null;
            }
        }

        /// <summary>
        /// Breaking the trapping triangle frees the enemy through a full End and Begin at its
        /// current position, which restores collision, messages and tip. Begin is virtual, so a
        /// subclass restarts its own state too. The type is saved because End stops the glow and
        /// SetItemType plays it again.
        /// </summary>
        protected virtual void OnTriangleBroken(Triangle triangle)
        {
            if(m_FSM.GetState() == STATE_TRAPPED && m_Triangle == triangle)
            {
                Item.Type type = m_ItemType;

                // Reset
                End();
                Begin(GetPos());

                SetItemType(type);
                m_Triangle = null;
            }
        }

        /// <summary>
        /// Being eaten is handled as if the triangle broke.
        /// </summary>
        protected virtual void OnTriangleEaten(Triangle triangle, ExColNode colNode)
        {
            OnTriangleBroken(triangle);
        }

        /// <summary>
        /// Clearing the item type before dying makes the explosion pick a score-based effect
        /// instead of the green one.
        /// </summary>
        protected virtual void OnColBomb(ref ExColInfo info)
        {
            m_ItemType = Item.Type.NONE;
            m_FSM.SetState(STATE_DIE);
        }

        /// <summary>
        /// Rotates the dummy toward m_Direction at the scaled angular speed, then orients the model
        /// from that rotation and the DIRECTIONS table.
        /// </summary>
        protected void Steer(GameTime time, float speed)
        {
            ModelDirection.Steer(time, m_Dummy, m_Direction, speed * Config.SPEED_SCALE);
            ModelDirection.Correction(m_Dummy.GetLocalRotate(), m_Model, m_Content.DIRECTIONS);
        }

        protected void LookAtTarget()
        {
            ModelDirection.LookAtTarget(m_Dummy, m_Direction);
        }

        /// <summary>
        /// Travels along the dummy's normalized Right axis at speed times Config.SPEED_SCALE, so
        /// the last Steer decides where Move goes.
        /// </summary>
        public void Move(GameTime time, float speed)
        {
            Vector3 direction = m_Dummy.GetLocalTransform().Right;
            direction.Normalize();
            direction *= speed * Config.SPEED_SCALE;

            ModelDirection.Move(time, m_Root, direction);
        }

        /// <summary>
        /// Runs each frame between Begin and End; returning Continue keeps it registered.
        /// </summary>
        protected virtual ExTask.ReturnType UpdateDummyJoint(GameTime time)
        {
            m_DummyJoint.SetLocalTranslate(m_Model.GetJointNode(m_Content.INNER_COL_JOINT).GetWorldPosition());

            return ExTask.ReturnType.Continue;
        }

        /// <summary>
        /// Traps the enemy if the guide marked it or if its outer sphere center lies inside the
        /// triangle with zero margin; an enemy already trapped keeps its first triangle.
        /// </summary>
        protected virtual void OnTriangleCreate(Triangle triangle)
        {
            if(m_Targeted || triangle.CheckInside(m_OuterColNode.GetWorldPosition(), 0f))
            {
                if(m_FSM.GetState() != STATE_TRAPPED)
                {
                    m_Triangle = triangle;

                    triangle.EnemyTrapped = true;

                    m_Targeted = false;

                    StopTargetEffect();

                    m_FSM.SetState(STATE_TRAPPED);
                }
            }
        }

        /// <summary>
        /// Keeps m_Targeted and the target marker in step with whether the enemy is inside the
        /// guide planes, starting or stopping the marker only when that changes.
        /// </summary>
        protected virtual void OnTriangleGuide(List<Plane> listPlane)
        {
            // Already trapped enemy doesn't guide the new triangle
            if(m_FSM.GetState() == STATE_TRAPPED)
                return;

            if(!CheckInsideGuideTriangle(listPlane))
            {
                // If this enemy was in the previous guide range,
                // stop the target effect
                if(m_Targeted)
                {
                    StopTargetEffect();
                    m_Targeted = false;
                }

                return;
            }
            else
            {
                // If this enemy is in the new guide range,
                // play the target effect
                if(!m_Targeted)
                {
                    PlayTargetEffect();
                    m_Targeted = true;
                }
            }
        }

        protected virtual void PlayTargetEffect()
        {
            m_TargetEffect = ExSingleton<EffectMan>.Instance.GetEffect(GameEffect.Type.TARGET) as EnemyIndicatorEffect;
            // The marker sits on the root at the inner sphere center, sized by the inner radius.
            m_TargetEffect.Play(m_Root, m_Content.INNER_COL_CENTER, GetRadius());
        }

        /// <summary>
        /// Inside means the outer sphere center has a non-negative signed distance to every plane,
        /// so one negative plane rejects it; an empty list counts as outside.
        /// </summary>
        protected bool CheckInsideGuideTriangle(List<Plane> listPlane)
        {
            if (listPlane.Count == 0)
                return false;

            foreach (Plane iter in listPlane)
                if (iter.DotCoordinate(m_OuterColNode.GetWorldPosition()) < 0)
                    return false;

            return true;
        }
    }

}
