// Stand-in for the Steam client (steam_api): every call completes at once and what it stores is kept in files in steam_data/ beside the program.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace SteamWrapper
{
    internal static unsafe partial class Module1
    {
        // Worker threads download while the main thread uploads.
        static readonly object steamLock = new object();
        static string dataDir;
        // A player's steam id is the line number of its name in users.txt.
        static ulong steamID;
        static HashSet<string> achievements;
        static bool achievementsChanged;
        // A leaderboard handle is its index here plus one.
        static List<string> leaderboardNames = new List<string>();

        /// <summary>
        /// Succeeds only when steam_appid.txt holding an app id is in the working directory.
        /// </summary>
        public static bool SteamAPI_Init()
        {
            uint appID;
            if ( !File.Exists( "steam_appid.txt" ) || !uint.TryParse( File.ReadAllText( "steam_appid.txt" ).Trim(), out appID ) )
                return false;
            lock ( steamLock )
            {
                dataDir = Path.Combine( AppDomain.CurrentDomain.BaseDirectory, "steam_data" );
                Directory.CreateDirectory( Path.Combine( dataDir, "remote" ) );
                List<string> users = ReadLines( "users.txt" );
                if ( !users.Contains( SteamFriends_GetPersonaName() ) )
                {
                    users.Add( SteamFriends_GetPersonaName() );
                    File.WriteAllLines( DataPath( "users.txt" ), users );
                }
                steamID = ( ulong ) users.IndexOf( SteamFriends_GetPersonaName() ) + 1;
                achievements = new HashSet<string>( ReadLines( "achievements.txt" ) );
            }
            return true;
        }

        /// <summary>
        /// Nothing is held open: each change is written when it is made (achievements at StoreStats).
        /// </summary>
        public static void SteamAPI_Shutdown()
        {
        }

        /// <summary>
        /// Every call completes before it returns, so no call result is ever left to deliver.
        /// </summary>
        public static void SteamAPI_RunCallbacks()
        {
        }

        public static string SteamFriends_GetPersonaName()
        {
            return Environment.UserName;
        }

        public static string SteamFriends_GetFriendPersonaName( ulong steamIDFriend )
        {
            lock ( steamLock )
                return ReadLines( "users.txt" )[ ( int ) steamIDFriend - 1 ];
        }

        public static void SteamUserStats_SetAchievement( string pchName )
        {
            lock ( steamLock )
                achievementsChanged |= achievements.Add( pchName );
        }

        public static void SteamUserStats_StoreStats()
        {
            lock ( steamLock )
            {
                if ( achievementsChanged )
                    File.WriteAllLines( DataPath( "achievements.txt" ), achievements );
                achievementsChanged = false;
            }
        }

        /// <summary>
        /// Every board keeps each player's best score, highest first.
        /// </summary>
        public static ulong SteamUserStats_FindOrCreateLeaderboard( string pchLeaderboardName )
        {
            lock ( steamLock )
            {
                if ( !leaderboardNames.Contains( pchLeaderboardName ) )
                    leaderboardNames.Add( pchLeaderboardName );
                return ( ulong ) leaderboardNames.IndexOf( pchLeaderboardName ) + 1;
            }
        }

        /// <summary>
        /// Keeps the best: a score not above the player's stored one is dropped. Among equal scores the earlier stays ahead.
        /// </summary>
        public static void SteamUserStats_UploadLeaderboardScore( ulong hSteamLeaderboard, int nScore )
        {
            lock ( steamLock )
            {
                List<LeaderboardEntry_t> board = ReadLeaderboard( hSteamLeaderboard );
                int old = board.FindIndex( entry => entry.m_steamIDUser == steamID );
                if ( old >= 0 )
                {
                    if ( board[ old ].m_nScore >= nScore )
                        return;
                    board.RemoveAt( old );
                }
                LeaderboardEntry_t uploaded = new LeaderboardEntry_t();
                uploaded.m_steamIDUser = steamID;
                uploaded.m_nScore = nScore;
                int rank = board.FindIndex( entry => entry.m_nScore < nScore );
                board.Insert( rank < 0 ? board.Count : rank, uploaded );
                File.WriteAllLines( DataPath( LeaderboardFile( hSteamLeaderboard ) ), board.ConvertAll( entry => entry.m_steamIDUser + " " + entry.m_nScore ) );
            }
        }

        /// <summary>
        /// Global: ranks nRangeStart..nRangeEnd (from 1). Around the user: the user's rank plus nRangeStart..nRangeEnd,
        /// shifted near either end to stay on the board; none when the user has no score. Friends: the range is ignored,
        /// and the user (who has no friends here) is the only one. At most cEntriesMax entries, in rank order.
        /// </summary>
        public static int SteamUserStats_DownloadLeaderboardEntries( ulong hSteamLeaderboard, ELeaderboardDataRequest eLeaderboardDataRequest,
            int nRangeStart, int nRangeEnd, LeaderboardEntry_t* pEntries, int cEntriesMax )
        {
            lock ( steamLock )
            {
                List<LeaderboardEntry_t> board = ReadLeaderboard( hSteamLeaderboard );
                int user = board.FindIndex( entry => entry.m_steamIDUser == steamID );
                int first, last;
                switch ( eLeaderboardDataRequest )
                {
                    case ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal:
                        first = nRangeStart - 1;
                        last = nRangeEnd - 1;
                        break;
                    case ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser:
                        if ( user < 0 )
                            return 0;
                        first = Math.Max( Math.Min( user + nRangeStart, board.Count - 1 - ( nRangeEnd - nRangeStart ) ), 0 );
                        last = first + nRangeEnd - nRangeStart;
                        break;
                    case ELeaderboardDataRequest.k_ELeaderboardDataRequestFriends:
                        first = last = user;
                        break;
                    default:
                        return 0;
                }
                int count = 0;
                for ( int i = Math.Max( first, 0 ); i <= last && i < board.Count && count < cEntriesMax; i++ )
                    pEntries[ count++ ] = board[ i ];
                return count;
            }
        }

        public static void SteamRemoteStorage_FileWrite( string pchFile, void* pvData, int cubData )
        {
            byte[] data = new byte[ cubData ];
            Marshal.Copy( ( IntPtr ) pvData, data, 0, cubData );
            lock ( steamLock )
                File.WriteAllBytes( DataPath( Path.Combine( "remote", pchFile ) ), data );
        }

        /// <summary>
        /// Returns the number of bytes read, 0 when there is no such file.
        /// </summary>
        public static int SteamRemoteStorage_FileRead( string pchFile, void* pvData, int cubDataToRead )
        {
            byte[] data;
            lock ( steamLock )
            {
                string path = DataPath( Path.Combine( "remote", pchFile ) );
                if ( !File.Exists( path ) )
                    return 0;
                data = File.ReadAllBytes( path );
            }
            int count = Math.Min( data.Length, cubDataToRead );
            Marshal.Copy( data, 0, ( IntPtr ) pvData, count );
            return count;
        }

        static string DataPath( string name )
        {
            return Path.Combine( dataDir, name );
        }

        static string LeaderboardFile( ulong hSteamLeaderboard )
        {
            return "leaderboard_" + leaderboardNames[ ( int ) hSteamLeaderboard - 1 ] + ".txt";
        }

        static List<string> ReadLines( string name )
        {
            return File.Exists( DataPath( name ) ) ? new List<string>( File.ReadAllLines( DataPath( name ) ) ) : new List<string>();
        }

        /// <summary>
        /// One "steamID score" line per player, in rank order.
        /// </summary>
        static List<LeaderboardEntry_t> ReadLeaderboard( ulong hSteamLeaderboard )
        {
            List<LeaderboardEntry_t> board = new List<LeaderboardEntry_t>();
            foreach ( string line in ReadLines( LeaderboardFile( hSteamLeaderboard ) ) )
            {
                string[] fields = line.Split( ' ' );
                LeaderboardEntry_t entry = new LeaderboardEntry_t();
                entry.m_steamIDUser = ulong.Parse( fields[ 0 ] );
                entry.m_nScore = int.Parse( fields[ 1 ] );
                entry.m_nGlobalRank = board.Count + 1;
                board.Add( entry );
            }
            return board;
        }
    }
}
