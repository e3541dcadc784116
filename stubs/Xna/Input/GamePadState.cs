// Stand-in for XNA 3.1's Microsoft.Xna.Framework.Input.GamePadState, written from the project's calls.
namespace Microsoft.Xna.Framework.Input
{
	/// <summary>
	/// The state of a pad that is not connected: nothing pressed, sticks centred.
	/// </summary>
	public struct GamePadState
	{
		public bool IsConnected
		{
			get { return false; }
		}

		public GamePadThumbSticks ThumbSticks
		{
			get { return new GamePadThumbSticks(); }
		}

		public bool IsButtonUp(Buttons button)
		{
			return true;
		}
	}
}
