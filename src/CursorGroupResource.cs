/*
 * Builds cursor group resources of type RT_GROUP_CURSOR: empty, wrapping an already loaded
 * resource, or filled from an IconFile's entries, each turned into a CursorDirectoryEntry.
 */
using System;

public sealed class CursorGroupResource : IconGroup<CursorDirectoryEntry>
{
    internal CursorGroupResource(IntPtr module, IntPtr resource, ResourceId type, ResourceId name, ushort language, int size)
        : base(module, resource, type, name, language, size)
    {
    }

    public CursorGroupResource()
        : base(Win32Resources.ResourceTypes.RT_GROUP_CURSOR)
    {
    }

    public CursorGroupResource(IconFile cursorFile)
        : base(Win32Resources.ResourceTypes.RT_GROUP_CURSOR)
    {
        for (ushort index = 0; index < cursorFile.GetEntries().Count; index++)
        {
            // Each entry's ResourceId is its zero-based position in the file (the third entry gets
            // 2) and it uses this group's Language.
            CursorDirectoryEntry entry = new CursorDirectoryEntry(cursorFile.GetEntries()[index], new ResourceId((uint)index), Language);
            // Planes and bit count are copied from each image's bitmap info header.
            entry.SetPlanes(cursorFile.GetEntries()[index].GetImageData().GetInfoHeader().biPlanes);
            entry.SetBitCount(cursorFile.GetEntries()[index].GetImageData().GetInfoHeader().biBitCount);
            GetEntries().Add(entry);
        }
    }
}
