/*
 * Keeps the render camera following the player's ship during play. The Camera singleton wraps a
 * scene-graph functor in a function pass registered as an update pass. The pass starts hidden and
 * is shown only between GameStart and GameEnd. While shown, each evaluation asks the messenger for
 * the ship position, then pans the camera's X and Y by that position times a configured scale.
 * ResetCamera glides the camera back to its configured translation, and panning waits until that
 * glide ends. LoadContent must run before Reset, because ResetCamera reads the loaded config.
 */
using System;
using Microsoft.Xna.Framework;
using ExEngine;
using ExEngine.Graphics;
using ExEngine.SceneGraph;

namespace GarteRio
{
    public class Camera : ExSingleton<Camera>
    {
        private ExFunctionPass      m_CamTravFuncPass;
        public ExFunctionPass       CameraUpdate    { get { return m_CamTravFuncPass; } }
        
        private CameraUpdateTraversal m_CamTravFunc;
        public ExPerspectiveCamera  Cam             { get { return m_CamTravFunc.Cam; } }
        public Vector3              Center          { get { return m_CamTravFunc.Center; } }
        
        public Camera()
        {
            m_CamTravFunc               = new CameraUpdateTraversal();
            m_CamTravFuncPass           = new ExFunctionPass("CameraUpdateTraversal", 100000, null, m_CamTravFunc);
            // The pass is hidden at creation, so no panning runs until GameStart unhides it.
            m_CamTravFuncPass.Hide      = true;

            ExSingleton<ExFunction>.Instance.AddUpdatePass(m_CamTravFuncPass);
        }

        public void LoadContent()
        {
            m_CamTravFunc.LoadContent();
        }

        public void GameStart()
        {
            m_CamTravFuncPass.Hide = false;
        }

        public void GameEnd()
        {
            // A running reset lerp is stopped first, so it can't keep moving the camera after
            // panning is zeroed and the pass is hidden.
            m_CamTravFunc.StopInterval();
            m_CamTravFunc.ResetPanning();
            m_CamTravFuncPass.Hide = true;
        }

        public void Reset()
        {
            m_CamTravFunc.ResetCamera();
        }

        public class CameraUpdateTraversal : ExSceneGraphFunctor
        {
            private CameraContent           m_Content;
            public ExPerspectiveCamera      Cam { get { return m_Camera; } }
            private ExPerspectiveCamera     m_Camera;
            public Vector3                  Center { get { return m_Camera.GetWorldPosition(); } }
            private Vector3                 m_ShipPos;
            private Action<Vector3>         m_OnShipPos;
            private ExLerpVector3           m_CameraResetInv;

            public CameraUpdateTraversal()
            {
                m_Camera           = ExSingleton<ExGraphics>.Instance.RenderCamera as ExPerspectiveCamera;
                m_OnShipPos        = OnShipPos;
                // The lerp writes straight into the camera's local translation; ResetCamera fills
                // in its start and end before each play.
                m_CameraResetInv    = new ExLerpVector3(m_Camera.SetLocalTranslate, 0.3f, Vector3.Zero, Vector3.Zero);
            }

            public void LoadContent()
            {
                m_Content = ExSingleton<ExContent>.Instance.Load<CameraContent>("Config\\Camera");
                ResetCamera();
            }

            public void ResetCamera()
            {
                // Stopping first lets a reset restart from wherever the camera is now, even
                // partway through an earlier glide.
                m_CameraResetInv.Stop();
                m_CameraResetInv.Start = m_Camera.GetLocalTranslate();
                m_CameraResetInv.End = m_Content.TRANSLATE;
                m_CameraResetInv.Play();

                m_Camera.SetLocalRotate(m_Content.ROTATE);
                m_Camera.AspectRatio = Config.WINDOW_WIDTH / (float)Config.WINDOW_HEIGHT;
            }

            private void RequstShipPos()
            {
                // The messenger gets the cached OnShipPos delegate, and OnShipPos stores the
                // position that Panning reads.
                ExSingleton<ExMessenger>.Instance.Send<Action<Vector3>>("MSG_REQ_SHIP_POS", m_OnShipPos);
            }

            public void OnShipPos(Vector3 pos)
            {
                m_ShipPos = pos;
            }

            public void ResetPanning()
            {
                // Only X and Y are zeroed; Z keeps whatever translation the reset gave it.
                m_Camera.SetLocalTranslateX(0);
                m_Camera.SetLocalTranslateY(0);
            }

            public void Panning()
            {
                // While the reset lerp plays, panning is skipped so the two don't both write the
                // translation.
                if (m_CameraResetInv.GetStatus() == ExInterval.Status.Play)
                {
                    return;
                }

                // For example, a ship at X 4 with a PANNING_SCALE of 0.5 puts the camera at X 2.
                m_Camera.SetLocalTranslateX(m_ShipPos.X * m_Content.PANNING_SCALE);
                m_Camera.SetLocalTranslateY(m_ShipPos.Y * m_Content.PANNING_SCALE);
            }

            public override void Evaluate(GameTime gameTime, ExNode node)
            {
                RequstShipPos();
                Panning();
            }

            public void StopInterval()
            {
                m_CameraResetInv.Stop();
            }
        }
    }
}
