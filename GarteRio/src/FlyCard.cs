/*
 * Implements a menu state that shows one full-screen texture card. The card flies in from above on
 * Enter and out downward on Leave. Both moves share one 0.8-second interval whose endpoints are
 * reset before each play; the enter and leave sequences attach or detach the card and turn the B
 * button handler on or off around the flight. Either the B button or a mouse click on the exit
 * rectangle plays a press sound and returns the menu to "STATE_MAIN". Credits supplies the texture
 * and also sets rich presence.
 */
using ExEngine;
using ExEngine.SceneGraph;
using Microsoft.Xna.Framework;
using System;

namespace GarteRio
{
    class FlyCard : ExFSM.IState
    {
        private MainMenu mainMenu;
        private ExTextureCardNode m_Card;
        /// <summary>
        /// One interval shared by the enter and leave sequences; Enter and Leave rewrite its Start
        /// and End before playing.
        /// </summary>
        private ExGenInterval<Vector3> m_FlyInv;
        private ExSequence m_EnterInv;
        private ExSequence m_LeaveInv;

        private Action<Vector3, Vector3, float> m_OnFly;

        /// <summary>
        /// Held in a field so the same delegate instance is passed to both Register and UnRegister.
        /// </summary>
        private Action m_OnBButtonDown;

        public FlyCard(MainMenu mainMenu, string textureName)
        {
            this.mainMenu = mainMenu;
            BuildScene(textureName);
            LoadActions();
            // LoadActions must run before LoadIntervals, because m_OnFly is handed to the fly
            // interval when that interval is built.
            LoadIntervals();
        }

        public void BuildScene(string textureName)
        {
            var texture = ExSingleton<ExContent>.Instance.Load<Microsoft.Xna.Framework.Graphics.Texture2D>(textureName);

            m_Card = new ExTextureCardNode(texture);
            m_Card.SetAlphaBlending(ExEngine.Graphics.ExAlphaBlendingMode.AdditiveBlending, true);
            m_Card.SetRenderState(ExEngine.Graphics.ExRenderState.CullCounterClockwiseFace, false);
            m_Card.SetRenderState(ExEngine.Graphics.ExRenderState.DepthBufferEnable, false);
            
            float scaleY = 8.0f;
            // Height is fixed at 8 and width follows the texture's aspect ratio. For example, a
            // 1280x720 texture gives 8 * 1280 / 720 ≈ 14.22.
            float scaleX = scaleY * texture.Width / texture.Height;
            m_Card.SetLocalScaleX(scaleX);
            m_Card.SetLocalScaleY(scaleY);

        }

        private void LoadIntervals()
        {
            m_FlyInv = new ExGenInterval<Vector3>(m_OnFly, 0.8f, Vector3.Zero, Vector3.Zero);
            // Enter order: attach the card, fly, then enable B, so the button only works once the
            // card has arrived.
            m_EnterInv = new ExSequence(new ExFuncInterval<bool>(AttachCards, true), m_FlyInv, new ExFuncInterval(EnableKeys));
            // Leave order: disable B first, so it cannot trigger again during the exit flight,
            // then fly, then detach.
            m_LeaveInv = new ExSequence(new ExFuncInterval(DisableKeys), m_FlyInv, new ExFuncInterval<bool>(AttachCards, false));
        }

        private void LoadActions()
        {
            m_OnBButtonDown = OnBButtonDown;
            m_OnFly = OnFly;
        }

        public virtual void Enter()
        {
            // The card enters from 20 units above and settles at the origin; it is placed at the
            // start before playing so the first frame shows no jump.
            m_FlyInv.Start = new Vector3(0, 20, 0);
            m_FlyInv.End = new Vector3(0, 0, 0);
            m_Card.SetLocalTranslate(m_FlyInv.Start);
            
            mainMenu.SetCurrentCharacter(null);
            mainMenu.SetCurrentTitle(null);

            mainMenu.ShowButtonA(false);
            mainMenu.ShowButtonB(true);
            m_EnterInv.Play();
        }

        public virtual void Leave()
        {
            // The enter sequence is stopped first because it shares m_FlyInv, whose endpoints are
            // about to change.
            m_EnterInv.Stop();
            m_FlyInv.Start = new Vector3(0, 0, 0);
            m_FlyInv.End = new Vector3(0, -20, 0);
            m_LeaveInv.Play();
        }

        public void Update(GameTime time)
        {
            // The exit hit area comes from the rectangle configured for Credits and is used for
            // any FlyCard.
            var ExitBtn = Config.GetMouseRect(typeof(Credits));
            Microsoft.Xna.Framework.Point mousePos = new Microsoft.Xna.Framework.Point(Microsoft.Xna.Framework.Input.Mouse.GetState().X,
                                  Microsoft.Xna.Framework.Input.Mouse.GetState().Y);

            if (ExitBtn[0].Contains(mousePos))
            {
                Main.SetCursorGlow();

                // Mouse is NOT hidden
                if (Main.IsMouseLeftClicked())
                {    
                    // A click on the exit area does the same thing as pressing B.
                    OnBButtonDown();
                }
            }
        }

        private void EnableKeys()
        {
            ExSingleton<ExInput>.Instance.Register(User.Index, Microsoft.Xna.Framework.Input.Buttons.B, ExInput.HandlerType.Down, m_OnBButtonDown);
        }

        private void DisableKeys()
        {
            ExSingleton<ExInput>.Instance.UnRegister(User.Index, Microsoft.Xna.Framework.Input.Buttons.B, ExInput.HandlerType.Down, m_OnBButtonDown);
        }
        
        private void OnBButtonDown()
        {
            ExSingleton<SoundMan>.Instance.PlaySoundFX(SoundMan.SoundFX_Type.MENU_PRESS);
            mainMenu.SetState("STATE_MAIN");
        }

        private void AttachCards(bool attach)
        {
            if (attach)
            {
                mainMenu.MenuSliceRoot.AttachChild(m_Card);
            }
            else
            {
                mainMenu.MenuSliceRoot.DetachChild(m_Card);
            }
        }

        private void GoToMainMenuScreen()
        {
            ExSingleton<ExMessenger>.Instance.Send<string>("MSG_SET_STATE", "STATE_MAINMENU");
        }


        private void OnFly(Vector3 start, Vector3 end, float t)
        {
            // SmoothStep eases in and out between the endpoints as t runs through the interval.
            m_Card.SetLocalTranslate(Vector3.SmoothStep(start, end, t));
        }

    }

    class Credits : FlyCard
    {
        public Credits(MainMenu mainMenu) : base(mainMenu, "Images\\UI\\creditsHD") { }

        public override void Enter()
        {
            base.Enter();
            // Set after the base Enter, then reset to Default in Leave after the base Leave.
            User.SetRichPresence(Microsoft.Xna.Framework.GamerServices.GamerPresenceMode.CreditsScreen);
        }
        public override void Leave()
        {
            base.Leave();
            User.SetRichPresence(Microsoft.Xna.Framework.GamerServices.GamerPresenceMode.Default);
        }
        
    }
}
