// Stand-in for XNA 3.1's Microsoft.Xna.Framework.GamerServices.Gamer, written from the project's calls.
namespace Microsoft.Xna.Framework.GamerServices
{
	public abstract class Gamer
	{
		private static readonly SignedInGamerCollection signedInGamers = new SignedInGamerCollection();
		private readonly string gamertag;

		internal Gamer(string gamertag)
		{
			this.gamertag = gamertag;
		}

		/// <summary>
		/// No gamer is signed in.
		/// </summary>
		public static SignedInGamerCollection SignedInGamers
		{
			get { return signedInGamers; }
		}

		public string Gamertag
		{
			get { return gamertag; }
		}
	}
}
