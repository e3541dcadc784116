// Stand-in for XNA 3.1's Microsoft.Xna.Framework.Audio.WaveBank, written from the project's calls.
using System;

namespace Microsoft.Xna.Framework.Audio
{
	public class WaveBank : IDisposable
	{
		public WaveBank(AudioEngine audioEngine, string nonStreamingWaveBankFilename)
		{
		}

		public void Dispose()
		{
		}
	}
}
