// Stand-in for XNA 3.1's Microsoft.Xna.Framework.Input.ButtonState, written from the project's calls.
namespace Microsoft.Xna.Framework.Input
{
	public enum ButtonState
	{
		Released = 0,
		Pressed = 1
	}
}
