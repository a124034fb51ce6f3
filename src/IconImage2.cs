/*
 * Wraps raw icon or cursor image bytes and reads the width, height and bit depth from them through
 * IconCodec on every call.
 */
using System;

public sealed class IconImage2
{
    public byte[] Data;
    public ushort Planes;
    public ushort Flags;

    // A cursor's directory entry keeps the hotspot in the planes and bit-count fields.
    public ushort HotspotX { get => Planes; set => Planes = value; }
    public ushort HotspotY { get => Flags; set => Flags = value; }

    public int GetWidth() => IconCodec.GetImageSize(Data).Width;
    public int GetHeight() => IconCodec.GetImageSize(Data).Height;
    public int GetBitDepth() => IconCodec.GetBitsPerPixel(Data);
    public int GetBitCount() => GetBitDepth();
    #region Others

    /// <summary>
    /// Formats the size and depth, adding an extra marker string only when the data is PNG-encoded.
    /// </summary>
    public override string ToString()
    {
        return String.Format(StringTable.LookupString(2071043473), GetWidth(), GetHeight(),
            GetBitDepth(), IconCodec.IsPngData(Data) ? StringTable.LookupString(2071043467) : String.Empty);
    }

    #endregion
}
