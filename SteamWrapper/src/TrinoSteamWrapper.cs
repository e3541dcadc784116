using System;
using System.Collections.Generic;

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

    /// <summary>
    /// The Steam leaderboard handles, indexed as Config.Leaderboard: TOTAL, CHAPTER1..3.
    /// </summary>
    unsafe struct CLeaderboards
    {
        public fixed ulong m_hSteamLeaderboard[ 4 ];
    }

    public class TrinoSteamWrapper
    {
        static bool fullscreenChecked = false;
        static bool fullScreenAvailable = false;
        static unsafe CLeaderboards* leaderboards;
        static int top, bottom, left, right;
        static readonly string[] leaderboardNames = { "TOTAL", "CHAPTER1", "CHAPTER2", "CHAPTER3" };
        // The Scoreboard shows 10 rows.
        const int MAX_LEADERBOARD_ENTRIES = 10;

        public static unsafe bool Initialize()
        {
            if ( !Module1.SteamAPI_Init() )
                return false;
            leaderboards = ( CLeaderboards* ) Module1.malloc( ( uint ) sizeof( CLeaderboards ) );
            for ( int i = 0; i < leaderboardNames.Length; i++ )
                leaderboards->m_hSteamLeaderboard[ i ] = Module1.SteamUserStats_FindOrCreateLeaderboard( leaderboardNames[ i ] );
            return true;
        }

        public static unsafe void clean()
        {
            Module1.free( leaderboards );
            leaderboards = null;
            Module1.SteamAPI_Shutdown();
        }

        /// <summary>
        /// The name is the achievement's API name; an achievement already unlocked stays as it is.
        /// </summary>
        public static void UnlockAchievements( string name )
        {
            Module1.SteamUserStats_SetAchievement( name );
            Module1.SteamUserStats_StoreStats();
        }

        /// <summary>
        /// Holds the cursor inside the window's rectangle until freeCursor.
        /// </summary>
        public static unsafe void clipCursor( IntPtr hwnd )
        {
            tagRECT rect;
            Module1.GetWindowRect( hwnd, &rect );
            left = rect.left;
            top = rect.top;
            right = rect.right;
            bottom = rect.bottom;
            Module1.ClipCursor( &rect );
        }

        public static unsafe void freeCursor()
        {
            Module1.ClipCursor( null );
        }

        public static unsafe void saveLevelData( string fileName, int levelKey )
        {
            Module1.SteamRemoteStorage_FileWrite( fileName, &levelKey, sizeof( int ) );
        }

        /// <summary>
        /// 0, no level cleared, when nothing was saved.
        /// </summary>
        public static unsafe int loadLevelData( string fileName )
        {
            int levelKey = 0;
            if ( Module1.SteamRemoteStorage_FileRead( fileName, &levelKey, sizeof( int ) ) != sizeof( int ) )
                return 0;
            return levelKey;
        }

        /// <summary>
        /// The board keeps the player's best score.
        /// </summary>
        public static unsafe void updateLeaderboard( int leaderboard, int score )
        {
            Module1.SteamUserStats_UploadLeaderboardScore( leaderboards->m_hSteamLeaderboard[ leaderboard ], score );
        }

        public static string getPlayerName()
        {
            return Module1.SteamFriends_GetPersonaName();
        }

        /// <summary>
        /// The player's own entry; score 0 and rank 0 when the player has none on that board.
        /// </summary>
        public static unsafe LeaderboardEntry getLeaderboardUserSync( int leaderboard )
        {
            LeaderboardEntry entry = new LeaderboardEntry();
            entry.name = Module1.SteamFriends_GetPersonaName();
            LeaderboardEntry_t downloaded;
            // Around the user with an empty range gives the user's row alone.
            if ( Module1.SteamUserStats_DownloadLeaderboardEntries( leaderboards->m_hSteamLeaderboard[ leaderboard ],
                ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser, 0, 0, &downloaded, 1 ) == 1 )
            {
                entry.steamID = downloaded.m_steamIDUser;
                entry.globalRank = downloaded.m_nGlobalRank;
                entry.score = downloaded.m_nScore;
            }
            return entry;
        }

        /// <summary>
        /// requestType is the Scoreboard's view: 0 global top 10, 1 the 10 around the player, 2 friends.
        /// At most 10 entries in rank order; empty when the board has none.
        /// </summary>
        public static unsafe List<LeaderboardEntry> getLeaderboardSync( int leaderboard, int requestType )
        {
            List<LeaderboardEntry> entries = new List<LeaderboardEntry>();
            int start = requestType == ( int ) ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal ? 1 : -4;
            LeaderboardEntry_t* downloaded = ( LeaderboardEntry_t* ) Module1.malloc( ( uint ) ( sizeof( LeaderboardEntry_t ) * MAX_LEADERBOARD_ENTRIES ) );
            int count = Module1.SteamUserStats_DownloadLeaderboardEntries( leaderboards->m_hSteamLeaderboard[ leaderboard ],
                ( ELeaderboardDataRequest ) requestType, start, start + MAX_LEADERBOARD_ENTRIES - 1, downloaded, MAX_LEADERBOARD_ENTRIES );
            for ( int i = 0; i < count; i++ )
            {
                LeaderboardEntry entry = new LeaderboardEntry();
                entry.name = Module1.SteamFriends_GetFriendPersonaName( downloaded[ i ].m_steamIDUser );
                entry.steamID = downloaded[ i ].m_steamIDUser;
                entry.globalRank = downloaded[ i ].m_nGlobalRank;
                entry.score = downloaded[ i ].m_nScore;
                entries.Add( entry );
            }
            Module1.free( downloaded );
            return entries;
        }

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
                    mode->dmSize = 156;
                    mode->dmDriverExtra = 0;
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
