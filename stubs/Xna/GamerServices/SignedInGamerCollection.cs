// Stand-in for XNA 3.1's Microsoft.Xna.Framework.GamerServices.SignedInGamerCollection, written from the project's calls.
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.GamerServices
{
	public sealed class SignedInGamerCollection : GamerCollection<SignedInGamer>
	{
		internal SignedInGamerCollection() : base(new List<SignedInGamer>())
		{
		}
	}
}
