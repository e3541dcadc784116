// Stand-in for XNA 3.1's Microsoft.Xna.Framework.Input.Keyboard, written from the project's calls.
namespace Microsoft.Xna.Framework.Input
{
	public static class Keyboard
	{
		/// <summary>
		/// The keys held on the game's window.
		/// </summary>
		public static KeyboardState GetState()
		{
			return new KeyboardState(GameForm.KeysDown);
		}
	}
}
