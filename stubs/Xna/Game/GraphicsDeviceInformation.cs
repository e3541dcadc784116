// Stand-in for XNA 3.1's Microsoft.Xna.Framework.GraphicsDeviceInformation, written from the project's calls.
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
	public class GraphicsDeviceInformation
	{
		private GraphicsAdapter adapter = GraphicsAdapter.DefaultAdapter;
		private DeviceType deviceType = DeviceType.Hardware;
		/// <summary>
		/// This is an internal field here, where XNA exposes PresentationParameters as a public
		/// property.
		/// </summary>
		internal PresentationParameters PresentationParameters;

		public GraphicsAdapter Adapter
		{
			get { return adapter; }
			set { adapter = value; }
		}

		public DeviceType DeviceType
		{
			get { return deviceType; }
			set { deviceType = value; }
		}
	}
}
