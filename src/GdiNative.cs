using System;
using System.Runtime.InteropServices;

/// <summary>
/// The gdi32 functions and bitmap structures the image code uses, as in the Windows SDK.
/// </summary>
public static class GdiNative
{
    /// <summary>
    /// Fields follow the SDK order and types; sequential layout with default packing gives 40
    /// bytes, the value biSize holds for this header.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct BITMAPINFOHEADER
    {
        public uint biSize;
        public int biWidth;
        public int biHeight;
        public ushort biPlanes;
        public ushort biBitCount;
        public uint biCompression;
        public uint biSizeImage;
        public int biXPelsPerMeter;
        public int biYPelsPerMeter;
        public uint biClrUsed;
        public uint biClrImportant;
    }

    /// <summary>
    /// Pack = 2 puts bfSize straight after the 2-byte bfType, giving the 14-byte file header;
    /// default packing would add 2 bytes of padding and make it 16.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct BITMAPFILEHEADER
    {
        public ushort bfType;
        public uint bfSize;
        public ushort bfReserved1;
        public ushort bfReserved2;
        public uint bfOffBits;
    }

    /// <summary>
    /// Blue comes first, matching the byte order of a colour-table entry in a bitmap.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RgbQuad
    {
        public byte rgbBlue;
        public byte rgbGreen;
        public byte rgbRed;
        public byte rgbReserved;
    }

    /// <summary>CreateCompatibleDC.</summary>
    [DllImport("gdi32.dll", EntryPoint = "CreateCompatibleDC", SetLastError = true)]
    public static extern IntPtr CreateCompatibleDC(IntPtr hdc);

    /// <summary>CreateCompatibleBitmap.</summary>
    [DllImport("gdi32.dll", EntryPoint = "CreateCompatibleBitmap", SetLastError = true)]
    public static extern IntPtr CreateCompatibleBitmap(IntPtr hdc, int cx, int cy);

    /// <summary>SelectObject.</summary>
    [DllImport("gdi32.dll", EntryPoint = "SelectObject", SetLastError = true)]
    public static extern IntPtr SelectObject(IntPtr hdc, IntPtr h);

    /// <summary>SetDIBitsToDevice.</summary>
    [DllImport("gdi32.dll", EntryPoint = "SetDIBitsToDevice", SetLastError = true)]
    public static extern int SetDIBitsToDevice(IntPtr hdc, int xDest, int yDest, uint w, uint h, int xSrc, int ySrc, uint startScan, uint cLines, IntPtr lpvBits, IntPtr lpbmi, uint colorUse);

    /// <summary>DeleteObject.</summary>
    [DllImport("gdi32.dll", EntryPoint = "DeleteObject", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool DeleteObject(IntPtr ho);

    /// <summary>DeleteDC.</summary>
    [DllImport("gdi32.dll", EntryPoint = "DeleteDC", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool DeleteDC(IntPtr hdc);
}
