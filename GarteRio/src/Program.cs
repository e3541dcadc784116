#region Using Statements
using System;
#endregion

using System.Windows.Forms;
using ExEngine;
using ExEngine.Graphics;
using SteamWrapper;

namespace GarteRio
{
#if WINDOWS || LINUX
	/// <summary>
	/// The main class.
	/// </summary>
	internal class Program
	{
		private static Main main;
		
		private static void RunProgram()
		{
			main.Create("", 1, 1, false, true);
			
			main.IsFixedTimeStep = true;
			ExSingleton<ExGraphics>.Instance.SynchronizeWithVerticalRetrace = true;
			
			main.Run();
		}
		
		public static IntPtr getWindowHandle()
		{
			return main.Window.Handle;
		}

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		public static void Main(string[] args)
		{
			CheckCommandLineArgument(args);
			bool steamInitialized = false;

			try
			{
				if (!(steamInitialized = TrinoSteamWrapper.Initialize()))
				{
					System.Windows.Forms.MessageBox.Show("Can't initialize Steam. Run Steam and check steam_appid.txt containing AppID.");
					return;
				}
			
				main = new GarteRio.Main();
				RunProgram();
			}
			catch(Exception ex)
			{
				System.Windows.Forms.MessageBox.Show(ex.Message + "\n" + ex.StackTrace);
			}
			finally
			{
				if (steamInitialized)
				{
					ExSingleton<DataMan>.Instance.SaveData();
					TrinoSteamWrapper.clean();
					ExSingleton<LevelMan>.Instance.StopLoading();
					ExSingleton<EffectMan>.Instance.StopLoading();
				}
				System.Environment.Exit(0);
			}
		}
		
		private static void CheckCommandLineArgument(string[] args)
		{
			if(args.Length > 0)
			{
				if(args[0] == "-version")
				{
					System.Windows.Forms.MessageBox.Show(Config.GetGameVersion());
					System.Environment.Exit(0);
				}
				else if(args[0] == "-level_test")
				{
					// test level
					Config.TEST_LEVEL_FILE = args[1];
					Config.TEST_CHAPTER = System.Convert.ToInt32(args[2]);
					Config.TEST_LEVEL = System.Convert.ToInt32(args[3]);
				}
			}
		}
	}
	
#endif
}
