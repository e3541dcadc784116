// Stand-in for XNA 3.1's Microsoft.Xna.Framework.Input.Keys, written from the project's calls.
namespace Microsoft.Xna.Framework.Input
{
	/// <summary>
	/// Values are the Win32 virtual-key codes.
	/// </summary>
	public enum Keys
	{
		None = 0,
		Enter = 13,
		Escape = 27,
		Space = 32,
		Left = 37,
		Up = 38,
		Right = 39,
		Down = 40,
		A = 65,
		B = 66,
		D = 68,
		S = 83,
		W = 87,
		X = 88,
		Z = 90,
		F1 = 112,
		F2 = 113,
		LeftShift = 160,
		RightShift = 161
	}
}
