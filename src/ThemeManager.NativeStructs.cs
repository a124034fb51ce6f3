/*
 * Sequential-layout mirrors of Win32 POINT, PAINTSTRUCT and RECT for the P/Invoke calls;
 * PaintStruct.Reserved must be set to a 32-byte array before marshaling.
 */
using System;
using System.Runtime.InteropServices;

public static partial class ThemeManager
{
    private struct ScreenPoint
    {
        public int X;

        public int Y;
    }

    private struct PaintStruct
    {
        public IntPtr Hdc;

        public int Erase;

        public NativeRect PaintRect;

        public int Restore;

        public int IncUpdate;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] Reserved;
    }

    private struct NativeRect
    {
        public int Left;

        public int Top;

        public int Right;

        public int Bottom;
    }
}
