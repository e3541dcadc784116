// Stand-in for XNA 3.1's Microsoft.Xna.Framework.GameServiceContainer, written from the project's calls.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework
{
	public class GameServiceContainer : IServiceProvider
	{
		private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

		internal void AddService(Type type, object provider)
		{
			// A second service of the same type replaces the first here, where XNA's public
			// AddService throws ArgumentException.
			services[type] = provider;
		}

		public object GetService(Type type)
		{
			object provider;
			services.TryGetValue(type, out provider);
			return provider;
		}
	}
}
