// Stand-in for XNA 3.1's game window form (Microsoft.Xna.Framework), written from the project's calls.
using System;
using System.Windows.Forms;

namespace Microsoft.Xna.Framework
{
	internal sealed class GameForm : Form
	{
		private const int WM_KEYDOWN = 0x100;
		private const int WM_KEYUP = 0x101;
		private const int WM_SYSKEYDOWN = 0x104;
		private const int WM_SYSKEYUP = 0x105;
		private const int WM_LBUTTONDOWN = 0x201;
		private const int WM_LBUTTONUP = 0x202;
		private const int WM_LBUTTONDBLCLK = 0x203;
		private const int WM_RBUTTONDOWN = 0x204;
		private const int WM_RBUTTONUP = 0x205;
		private const int WM_RBUTTONDBLCLK = 0x206;
		internal const int VK_LBUTTON = 1;
		internal const int VK_RBUTTON = 2;

		/// <summary>
		/// The form Keyboard and Mouse read: the latest game window.
		/// </summary>
		internal static GameForm Current;

		/// <summary>
		/// Held keys and mouse buttons by virtual-key code (keys' codes are XNA's Keys values): one
		/// keyboard and mouse for every window.
		/// </summary>
		internal static readonly bool[] KeysDown = new bool[256];

		// While Game.Run polls once a frame, a key or button pressed and released between two
		// updates stays held until an update has seen it, so a quick tap or click is not lost.
		internal static bool FramePolling;
		private static readonly bool[] PressedInFrame = new bool[256];
		private static readonly bool[] ReleasedInFrame = new bool[256];

		internal bool IsClosed;

		internal GameForm()
		{
			Current = this;
		}

		protected override void WndProc(ref Message m)
		{
			switch (m.Msg)
			{
				case WM_KEYDOWN: case WM_SYSKEYDOWN: SetHeld(KeyOf(m), true); break;
				case WM_KEYUP: case WM_SYSKEYUP: SetHeld(KeyOf(m), false); break;
				case WM_LBUTTONDOWN: case WM_LBUTTONDBLCLK: SetHeld(VK_LBUTTON, true); break;
				case WM_LBUTTONUP: SetHeld(VK_LBUTTON, false); break;
				case WM_RBUTTONDOWN: case WM_RBUTTONDBLCLK: SetHeld(VK_RBUTTON, true); break;
				case WM_RBUTTONUP: SetHeld(VK_RBUTTON, false); break;
			}
			base.WndProc(ref m);
		}

		private static int KeyOf(Message m)
		{
			int key = (int)m.WParam & 0xFF;
			if (key == (int)System.Windows.Forms.Keys.ShiftKey)
			{
				// The side comes from the scan code: 0x36 on Windows, X keycode 62 under Mono.
				int scan = (int)(m.LParam.ToInt64() >> 16) & 0xFF;
				key = (scan == 0x36 || scan == 62) ? (int)Input.Keys.RightShift : (int)Input.Keys.LeftShift;
			}
			return key;
		}

		private static void SetHeld(int key, bool down)
		{
			if (down)
			{
				KeysDown[key] = true;
				PressedInFrame[key] = FramePolling;
				ReleasedInFrame[key] = false;
			}
			else if (PressedInFrame[key])
			{
				ReleasedInFrame[key] = true;
			}
			else
			{
				KeysDown[key] = false;
			}
		}

		internal static void EndFrame()
		{
			for (int key = 0; key < KeysDown.Length; key++)
			{
				if (ReleasedInFrame[key])
				{
					KeysDown[key] = false;
				}
				PressedInFrame[key] = false;
				ReleasedInFrame[key] = false;
			}
		}

		protected override void OnDeactivate(EventArgs e)
		{
			// Keys released while another window has the focus never reach this one.
			Array.Clear(KeysDown, 0, KeysDown.Length);
			base.OnDeactivate(e);
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			IsClosed = true;
			base.OnFormClosed(e);
		}
	}
}
