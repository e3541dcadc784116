// Stand-in for XNA 3.1's Microsoft.Xna.Framework.Input.KeyState, written from the project's calls.
namespace Microsoft.Xna.Framework.Input
{
	public enum KeyState
	{
		Up = 0,
		Down = 1
	}
}
