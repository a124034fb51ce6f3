/*
 * Parses a font-directory resource from unmanaged memory into a list of font entries plus any
 * bytes left after them, and serializes it back as a 16-bit entry count, each entry, then those
 * leftover bytes. WriteToStream writes whatever the list and trailing bytes hold at the time it is
 * called. Its output therefore matches the parsed resource only after WriteToHandle has filled
 * them, unless SetEntries has replaced the list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

public sealed class FontDirectory : ResourceEntry2
{
    private byte[] trailingData = Array.Empty<byte>();

    private List<FontResource> fonts = new List<FontResource>();

    public FontDirectory()
        : base(IntPtr.Zero, IntPtr.Zero, new ResourceId(Win32Resources.ResourceTypes.RT_FONTDIR), null, BinaryHelpers.PackedEmpty(), 0)
    {
    }

    public FontDirectory(nint hModule, nint hResInfo, ResourceId lpType, ResourceId lpName, ushort wLanguage, int cbResource)
        : base(hModule, hResInfo, lpType, lpName, wLanguage, cbResource)
    {
    }

    public List<FontResource> GetEntries()
    {
        return fonts;
    }

    public void SetEntries(List<FontResource> entries)
    {
        fonts = entries;
    }

    internal override nint WriteToHandle(nint tlpData, IntPtr lpData)
    {
        IntPtr start = lpData;
        // Fewer than two bytes cannot hold the entry count, so any bytes present are kept verbatim
        // as trailing data and no entries are parsed.
        if (base.Size < 2)
        {
            trailingData = new byte[Math.Max(0, base.Size)];
            if (trailingData.Length > 0)
            {
                System.Runtime.InteropServices.Marshal.Copy(lpData, trailingData, 0, trailingData.Length);
            }
            return lpData;
        }
        long end = start.ToInt64() + base.Size;
        ushort count = (ushort)System.Runtime.InteropServices.Marshal.ReadInt16(lpData);
        lpData = new IntPtr(lpData.ToInt64() + 2);
        // Parsing stops at the declared count or once the pointer reaches the resource end,
        // whichever comes first, so a count larger than the data does not loop on.
        for (int i = 0; i < count && lpData.ToInt64() < end; i++)
        {
            FontResource font = new FontResource();
            lpData = font.ReadFrom(lpData);
            fonts.Add(font);
        }
        // Bytes after the last parsed entry are kept so WriteToStream can reproduce them. If the
        // entries consumed more than Size, the difference is clamped to zero.
        int remaining = (int)Math.Max(0L, end - lpData.ToInt64());
        trailingData = new byte[remaining];
        System.Runtime.InteropServices.Marshal.Copy(lpData, trailingData, 0, remaining);
        return lpData;
    }

    internal override void WriteToStream(BinaryWriter writer)
    {
        // The cast keeps only the low 16 bits of the entry count.
        writer.Write((ushort)fonts.Count);
        foreach (FontResource item in fonts)
        {
            item.WriteTo(writer);
        }
        writer.Write(trailingData);
    }
}
