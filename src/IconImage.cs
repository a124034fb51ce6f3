/*
 * Holds one icon directory entry and the image data it points to. ReadEntry marshals the
 * fixed-size entry from unmanaged memory at lpRes. It then copies dwImageSize bytes of image data
 * from the module, and returns the pointer just past the entry so the caller can read the next
 * entry in sequence. The width, height and size getters reflect the entry only after such a read.
 */
using System;

/// <summary>
/// Icon directory entry.
/// </summary>
public sealed class IconImage
{
    private Win32Resources.FILEGRPICONDIRENTRY m_oEntry;
    private DibImage m_oImage;

    public IconImage()
    {
        DibImage oImage = new DibImage();
        oImage.SetHasAlpha(true);
        m_oImage = oImage;
    }

    public Win32Resources.FILEGRPICONDIRENTRY GetEntry()
    {
        return m_oEntry;
    }

    public DibImage GetImageData()
    {
        return m_oImage;
    }

    public void SetImageData(DibImage value)
    {
        m_oImage = value;
    }

    public byte GetWidth()
    {
        return m_oEntry.bWidth;
    }

    public byte GetHeight()
    {
        return m_oEntry.bHeight;
    }

    public uint GetImageSize()
    {
        return m_oEntry.dwImageSize;
    }

    /// <summary>
    /// The image bytes as stored in an icon resource.
    /// </summary>
    public byte[] ToBytes()
    {
        return m_oImage.GetRawBytes();
    }

    internal IntPtr ReadEntry(IntPtr lpRes, IntPtr hModule)
    {
        m_oEntry = (Win32Resources.FILEGRPICONDIRENTRY)System.Runtime.InteropServices.Marshal.PtrToStructure(lpRes, typeof(Win32Resources.FILEGRPICONDIRENTRY));
        // Image data is found at an offset from the module base, not after the entry: a base of
        // 0x10000 and a dwFileOffset of 0x200 read from 0x10200.
        IntPtr lpData = new System.IntPtr(hModule.ToInt64() + m_oEntry.dwFileOffset);
        m_oImage.SetRawBytesFromPointer(lpData, m_oEntry.dwImageSize);
        return new IntPtr(lpRes.ToInt64() + System.Runtime.InteropServices.Marshal.SizeOf(m_oEntry));
    }

    public override string ToString()
    {
        return String.Format(StringTable.epw(2071040610), GetWidth(), GetHeight());
    }
}
