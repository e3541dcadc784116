using System;
using System.Reflection;
using System.Windows.Forms;
using ExEngine;
using Xunit;
using Keys = Microsoft.Xna.Framework.Input.Keys;

namespace GarteRio.Tests
{
    // Keys pressed on the game's window reaching ExInput's handlers, as ExGame.Update polls it.
    public class InputTests
    {
        private const int WM_KEYDOWN = 0x100;

        // The window receives the key as Windows Forms delivers it.
        private static void PressOnWindow(ExGame game, Keys key)
        {
            Form form = (Form)Control.FromHandle(game.Window.Handle);
            object[] args = { Message.Create(form.Handle, WM_KEYDOWN, (IntPtr)(int)key, IntPtr.Zero) };
            typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, args);
        }

        [Fact]
        public void KeyPressedOnWindowReachesItsHandlerOnce()
        {
            ExGame game = new ExGame();
            int calls = 0;
            ExInput.Instance.Register(Keys.Escape, ExInput.HandlerType.Down, () => calls++);

            PressOnWindow(game, Keys.Escape);
            ExInput.Instance.Update();
            ExInput.Instance.Update();

            Assert.Equal(1, calls);
        }
    }
}
