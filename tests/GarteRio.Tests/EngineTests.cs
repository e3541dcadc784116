/*
 * Tests drive engine singletons (ExMessenger, ExTask, ExPostProcessManager, ExContent) a frame at
 * a time, using Frame to build the GameTime that ExTask.Update receives. Because these singletons
 * outlive each test, every test undoes what it registered (UnRegister, DelAllState,
 * RemovePostProcessEffect) so that later tests start clean. The Collection attributes put the
 * tests into named xUnit collections, and xUnit never runs two tests of the same collection in
 * parallel. That keeps the shared task list and content loader from being touched by two tests at
 * once.
 */
using System;
using System.Collections.Generic;
using ExEngine;
using ExEngine.Graphics;
using ExEngine.PostProcessor;
using ExEngine.Structure;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace GarteRio.Tests
{
    // The engine's messaging, state machines, intervals and ordered lists, as the game drives them.
    [Collection("ExTask")]
    public class EngineTests
    {
        // A frame of the given length, as the stand-in's Game loop hands it to Update.
        private static GameTime Frame(double seconds)
        {
            GameTime time = new GameTime();
            // Only the elapsed time is set; every other GameTime property keeps the value a new
            // GameTime has.
            typeof(GameTime).GetProperty("ElapsedGameTime").SetValue(time, TimeSpan.FromSeconds(seconds));
            return time;
        }

        [Fact]
        public void MessengerCallsEachRegisteredHandlerWithThePayloadUntilUnregistered()
        {
            List<string> got = new List<string>();
            Action<string, int> first = delegate(string s, int n) { got.Add("first " + s + " " + n); };
            Action<string, int> second = delegate(string s, int n) { got.Add("second " + s + " " + n); };
            ExMessenger.Instance.Register("MSG_ENGINE_TEST", first);
            ExMessenger.Instance.Register("MSG_ENGINE_TEST", second);
            // first is registered twice on purpose: the expected log has a single "first score
            // 100", so a duplicate registration adds no second call, and handlers run in the order
            // they were first registered.
            ExMessenger.Instance.Register("MSG_ENGINE_TEST", first);

            ExMessenger.Instance.Send("MSG_ENGINE_TEST", "score", 100);
            ExMessenger.Instance.UnRegister("MSG_ENGINE_TEST", first);
            ExMessenger.Instance.Send("MSG_ENGINE_TEST", "score", 200);

            Assert.Equal(new[] { "first score 100", "second score 100", "second score 200" }, got);
            // One handler is left, so UnRegister removed first entirely even though it had been
            // registered twice.
            Assert.Equal(1, ExMessenger.Instance.GetHandlerCount("MSG_ENGINE_TEST"));
        }

        [Fact]
        public void StateMachineLeavesTheOldStateBeforeEnteringTheNewAndUpdatesOnlyTheCurrent()
        {
            List<string> log = new List<string>();
            ExFSM fsm = new ExFSM(true);
            foreach (string name in new[] { "A", "B" })
            {
                // The copy gives each delegate its own variable, so A's delegates log "A" and B's
                // log "B".
                string state = name;
                fsm.AddState(state, delegate { log.Add("enter " + state); }, delegate(GameTime t) { log.Add("update " + state); },
                    delegate { log.Add("leave " + state); });
            }

            fsm.SetState("A");
            // Update delegates run only from the task loop, so each "update" entry in the log
            // appears once per ExTask.Update and only for the state current at that frame.
            ExTask.Instance.Update(Frame(0.1));
            fsm.SetState("B");
            ExTask.Instance.Update(Frame(0.1));
            // Clearing the states leaves B (logging "leave B"), so the next frame logs nothing and
            // GetState returns null.
            fsm.DelAllState();
            ExTask.Instance.Update(Frame(0.1));

            Assert.Equal(new[] { "enter A", "update A", "leave A", "enter B", "update B", "leave B" }, log);
            Assert.Null(fsm.GetState());
        }

        [Fact]
        public void SequenceWaitsForItsParallelGroupWhoseLongestWaitSetsItsLength()
        {
            int calls = 0;
            ExWaitInterval shortWait = new ExWaitInterval(0.5);
            ExParallel parallel = new ExParallel(shortWait, new ExWaitInterval(1.5));
            ExSequence sequence = new ExSequence(parallel, new ExFuncInterval(delegate { calls++; }));
            sequence.Play();

            // After two frames of 0.5 s (1.0 s in all), the 0.5 s wait has stopped, but the 1.5 s
            // wait keeps the parallel group playing, so the sequence has not reached its function.
            ExTask.Instance.Update(Frame(0.5));
            ExTask.Instance.Update(Frame(0.5));
            Assert.Equal(ExInterval.Status.Stop, shortWait.GetStatus());
            Assert.Equal(ExInterval.Status.Play, parallel.GetStatus());
            Assert.Equal(0, calls);

            // The task list keeps no order (a removal moves the last task into the gap), so a parent
            // sees a child stop in the same frame or the next: by frame 6 the whole chain has run.
            for (int frame = 3; frame <= 6; frame++)
                ExTask.Instance.Update(Frame(0.5));
            // Frames 3 to 6 add 2.0 s, 3.0 s in all, twice the parallel group's 1.5 s length, and
            // the function has run exactly once.
            Assert.Equal(ExInterval.Status.Stop, sequence.GetStatus());
            Assert.Equal(1, calls);
        }

        [Fact]
        public void FunctionPassListKeepsPassesInPriorityOrderWhenAPriorityChanges()
        {
            ExFunctionPassList list = new ExFunctionPassList();
            ExFunctionPass clear = new ExFunctionPass("clear", 4000, null, null);
            ExFunctionPass scene = new ExFunctionPass("scene", 3000, null, null);
            ExFunctionPass ui = new ExFunctionPass("ui", 1000, null, null);
            list.Add(scene);
            list.Add(ui);
            list.Add(clear);

            // Trace, with higher priority first: the order starts as clear 4000, scene 3000, ui
            // 1000; ui at 3500 moves ahead of scene, giving clear, ui, scene; clear at 500 moves
            // last, giving ui, scene, clear; removing scene leaves ui then clear.
            ui.Priority = 3500;
            clear.Priority = 500;
            // Removing by name goes through each pass's index, which the moves must have kept.
            list.Remove("scene");

            Assert.Equal(2, list.Count);
            Assert.Same(ui, list[0]);
            Assert.Same(clear, list[1]);
        }

        [Fact]
        public void TimeOfImpactQueueStaysOrderedAfterRemoveAtAndUpdateAt()
        {
            ExPriorityQueue<ExColInfo> queue = new ExPriorityQueue<ExColInfo>();
            // The queue dequeues the smallest Interval first, so these six values should come out
            // as 0.1, 0.2, 0.3, 0.5, 0.7, 0.9 before the edits below.
            foreach (float interval in new[] { 0.5f, 0.1f, 0.9f, 0.3f, 0.7f, 0.2f })
            {
                ExColInfo info = new ExColInfo();
                info.Interval = interval;
                queue.Enqueue(info);
            }

            // The indexer gives positions in the queue's own storage, not sorted order, so the
            // test searches for 0.3 instead of assuming its index; the exact float comparison
            // holds because each stored value is the same literal.
            for (int i = 0; i < queue.Count; i++)
            {
                ExColInfo info = queue[i];
                if (info.Interval == 0.3f)
                {
                    queue.RemoveAt(i);
                    break;
                }
            }
            // The earliest impact gets a later time (sinks), the latest an earlier one (rises).
            ExColInfo earliest = queue[0];
            earliest.Interval = 0.8f;
            // The changed copy is written back through the indexer before UpdateAt re-places that
            // slot: 0.1 becomes 0.8 here and 0.9 becomes 0.05 below, so the dequeued order is
            // 0.05, 0.2, 0.5, 0.7, 0.8.
            queue[0] = earliest;
            queue.UpdateAt(0);
            for (int i = 0; i < queue.Count; i++)
            {
                ExColInfo info = queue[i];
                if (info.Interval == 0.9f)
                {
                    info.Interval = 0.05f;
                    queue[i] = info;
                    queue.UpdateAt(i);
                    break;
                }
            }

            List<float> order = new List<float>();
            while (!queue.Empty())
                order.Add(queue.Dequeue().Interval);
            Assert.Equal(new[] { 0.05f, 0.2f, 0.5f, 0.7f, 0.8f }, order);
        }

        // A step of a post-process chain that records the texture it was given and hands on its own.
        private class RecordingComponent : ExPostProcessComponent
        {
            public readonly List<string> Log;
            public Texture2D Input;
            public bool WasFinal;
            /// <summary>
            /// Each component owns one 8 by 8 target whose texture it hands on, so the asserts can
            /// tell every step's output apart.
            /// </summary>
            private readonly RenderTarget2D output = new RenderTarget2D(null, 8, 8, 1, SurfaceFormat.Color);

            public RecordingComponent(string name, List<string> log) : base(name)
            {
                Log = log;
            }

            public RenderTarget2D Output { get { return output; } }

            /// <summary>
            /// Draw records the InputTexture and IsFinal values the manager set before calling it,
            /// and sets OutputTexture so the manager can pass that texture to the next step.
            /// </summary>
            public override void Draw(GameTime gameTime)
            {
                Log.Add(Name);
                Input = InputTexture;
                WasFinal = IsFinal;
                OutputTexture = output;
            }
        }

        // One frame of post-processing through the manager, with only these effects registered.
        private static void PostDraw(params ExPostProcessEffect[] effects)
        {
            foreach (ExPostProcessEffect effect in effects)
                ExPostProcessManager.Instance.AddPostProcessEffect(effect);
            ExPostProcessManager.Instance.PostDraw(Frame(0.1));
            // Removing the effects after the frame keeps them from being drawn by later tests that
            // share the manager.
            foreach (ExPostProcessEffect effect in effects)
                ExPostProcessManager.Instance.RemovePostProcessEffect(effect);
        }

        [Fact]
        public void PostProcessManagerRunsEachEffectsComponentsInOrderFeedingEachOutputOnward()
        {
            List<string> log = new List<string>();
            RecordingComponent bright = new RecordingComponent("bright", log);
            RecordingComponent blur = new RecordingComponent("blur", log);
            RecordingComponent composite = new RecordingComponent("composite", log);
            composite.UpdateSceneTexture = true;
            ExPostProcessEffect glow = new ExPostProcessEffect("testGlow");
            glow.AddComponent(bright);
            glow.AddComponent(blur);
            ExPostProcessEffect bloom = new ExPostProcessEffect("testBloom");
            bloom.AddComponent(composite);
            RenderTarget2D scene = new RenderTarget2D(null, 8, 8, 1, SurfaceFormat.Color);
            // bright, the chain's first step, should receive this target's texture.
            glow.InputRT = scene;

            PostDraw(glow, bloom);
            composite.UpdateSceneTexture = false;

            Assert.Equal(new[] { "bright", "blur", "composite" }, log);
            // The chain runs across the two effects: scene goes to bright, bright's output goes to
            // blur, and blur's output goes to composite, the last step of the second effect.
            Assert.Same(scene.GetTexture(), bright.Input);
            Assert.Same(bright.Output.GetTexture(), blur.Input);
            Assert.Same(blur.Output.GetTexture(), composite.Input);
            // Only composite, which sets UpdateSceneTexture and comes last, is told it is final.
            Assert.False(blur.WasFinal);
            Assert.True(composite.WasFinal);
        }

        // An effect that leaves the scene as it is, after the final one that draws to the screen,
        // reads the scene, as the chain's first effect does.
        [Fact]
        public void AnEffectAfterTheFinalOneReadsTheScene()
        {
            // No InputRT is set here and a game is created first; the asserts need only that
            // depth, running after the final composite, gets the same texture composite was given
            // rather than composite's output.
            new ExGame().Create("EngineTests", 640, 480, false, false);
            List<string> log = new List<string>();
            RecordingComponent composite = new RecordingComponent("composite", log);
            composite.UpdateSceneTexture = true;
            RecordingComponent depth = new RecordingComponent("depth", log);
            ExPostProcessEffect bloom = new ExPostProcessEffect("testBloom");
            bloom.AddComponent(composite);
            ExPostProcessEffect focus = new ExPostProcessEffect("testFocus");
            focus.AddComponent(depth);

            PostDraw(bloom, focus);
            composite.UpdateSceneTexture = false;

            Assert.Equal(new[] { "composite", "depth" }, log);
            Assert.True(composite.WasFinal);
            Assert.NotNull(depth.Input);
            Assert.Same(composite.Input, depth.Input);
        }
    }

    // The engine's embedded resources, loaded by name as ExGame's start loads them.
    [Collection("ExContent")]
    public class EngineResourceTests
    {
        [Fact]
        public void DefaultFontAndPostProcessEffectsLoadFromTheEmbeddedResources()
        {
            // ExContent is initialized with a game that was never created, yet the font and effect
            // resources must still load by name.
            ExContent.Instance.Initialize(new ExGame());

            ExSpriteFont font = ExSpriteFont.DefaultFont;
            ExBrightPassComponent brightPass = new ExBrightPassComponent("BrightPass", 0.25f);

            Assert.True(font.Texture.Width > 0 && font.FontHeight > 0);
            // A glyph rectangle is checked for '~', the last printable ASCII character, besides
            // the texture size and line height.
            Assert.True(font.GetFontUV('~').Width > 0);
            Assert.NotNull(brightPass.Effect);
        }
    }
}
