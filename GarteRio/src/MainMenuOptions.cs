/*
 * An options screen shown from the main menu. Its constructor builds the shared Options scene,
 * actions and intervals. On entry it clears the menu's character and title and shows only the B
 * prompt. It hangs its root under the menu's MenuSliceRoot and returns the menu to STATE_MAIN when
 * B is pressed.
 */
using ExEngine;
using ExEngine.SceneGraph;
using ExEngine.Graphics;

using ExEngine.Helper;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace GarteRio
{
    class MainMenuOptions : Options
    {
        MainMenu mainMenu;
        public MainMenuOptions(MainMenu mainMenu)
        {
            this.mainMenu = mainMenu;
            SetupAudio();
            BuildScene();
            LoadActions();
            LoadIntervals();
        }
        public override void Enter()
        {
            this.mainMenu.SetCurrentCharacter(null);
            this.mainMenu.SetCurrentTitle(null);

            mainMenu.ShowButtonA(false);
            mainMenu.ShowButtonB(true);
            base.Enter();
        }
        
        protected override void OnBButtonDown()
        {
            base.OnBButtonDown();
            // Base handling runs first, and only then does the menu switch state.
            this.mainMenu.SetState("STATE_MAIN");
        }

        protected override void AttachCards(bool attach)
        {
            if (attach)
            {
                this.mainMenu.MenuSliceRoot.AttachChild(m_Root);
            }
            else
            {
                this.mainMenu.MenuSliceRoot.DetachChild(m_Root);
            }
        }
    }
}
