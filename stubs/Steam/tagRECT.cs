// Stand-in for the Win32 RECT struct (windef.h) the wrapper's native side used.
namespace SteamWrapper
{
    internal struct tagRECT
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }
}
