using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using ExEngine;
using Microsoft.Xna.Framework;
using SteamWrapper;
using Xunit;

namespace GarteRio.Tests
{
    // LevelMan's loader thread serves the whole process, as in the program: it stops, as Program.Main's finally stops it,
    // once every class of the collection is done.
    [CollectionDefinition("ExContent")]
    public class ExContentCollection : ICollectionFixture<ExContentCollection.LoaderThreads>
    {
        public class LoaderThreads : IDisposable
        {
            public void Dispose()
            {
                LevelMan.Instance.StopLoading();
            }
        }
    }

    // The program's way from the logo to play and from a chapter's end on, through Main's and Game's state machines
    // with time running, as Program.Main starts them.
    [Collection("ExContent")]
    public class StartChainTests : IClassFixture<StartChainTests.Program>
    {
        private const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Instance;

        // One Main for the class, as Program.RunProgram makes it.
        public class Program
        {
            public readonly Main Main;
            public readonly List<string> States = new List<string>();

            public Program()
            {
                if (!File.Exists("steam_appid.txt"))
                    File.WriteAllText("steam_appid.txt", "1");
                TrinoSteamWrapper.Initialize();
                ExMessenger.Instance.Register<string>("MSG_SET_STATE", States.Add);
                Main = new Main();
                Main.Create("", 1, 1, false, true);
                typeof(GarteRio.Program).GetField("main", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Main);
                typeof(Main).GetMethod("Initialize", Hidden).Invoke(Main, null);
            }

            public string State
            {
                get { return ((ExFSM)typeof(Main).GetField("m_FSM", Hidden).GetValue(Main)).GetState(); }
            }

            // Frames of 0.1 s through Main.Update, as Game.Run calls it, until the condition holds (at most `seconds`).
            public bool RunUntil(Func<bool> done, double seconds)
            {
                GameTime time = ModelTests.Frame(0.1);
                MethodInfo update = typeof(Main).GetMethod("Update", Hidden);
                for (double t = 0; t < seconds && !done(); t += 0.1)
                {
                    update.Invoke(Main, new object[] { time });
                    // Loading and the level loader work on their own threads.
                    Thread.Sleep(5);
                }
                return done();
            }
        }

        private readonly Program program;

        public StartChainTests(Program program)
        {
            this.program = program;
        }

        private ExFSM LevelFsm()
        {
            Game game = (Game)typeof(Main).GetField("m_Game", Hidden).GetValue(program.Main);
            return (ExFSM)typeof(Game).GetField("m_LevelFsm", Hidden).GetValue(game);
        }

        private void ToTitleScreen()
        {
            Assert.True(program.RunUntil(() => program.State == "STATE_TITLESCREEN", 30), "stuck in " + program.State);
        }

        [Fact]
        public void LogoFadesToLoadingWhichFadesToTheTitleScreen()
        {
            Assert.Equal("STATE_LOGO", program.State);
            ToTitleScreen();
            Assert.Equal(new[] { "STATE_LOADING", "STATE_TITLESCREEN" }, program.States);
        }

        // Plays the last level of the chapter from the menu's way in (MSG_SET_STATE_GAME), ends it as LevelResult does,
        // and runs the outro to its end.
        private void EndChapter(int chapter)
        {
            LevelMan.Instance.WaitLoading.WaitOne();
            ExMessenger.Instance.Send<int>("MSG_SET_STATE_GAME", Level.MakeKey(chapter, Game.MAX_LEVEL - 1));
            Assert.True(program.RunUntil(() => program.State == "STATE_GAME" && LevelFsm().GetState() == "STATE_LEVEL_PLAY", 10), "stuck in " + program.State);

            ((Game)typeof(Main).GetField("m_Game", Hidden).GetValue(program.Main)).GoNextLevel();
            Assert.Equal("STATE_CHAPTER_OUTRO", LevelFsm().GetState());
            program.RunUntil(() => LevelFsm().GetState() != "STATE_CHAPTER_OUTRO" || program.State != "STATE_GAME", 15);
        }

        [Fact]
        public void ChapterOutroLeadsToTheNextChapterIntroAndAfterTheLastToWin()
        {
            ToTitleScreen();

            EndChapter(0);
            Assert.Equal("STATE_GAME", program.State);
            Assert.Equal("STATE_CHAPTER_INTRO", LevelFsm().GetState());
            Assert.Equal(1, LevelMan.Instance.NextChapter);

            EndChapter(Game.MAX_CHAPTER - 1);
            Assert.Equal("STATE_WIN", program.State);
        }
    }
}
