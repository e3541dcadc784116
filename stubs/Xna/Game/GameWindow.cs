// Stand-in for XNA 3.1's Microsoft.Xna.Framework.GameWindow, written from the project's calls.
using System;
using System.Windows.Forms;

namespace Microsoft.Xna.Framework
{
	public abstract class GameWindow
	{
		internal GameWindow()
		{
		}

		public abstract bool AllowUserResizing { get; set; }

		public abstract Rectangle ClientBounds { get; }

		public abstract IntPtr Handle { get; }

		public string Title
		{
			get { return GetTitle(); }
			set { SetTitle(value); }
		}

		public event EventHandler ClientSizeChanged;

		internal abstract string GetTitle();

		internal abstract void SetTitle(string title);

		internal void OnClientSizeChanged()
		{
			if (ClientSizeChanged != null)
			{
				ClientSizeChanged(this, EventArgs.Empty);
			}
		}
	}

	/// <summary>
	/// The game's window on a Windows Forms form: its handle, text, client area and resize.
	/// </summary>
	internal sealed class WindowsGameWindow : GameWindow
	{
		internal readonly GameForm Form = new GameForm();
		private FormBorderStyle windowedBorder;
		private bool fullScreen;

		internal WindowsGameWindow()
		{
			Form.FormBorderStyle = FormBorderStyle.FixedSingle;
			Form.MaximizeBox = false;
			Form.ClientSizeChanged += delegate { OnClientSizeChanged(); };
		}

		public override bool AllowUserResizing
		{
			get { return Form.FormBorderStyle == FormBorderStyle.Sizable; }
			set
			{
				Form.FormBorderStyle = value ? FormBorderStyle.Sizable : FormBorderStyle.FixedSingle;
				Form.MaximizeBox = value;
			}
		}

		public override Rectangle ClientBounds
		{
			get
			{
				System.Drawing.Rectangle r = Form.RectangleToScreen(Form.ClientRectangle);
				return new Rectangle(r.X, r.Y, r.Width, r.Height);
			}
		}

		public override IntPtr Handle
		{
			get { return Form.Handle; }
		}

		internal override string GetTitle()
		{
			return Form.Text;
		}

		internal override void SetTitle(string title)
		{
			Form.Text = title;
		}

		/// <summary>
		/// Full screen: a borderless window covering the screen; windowed: the border it had,
		/// with the given client size.
		/// </summary>
		internal void SetMode(bool fullScreen, int width, int height)
		{
			if (fullScreen)
			{
				if (!this.fullScreen)
				{
					windowedBorder = Form.FormBorderStyle;
				}
				Form.FormBorderStyle = FormBorderStyle.None;
				Form.Bounds = Screen.FromControl(Form).Bounds;
			}
			else
			{
				if (this.fullScreen)
				{
					Form.FormBorderStyle = windowedBorder;
				}
				Form.ClientSize = new System.Drawing.Size(width, height);
			}
			this.fullScreen = fullScreen;
		}
	}
}
