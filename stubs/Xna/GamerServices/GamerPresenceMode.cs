// Stand-in for XNA 3.1's Microsoft.Xna.Framework.GamerServices.GamerPresenceMode, written from the project's calls.
namespace Microsoft.Xna.Framework.GamerServices
{
	/// <summary>
	/// The modes the game passes to User.SetRichPresence.
	/// </summary>
	public enum GamerPresenceMode
	{
		None,
		AtMenu,
		GameOver,
		CreditsScreen,
		Default,
		FINAL_BOSSFIGHT,
		UNKNOWN,
		PlayingGarteRio,
		Idle
	}
}
