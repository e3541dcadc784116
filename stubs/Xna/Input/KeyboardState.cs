// Stand-in for XNA 3.1's Microsoft.Xna.Framework.Input.KeyboardState, written from the project's calls.
namespace Microsoft.Xna.Framework.Input
{
	public struct KeyboardState
	{
		// One bit per virtual-key code, 0 to 255.
		private ulong keys0, keys1, keys2, keys3;

		internal KeyboardState(bool[] keysDown)
		{
			keys0 = keys1 = keys2 = keys3 = 0;
			for (int i = 0; i < keysDown.Length; i++)
			{
				if (keysDown[i])
				{
					ulong bit = 1UL << (i & 63);
					switch (i >> 6)
					{
						case 0: keys0 |= bit; break;
						case 1: keys1 |= bit; break;
						case 2: keys2 |= bit; break;
						default: keys3 |= bit; break;
					}
				}
			}
		}

		public bool IsKeyUp(Keys key)
		{
			int i = (int)key & 0xFF;
			ulong keys = i < 64 ? keys0 : i < 128 ? keys1 : i < 192 ? keys2 : keys3;
			return (keys & (1UL << (i & 63))) == 0;
		}
	}
}
