/*
 * Score board shown inside the main menu. On Enter it clears the menu's character and title and
 * shows only the B button. Pressing B returns the menu to STATE_MAIN, and the board's root is
 * parented under the menu's slice root.
 */
namespace GarteRio
{
	class MainMenuScoreBoard : ScoreBoard
	{
		MainMenu mainMenu;
		public MainMenuScoreBoard(MainMenu mainMenu)
		{
			this.mainMenu = mainMenu;

			BuildScene();

			LoadActions();
			LoadIntervals();
		}

		public override void Enter()
		{
			mainMenu.SetCurrentCharacter(null);
			mainMenu.SetCurrentTitle(null);
			mainMenu.ShowButtonA(false);
			mainMenu.ShowButtonB(true);
			
			base.Enter();
		}

		protected override void OnBButtonDown()
		{			
			base.OnBButtonDown();
			mainMenu.SetState(MainMenu.STATE_MAIN);
		}

		protected override void AttachCards(bool attach)
		{
			if(attach)
				mainMenu.MenuSliceRoot.AttachChild(m_Root);
			else
				mainMenu.MenuSliceRoot.DetachChild(m_Root);
		}
	}
}
