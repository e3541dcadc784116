using System;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows.Forms;
using ExEngine;
using ExEngine.SceneGraph;
using Microsoft.Xna.Framework;
using Xunit;
using Keys = Microsoft.Xna.Framework.Input.Keys;

namespace GarteRio.Tests
{
    // The keyboard standing in for the pad in the menus: in keyboard mode Main turns the arrow keys
    // into the left-stick message, which each screen registers with ExInput. And the interval
    // statuses the screens read.
    [Collection("ExContent")]
    public class MenuInputTests
    {
        private const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Instance;
        private const int WM_KEYDOWN = 0x100;
        private const int WM_KEYUP = 0x101;
        private static ExGame s_Game;
        private static Pause s_Pause;

        // The pause menu with its sub-screens, built once: the screens keep their scene for the run.
        private static Pause PauseMenu()
        {
            if (s_Pause == null)
            {
                s_Game = new ExGame();
                s_Game.Create("MenuInputTests", 1280, 720, false, false);
                // The options screen reads the audio categories, as after SoundMan.LoadContent.
                if (ExSound.Instance.AudioEngine == null)
                    ExSound.Instance.Init("garterio.xgs", "Wave Bank.xwb", "Sound Bank.xsb");
                s_Pause = new Pause();
            }
            return s_Pause;
        }

        private static void KeyOnWindow(int msg, Keys key)
        {
            Form form = (Form)Control.FromHandle(s_Game.Window.Handle);
            object[] args = { Message.Create(form.Handle, msg, (IntPtr)(int)key, IntPtr.Zero) };
            typeof(Control).GetMethod("WndProc", Hidden).Invoke(form, args);
        }

        // One arrow press with Main's keyboard keys on, as Main.Update turns them on in keyboard mode.
        private static void Arrow(Keys key)
        {
            Main main = (Main)FormatterServices.GetUninitializedObject(typeof(Main));
            typeof(Main).GetMethod("EnableKeyboardKeys", Hidden).Invoke(main, null);
            KeyOnWindow(WM_KEYDOWN, key);
            ExInput.Instance.Update();
            KeyOnWindow(WM_KEYUP, key);
            ExInput.Instance.Update();
            typeof(Main).GetMethod("DisableKeyboardKeys", Hidden).Invoke(main, null);
        }

        // Frames of 0.1 s, as ExGame.Update runs the tasks.
        private static void Run(double seconds)
        {
            GameTime time = new GameTime();
            typeof(GameTime).GetProperty("ElapsedGameTime").SetValue(time, TimeSpan.FromSeconds(0.1));
            for (double t = 0; t < seconds; t += 0.1)
                ExTask.Instance.Update(time);
        }

        [Fact]
        public void DownArrowMovesThePauseMenuPastTheUnlockItem()
        {
            Pause pause = PauseMenu();
            pause.EnableKeys(true);
            Arrow(Keys.Down);
            pause.EnableKeys(false);

            // Resume (0), unlock (1, trial mode only), how to play (2).
            Assert.Equal(2, typeof(Pause).GetField("currentOption", Hidden).GetValue(pause));
        }

        [Fact]
        public void DownArrowMovesTheOptionsSelection()
        {
            PauseOptions options = new PauseOptions(PauseMenu());
            FieldInfo selected = typeof(Options).GetField("currentBarOption", BindingFlags.NonPublic | BindingFlags.Static);
            typeof(Options).GetMethod("EnableKeys", Hidden).Invoke(options, null);
            Arrow(Keys.Down);
            typeof(Options).GetMethod("DisableKeys", Hidden).Invoke(options, null);

            Assert.Equal("Music", selected.GetValue(null).ToString());
        }

        // ShowButtonB takes a hide request once the hint's fade-in has run out.
        [Fact]
        public void PauseBHintHidesAfterItsFadeIn()
        {
            Pause pause = PauseMenu();
            ExAtlasCardNode hint = (ExAtlasCardNode)typeof(Pause).GetField("buttonBNode", Hidden).GetValue(pause);

            pause.ShowButtonB(true);
            Run(0.5);
            Assert.False(hint.Hide);
            Assert.Equal(1f, hint.ColorScale.W);
            pause.ShowButtonB(false);
            Run(0.5);
            Assert.True(hint.Hide);
        }

        // The pools hand out again only effects whose sequence has finished.
        [Fact]
        public void PopEffectWaitsOnlyOnceItsSequenceHasFinished()
        {
            PauseMenu();
            LevelClearEffect effect = new LevelClearEffect();
            Assert.True(effect.IsWaiting());

            effect.Play();
            Run(1);
            Assert.False(effect.IsWaiting());
            Run(3);
            Assert.True(effect.IsWaiting());
        }
    }
}
