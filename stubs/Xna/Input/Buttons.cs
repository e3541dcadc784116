// Stand-in for XNA 3.1's Microsoft.Xna.Framework.Input.Buttons, written from the project's calls.
using System;

namespace Microsoft.Xna.Framework.Input
{
	[Flags]
	public enum Buttons
	{
		DPadUp = 1,
		DPadDown = 2,
		DPadLeft = 4,
		DPadRight = 8,
		Start = 16,
		Back = 32,
		LeftStick = 64,
		RightStick = 128,
		LeftShoulder = 256,
		RightShoulder = 512,
		A = 4096,
		B = 8192,
		X = 16384,
		Y = 32768,
		LeftThumbstickLeft = 2097152,
		RightTrigger = 4194304,
		LeftTrigger = 8388608,
		LeftThumbstickUp = 268435456
	}
}
