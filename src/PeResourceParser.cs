/// <summary>
/// Reads the resource tree of a PE image into a flat list of RecordBlock entries. The byte-array
/// overload wraps the data in a MappedBuffer and hands it to the buffer overload. That overload
/// checks the DOS header, the PE signature and the optional header magic, then locates the resource
/// data directory. It reads the section table so that relative virtual addresses can be turned into
/// file offsets through FindFileOffset. ParseDirectory then walks the type, name and language
/// levels recursively, passing the type and name ids down and adding one record per leaf. A single
/// LimiterState is created per parse and passed to every leaf.
/// </summary>
internal static class PeResourceParser {
    public static bool ParseResources(byte[] data, out System.Collections.Generic.List<RecordBlock> resources) {
        if (data == null) {
            resources = null;
            return false;
        }
        using (MappedBuffer buffer = MappedBuffer.FromBytes(data)) {
            return ParseResources(buffer, out resources);
        }
    }

    internal static bool ParseResources(MappedBuffer buffer, out System.Collections.Generic.List<RecordBlock> resources) {
        resources = null;
        // 64 bytes covers the DOS header, which includes the field at 0x3C.
        if (buffer == null || buffer.GetLength() < 64)
            return false;
        if (buffer[0] != 'M' || buffer[1] != 'Z')
            return false;

        // The PE offset must leave room for the 4-byte signature plus the 20-byte file header.
        int peOffset = buffer.ReadInt32(0x3C);
        if (peOffset <= 0 || peOffset > buffer.GetLength() - 24)
            return false;

        // Read little-endian, this value is the bytes 'P', 'E', 0, 0.
        if (buffer.ReadUInt32(peOffset) != 0x00004550u)
            return false;

        int fileHeader = peOffset + 4;
        // The section count sits at +2 and the optional header size at +16 of the file header, and
        // the optional header follows that 20-byte header.
        int sectionCount = (int)buffer.ReadUInt16(fileHeader + 2);
        int optionalHeaderSize = (int)buffer.ReadUInt16(fileHeader + 16);
        int optionalHeader = fileHeader + 20;

        if (optionalHeader + optionalHeaderSize > buffer.GetLength() || optionalHeaderSize < 2)
            return false;

        ushort magic = buffer.ReadUInt16(optionalHeader);
        int dataDirectories;

        // PE32 (0x10B) and PE32+ (0x20B) place the data directories at different offsets because
        // PE32+ widens several fields to 8 bytes.
        if (magic == 0x010B) {
            dataDirectories = optionalHeader + 96;
        } else if (magic == 0x020B) {
            dataDirectories = optionalHeader + 112;
        } else {
            return false;
        }

        // The directory count is the 4-byte field just before the directory array.
        int directoryCountOffset = dataDirectories - 4;
        uint directoryCount = buffer.ReadUInt32(directoryCountOffset);

        // The list is created before the early returns below, so a valid image with no resources
        // yields an empty list and true.
        resources = new System.Collections.Generic.List<RecordBlock>();
        SizeLimiter.LimiterState limiter = new SizeLimiter.LimiterState();

        // Each directory entry is 8 bytes, so the resource entry at index 2 starts 16 bytes in and
        // must lie inside the declared optional header.
        int resourceDirectory = dataDirectories + 16;
        if (directoryCount <= 2 || resourceDirectory + 8 > optionalHeader + optionalHeaderSize)
            return true;

        uint resourceRva = buffer.ReadUInt32(resourceDirectory);
        uint resourceSize = buffer.ReadUInt32(resourceDirectory + 4);
        if (resourceRva == 0 || resourceSize == 0)
            return true;

        var sections = new System.Collections.Generic.List<SectionHeader>();
        int sectionTable = optionalHeader + optionalHeaderSize;
        for (int index = 0; index < sectionCount; index++) {
            // Section headers are 40 bytes each, and a truncated table simply ends the loop.
            int sectionOffset = sectionTable + index * 40;
            if (sectionOffset + 40 > buffer.GetLength())
                break;

            sections.Add(new SectionHeader {
                VirtualSize = buffer.ReadUInt32(sectionOffset + 8),
                VirtualAddress = buffer.ReadUInt32(sectionOffset + 12),
                SizeOfRawData = buffer.ReadUInt32(sectionOffset + 16),
                PointerToRawData = buffer.ReadUInt32(sectionOffset + 20)
            });
        }

        // An unmappable resource address throws instead of returning false.
        long resourceBase = FindFileOffset(sections, resourceRva);
        if (resourceBase < 0)
            throw new SearchException(StringTable.GetString(2071042706));

        // The root is passed as both base and directory because every offset inside the tree is
        // relative to the base.
        ParseDirectory(buffer, sections, resourceBase, resourceBase, 0, null, null, resources, limiter);
        return true;
    }

    /// <summary>
    /// The first section whose extent, the larger of its virtual and raw sizes, holds the RVA is
    /// used, but only bytes backed by raw data map. Example: a section at VA 0x2000 with 0x200 raw
    /// bytes at file offset 0x400 maps RVA 0x2100 to 0x500, while RVA 0x2800 returns -1.
    /// </summary>
    private static long FindFileOffset(System.Collections.Generic.List<SectionHeader> sections, uint rva) {
        foreach (SectionHeader section in sections) {
            uint size = System.Math.Max(section.VirtualSize, section.SizeOfRawData);
            if (rva >= section.VirtualAddress && rva < section.VirtualAddress + size) {
                uint delta = rva - section.VirtualAddress;
                return delta < section.SizeOfRawData ? section.PointerToRawData + delta : -1;
            }
        }
        return -1;
    }

    private static void ParseDirectory(MappedBuffer buffer, System.Collections.Generic.List<SectionHeader> sections, long resourceBase, long directoryOffset, int level, ResourceId typeId, ResourceId nameId, System.Collections.Generic.List<RecordBlock> resources, SizeLimiter.LimiterState limiter) {
        // Levels 0, 1 and 2 are type, name and language, and anything deeper is ignored.
        if (level >= 3)
            return;

        if (directoryOffset < 0 || directoryOffset + 16 > buffer.GetLength()) {
            // Only an unreadable root throws, and a bad subdirectory is skipped.
            if (level == 0)
                throw new SearchException(StringTable.GetString(2071042735));
            return;
        }

        // Named and id entry counts are at +12 and +14, and the 8-byte entries follow the 16-byte
        // header.
        int entryCount = buffer.ReadUInt16((int)directoryOffset + 12) + buffer.ReadUInt16((int)directoryOffset + 14);

        for (int index = 0; index < entryCount; index++) {
            long entryOffset = directoryOffset + 16 + index * 8;
            if (entryOffset + 8 > buffer.GetLength())
                return;

            uint nameField = buffer.ReadUInt32((int)entryOffset);
            uint dataField = buffer.ReadUInt32((int)entryOffset + 4);

            ResourceId entryId;
            // With the high bit set, the low bits give the base-relative offset of a UTF-16 string
            // prefixed with its length in characters; otherwise the low 16 bits are an ordinal.
            if ((nameField & 0x80000000) != 0) {
                long nameOffset = resourceBase + (nameField & 0x7FFFFFFF);
                if (nameOffset + 2 > buffer.GetLength())
                    continue;
                int nameLength = buffer.ReadUInt16((int)nameOffset);
                if (nameLength < 0 || nameOffset + 2 + nameLength * 2L > buffer.GetLength())
                    continue;
                entryId = new ResourceId(buffer.ReadUnicodeString((int)nameOffset + 2, nameLength * 2));
            } else {
                entryId = new ResourceId(nameField & 0xFFFFu);
            }

            // With the high bit set, the field points to a subdirectory; otherwise it points to a
            // 16-byte data entry.
            if ((dataField & 0x80000000) != 0) {
                long subdirectoryOffset = resourceBase + (dataField & 0x7FFFFFFF);
                // From the root, the entry becomes the type id; one level down, the type is
                // carried on and the entry becomes the name id.
                if (level == 0) {
                    ParseDirectory(buffer, sections, resourceBase, subdirectoryOffset, 1, entryId, null, resources, limiter);
                } else {
                    ParseDirectory(buffer, sections, resourceBase, subdirectoryOffset, level + 1, typeId, entryId, resources, limiter);
                }
            } else {
                // Data entries are recorded only at the language level, where both ids are set.
                if (level >= 2 && typeId != null && nameId != null) {
                    ushort language = entryId.IsOrdinal() ? (ushort)entryId.GetOrdinal() : (ushort)0;
                    long dataEntryOffset = resourceBase + dataField;
                    // A data entry that runs past the buffer still yields an empty record flagged
                    // InvalidAddress.
                    if (dataEntryOffset + 16 > buffer.GetLength()) {
                        limiter.Consume(0);
                        resources.Add(new RecordBlock(typeId, nameId, language, new byte[0], ItemFlags.InvalidAddress));
                    } else {
                        // Unlike directory offsets, the data address is an image RVA and is mapped
                        // through the sections.
                        uint dataRva = buffer.ReadUInt32((int)dataEntryOffset);
                        uint dataSize = buffer.ReadUInt32((int)dataEntryOffset + 4);

                        ItemFlags flags;
                        long dataOffset = -1;
                        if (dataSize == 0) {
                            flags = ItemFlags.None;
                        } else {
                            dataOffset = FindFileOffset(sections, dataRva);
                            if (dataOffset < 0) {
                                flags = ItemFlags.InvalidAddress;
                            } else if (dataSize > 0x7FFFFFFFu || dataSize > 0x10000000 || dataOffset + dataSize > buffer.GetLength()) {
                                flags = ItemFlags.OutOfBounds;
                            } else {
                                flags = ItemFlags.None;
                            }
                        }

                        // Every leaf calls Consume, charging its size only when its flags are
                        // None.
                        limiter.Consume(flags == ItemFlags.None ? (int)dataSize : 0);
                        // Only non-empty, in-bounds data is copied from the buffer, and every
                        // other leaf gets an empty array with its flags.
                        if (flags == ItemFlags.None && dataSize > 0) {
                            resources.Add(RecordBlock.Create(typeId, nameId, language, buffer, (int)dataOffset, (int)dataSize, flags, 0, 0, 0, 0, 0, 0, 0, -1, 0));
                        } else {
                            resources.Add(new RecordBlock(typeId, nameId, language, new byte[0], flags));
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Holds just the section header fields needed to map an RVA to a file offset.
    /// </summary>
    private sealed class SectionHeader {
        public uint VirtualAddress;
        public uint VirtualSize;
        public uint SizeOfRawData;
        public uint PointerToRawData;
    }
}
