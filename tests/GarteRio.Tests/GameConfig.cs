using System.Reflection;
using System.Runtime.Serialization;

namespace GarteRio.Tests
{
    // The game's configs, read by Main's own LoadConfig as the program reads them at start.
    internal static class GameConfig
    {
        public static void Load()
        {
            typeof(Main).GetMethod("LoadConfig", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(FormatterServices.GetUninitializedObject(typeof(Main)), null);
        }
    }
}
