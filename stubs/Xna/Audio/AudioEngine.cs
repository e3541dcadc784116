// Stand-in for XNA 3.1's Microsoft.Xna.Framework.Audio.AudioEngine, written from the project's calls.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Audio
{
	/// <summary>
	/// A device stand-in: it plays nothing and opens no file, and keeps the category volumes set.
	/// </summary>
	public class AudioEngine : IDisposable
	{
		internal readonly Dictionary<string, float> CategoryVolumes = new Dictionary<string, float>();

		public AudioEngine(string settingsFile)
		{
		}

		public AudioCategory GetCategory(string name)
		{
			return new AudioCategory(this, name);
		}

		public void Update()
		{
		}

		public void Dispose()
		{
		}
	}
}
