using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using ExEngine;
using ExEngine.SceneGraph;
using Microsoft.Xna.Framework;
using SteamWrapper;
using Xunit;

namespace GarteRio.Tests
{
    // The game classes that were missing, reached through the game code that uses them.
    [Collection("ExContent")]
    public class GameTypesTests
    {
        private const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Instance;

        private static void Set(object o, System.Type type, string field, object value)
        {
            type.GetField(field, Hidden).SetValue(o, value);
        }

        // A triangle leaving its shrink wait, as its shrink sequence runs CheckCombo.
        private static void Shrink(bool firstInSet, bool enemyTrapped)
        {
            Triangle triangle = (Triangle)FormatterServices.GetUninitializedObject(typeof(Triangle));
            Set(triangle, typeof(Triangle), "m_FirstInSet", firstInSet);
            triangle.EnemyTrapped = enemyTrapped;
            typeof(Triangle).GetMethod("CheckCombo", Hidden).Invoke(triangle, null);
        }

        // With the game's own content (Config\Game, the combo cards, the score font) and Steam
        // started, as Program.Main does: the combo card unlocks achievements.
        [Fact]
        public void TrianglesInARowRaiseTheEnemyScoreByTheCombo()
        {
            ExGame game = new ExGame();
            game.Create("GameTypesTests", 640, 480, false, false);
            Game.LoadConfig();
            bool appIdMade = !File.Exists("steam_appid.txt");
            if (appIdMade)
                File.WriteAllText("steam_appid.txt", "1");
            Assert.True(TrinoSteamWrapper.Initialize());
            if (appIdMade)
                File.Delete("steam_appid.txt");
            var pools = (Dictionary<GameEffect.Type, Pool<GameEffect>>)typeof(EffectMan).GetField("m_PoolMap", Hidden).GetValue(EffectMan.Instance);
            pools[GameEffect.Type.COMBO].AddObject(new ComboEffect());
            pools[GameEffect.Type.SCORE].AddObject(new ScoreEffect());

            Enemy_1 enemy = new Enemy_1();
            Set(enemy, typeof(Enemy), "m_Content", new EnemyContent { SCORE = 100 });
            Set(enemy, typeof(Enemy), "m_Root", new ExNode("enemy"));
            MethodInfo sendScore = typeof(Enemy).GetMethod("SendScore", Hidden);
            List<int> scores = new List<int>();
            ExMessenger.Instance.Register<int>("MSG_SCORE_UPDATE", scores.Add);

            Shrink(true, true);
            sendScore.Invoke(enemy, null);
            Shrink(false, true);
            sendScore.Invoke(enemy, null);
            Shrink(false, true);
            sendScore.Invoke(enemy, null);
            // A player triangle that traps nothing ends the combo.
            Shrink(false, false);
            sendScore.Invoke(enemy, null);

            ExMessenger.Instance.UnRegister<int>("MSG_SCORE_UPDATE", scores.Add);
            Assert.Equal(new[] { 100, 200, 300, 100 }, scores);
        }

        // A boss map's convex points are ended (their state reset) while the user's list still holds them.
        [Fact]
        public void APressPlacesAPointWhenAConvexPointInTheListWasEnded()
        {
            new ExGame().Create("GameTypesTests", 1280, 720, false, false);
            GameConfig.Load();
            // The placed point's effect, from the pool that EffectMan's loader fills.
            typeof(EffectMan).GetMethod("AddEffect", Hidden).Invoke(EffectMan.Instance, new object[] { GameEffect.Type.TRIANGLE_POINT, 1 });
            ConvexPoint ended = new ConvexPoint(new ExNode("map"), new Vector3(50, 0, 0), Vector3.Zero);
            ended.Begin();
            ended.End();
            Action<Action<List<ConvexPoint>>> answer = reply => reply(new List<ConvexPoint> { ended });
            ExMessenger.Instance.Register("MSG_REQ_CONVEX_POINT_LIST", answer);
            User user = new User();
            user.LoadContent();
            user.GameStart();
            user.EnableInput(true);

            try
            {
                // A left click in mouse control, as Game.Update sends it.
                ExMessenger.Instance.Send("PAD_INPUT_One_Down_False_False_A");
                Assert.Single(user.PointList);
            }
            finally
            {
                user.EnableInput(false);
                user.GameEnd();
                ExMessenger.Instance.UnRegister("MSG_REQ_CONVEX_POINT_LIST", answer);
            }
        }

        [Fact]
        public void Enemy13FindsItsPartsByJointAndByIndex()
        {
            Enemy_13 boss = new Enemy_13();
            Enemy_13_Part[] parts = { new Enemy_13_Head(), new Enemy_13_Body(), new Enemy_13_Body(), new Enemy_13_Body(),
                                      new Enemy_13_Body(), new Enemy_13_Body(), new Enemy_13_Tail() };
            for (int i = 0; i < parts.Length; i++)
            {
                ExNode root = new ExNode("part");
                root.SetLocalTranslate(new Vector3(10 * i, 0, 0));
                Set(parts[i], typeof(Enemy), "m_Root", root);
                boss.AddEnemy("joint" + i, parts[i]);
            }

            Assert.Equal(7, boss.PartsCount);
            Assert.Same(parts[3], boss.GetEnemy("joint3"));
            Assert.Same(boss.GetEnemy(3), boss.GetEnemy("joint3"));
            Assert.Null(boss.GetEnemy("joint7"));
            // The boss reports part 3 as its position and measures its body part to part by index.
            Assert.Equal(new Vector3(30, 0, 0), boss.GetPos());
            Assert.Equal(60f, boss.CalculateBodyLength(), 3);
        }

        [Fact]
        public void Enemy13LyingStraightFindsAFreeLineToAShipBesideItsHead()
        {
            Enemy_13 boss = Enemy13();
            Enemy head = boss.GetEnemy(0);

            Assert.False(boss.HasObstacle(head.GetPos(), Vector3.UnitX, head.GetRadius()));
        }

        // As Level builds the boss: its parts' pools first, then Enemy_13 from its content, lying straight.
        private static Enemy_13 Enemy13()
        {
            new ExGame().Create("GameTypesTests", 1280, 720, false, false);
            GameConfig.Load();
            EnemyPoolMan.Instance.AddEnemy("GarteRio.Enemy_13_Head", 1);
            EnemyPoolMan.Instance.AddEnemy("GarteRio.Enemy_13_Body", 5);
            EnemyPoolMan.Instance.AddEnemy("GarteRio.Enemy_13_Tail", 1);
            Enemy_13 boss = new Enemy_13();
            boss.Init("Enemy_13", false);
            return boss;
        }

        // Part 3 lies within the contraction distance of part 2 while parts 1 and 2 are far
        // apart, so part 3 settles first and part 2 is then pulled forward toward it.
        [Fact]
        public void Enemy13ContractionPullsAPartForwardWithoutReadingPastTheTail()
        {
            Enemy_13 boss = Enemy13();
            float[] x = { 0, 100, 200, 210, 220, 230, 240 };
            for (int i = 0; i < boss.PartsCount; i++)
            {
                boss.GetEnemy(i).Root.SetLocalTranslate(new Vector3(x[i], 0, 0));
            }
            // The boss's own contraction, which pulls parts to within 0.8 of their 40 spacing (32).
            Enemy_13_ContractInterval contract = (Enemy_13_ContractInterval)typeof(Enemy_13).GetField("contractInv", Hidden).GetValue(boss);

            contract.Play();
            contract.Update(ModelTests.Frame(0.016));

            // Part 1 is still far from the head, so the contraction goes on.
            Assert.Equal(ExInterval.Status.Play, contract.GetStatus());
        }

        // A bomb hit while the stationary check's contraction is pending flips the boss; the pending
        // switch to an attack must not cut the flip short.
        [Fact]
        public void Enemy13BombDuringTheStationaryCheckDropsItsPendingAttack()
        {
            Enemy_13 boss = Enemy13();
            ExFSM fsm = (ExFSM)typeof(Enemy).GetField("m_FSM", Hidden).GetValue(boss);
            ExInterval pending = (ExInterval)typeof(Enemy_13).GetField("contractAndChangeStateInv", Hidden).GetValue(boss);
            do
            {
                fsm.SetState(Enemy_13.STATE_STATIONARY_CHECK);
            }
            while (pending.GetStatus() != ExInterval.Status.Play);

            fsm.SetState(Enemy_13.STATE_FLIP);

            Assert.Equal(ExInterval.Status.Stop, pending.GetStatus());
        }

        // A chase that steers twice a second still moves the enemy on every update in between.
        [Fact]
        public void ChasingEnemyMovesOnEveryUpdateBetweenItsTurns()
        {
            new ExGame().Create("GameTypesTests", 1280, 720, false, false);
            GameConfig.Load();
            Enemy_17 enemy = new Enemy_17();
            enemy.Init("Enemy_17", false);
            enemy.SetCurrentSpeed(10);
            ExNode target = new ExNode("target");
            target.SetLocalTranslate(new Vector3(100, 0, 0));
            EnemyChaseInterval chase = new EnemyChaseInterval(enemy, float.PositiveInfinity, target, 1, 0.5f);

            chase.Play();
            chase.Update(ModelTests.Frame(0.1));

            Assert.True(enemy.GetPos().X > 0);
        }

        [Fact]
        public void PartIsPulledAfterItsParentOnlyBeyondTheLinkDistance()
        {
            Enemy_13_Part head = new Enemy_13_Head(), body = new Enemy_13_Body();
            ExNode headRoot = new ExNode("head"), bodyRoot = new ExNode("body");
            Set(head, typeof(Enemy), "m_Root", headRoot);
            Set(body, typeof(Enemy), "m_Root", bodyRoot);
            body.LinkTo(head, 10);

            headRoot.SetLocalTranslate(new Vector3(25, 0, 0));
            body.UpdatePosition();
            Assert.Equal(15f, body.GetPos().X, 3);

            // Closer than the link distance: the body stays where it is.
            headRoot.SetLocalTranslate(new Vector3(20, 0, 0));
            body.UpdatePosition();
            Assert.Equal(15f, body.GetPos().X, 3);
        }
    }
}
