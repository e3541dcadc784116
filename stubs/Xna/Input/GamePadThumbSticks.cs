// Stand-in for XNA 3.1's Microsoft.Xna.Framework.Input.GamePadThumbSticks, written from the project's calls.
namespace Microsoft.Xna.Framework.Input
{
	/// <summary>
	/// Sticks of a pad that is not connected: centred.
	/// </summary>
	public struct GamePadThumbSticks
	{
		public Vector2 Left
		{
			get { return Vector2.Zero; }
		}

		public Vector2 Right
		{
			get { return Vector2.Zero; }
		}
	}
}
