// Stand-in for XNA 3.1's Microsoft.Xna.Framework.GraphicsDeviceManager, written from the project's calls.
using System;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
	/// <summary>
	/// Creates the game's GraphicsDevice on first need and applies the preferred back buffer size
	/// and full screen mode to the device and the game's window.
	/// </summary>
	public class GraphicsDeviceManager : IGraphicsDeviceService, IDisposable, IGraphicsDeviceManager
	{
		private readonly Game game;
		private GraphicsDevice device;
		private int preferredBackBufferWidth = 800;
		private int preferredBackBufferHeight = 600;
		private bool isFullScreen;
		private bool synchronizeWithVerticalRetrace = true;

		public event EventHandler DeviceCreated;
		public event EventHandler DeviceDisposing;
		public event EventHandler DeviceReset;
		public event EventHandler DeviceResetting;
		public event EventHandler Disposed;
		public event EventHandler<PreparingDeviceSettingsEventArgs> PreparingDeviceSettings;

		public GraphicsDeviceManager(Game game)
		{
			this.game = game;
			game.Services.AddService(typeof(IGraphicsDeviceManager), this);
			game.Services.AddService(typeof(IGraphicsDeviceService), this);
		}

		public GraphicsDevice GraphicsDevice
		{
			get { return device; }
		}

		public bool IsFullScreen
		{
			get { return isFullScreen; }
			set { isFullScreen = value; }
		}

		public int PreferredBackBufferHeight
		{
			get { return preferredBackBufferHeight; }
			set { preferredBackBufferHeight = value; }
		}

		public int PreferredBackBufferWidth
		{
			get { return preferredBackBufferWidth; }
			set { preferredBackBufferWidth = value; }
		}

		public bool SynchronizeWithVerticalRetrace
		{
			get { return synchronizeWithVerticalRetrace; }
			// The value is only stored: ApplyChanges never passes it to the device, whereas XNA
			// sets the presentation interval from it.
			set { synchronizeWithVerticalRetrace = value; }
		}

		/// <summary>
		/// Creates the device, or resets it, with the preferred settings, then sizes the window.
		/// </summary>
		public void ApplyChanges()
		{
			GraphicsDeviceInformation info = new GraphicsDeviceInformation();
			info.PresentationParameters = new PresentationParameters();
			info.PresentationParameters.BackBufferWidth = preferredBackBufferWidth;
			info.PresentationParameters.BackBufferHeight = preferredBackBufferHeight;
			info.PresentationParameters.IsFullScreen = isFullScreen;
			if (device == null)
			{
				if (PreparingDeviceSettings != null)
				{
					PreparingDeviceSettings(this, new PreparingDeviceSettingsEventArgs(info));
				}
				device = new GraphicsDevice(info.Adapter, info.DeviceType, game.Window.Handle, info.PresentationParameters);
				Raise(DeviceCreated);
			}
			else
			{
				Raise(DeviceResetting);
				device.Reset(info.PresentationParameters);
				Raise(DeviceReset);
			}
			((WindowsGameWindow)game.Window).SetMode(isFullScreen, preferredBackBufferWidth, preferredBackBufferHeight);
		}

		public void ToggleFullScreen()
		{
			isFullScreen = !isFullScreen;
			ApplyChanges();
		}

		private void Raise(EventHandler handler)
		{
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		void IDisposable.Dispose()
		{
			if (device != null)
			{
				Raise(DeviceDisposing);
				device.Dispose();
				device = null;
			}
			Raise(Disposed);
		}

		bool IGraphicsDeviceManager.BeginDraw()
		{
			// Only checks that a device exists. XNA's BeginDraw also deals with a lost device
			// before allowing a draw.
			return device != null;
		}

		void IGraphicsDeviceManager.CreateDevice()
		{
			if (device == null)
			{
				ApplyChanges();
			}
		}

		void IGraphicsDeviceManager.EndDraw()
		{
			device.Present();
		}
	}
}
