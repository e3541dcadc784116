// Stand-in for steam_api's LeaderboardEntry_t and ELeaderboardDataRequest (isteamuserstats.h): the members the wrapper reads.
namespace SteamWrapper
{
    internal struct LeaderboardEntry_t
    {
        public ulong m_steamIDUser;
        public int m_nGlobalRank;
        public int m_nScore;
    }

    internal enum ELeaderboardDataRequest
    {
        k_ELeaderboardDataRequestGlobal = 0,
        k_ELeaderboardDataRequestGlobalAroundUser = 1,
        k_ELeaderboardDataRequestFriends = 2
    }
}
