// Stand-in for XNA 3.1's Microsoft.Xna.Framework.Audio.AudioCategory, written from the project's calls.
using System;

namespace Microsoft.Xna.Framework.Audio
{
	public struct AudioCategory : IEquatable<AudioCategory>
	{
		private readonly AudioEngine engine;
		private readonly string name;

		internal AudioCategory(AudioEngine engine, string name)
		{
			this.engine = engine;
			this.name = name;
		}

		public void SetVolume(float volume)
		{
			// Only records the volume; XNA's engine also applies it.
			engine.CategoryVolumes[name] = volume;
		}

		public bool Equals(AudioCategory other)
		{
			return engine == other.engine && name == other.name;
		}
	}
}
