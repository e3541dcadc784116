using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using ExEngine;
using SteamWrapper;
using Xunit;

namespace GarteRio.Tests
{
    // Level progress and scores through DataMan and the wrapper as the game calls them; the Steam stand-in keeps them in
    // steam_data/ beside the test assembly, emptied before each test.
    [Collection("ExContent")]
    public class SteamTests : IDisposable
    {
        // SteamAPI_Init looks for it in the working directory.
        const string APP_ID_FILE = "steam_appid.txt";
        private readonly bool appIdMade = !File.Exists(APP_ID_FILE);

        public SteamTests()
        {
            if (appIdMade)
                File.WriteAllText(APP_ID_FILE, "1");
            string data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "steam_data");
            if (Directory.Exists(data))
                Directory.Delete(data, true);

            // ScoreData sizes its lists by Game.MAX_CHAPTER, read from Config\Game.
            ExContent.Instance.Initialize(new ExGame());
            Game.LoadConfig();
            Assert.True(TrinoSteamWrapper.Initialize());
        }

        public void Dispose()
        {
            if (appIdMade)
                File.Delete(APP_ID_FILE);
        }

        // The Loading state: level key, then the four boards on a worker thread.
        private static DataMan Load()
        {
            DataMan data = new DataMan();
            data.LoadData();
            Assert.True(SpinWait.SpinUntil(() => data.IsComplete, 5000));
            return data;
        }

        // One run of the game: Loading reads, play sets the level key and chapter highs, exit saves.
        private static void PlayAndSave()
        {
            DataMan data = Load();
            data.CheckLevelKey(203);
            ScoreData.Instance.SetLocalHiScore(Config.LOCAL_PLAYER_NAME, ScoreData.Type.Chapter1, 100);
            ScoreData.Instance.SetLocalHiScore(Config.LOCAL_PLAYER_NAME, ScoreData.Type.Chapter2, 250);
            ScoreData.Instance.SetLocalHiScore(Config.LOCAL_PLAYER_NAME, ScoreData.Type.Chapter3, 400);
            data.SaveData();
        }

        [Fact]
        public void LevelKeyAndChapterHiScoresComeBackAtTheNextStart()
        {
            PlayAndSave();
            TrinoSteamWrapper.clean();
            // Another name takes the single local sheet, so what follows can only come from the saved data.
            ScoreData.Instance.SetLocalHiScore("OTHER", ScoreData.Type.Chapter1, 0);

            Assert.True(TrinoSteamWrapper.Initialize());
            DataMan next = Load();

            Assert.Equal(203, next.GetLevelKeyCleared(Config.LOCAL_PLAYER_NAME));
            Assert.Equal(100, ScoreData.Instance.GetLocalHiScore(ScoreData.Type.Chapter1));
            Assert.Equal(250, ScoreData.Instance.GetLocalHiScore(ScoreData.Type.Chapter2));
            Assert.Equal(400, ScoreData.Instance.GetLocalHiScore(ScoreData.Type.Chapter3));
            // The total board gets the sum of the chapter highs.
            Assert.Equal(750, ScoreData.Instance.GetLocalHiScore(ScoreData.Type.GameTotal));
        }

        [Fact]
        public void SavedTotalShowsInEachScoreboardViewAndAnEmptyBoardInNone()
        {
            // Scoreboard page 0 is the total board; views 0..2 are global, around the player, friends.
            for (int view = 0; view < 3; view++)
                Assert.Empty(TrinoSteamWrapper.getLeaderboardSync((int)Config.Leaderboard.TOTAL, view));

            PlayAndSave();

            for (int view = 0; view < 3; view++)
            {
                List<LeaderboardEntry> entries = TrinoSteamWrapper.getLeaderboardSync((int)Config.Leaderboard.TOTAL, view);
                Assert.Single(entries);
                Assert.Equal(Config.LOCAL_PLAYER_NAME, entries[0].name);
                Assert.Equal(750, entries[0].score);
            }
        }

        [Fact]
        public void SteamDoesNotStartWithoutAppIdFile()
        {
            File.Move(APP_ID_FILE, APP_ID_FILE + ".off");
            try
            {
                Assert.False(TrinoSteamWrapper.Initialize());
            }
            finally
            {
                File.Move(APP_ID_FILE + ".off", APP_ID_FILE);
            }
        }
    }
}
