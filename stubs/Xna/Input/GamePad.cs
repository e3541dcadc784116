// Stand-in for XNA 3.1's Microsoft.Xna.Framework.Input.GamePad, written from the project's calls.
namespace Microsoft.Xna.Framework.Input
{
	/// <summary>
	/// No pad is connected.
	/// </summary>
	public static class GamePad
	{
		public static GamePadState GetState(PlayerIndex playerIndex)
		{
			return new GamePadState();
		}

		public static bool SetVibration(PlayerIndex playerIndex, float leftMotor, float rightMotor)
		{
			return false;
		}
	}
}
