// Stand-in for XNA 3.1's Microsoft.Xna.Framework.Audio.Cue, written from the project's calls.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Audio
{
	/// <summary>
	/// A cue that sounds nothing; it keeps its state (playing until stopped, paused) and its
	/// variables.
	/// </summary>
	public sealed class Cue : IDisposable
	{
		private readonly Dictionary<string, float> variables = new Dictionary<string, float>();
		private bool isPlaying;
		private bool isPaused;
		private bool isStopped;
		private bool isDisposed;

		internal Cue()
		{
		}

		public bool IsDisposed
		{
			get { return isDisposed; }
		}

		/// <summary>
		/// Stopping is immediate here, so a cue is never seen stopping.
		/// </summary>
		public bool IsStopped
		{
			get { return isStopped; }
		}

		public bool IsStopping
		{
			get { return false; }
		}

		public bool IsPaused
		{
			get { return isPaused; }
		}

		/// <summary>
		/// A paused cue is still playing, as in XACT.
		/// </summary>
		public bool IsPlaying
		{
			get { return isPlaying; }
		}

		public float GetVariable(string name)
		{
			float value;
			variables.TryGetValue(name, out value);
			return value;
		}

		public void SetVariable(string name, float value)
		{
			variables[name] = value;
		}

		public void Pause()
		{
			isPaused = isPlaying;
		}

		public void Play()
		{
			isPlaying = true;
			isPaused = false;
			isStopped = false;
		}

		public void Resume()
		{
			isPaused = false;
		}

		public void Stop(AudioStopOptions options)
		{
			isPlaying = false;
			isPaused = false;
			isStopped = true;
		}

		public void Dispose()
		{
			Stop(AudioStopOptions.Immediate);
			isDisposed = true;
		}
	}
}
