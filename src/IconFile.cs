/*
 * Loads an icon directory from a file. The bytes are checked against the directory's entry table,
 * copied to unmanaged memory, and then parsed into a header and one IconImage per entry.
 * LoadFromPointer walks the entries in order: each IconImage reads its record at the current
 * pointer and returns the next one. GetEntries hands out the live list rather than a copy.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

public sealed partial class IconFile
{
    private Win32Resources.FILEGRPICONDIR header;

    private List<IconImage> entries = new List<IconImage>();

    public IconFile(string path)
    {
        LoadFromFile(path);
    }

    public ResourceType GetResourceType()
    {
        return (ResourceType)header.wType;
    }

    public void SetResourceType(ResourceType type)
    {
        // The enum value is cut to its low byte before it is stored.
        header.wType = (byte)type;
    }

    public List<IconImage> GetEntries()
    {
        return entries;
    }

    public void SetEntries(List<IconImage> value)
    {
        entries = value;
    }

    public void LoadFromFile(string path)
    {
        byte[] array = File.ReadAllBytes(path);
        // Validation runs on the managed bytes before any parsing, so a truncated file or an entry
        // pointing outside it throws InvalidDataException before unmanaged memory is read.
        ValidateLayout(array);
        System.IntPtr intPtr = Marshal.AllocHGlobal(array.Length);
        try
        {
            Marshal.Copy(array, 0, intPtr, array.Length);
            LoadFromPointer(intPtr);
        }
        finally
        {
            Marshal.FreeHGlobal(intPtr);
        }
    }

    private static void ValidateLayout(byte[] data)
    {
        const int entrySize = 16;
        int headerSize = Marshal.SizeOf(typeof(Win32Resources.FILEGRPICONDIR));
        if (data.Length < headerSize || data.Length < 6)
        {
            throw new InvalidDataException();
        }

        int count = System.BitConverter.ToUInt16(data, 4);
        // For example, with a 6-byte header and a count of 2, the file needs at least 6 + 2*16 =
        // 38 bytes.
        if (headerSize + (long)count * entrySize > data.Length)
        {
            throw new InvalidDataException();
        }

        for (int i = 0; i < count; i++)
        {
            int entry = headerSize + i * entrySize;
            uint size = System.BitConverter.ToUInt32(data, entry + 8);
            uint offset = System.BitConverter.ToUInt32(data, entry + 12);
            // The sum is taken as ulong so a large offset cannot wrap: offset 4294967280 plus size
            // 32 would wrap to 16 as uint and pass.
            if ((ulong)offset + size > (ulong)data.Length)
            {
                throw new InvalidDataException();
            }
        }
    }

    internal System.IntPtr LoadFromPointer(System.IntPtr pointer)
    {
        // Clears whatever list is current, including one handed in through SetEntries.
        entries.Clear();
        header = (Win32Resources.FILEGRPICONDIR)Marshal.PtrToStructure(pointer, typeof(Win32Resources.FILEGRPICONDIR));
        System.IntPtr result = new System.IntPtr(pointer.ToInt64() + Marshal.SizeOf(header));
        for (int i = 0; i < header.wCount; i++)
        {
            IconImage image = new IconImage();
            result = image.ReadEntry(result, pointer);
            entries.Add(image);
        }

        return result;
    }
}
