// Stand-in for XNA 3.1's Microsoft.Xna.Framework.GamerServices.SignedInGamer, written from the project's calls.
namespace Microsoft.Xna.Framework.GamerServices
{
	public sealed class SignedInGamer : Gamer
	{
		private readonly PlayerIndex playerIndex;

		internal SignedInGamer(string gamertag, PlayerIndex playerIndex) : base(gamertag)
		{
			this.playerIndex = playerIndex;
		}

		public PlayerIndex PlayerIndex
		{
			get { return playerIndex; }
		}
	}
}
