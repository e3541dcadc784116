/*
 * A pooled triangular bomb that, once placed with Begin, plays a start animation, then an explode
 * phase with particle effects, messages and sounds, and finally takes itself out of the scene.
 * LoadContent must run first. It builds the model under a root node, a three-state machine, one
 * collision plane segment per triangle edge hung on the model's "rootPoint" joint, a timed
 * explode-to-die sequence and a per-frame collision task. While the bomb is active, that task
 * re-reads the three "point" bones so the segments follow the animated edges. End detaches the
 * root from the render scene, stops effects and unregisters the task.
 */
using Microsoft.Xna.Framework;

using ExEngine;
using ExEngine.SceneGraph;
using ExEngine.Graphics;
using ExEngine.Helper;

namespace GarteRio
{
    public class Bomb
    {
        public  static int POOL_COUNT { get { return 3; } }

        private const string    STATE_START   = "STATE_START";
        private const string    STATE_EXPLODE = "STATE_EXPLODE";
        private const string    STATE_DIE     = "STATE_DIE";

        private const string    MODEL_FILE = @"Models\bomb\triBomb";
        private static Vector3  ROTATION   = new Vector3(0.0f, 180.0f, 0.0f);
        /// <summary>
        /// Length of the wait in the explode phase before LoadInterval's sequence switches the
        /// state machine to STATE_DIE.
        /// </summary>
        private const float     EXPLODE_TIME = 1.0f;
        private const float     SCALE = 2.5f;
        /// <summary>
        /// Playback speed for the "start" animation only; LeaveStart puts the speed back to 1.0.
        /// </summary>
        private const float START_ANI_RATE = 3.0f;

        private const int       COLLISION_PRIORITY = 100;

        private ExFSM                       m_FSM;
        private ExNode                      m_Root;
        private ExActorNode                 m_Model;
        /// <summary>
        /// Triangle corners taken from bones "point1".."point3", with Z forced to 0; ResetJointList
        /// rebuilds them.
        /// </summary>
        private System.Collections.Generic.List<Vector3> m_listJoints;

        /// <summary>
        /// One collision node per triangle edge; entry i runs from corner i to the next corner.
        /// </summary>
        private System.Collections.Generic.List<ExColNode> m_ListColNode;

        private ExSequence                  m_ExplodeInv;
        private ExTask.TASK                 m_UpdateCollision;
        private ParticleEffect              m_EffectRay;
        private ParticleEffect              m_EffectFlash;

        #region Public Function

        /// <summary>
        /// The bomb counts as idle when its root has no parent.
        /// </summary>
        public bool IsReady()
        {
            return m_Root.Parent == null;
        }

        /// <summary>
        /// Order matters: LoadInterval needs m_FSM from LoadFSM, and SetCollision needs m_Model
        /// from LoadModel.
        /// </summary>
        public void LoadContent()
        {
            this.LoadModel();
            this.LoadFSM();
            this.SetCollision();
            this.LoadInterval();
            this.LoadAction();
        }

        protected void LoadModel()
        {
            this.m_Root = new ExNode("ItemRootNode");

            this.m_Model = ExSingleton<ExContent>.Instance.Load<ExActorNode>(Bomb.MODEL_FILE);
            this.m_Model.SetLocalRotate(Bomb.ROTATION);
            this.m_Model.SetLocalScale(Bomb.SCALE);
            this.m_Model.SetAlphaBlending(ExAlphaBlendingMode.Overwrite, true);

            this.m_Root.AttachChild(this.m_Model);
        }

        protected void LoadFSM()
        {
            this.m_FSM = new ExFSM(true);

            this.m_FSM.AddState(Bomb.STATE_START, this.EnterStart, this.UpdateStart, this.LeaveStart);        
            this.m_FSM.AddState(Bomb.STATE_EXPLODE, this.EnterExplode, this.UpdateExplode, this.LeaveExplode);
            this.m_FSM.AddState(Bomb.STATE_DIE, this.EnterDie, this.UpdateDie, this.LeaveDie);
        }

        private void SetCollision()
        {
            this.m_listJoints = new System.Collections.Generic.List<Vector3>();

            this.ResetJointList();

            // The cross product of two edges gives the triangle's winding, e.g. corners
            // (0,0),(1,0),(0,1) give (1,0,0)×(0,1,0) = UnitZ, so isFrontFace is false and
            // NormalDir is 1.
            Vector3 v01 = m_listJoints[1] - m_listJoints[0];
            Vector3 v02 = m_listJoints[2] - m_listJoints[0];

            Vector3 v0102 = Vector3.Cross(v01, v02);
            v0102.Normalize();

            bool isFrontFace = (ExMathHelper.Equals(v0102, Vector3.UnitZ) == false);
            float NormalDir = (isFrontFace) ? -1.0f : 1.0f;

            this.m_ListColNode = new System.Collections.Generic.List<ExColNode>();

            for (int i = 0; i != m_listJoints.Count; ++i)
            {
                ExColNode colNode = new ExColNode("BombColNode" + i);

                ExColPlaneSegment planeSeg = new ExColPlaneSegment("ColBombPlaneSegment", Vector3.Zero, Vector3.Zero, Vector3.UnitX);
                planeSeg.Origin = m_listJoints[i];
                planeSeg.Destination = m_listJoints[(i + 1) % Point.MAX];
                // Edge × UnitZ lies in the XY plane at right angles to the edge, e.g. edge (1,0,0)
                // gives (0,-1,0), away from the example triangle; NormalDir flips it for the
                // opposite winding so every edge's normal faces the same side.
                planeSeg.Normal = Vector3.Cross(planeSeg.Destination - planeSeg.Origin, Vector3.UnitZ) * NormalDir;
                planeSeg.Normal.Normalize();

                colNode.SetColSolid(planeSeg);

                this.m_ListColNode.Add(colNode);
                // Hanging the nodes under the model's joint makes them move with the bomb.
                this.m_Model.GetJointNode("rootPoint").AttachChild(colNode);
            }
        }

        private void LoadAction()
        {
            // Kept in a field so Register in Begin and UnRegister in End get the same delegate
            // instance.
            this.m_UpdateCollision = this.UpdateCollision;
        }

        private void LoadInterval()
        {
            // After EXPLODE_TIME the sequence calls m_FSM.SetState(STATE_DIE), whose EnterDie runs
            // End.
            this.m_ExplodeInv = new ExSequence
            (
                new ExWaitInterval(Bomb.EXPLODE_TIME),
                new ExFuncInterval<string>(this.m_FSM.SetState, Bomb.STATE_DIE)
            );
        }

        protected void Show(bool show)
        {
            if (show) { ExScene.Render.AttachChild(this.m_Root); }
            else { ExScene.Render.DetachChild(this.m_Root); }
        }

        /// <summary>
        /// Places and shows the bomb, clears each segment's stored previous position before the new
        /// placement, enables collision, enters STATE_START and starts per-frame segment updates.
        /// </summary>
        public void Begin(Vector3 pos)
        {
            this.m_Root.SetLocalTranslate(pos);
            this.Show(true);
            this.ResetCollision();
            this.EnableBombCollsion(true);

            this.m_FSM.SetState(Bomb.STATE_START);
            ExSingleton<ExTask>.Instance.Register(m_UpdateCollision);
        }

        /// <summary>
        /// Runs from EnterDie or from outside; the effect fields are only set once the explode
        /// state was entered, hence the null checks.
        /// </summary>
        public void End()
        {
            Show(false);
            this.m_FSM.ResetState();
            this.EnableBombCollsion(false);
            this.m_ExplodeInv.Stop();
            
            if (this.m_EffectRay != null)
            {
                this.m_EffectRay.Stop(this.m_Root);
                this.m_EffectRay = null;
            }

            if (this.m_EffectFlash != null)
            {
                this.m_EffectFlash.Stop(this.m_Root);
                this.m_EffectFlash = null;
            }

            ExSingleton<ExTask>.Instance.UnRegister(m_UpdateCollision);
        }

        private void ResetCollision()
        {
            for (int i = 0; i < m_ListColNode.Count; ++i)
            {
                m_ListColNode[i].ColSolid.InvalidatePreviousPosition();
            }
        }

        private void EnableBombCollsion(bool enable)
        {
            if (enable)
            {
                foreach (ExColNode colNode in this.m_ListColNode)
                {
                    // Enabling and disabling use the same ID so the two calls pair up.
                    colNode.AddIntoID(11);
                }
            }
            else
            {
                foreach (ExColNode colNode in this.m_ListColNode)
                {
                    colNode.RemoveIntoID(11);
                }
            }
        }

        private void ResetJointList()
        {
            this.m_listJoints.Clear();

            // Only X and Y of each bone's local translation are kept, so the triangle lies flat
            // and edge × UnitZ stays in its plane.
            Matrix localTr = this.m_Model.CalculateLocalBoneTransform("point1");
            this.m_listJoints.Add(new Vector3(localTr.Translation.X, localTr.Translation.Y, 0.0f));

            localTr = this.m_Model.CalculateLocalBoneTransform("point2");
            this.m_listJoints.Add(new Vector3(localTr.Translation.X, localTr.Translation.Y, 0.0f));

            localTr = this.m_Model.CalculateLocalBoneTransform("point3");
            this.m_listJoints.Add(new Vector3(localTr.Translation.X, localTr.Translation.Y, 0.0f));
        }

        /// <summary>
        /// Returning Continue keeps the task running each frame until End unregisters it; the
        /// modulus by Count links corner 2 back to corner 0.
        /// </summary>
        private ExTask.ReturnType UpdateCollision(GameTime time)
        {
            this.ResetJointList();

            for (int i = 0; i != this.m_ListColNode.Count; ++i)
            {
                // Relies on ColSolid being the plane segment that SetCollision assigned.
                ExColPlaneSegment ps = this.m_ListColNode[i].ColSolid as ExColPlaneSegment;
                ps.Origin       = m_listJoints[i];
                ps.Destination  = m_listJoints[(i + 1) % this.m_listJoints.Count];
            }
            return ExTask.ReturnType.Continue;
        }
        #endregion

        #region State
        private void EnterStart()
        {
            // Not looped, so UpdateStart can poll IsPlaying and move on once the clip ends.
            this.m_Model.Play("start", false);
            this.m_Model.Speed = Bomb.START_ANI_RATE;
            ExSingleton<SoundMan>.Instance.PlaySoundFX(SoundMan.SoundFX_Type.TRIANGLE_BOMB_CALLOUT);
        }

        private void UpdateStart(GameTime time)
        {
            if (this.m_Model.IsPlaying == false)
            {
                this.m_FSM.SetState(Bomb.STATE_EXPLODE);
            }
        }

        private void LeaveStart()
        {
            // Speed is reset so the "grow" clip in the explode state plays at its normal rate.
            this.m_Model.Stop();
            this.m_Model.Speed = 1.0f;
        }

        private void EnterExplode()
        {
            this.m_Model.Play("grow", false);
            this.EnableBombCollsion(true);

            // Starts the timer that later ends the explode state.
            this.m_ExplodeInv.Play();

            ExSingleton<ExMessenger>.Instance.Send("MSG_BOMB_EXPLODE");

            // Kept in fields so End can stop these effects on this root.
            this.m_EffectRay = ExSingleton<EffectMan>.Instance.GetEffect(GameEffect.Type.TRI_BOMB_RAY) as ParticleEffect;
            this.m_EffectRay.Play(this.m_Root,Vector3.Zero);

            this.m_EffectFlash = ExSingleton<EffectMan>.Instance.GetEffect(GameEffect.Type.TRI_BOMB_FLASH) as ParticleEffect;
            this.m_EffectFlash.Play(this.m_Root, Vector3.Zero);

            ExSingleton<SoundMan>.Instance.PlaySoundFX(SoundMan.SoundFX_Type.TRIANGLE_BOMB_BLOW);
        }
        private void UpdateExplode(GameTime time)
        {
        }
        /// <summary>
        /// Runs on the switch to STATE_DIE: stops the timer and collision and sends the finish
        /// message before EnterDie calls End.
        /// </summary>
        private void LeaveExplode()
        {
            this.m_Model.Stop();
            this.m_ExplodeInv.Stop();
            this.EnableBombCollsion(false);

            ExSingleton<ExMessenger>.Instance.Send("MSG_BOMB_EXPLODE_FINISH");
        }

        private void EnterDie()
        {
            this.End();
        }
        private void UpdateDie(GameTime time)
        {
        }
        private void LeaveDie()
        {
        }
        #endregion
    }
}
