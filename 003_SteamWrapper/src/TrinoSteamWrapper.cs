using System;

namespace SteamWrapper
{
    public class LeaderboardEntry
    {
        public string name;
        public UInt64 steamID;
        public int globalRank;
        public int score;
        public int details;
    }

    public class TrinoSteamWrapper
    {
        static bool fullscreenChecked = false;
        static bool fullScreenAvailable = false;
        static unsafe CLeaderboards* leaderboards;
        static int top, bottom, left, right;

        /// <summary>
        /// The first call's result is cached for the process, so later calls with a different width
        /// or height get the same answer.
        /// </summary>
        public static unsafe bool IsFullScreenAvailable(int width, int height)
        {
            // some integrated Intel graphics cards (as well as others?) skip fullscreen during alt-enter, so test for support ourselves first
            if ( !fullscreenChecked )
            {
                do
                {
                    fullscreenChecked = true;
                    fullScreenAvailable = false;
                    _devicemodeA* mode = ( _devicemodeA* ) Module1.malloc( 156 );
                    int i = 0;
                    // EnumDisplaySettingsA returns zero when the mode index is past the last mode,
                    // which ends the scan; a null device name means the current display.
                    if ( Module1.EnumDisplaySettingsA( 0, 0, mode ) != 0 )
                    {
                        do
                        {
                            i++;
                            // Only size is compared; colour depth and refresh rate are ignored.
                            if ( mode->dmPelsWidth == width && mode->dmPelsHeight == height )
                            {
                                fullScreenAvailable = true;
                                break;
                            }
                        } while ( Module1.EnumDisplaySettingsA( 0, ( uint ) i, mode ) != 0 );
                    }
                    // Freed on every path, since the break only leaves the inner loop.
                    Module1.free( mode );
                } while ( fullscreenChecked == false );
            }
            return fullScreenAvailable;
        }

        public static void Update()
        {
            Module1.SteamAPI_RunCallbacks();
        }
    }
}
