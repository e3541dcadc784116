// Stand-in for XNA 3.1's Microsoft.Xna.Framework.Input.Mouse, written from the project's calls.
using System.Windows.Forms;

namespace Microsoft.Xna.Framework.Input
{
	public static class Mouse
	{
		/// <summary>
		/// The cursor in the game window's client coordinates, and the buttons held.
		/// </summary>
		public static MouseState GetState()
		{
			GameForm form = GameForm.Current;
			if (form == null || form.IsDisposed)
			{
				return new MouseState();
			}
			System.Drawing.Point position = form.PointToClient(Control.MousePosition);
			return new MouseState(position.X, position.Y,
				GameForm.KeysDown[GameForm.VK_LBUTTON] ? ButtonState.Pressed : ButtonState.Released,
				GameForm.KeysDown[GameForm.VK_RBUTTON] ? ButtonState.Pressed : ButtonState.Released);
		}
	}
}
