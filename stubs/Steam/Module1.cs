// Stand-in for the native side of the mixed-mode wrapper: the C runtime (malloc/free) and Win32 (user32) calls, done through .NET and Windows Forms.
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace SteamWrapper
{
    internal static unsafe partial class Module1
    {
        public static void* malloc( uint size )
        {
            return Marshal.AllocHGlobal( ( int ) size ).ToPointer();
        }

        public static void free( void* p )
        {
            Marshal.FreeHGlobal( ( IntPtr ) p );
        }

        /// <summary>
        /// The screen's current mode is the one mode reported; the device name is ignored (0 = the current display).
        /// Returns zero past the last mode.
        /// </summary>
        public static int EnumDisplaySettingsA( int lpszDeviceName, uint iModeNum, _devicemodeA* lpDevMode )
        {
            if ( iModeNum != 0 )
                return 0;
            Rectangle bounds = Screen.PrimaryScreen.Bounds;
            lpDevMode->dmPelsWidth = ( uint ) bounds.Width;
            lpDevMode->dmPelsHeight = ( uint ) bounds.Height;
            return 1;
        }

        public static int GetWindowRect( IntPtr hWnd, tagRECT* lpRect )
        {
            Control window = Control.FromHandle( hWnd );
            if ( window == null )
                return 0;
            Rectangle bounds = window.Bounds;
            lpRect->left = bounds.Left;
            lpRect->top = bounds.Top;
            lpRect->right = bounds.Right;
            lpRect->bottom = bounds.Bottom;
            return 1;
        }

        /// <summary>
        /// A null rectangle frees the cursor.
        /// </summary>
        public static int ClipCursor( tagRECT* lpRect )
        {
            Cursor.Clip = lpRect == null ? Rectangle.Empty : Rectangle.FromLTRB( lpRect->left, lpRect->top, lpRect->right, lpRect->bottom );
            return 1;
        }
    }
}
