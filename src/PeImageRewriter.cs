/*
 * Rebuilds the resource section of a PE executable from a set of resources and writes the patched
 * image back to the same path. ReadResourceSection parses the DOS and PE headers and finds the
 * section whose virtual address equals the resource directory RVA. It also requires that section
 * to be last both in memory and in the file, so it can grow. BuildResourceData lays out a
 * type/name/language directory tree, name strings, data entries and payloads. PatchFile splices
 * that blob in, updates the section header, sizes and data directories, and recomputes the
 * checksum; IsSupportedImage runs only the parsing step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

/// <summary>Rewrites the resource section of a PE image.</summary>
internal static class PeImageRewriter
{
    /// <summary>
    /// The optional header magic decides where the data directories start.
    /// </summary>
    private const ushort Pe32Magic = 0x10B;
    private const ushort Pe32PlusMagic = 0x20B;
    private const uint PeSignature = 0x4550;
    /// <summary>
    /// This is the high bit of a directory entry: on an offset it marks a subdirectory, and WriteId
    /// also sets it on string-name offsets.
    /// </summary>
    private const uint SubdirectoryFlag = 0x80000000;

    #region Internal methods

    /// <summary>Replaces the resource section of an executable with one built from the given resources.</summary>
    /// <param name="path">Path to the main executable module.</param>
    /// <param name="resources">The resources to write.</param>
    public static void PatchFile(string path, IEnumerable<RecordBlock> resources)
    {
        // Load the file ourselves and write the whole image back at the end
        var image = File.ReadAllBytes(path);
        // Unsupported layouts throw NotSupportedException here, before anything is written.
        var section = ReadResourceSection(image);
        var resourceData = BuildResourceData(resources, section.virtualAddress);
        // resourceRva holds the optional header word at offset 36 (FileAlignment), so the raw size
        // is padded. For example, 0x1234 bytes with 0x200 alignment give 0x1400.
        var alignedSize = AlignUp((uint)resourceData.Length, section.header.resourceRva);
        // Data directory index 4, at 8 bytes per entry, is the certificate table; a non-zero value
        // there marks the image as signed.
        var certificateEntry = section.header.dataDirectoryOffset + 32;
        var isSigned = BitConverter.ToUInt32(image, certificateEntry) != 0;
        // rawDataSize holds PointerToRawData and rawDataOffset holds SizeOfRawData, so this is the
        // file offset just past the old section.
        var tailOffset = (long)section.rawDataSize + section.rawDataOffset;
        // Bytes after the section are kept only for unsigned images; for signed ones they are
        // dropped along with the certificate entry below.
        byte[] tail =
            !isSigned && tailOffset < image.Length ? image.Skip((int)tailOffset).ToArray() : new byte[0];
        var output = new byte[(long)(section.rawDataSize + alignedSize) + tail.Length];
        // The copy stops at the section's file offset, so the old section bytes are replaced.
        Buffer.BlockCopy(image, 0, output, 0, (int)section.rawDataSize);
        Buffer.BlockCopy(resourceData, 0, output, (int)section.rawDataSize, resourceData.Length);
        // Padding between resourceData.Length and alignedSize stays zero from the array
        // allocation.
        Buffer.BlockCopy(tail, 0, output, (int)(section.rawDataSize + alignedSize), tail.Length);
        // sectionTableOffset holds the start of the optional header; the +8, +56 and +64 offsets
        // below are relative to it.
        var optionalHeader = section.header.sectionTableOffset;
        WriteUInt32(output, section.entryOffset + 8, (uint)resourceData.Length); // IMAGE_SECTION_HEADER.VirtualSize
        WriteUInt32(output, section.entryOffset + 16, alignedSize); // IMAGE_SECTION_HEADER.SizeOfRawData

        // SizeOfInitializedData
        var initializedSize = BitConverter.ToUInt32(output, optionalHeader + 8);
        // SizeOfInitializedData changes by new minus old raw size, clamped at zero.
        WriteUInt32(output, optionalHeader + 8, (uint)Math.Max(0L, (long)initializedSize - section.rawDataOffset + alignedSize));

        // SizeOfImage
        WriteUInt32(output, optionalHeader + 56, AlignUp(section.virtualAddress + (uint)resourceData.Length, section.header.resourceSize));

        // Resource entry of the data directory
        var resourceEntry = section.header.dataDirectoryOffset + 16;
        // Data directory index 2 (resources) gets the section start and the unpadded size.
        WriteUInt32(output, resourceEntry, section.virtualAddress);
        WriteUInt32(output, resourceEntry + 4, (uint)resourceData.Length);
        if (isSigned)
        {
            // The signature no longer matches, so the certificate table entry is cleared
            WriteUInt32(output, certificateEntry, 0);
            WriteUInt32(output, certificateEntry + 4, 0);
        }
        // The checksum field is zeroed before summing; ComputeChecksum skips those bytes as well.
        WriteUInt32(output, optionalHeader + 64, 0); // CheckSum

        WriteUInt32(output, optionalHeader + 64, ComputeChecksum(output, optionalHeader + 64));
        File.WriteAllBytes(path, output);
    }

    /// <summary>Determines whether this method can modify an executable.</summary>
    /// <param name="path">Path to the main executable module.</param>
    public static bool IsSupportedImage(string path)
    {
        // Only the header checks' NotSupportedException maps to false; other exceptions propagate.
        try
        {
            _ = ReadResourceSection(File.ReadAllBytes(path));
            return true;
        }
        catch (NotSupportedException)
        {
            return false;
        }
    }

    #endregion

    #region Private methods

    private static SectionInfo ReadResourceSection(byte[] image)
    {
        // The 64 bytes cover the DOS header through e_lfanew at offset 60.
        if (image.Length < 64 || image[0] != (byte)'M' || image[1] != (byte)'Z')
            throw new NotSupportedException(StringTable.epw(2071042802));

        var peOffset = BitConverter.ToInt32(image, 60);
        // The 24 bytes are the 4-byte signature plus the 20-byte file header.
        if (peOffset <= 0 || peOffset > image.Length - 24 || BitConverter.ToUInt32(image, peOffset) != PeSignature)
            throw new NotSupportedException(StringTable.epw(2071042802));

        int sectionCount = BitConverter.ToUInt16(image, peOffset + 6);
        int optionalHeaderSize = BitConverter.ToUInt16(image, peOffset + 20); // IMAGE_FILE_HEADER.SizeOfOptionalHeader
        var optionalHeader = peOffset + 24;
        var magic = BitConverter.ToUInt16(image, optionalHeader);
        var header = new OptionalHeaderInfo
        {
            sectionTableOffset = optionalHeader,
            dataDirectoryOffset = optionalHeader + (magic == Pe32PlusMagic ? 112 : 96),
            resourceSize = BitConverter.ToUInt32(image, optionalHeader + 32),
            resourceRva = BitConverter.ToUInt32(image, optionalHeader + 36)
        };
        // A zero alignment value is rejected here because AlignUp would divide by it.
        if (magic != Pe32Magic && magic != Pe32PlusMagic || header.resourceRva == 0 || header.resourceSize == 0)
            throw new NotSupportedException(StringTable.epw(2071042792));

        var resourceDirectoryRva = BitConverter.ToUInt32(image, header.dataDirectoryOffset + 16);
        // Section headers follow the optional header at its declared size, 40 bytes each.
        var sectionTable = optionalHeader + optionalHeaderSize;
        SectionInfo found = null;
        uint maxVirtualAddress = 0, maxRawData = 0;
        for (var i = 0; i < sectionCount; i++)
        {
            var entry = sectionTable + (i * 40); // IMAGE_SECTION_HEADER[]
            var virtualAddress = BitConverter.ToUInt32(image, entry + 12);
            // Offset 20 is PointerToRawData, which is stored as rawDataSize; offset 16
            // (SizeOfRawData) is stored as rawDataOffset.
            var rawData = BitConverter.ToUInt32(image, entry + 20);
            maxVirtualAddress = Math.Max(maxVirtualAddress, virtualAddress);
            maxRawData = Math.Max(maxRawData, rawData);
            // A later match replaces an earlier one; a zero directory RVA never matches, so found
            // stays null and the method throws.
            if (resourceDirectoryRva != 0 && virtualAddress == resourceDirectoryRva)
                found = new SectionInfo
                {
                    header = header,
                    entryOffset = entry,
                    virtualAddress = virtualAddress,
                    rawDataSize = rawData,
                    rawDataOffset = BitConverter.ToUInt32(image, entry + 16)
                };
        }

        if (found == null)
            throw new NotSupportedException(StringTable.epw(2071042614));
        // A section that is not last by both address and file position could not grow without
        // overlapping another section.
        if (found.virtualAddress != maxVirtualAddress || found.rawDataSize != maxRawData)
            throw new NotSupportedException(StringTable.epw(2071042679));
        return found;
    }

    private static byte[] BuildResourceData(IEnumerable<RecordBlock> resources, uint sectionRva)
    {
        // Types, then names, are ordered with KeyComparer and each group's resources by language.
        // This puts named entries before numeric ones, matching the counts each directory header
        // writes.
        var types = resources.GroupBy(resource => resource.GetTypeId()).OrderBy(group => group.Key, KeyComparer.Instance)
            .Select(group => new Pair<ResourceId, List<Pair2<ResourceId, List<RecordBlock>>>>(group.Key, group
                .GroupBy(resource => resource.GetName()).OrderBy(subgroup => subgroup.Key, KeyComparer.Instance)
                .Select(subgroup => new Pair2<ResourceId, List<RecordBlock>>(subgroup.Key, subgroup.OrderBy(resource => resource.GetLanguage()).ToList()))
                .ToList()))
            .ToList();

        // Track the needed sizes
        var typeDirectorySize = 16 + (8 * types.Count);
        // Each directory is a 16-byte header plus 8 bytes per entry. With one type, one name and
        // one language, the sizes are 24+24+24, so strings start at 72.
        var nameDirectoriesSize = types.Sum(type => 16 + (8 * type.GetSecond().Count));
        var languageDirectoriesSize = types.Sum(type => type.GetSecond().Sum(child => 16 + (8 * child.Second.Count)));
        var stringsStart = typeDirectorySize + nameDirectoriesSize + languageDirectoriesSize;
        // Names are uppercased and deduplicated, so names differing only in case share one stored
        // string.
        var stringNames = types.Select(type => type.GetFirst())
            .Concat(types.SelectMany(type => type.GetSecond().Select(child => child.First)))
            .Where(id => !id.IsOrdinal()).Select(id => id.GetStringName().ToUpperInvariant())
            .Distinct().ToList();
        var nameOffsets = new Dictionary<string, int>();
        var offset = stringsStart;
        foreach (var name in stringNames)
        {
            nameOffsets[name] = offset;
            // A string takes a 2-byte length plus 2 bytes per UTF-16 character; for example,
            // "ICON" takes 10 bytes.
            offset += 2 + (name.Length * 2);
        }
        var dataEntriesStart = (int)AlignUp((uint)offset, 4);
        var itemCount = types.Sum(type => type.GetSecond().Sum(child => child.Second.Count));
        // Data entries are 16 bytes each and the payloads start 8-aligned. In the 72-byte example,
        // entries start at 72 and data at AlignUp(88, 8) = 88.
        var dataStart = (int)AlignUp((uint)(dataEntriesStart + (16 * itemCount)), 8);
        using var stream = new MemoryStream();
        using var writer = new BinaryWriter(stream);
        var nameDirectoryOffset = typeDirectorySize;
        var languageDirectoryOffset = typeDirectorySize + nameDirectoriesSize;
        var dataEntryOffset = dataEntriesStart;
        var dataOffset = dataStart;

        // Named entries come first, then the IDs
        WriteDirectoryHeader(writer, types.Count(type => !type.GetFirst().IsOrdinal()), types.Count(type => type.GetFirst().IsOrdinal()));
        foreach (var type in types)
        {
            WriteId(writer, type.GetFirst(), nameOffsets);
            // Directory offsets are relative to the section start, not RVAs.
            writer.Write((uint)nameDirectoryOffset | SubdirectoryFlag);
            nameDirectoryOffset += 16 + (8 * type.GetSecond().Count);
        }
        foreach (var type in types)
        {
            WriteDirectoryHeader(writer, type.GetSecond().Count(child => !child.First.IsOrdinal()), type.GetSecond().Count(child => child.First.IsOrdinal()));
            foreach (var entry in type.GetSecond())
            {
                WriteId(writer, entry.First, nameOffsets);
                writer.Write((uint)languageDirectoryOffset | SubdirectoryFlag);
                languageDirectoryOffset += 16 + (8 * entry.Second.Count);
            }
        }
        var items = new List<RecordBlock>();
        foreach (var type in types)
            foreach (var entry in type.GetSecond())
            {
                // Language entries are all numeric and point at data entries, so they carry no
                // subdirectory flag.
                WriteDirectoryHeader(writer, 0, entry.Second.Count);
                foreach (var item in entry.Second)
                {
                    writer.Write((uint)item.GetLanguage());
                    writer.Write((uint)dataEntryOffset);
                    dataEntryOffset += 16;
                    items.Add(item);
                }
            }
        foreach (var name in stringNames)
        {
            writer.Write((ushort)name.Length); // length-prefixed UTF-16
            writer.Write(Encoding.Unicode.GetBytes(name));
        }
        // The stream position must reach the precomputed dataEntriesStart, or every written offset
        // would be off.
        PadTo(writer, dataEntriesStart);
        foreach (var item in items)
        {
            // OffsetToData is an RVA, hence sectionRva; the code page and reserved fields are
            // written as zero.
            writer.Write(sectionRva + (uint)dataOffset);
            writer.Write((uint)item.GetPayload().Length);
            writer.Write(0u);
            writer.Write(0u);
            // This advance mirrors the 8-byte padding after each payload below, keeping entries
            // and data in step.
            dataOffset = (int)AlignUp((uint)(dataOffset + item.GetPayload().Length), 8);
        }

        // Item data
        PadTo(writer, dataStart);
        foreach (var item in items)
        {
            writer.Write(item.GetPayload());
            PadTo(writer, (int)AlignUp((uint)stream.Position, 8));
        }

        writer.Flush();
        return stream.ToArray();
    }

    private static void WriteDirectoryHeader(BinaryWriter writer, int namedCount, int idCount)
    {
        // Characteristics, timestamp and both version words are written as zero.
        writer.Write((uint)0);
        writer.Write((uint)0);
        writer.Write((ushort)0);
        writer.Write((ushort)0);
        writer.Write((ushort)namedCount);
        writer.Write((ushort)idCount);
    }

    private static void WriteId(BinaryWriter writer, ResourceId id, Dictionary<string, int> nameOffsets)
    {
        if (id.IsOrdinal())
        {
            writer.Write((uint)id.GetOrdinal());
            return;
        }
        // A string ID's entry holds its string's offset with the high bit set.
        writer.Write((uint)nameOffsets[id.GetStringName().ToUpperInvariant()] | SubdirectoryFlag);
    }

    private static void PadTo(BinaryWriter writer, int position)
    {
        while (writer.BaseStream.Position < position)
            writer.Write((byte)0);
    }

    /// <summary>
    /// This rounds up to a multiple; for example, 13 with alignment 8 gives 16.
    /// </summary>
    private static uint AlignUp(uint value, uint alignment) => (value + alignment - 1) / alignment * alignment;

    private static void WriteUInt32(byte[] buffer, int offset, uint value)
    {
        BitConverter.GetBytes(value).CopyTo(buffer, offset);
    }

    /// <summary>Computes the PE image checksum, skipping the checksum field.</summary>
    private static uint ComputeChecksum(byte[] image, int checksumOffset)
    {
        ulong sum = 0;
        var length = image.Length;
        for (var i = 0; i < length; i += 2)
        {
            // Both 16-bit halves of the checksum field are skipped.
            if (i != checksumOffset && i != checksumOffset + 2)
            {
                // An odd final byte is added on its own.
                uint word = i + 1 < length ? BitConverter.ToUInt16(image, i) : image[i];
                sum += word;
                // Each add folds the carry back into the low 16 bits.
                sum = (sum & 0xFFFFUL) + (sum >> 16);
            }
        }
        sum = (sum & 0xFFFFUL) + (sum >> 16);
        // The final fold is followed by adding the file length.
        return (uint)sum + (uint)length;
    }

    #endregion

    #region Private types

    /// <summary>
    /// rawDataSize and rawDataOffset hold the section's PointerToRawData and SizeOfRawData, read
    /// from entry+20 and entry+16.
    /// </summary>
    private sealed class SectionInfo
    {
        public OptionalHeaderInfo header;
        public int entryOffset;
        public uint virtualAddress;
        public uint rawDataSize;
        public uint rawDataOffset;
    }

    /// <summary>
    /// sectionTableOffset is the optional header start, resourceRva its FileAlignment, and
    /// resourceSize its SectionAlignment.
    /// </summary>
    private sealed class OptionalHeaderInfo
    {
        public int sectionTableOffset;
        public int dataDirectoryOffset;
        public uint resourceRva;
        public uint resourceSize;
    }

    /// <summary>Sorts names before IDs and then in ascending order.</summary>
    private sealed class KeyComparer : IComparer<ResourceId>
    {
        public static readonly KeyComparer Instance = new();

        public int Compare(ResourceId x, ResourceId y)
        {
            var xIsOrdinal = x.IsOrdinal();
            var yIsOrdinal = y.IsOrdinal();
            // Any string name sorts before any numeric ordinal.
            if (xIsOrdinal != yIsOrdinal)
                return !xIsOrdinal ? -1 : 1;
            if (xIsOrdinal)
                return x.GetOrdinal().CompareTo(y.GetOrdinal());
            // String names compare uppercased and ordinally, matching the uppercased strings that
            // BuildResourceData stores.
            return string.CompareOrdinal(x.GetStringName().ToUpperInvariant(), y.GetStringName().ToUpperInvariant());
        }
    }

    #endregion
}
