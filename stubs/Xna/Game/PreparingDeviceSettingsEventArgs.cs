// Stand-in for XNA 3.1's Microsoft.Xna.Framework.PreparingDeviceSettingsEventArgs, written from the project's calls.
using System;

namespace Microsoft.Xna.Framework
{
	public class PreparingDeviceSettingsEventArgs : EventArgs
	{
		private readonly GraphicsDeviceInformation graphicsDeviceInformation;

		/// <summary>
		/// Internal here, where XNA's constructor is public.
		/// </summary>
		internal PreparingDeviceSettingsEventArgs(GraphicsDeviceInformation graphicsDeviceInformation)
		{
			this.graphicsDeviceInformation = graphicsDeviceInformation;
		}

		public GraphicsDeviceInformation GraphicsDeviceInformation
		{
			get { return graphicsDeviceInformation; }
		}
	}
}
