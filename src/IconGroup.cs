/*
 * Holds an icon or cursor group resource: a GRPICONDIR header followed by one entry of type T per
 * image. WriteToHandle parses a group from native memory, replacing the header and entries, while
 * WriteToStream writes the header with the current entry count and then each entry. SaveFile saves
 * the group itself and then every entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

public class IconGroup<T> : ResourceEntry2 where T : ResourceDataEntry, new()
{
    private Win32Resources.GRPICONDIR header;
    private List<T> entries = new List<T>();

    internal IconGroup(IntPtr module, IntPtr handle, ResourceId type, ResourceId name, ushort language, int size)
        : base(module, handle, type, name, language, size)
    {
    }

    /// <summary>
    /// Builds an empty group with name id 1; wType becomes 2 for RT_GROUP_CURSOR and 1 for
    /// RT_GROUP_ICON, and any other type throws NotSupportedException.
    /// </summary>
    public IconGroup(Win32Resources.ResourceTypes type)
        : base(IntPtr.Zero, IntPtr.Zero, new ResourceId(type), new ResourceId(1u), BinaryHelpers.PackedEmpty(), Marshal.SizeOf(typeof(Win32Resources.GRPICONDIR)))
    {
        switch (type)
        {
            case Win32Resources.ResourceTypes.RT_GROUP_CURSOR:
                header.wType = 2;
                break;
            case Win32Resources.ResourceTypes.RT_GROUP_ICON:
                header.wType = 1;
                break;
            default:
                throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Maps the group's wType to the type of its member resources, RT_ICON for 1 and RT_CURSOR for
    /// 2; other values throw.
    /// </summary>
    public Win32Resources.ResourceTypes GetResourceType2()
    {
        switch (header.wType)
        {
            case 1:
                return Win32Resources.ResourceTypes.RT_ICON;
            case 2:
                return Win32Resources.ResourceTypes.RT_CURSOR;
            default:
                throw new NotSupportedException();
        }
    }

    public List<T> GetEntries()
    {
        return entries;
    }

    public void SetEntries(List<T> value)
    {
        entries = value;
    }

    public override void SaveFile(string path)
    {
        base.SaveFile(path);
        foreach (T entry in entries)
            entry.SaveEntryFile(path);
    }

    internal override IntPtr WriteToHandle(IntPtr module, IntPtr data)
    {
        // Entries are cleared first so parsing again does not append to an old list. Each entry
        // reads itself from current and returns the pointer just past it, so wImageCount entries
        // are read back to back and the end pointer is returned.
        entries.Clear();
        header = (Win32Resources.GRPICONDIR)Marshal.PtrToStructure(data, typeof(Win32Resources.GRPICONDIR));
        IntPtr current = new IntPtr(data.ToInt64() + Marshal.SizeOf(header));
        for (ushort i = 0; i < header.wImageCount; i++)
        {
            T entry = new T();
            current = entry.WriteToHandle(module, current);
            entries.Add(entry);
        }
        return current;
    }

    internal override void WriteToStream(BinaryWriter writer)
    {
        writer.Write(header.wReserved);
        writer.Write(header.wType);
        // The count comes from the entries list rather than header.wImageCount, so added or
        // removed entries are reflected.
        writer.Write((ushort)entries.Count);
        BinaryHelpers.PadStreamToEven(writer);
        foreach (T entry in entries)
            entry.WriteToStream(writer);
    }
}
