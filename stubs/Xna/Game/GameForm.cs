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

		/// <summary>
		/// The form Keyboard and Mouse read: the latest game window.
		/// </summary>
		internal static GameForm Current;

		/// <summary>
		/// Held keys by virtual-key code, which are XNA's Keys values: one keyboard for every window.
		/// </summary>
		internal static readonly bool[] KeysDown = new bool[256];

		internal bool IsClosed;

		internal GameForm()
		{
			Current = this;
		}

		protected override void WndProc(ref Message m)
		{
			if (m.Msg == WM_KEYDOWN || m.Msg == WM_KEYUP || m.Msg == WM_SYSKEYDOWN || m.Msg == WM_SYSKEYUP)
			{
				int key = (int)m.WParam & 0xFF;
				if (key == (int)System.Windows.Forms.Keys.ShiftKey)
				{
					// The side comes from the scan code: 0x36 on Windows, X keycode 62 under Mono.
					int scan = (int)(m.LParam.ToInt64() >> 16) & 0xFF;
					key = (scan == 0x36 || scan == 62) ? (int)Input.Keys.RightShift : (int)Input.Keys.LeftShift;
				}
				KeysDown[key] = m.Msg == WM_KEYDOWN || m.Msg == WM_SYSKEYDOWN;
			}
			base.WndProc(ref m);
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
