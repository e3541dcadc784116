using System;
using System.Collections.Generic;
using System.Reflection;
using ExEngine;
using Xunit;

namespace GarteRio.Tests
{
    // The game's own data in Content/, read by the game's readers and joined as the game joins it.
    [Collection("ExContent")]
    public class LevelDataTests
    {
        [Fact]
        public void LevelBuildsItsMapAndEnemyPoolsFromTheData()
        {
            new ExGame().Create("LevelDataTests", 1280, 720, false, false);
            GameConfig.Load();

            // What LevelMan's loader thread builds for the first level of the game.
            Level level = new Level(0, 0);

            Assert.Equal(4, level.MaxCP);
            Assert.False(level.IsBossLevel);
            Assert.IsType<Enemy_0>(EnemyPoolMan.Instance.GetEnemy("GarteRio.Enemy_0"));
        }

        [Fact]
        public void EveryLevelOfTheSelectGridLoadsAndEachChapterEndsWithItsBoss()
        {
            ExContent.Instance.Initialize(new ExGame());
            Game.LoadConfig();
            BindingFlags constant = BindingFlags.NonPublic | BindingFlags.Static;
            Assert.Equal(typeof(LevelSelect).GetField("MAX_CHAPTER", constant).GetValue(null), Game.MAX_CHAPTER);
            Assert.Equal(typeof(LevelSelect).GetField("MAX_LEVEL_PER_CHAPTER", constant).GetValue(null), Game.MAX_LEVEL);

            for (int c = 0; c != Game.MAX_CHAPTER; ++c)
            {
                for (int l = 0; l != Game.MAX_LEVEL; ++l)
                {
                    LevelContent level = ExContent.Instance.Load<LevelContent>(string.Format("Levels\\level_{0}_{1}{2}", c, l / 10, l % 10));
                    ExContent.Instance.Load<MapContent>(level.MAP);
                    List<Type> pools = new List<Type>();
                    foreach (string file in level.LIST_ENEMY_GEN)
                    {
                        // Generators name the class EnemyPoolMan creates by reflection, and the class its enemy data.
                        Type type = typeof(Enemy).Assembly.GetType(ExContent.Instance.Load<EnemyGenContent>(file).ENEMY_CLASS.Name);
                        ExContent.Instance.Load<EnemyContent>("Enemies\\" + type.Name);
                        // Enemy_13 takes its parts from their pools when it is built.
                        if (type == typeof(Enemy_13))
                            Assert.Subset(new HashSet<Type>(pools), new HashSet<Type> { typeof(Enemy_13_Head), typeof(Enemy_13_Body), typeof(Enemy_13_Tail) });
                        pools.Add(type);
                    }
                    bool boss = pools.Contains(typeof(Enemy_8)) || pools.Contains(typeof(Enemy_13))
                        || (pools.Contains(typeof(Enemy_19)) && pools.Contains(typeof(Enemy_18)));
                    Assert.True(boss == (l == Game.MAX_LEVEL - 1), level.MAP + " in level " + Level.MakeKey(c, l));
                }
            }
        }
    }
}
