/*
 * Holds the entries of an accelerator table resource and moves them between three forms.
 * WriteToHandle reads them entry by entry from native memory. TryParse accepts a raw byte array in
 * the compact 5-byte layout. WriteToStream writes them to a binary stream. The legacy flag, set by
 * TryParse, decides which entry layout WriteToStream asks each entry to use, and ToString lists
 * the entries for display.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

/// <summary>An accelerator table resource and its entries.</summary>
public sealed class AcceleratorTable : ResourceEntry2
{
    /// <summary>
    /// Chooses the entry layout passed to each entry's WriteTo; TryParse sets it to true after
    /// reading the 5-byte layout.
    /// </summary>
    private bool legacy;
    private List<AcceleratorEntry> entries = new List<AcceleratorEntry>();

    /// <summary>
    /// Creates an empty table with zero pointers, the accelerator resource type, a null name, the
    /// language value from BinaryHelpers.PackedEmpty and a size of 0.
    /// </summary>
    public AcceleratorTable()
        : base(IntPtr.Zero, IntPtr.Zero, new ResourceId(Win32Resources.ResourceTypes.RT_ACCELERATOR), (ResourceId)null, BinaryHelpers.PackedEmpty(), 0)
    {
    }

    public AcceleratorTable(nint start, nint pointer, ResourceId type, ResourceId name, ushort languageId, int size)
        : base(start, pointer, type, name, languageId, size)
    {
    }

    public List<AcceleratorEntry> GetEntries()
    {
        return entries;
    }

    public void SetEntries(List<AcceleratorEntry> list)
    {
        entries = list;
    }

    public bool IsLegacy()
    {
        return legacy;
    }

    public void SetLegacy(bool value)
    {
        legacy = value;
    }

    /// <summary>Reads the 5-byte legacy entry layout; fails on data that has the standard 8-byte layout.</summary>
    internal static bool TryParse(AcceleratorTable table, byte[] data)
    {
        // Data whose length and flags fit the 8-byte layout is rejected first, so input that could
        // be read either way is treated as standard.
        if (data == null || data.Length < 5 || IsStandardFormat(data))
        {
            return false;
        }

        int offset = 0;
        List<AcceleratorEntry> parsed = new List<AcceleratorEntry>();
        bool terminated = false;
        int guard = 0;
        // Each entry is a flag byte followed by a little-endian key and command, so bytes 01 41 00
        // 10 00 give flags 1, key 0x41 and command 0x10; the guard caps the loop at 100000
        // entries.
        while (offset + 5 <= data.Length && guard++ < 100000)
        {
            byte flags = data[offset];
            ushort key = (ushort)(data[offset + 1] | data[offset + 2] << 8);
            ushort command = (ushort)(data[offset + 3] | data[offset + 4] << 8);
            offset += 5;
            AcceleratorEntry entry = new AcceleratorEntry();
            entry.Assign(flags, key, command);
            parsed.Add(entry);
            // Flag bit 0x80 marks the last entry; bytes after it may only be zero padding, and
            // data that runs out before such an entry is rejected.
            if ((flags & 0x80) != 0)
            {
                terminated = true;
                break;
            }
        }

        if (!terminated)
        {
            return false;
        }

        for (int index = offset; index < data.Length; index++)
        {
            if (data[index] != 0)
            {
                return false;
            }
        }

        // The table is changed only once parsing has fully succeeded, and any existing entries are
        // replaced.
        table.GetEntries().Clear();
        table.GetEntries().AddRange(parsed);
        table.SetLegacy(true);
        return true;
    }

    private static bool IsStandardFormat(byte[] data)
    {
        if (data.Length == 0 || data.Length % 8 != 0)
        {
            return false;
        }

        int count = data.Length / 8;
        for (int index = 0; index < count; index++)
        {
            // Flags are the first two bytes of each 8-byte entry, little-endian; the 0x80 bit must
            // be set on the last entry and no other, and the high flag byte must be zero, so with
            // 16 bytes entry 0 needs 0x80 clear and entry 1 needs it set.
            int flags = data[index * 8] | data[index * 8 + 1] << 8;
            bool last = index == count - 1;
            if (((flags & 0x80) != 0) != last)
            {
                return false;
            }
            if ((flags & 0xFF00) != 0)
            {
                return false;
            }
        }
        return count > 0;
    }

    internal override nint WriteToHandle(nint start, nint pointer)
    {
        // Reads Size divided by the native entry size entries starting at pointer, appends them to
        // the list without clearing it, and returns the pointer past the last one; with Size 24
        // and an entry size of 8, three entries are read.
        int entrySize = Marshal.SizeOf(typeof(NativeStructs.ACCEL));
        long count = entrySize <= 0 ? 0 : Size / entrySize;
        for (long index = 0L; index < count; index++)
        {
            AcceleratorEntry entry = new AcceleratorEntry();
            pointer = entry.ReadFromPointer(pointer);
            entries.Add(entry);
        }
        return pointer;
    }

    internal override void WriteToStream(BinaryWriter writer)
    {
        for (int index = 0; index < entries.Count; index++)
        {
            // Only the last entry is passed true to SetIsVirtual and every other entry false,
            // recomputed on each write so adding or reordering entries needs no extra bookkeeping.
            entries[index].SetIsVirtual(index == entries.Count - 1);
            entries[index].WriteTo(writer, IsLegacy());
        }
    }

    public override string ToString()
    {
        StringBuilder builder = new StringBuilder();
        // Lists the resource name, then one formatted line per entry between two fixed lines from
        // the string table.
        builder.AppendLine(string.Format(StringTable.Get(2071041454), GetResourceName()));
        builder.AppendLine(StringTable.Get(2071041477));
        foreach (AcceleratorEntry entry in entries)
        {
            builder.AppendLine(string.Format(StringTable.Get(2071041481), entry));
        }
        builder.AppendLine(StringTable.Get(2071041532));
        return builder.ToString();
    }
}
