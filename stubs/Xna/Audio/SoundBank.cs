// Stand-in for XNA 3.1's Microsoft.Xna.Framework.Audio.SoundBank, written from the project's calls.
using System;

namespace Microsoft.Xna.Framework.Audio
{
	public class SoundBank : IDisposable
	{
		public SoundBank(AudioEngine audioEngine, string filename)
		{
		}

		/// <summary>
		/// A new cue, prepared and not yet playing.
		/// </summary>
		public Cue GetCue(string name)
		{
			return new Cue();
		}

		public void PlayCue(string name)
		{
			GetCue(name).Play();
		}

		public void Dispose()
		{
		}
	}
}
