// Stand-in for XNA 3.1's Microsoft.Xna.Framework.Audio.AudioStopOptions, written from the project's calls.
namespace Microsoft.Xna.Framework.Audio
{
	public enum AudioStopOptions
	{
		AsAuthored = 0,
		Immediate = 1
	}
}
