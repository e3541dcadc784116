// Stand-in for XNA 3.1's Microsoft.Xna.Framework.GamerServices.GamerCollection<T>, written from the project's calls.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.GamerServices
{
	public class GamerCollection<T> : ReadOnlyCollection<T> where T : Gamer
	{
		internal GamerCollection(IList<T> list) : base(list)
		{
		}
	}
}
