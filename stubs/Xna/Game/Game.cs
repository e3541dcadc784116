// Stand-in for XNA 3.1's Microsoft.Xna.Framework.Game, written from the project's calls.
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Xna.Framework.Content;

namespace Microsoft.Xna.Framework
{
	/// <summary>
	/// Host and loop: Run shows the window (a Windows Forms form), pumps its events and calls
	/// Update and Draw each frame until Exit or the window closes.
	/// </summary>
	public class Game : IDisposable
	{
		/// <summary>
		/// Fixed at one sixtieth of a second, which is 166666 ticks after integer division. XNA's
		/// Game exposes TargetElapsedTime as a settable property instead.
		/// </summary>
		private static readonly TimeSpan TargetElapsedTime = TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 60);

		private readonly GameServiceContainer services = new GameServiceContainer();
		private readonly WindowsGameWindow window = new WindowsGameWindow();
		private ContentManager content;
		private bool isFixedTimeStep = true;
		private bool exitRequested;

		public Game()
		{
			content = new ContentManager(services);
		}

		public ContentManager Content
		{
			get { return content; }
			set { content = value; }
		}

		public bool IsActive
		{
			get { return Form.ActiveForm == window.Form; }
		}

		public bool IsFixedTimeStep
		{
			get { return isFixedTimeStep; }
			set { isFixedTimeStep = value; }
		}

		public GameServiceContainer Services
		{
			get { return services; }
		}

		public GameWindow Window
		{
			get { return window; }
		}

		public void Exit()
		{
			exitRequested = true;
		}

		public void Run()
		{
			IGraphicsDeviceManager manager = (IGraphicsDeviceManager)services.GetService(typeof(IGraphicsDeviceManager));
			if (manager != null)
			{
				manager.CreateDevice();
			}
			Initialize();
			window.Form.Show();

			Stopwatch clock = Stopwatch.StartNew();
			TimeSpan realTime = TimeSpan.Zero;
			TimeSpan totalGameTime = TimeSpan.Zero;
			TimeSpan lag = TimeSpan.Zero;
			GameTime gameTime = new GameTime();
			GameForm.FramePolling = true;
			while (!exitRequested && !window.Form.IsClosed)
			{
				Application.DoEvents();
				TimeSpan now = clock.Elapsed;
				TimeSpan elapsedRealTime = now - realTime;
				if (isFixedTimeStep && lag + elapsedRealTime < TargetElapsedTime)
				{
					Thread.Sleep(1);
					continue;
				}
				realTime = now;
				if (isFixedTimeStep)
				{
					// A late frame is caught up with at most five steps; time beyond that is dropped.
					lag += elapsedRealTime;
					for (int i = 0; i < 5 && lag >= TargetElapsedTime && !exitRequested; i++)
					{
						lag -= TargetElapsedTime;
						totalGameTime += TargetElapsedTime;
						gameTime = NewGameTime(elapsedRealTime, totalGameTime, TargetElapsedTime);
						Update(gameTime);
						GameForm.EndFrame();
					}
					if (lag >= TargetElapsedTime)
					{
						lag = TimeSpan.Zero;
					}
				}
				else
				{
					totalGameTime += elapsedRealTime;
					gameTime = NewGameTime(elapsedRealTime, totalGameTime, elapsedRealTime);
					Update(gameTime);
					GameForm.EndFrame();
				}
				if (exitRequested || window.Form.IsClosed)
				{
					break;
				}
				if (manager == null || manager.BeginDraw())
				{
					Draw(gameTime);
					if (manager != null)
					{
						manager.EndDraw();
					}
				}
			}
			GameForm.FramePolling = false;
			UnloadContent();
		}

		private static GameTime NewGameTime(TimeSpan elapsedRealTime, TimeSpan totalGameTime, TimeSpan elapsedGameTime)
		{
			GameTime gameTime = new GameTime();
			GameForm.FramePolling = true;
			gameTime.ElapsedRealTime = elapsedRealTime;
			gameTime.TotalGameTime = totalGameTime;
			gameTime.ElapsedGameTime = elapsedGameTime;
			return gameTime;
		}

		public void Dispose()
		{
			IDisposable manager = services.GetService(typeof(IGraphicsDeviceManager)) as IDisposable;
			if (manager != null)
			{
				manager.Dispose();
			}
			window.Form.Dispose();
		}

		protected virtual void Initialize()
		{
			// Only calls LoadContent. XNA's Initialize also initializes the game's components,
			// which this stub does not have.
			LoadContent();
		}

		protected virtual void LoadContent()
		{
		}

		protected virtual void UnloadContent()
		{
		}

		protected virtual void Update(GameTime gameTime)
		{
		}

		protected virtual void Draw(GameTime gameTime)
		{
		}
	}
}
