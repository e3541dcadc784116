// Stand-in for the Win32 DEVMODEA struct (wingdi.h, 156 bytes) the wrapper's native side used: only the fields used.
using System.Runtime.InteropServices;

namespace SteamWrapper
{
    [StructLayout( LayoutKind.Explicit, Size = 156 )]
    internal struct _devicemodeA
    {
        [FieldOffset( 36 )]
        public ushort dmSize;
        [FieldOffset( 38 )]
        public ushort dmDriverExtra;
        [FieldOffset( 108 )]
        public uint dmPelsWidth;
        [FieldOffset( 112 )]
        public uint dmPelsHeight;
    }
}
