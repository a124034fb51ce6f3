/// <summary>
/// Parses a Win32 .res file image into a list of resource records. A byte array is wrapped in a
/// disposable MappedBuffer, the fixed leading entry is checked, and then each entry's header is
/// read: sizes, a type and a name that are each an ordinal or a zero-terminated UTF-16 string, then
/// version, memory flags, language and characteristics. Each entry's payload becomes a RecordBlock,
/// and a malformed or truncated entry ends the walk while keeping the records already read.
/// </summary>
internal static class ResFileReader
{
    /// <summary>
    /// A null array fails without parsing; otherwise the buffer wrapper is disposed once parsing
    /// returns.
    /// </summary>
    public static bool TryReadResources(byte[] data, out System.Collections.Generic.List<RecordBlock> resources)
    {
        if (data == null)
        {
            resources = null;
            return false;
        }
        using (MappedBuffer buffer = MappedBuffer.FromBytes(data)) return ParseResources(buffer, out resources);
    }

    /// <summary>
    /// Returns false only when the leading header entry is missing; otherwise it returns true with
    /// the records read so far, even when it stopped early on a truncated or inconsistent entry.
    /// </summary>
    internal static bool ParseResources(MappedBuffer buffer, out System.Collections.Generic.List<RecordBlock> resources)
    {
        resources = null;
        if (!HasResHeader(buffer)) return false;
        resources = new System.Collections.Generic.List<RecordBlock>();
        SizeLimiter.LimiterState limiter = new SizeLimiter.LimiterState();
        int position = 0;
        // Each entry starts with a 32-bit data size and a 32-bit header size, so 8 bytes must
        // remain.
        while (position + 8 <= buffer.GetLength())
        {
            int entryStart = position;
            uint dataSize = ReadUInt32(buffer, ref position);
            uint headerSize = ReadUInt32(buffer, ref position);
            // The header must be at least 16 bytes and fit in what remains; otherwise the walk
            // ends.
            if (headerSize < 16 || headerSize > int.MaxValue || headerSize > (uint)(buffer.GetLength() - entryStart)) break;
            int dataStart = entryStart + (int)headerSize;
            ResourceId type;
            ResourceId name;
            uint dataVersion;
            ushort memoryFlags;
            ushort language;
            uint version, characteristics;
            try
            {
                type = ReadResourceId(buffer, ref position, dataStart);
                name = ReadResourceId(buffer, ref position, dataStart);
                // After the type and name, the fixed fields start on a 4-byte boundary and need 16
                // bytes before the payload.
                position = (position + 3) & ~3;
                if (position < 0 || position > dataStart - 16) break;
                dataVersion = ReadUInt32(buffer, ref position);
                memoryFlags = ReadUInt16(buffer, ref position);
                language = ReadUInt16(buffer, ref position);
                version = ReadUInt32(buffer, ref position);
                characteristics = ReadUInt32(buffer, ref position);
            }
            catch (SearchException)
            {
                // Reading past the header limit or the buffer ends the walk with the records
                // gathered so far.
                break;
            }
            catch (System.IndexOutOfRangeException)
            {
                break;
            }
            // An empty entry whose type and name are both ordinal 0 is the header entry and is
            // never added.
            bool isHeader = dataSize == 0 && type.IsOrdinal() && type.GetOrdinal() == 0 && name.IsOrdinal() && name.GetOrdinal() == 0;
            // When the payload overruns the buffer or exceeds 268435456 bytes, a non-header entry
            // is kept with an empty payload and flag ItemFlags.jgn, and the walk stops.
            if (dataStart > buffer.GetLength() || dataSize > int.MaxValue || dataSize > 268435456 || dataSize > (uint)(buffer.GetLength() - dataStart))
            {
                if (isHeader) break;
                limiter.Consume(0);
                resources.Add(new RecordBlock(type, name, language, new byte[0], memoryFlags, dataVersion, version, characteristics, ItemFlags.jgn));
                break;
            }
            if (!isHeader)
            {
                limiter.Consume((int)dataSize);
                // A zero-size payload gets an empty array; others are created from the buffer
                // range with ItemFlags.jgl.
                if (dataSize == 0) resources.Add(new RecordBlock(type, name, language, new byte[0], memoryFlags, dataVersion, version, characteristics));
                else resources.Add(RecordBlock.Create(type, name, language, buffer, dataStart, (int)dataSize, ItemFlags.jgl, memoryFlags, dataVersion, version, characteristics, 0, 0, 0, -1, 0));
            }
            // The next entry begins on a 4-byte boundary after the payload: a payload at 64 with
            // 10 bytes ends at 74, so the next entry starts at 76. If that boundary passes the
            // buffer end, the walk stops.
            position = dataStart + (int)dataSize;
            if ((position & 3) != 0)
            {
                int aligned = (position + 3) & ~3;
                if (aligned > buffer.GetLength()) break;
                position = aligned;
            }
        }
        return true;
    }

    /// <summary>
    /// Requires at least 32 bytes and a fixed first 16 bytes: a zero data size, a header size of
    /// 32, and ordinal type and name 0.
    /// </summary>
    private static bool HasResHeader(MappedBuffer buffer)
    {
        return buffer != null && buffer.GetLength() >= 32 && buffer[0] == 0 && buffer[1] == 0 && buffer[2] == 0 && buffer[3] == 0 && buffer[4] == 32 && buffer[5] == 0 && buffer[6] == 0 && buffer[7] == 0 && buffer[8] == 255 && buffer[9] == 255 && buffer[10] == 0 && buffer[11] == 0 && buffer[12] == 255 && buffer[13] == 255 && buffer[14] == 0 && buffer[15] == 0;
    }

    /// <summary>
    /// A leading 0xFFFF word marks an ordinal that follows; any other words are UTF-16 code units
    /// up to a zero word. Each read must end within limit, else SearchException is thrown. Example:
    /// FF FF 05 00 gives ordinal 5.
    /// </summary>
    private static ResourceId ReadResourceId(MappedBuffer buffer, ref int position, int limit)
    {
        if (position < 0 || position > limit - 2) throw new SearchException(StringTable.epw(2071049764));
        int value = ReadUInt16(buffer, ref position);
        if (value == 65535)
        {
            if (position > limit - 2) throw new SearchException(StringTable.epw(2071049764));
            return new ResourceId((uint)ReadUInt16(buffer, ref position));
        }
        System.Collections.Generic.List<byte> bytes = new System.Collections.Generic.List<byte>();
        while (value != 0)
        {
            bytes.Add((byte)value);
            bytes.Add((byte)(value >> 8));
            if (position > limit - 2) throw new SearchException(StringTable.epw(2071049804));
            value = ReadUInt16(buffer, ref position);
        }
        return new ResourceId(System.Text.Encoding.Unicode.GetString(bytes.ToArray()));
    }

    /// <summary>
    /// Little-endian reads that advance position; they check no bounds themselves.
    /// </summary>
    private static ushort ReadUInt16(MappedBuffer buffer, ref int position)
    {
        int value = buffer[position] | (buffer[position + 1] << 8);
        position += 2;
        return (ushort)value;
    }

    private static uint ReadUInt32(MappedBuffer buffer, ref int position)
    {
        int value = buffer[position] | (buffer[position + 1] << 8) | (buffer[position + 2] << 16) | (buffer[position + 3] << 24);
        position += 4;
        return (uint)value;
    }
}
