// Stand-in for XNA 3.1's Microsoft.Xna.Framework.Input.MouseState, written from the project's calls.
namespace Microsoft.Xna.Framework.Input
{
	/// <summary>
	/// Keeps only position and two buttons, while XNA also has the middle button, the extra buttons
	/// and the wheel.
	/// </summary>
	public struct MouseState
	{
		private int x;
		private int y;
		private ButtonState leftButton;
		private ButtonState rightButton;

		internal MouseState(int x, int y, ButtonState leftButton, ButtonState rightButton)
		{
			this.x = x;
			this.y = y;
			this.leftButton = leftButton;
			this.rightButton = rightButton;
		}

		public int X
		{
			get { return x; }
		}

		public int Y
		{
			get { return y; }
		}

		public ButtonState LeftButton
		{
			get { return leftButton; }
		}

		public ButtonState RightButton
		{
			get { return rightButton; }
		}
	}
}
