/*
 * Checks the enemy model, its shader and the effect pools against the content files, with time
 * driven by hand. The constructor runs before each test, so every test gets a newly created ExGame
 * and a reloaded GameConfig. The "ExContent" collection keeps these tests from running in parallel
 * with others in that collection. Frame builds the GameTime passed to every Update here, so each
 * test sets how far animations and effects advance.
 */
using System;
using System.Reflection;
using ExEngine;
using ExEngine.SceneGraph;
using Microsoft.Xna.Framework;
using Xunit;

namespace GarteRio.Tests
{
    // The placeholder models and particle settings in Content/, played and pooled as the game does.
    [Collection("ExContent")]
    public class ModelTests
    {
        public ModelTests()
        {
            new ExGame().Create("ModelTests", 1280, 720, false, false);
            GameConfig.Load();
        }

        internal static GameTime Frame(double seconds)
        {
            GameTime time = new GameTime();
            // Only the elapsed span is set, through reflection; the other GameTime values stay as
            // the parameterless constructor left them.
            typeof(GameTime).GetProperty("ElapsedGameTime").SetValue(time, TimeSpan.FromSeconds(seconds));
            return time;
        }

        [Fact]
        public void EnemyModelAnimatesItsMoveClipAndSwitchesToDeathWhenTrapped()
        {
            Enemy_0 enemy = new Enemy_0();
            enemy.Init("Enemy_0", false);
            enemy.Begin(Vector3.Zero);

            enemy.SetState("STATE_MOVE");
            enemy.Model.Update(Frame(0.25));
            Assert.Equal("spin", enemy.Model.CurrentAnimationClip.Name);
            // After a quarter second of the move clip, bone 0 must be rotated off identity, which
            // shows the clip is advancing and not just selected.
            Assert.NotEqual(Quaternion.Identity, enemy.Model.LocalBonePoses[0].Rotation);

            // The trapped state switches the clip at once, with no Update call in between.
            enemy.SetState("STATE_TRAPPED");
            Assert.Equal("death", enemy.Model.CurrentAnimationClip.Name);
            Assert.True(enemy.Model.IsPlaying);
        }

        // While an enemy plays, its shader follows the camera's eye.
        [Fact]
        public void EnemyShaderTakesTheCameraPositionWhileTheEnemyPlays()
        {
            Enemy_0 enemy = new Enemy_0();
            enemy.Init("Enemy_0", false);
            enemy.Begin(Vector3.Zero);
            Camera.Instance.Cam.SetLocalTranslate(new Vector3(0, -40, 90));

            // One task-manager frame carries the camera position into the enemy's effect; the
            // model's own Update is not called here.
            ExTask.Instance.Update(Frame(0.016));

            Assert.Equal(new Vector3(0, -40, 90), enemy.Model.Effect.Parameters["EyePosition"].GetValueVector3());
            enemy.End();
        }

        [Fact]
        public void EffectManBuildsEveryPoolAndABurstReturnsToItsPoolWhenItEnds()
        {
            EffectMan effects = new EffectMan();
            typeof(EffectMan).GetMethod("LoadEffects", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(effects, null);

            ParticleEffect smoke = (ParticleEffect)effects.GetEffect(GameEffect.Type.EXPLOSION_SMOKE);
            smoke.Play(ExScene.Render, Vector3.Zero);
            ExNode sprite = ExScene.Render.GetChild(0);
            // Half a second in, the burst is still playing; after another 1.5 s (2 s in all) it is
            // back to waiting.
            sprite.Update(Frame(0.5));
            Assert.False(smoke.IsWaiting());

            sprite.Update(Frame(1.5));
            Assert.True(smoke.IsWaiting());
        }

        // The game's end stops every effect through EffectMan.Stop, so the boundary circle must leave
        // the node it plays on and be free for its pool again.
        [Fact]
        public void StoppingAllEffectsTakesTheBoundaryCircleOffItsNode()
        {
            EffectMan effects = new EffectMan();
            typeof(EffectMan).GetMethod("LoadEffects", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(effects, null);
            BoundaryCircleFX circle = (BoundaryCircleFX)effects.GetEffect(GameEffect.Type.BOUNDARY_CIRCLE);
            ExNode map = new ExNode("map");
            circle.Play(map);

            effects.Stop();

            Assert.Null(map.GetChild(0));
            Assert.True(circle.IsWaiting());
        }
    }
}
