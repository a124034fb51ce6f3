/*
 * Reads the resource table of an executable image into RecordBlock entries. The byte-array TryRead
 * wraps the data in a MappedBuffer that it disposes, then calls the buffer overload. That overload
 * finds the header through TryGetHeaderOffset and walks the type groups, with ReadWord and
 * SkipDWord advancing one shared position. False comes only from null data or a failed header
 * check; a corrupt table past that point throws SearchException.
 */
using System.Collections.Generic;

public static class ResourceTableReader
{
    public static bool TryRead(byte[] data, out List<RecordBlock> records)
    {
        if (data == null)
        {
            records = null;
            return false;
        }
        using (MappedBuffer buffer = MappedBuffer.FromBytes(data))
        {
            return TryRead(buffer, out records);
        }
    }

    internal static bool TryRead(MappedBuffer buffer, out List<RecordBlock> records)
    {
        records = null;
        int headerOffset;
        if (!TryGetHeaderOffset(buffer, out headerOffset))
        {
            return false;
        }
        // Both words are offsets relative to the header; TryGetHeaderOffset already required 40
        // bytes from the header, so these reads stay in range.
        int tableOffset = headerOffset + ReadUInt16(buffer, headerOffset + 36);
        int residentNamesOffset = headerOffset + ReadUInt16(buffer, headerOffset + 38);
        records = new List<RecordBlock>();
        SizeLimiter.LimiterState limiter = new SizeLimiter.LimiterState();
        // A zero relative offset, or one equal to the second offset, means there is no table,
        // which gives an empty list and true.
        if (tableOffset == residentNamesOffset || tableOffset == headerOffset)
        {
            return true;
        }
        if (tableOffset < 0 || tableOffset + 2 > buffer.GetLength())
        {
            throw new SearchException(StringTable.GetResourceString(2071043595));
        }
        // The low byte of the first word is the shift applied to every offset and length unit;
        // shifts above 31 are rejected.
        int alignShift = ReadUInt16(buffer, tableOffset) & 0xFF;
        if (alignShift > 31)
        {
            throw new SearchException(StringTable.GetResourceString(2071043677));
        }
        int position = tableOffset + 2;
        while (position >= 0 && position <= buffer.GetLength() - 2)
        {
            int typeValue = ReadWord(buffer, ref position);
            // A zero type word ends the table, as does having fewer than 6 bytes left for the
            // count word and the skipped dword.
            if (typeValue == 0 || position > buffer.GetLength() - 6)
            {
                break;
            }
            int count = ReadWord(buffer, ref position);
            SkipDWord(buffer, ref position);
            // Each entry is six words (12 bytes), so the count is clamped to what remains: 50
            // bytes left cap it at 4.
            int maxCount = position >= buffer.GetLength() ? 0 : (buffer.GetLength() - position) / 12;
            if (count > maxCount)
            {
                count = maxCount;
            }
            ResourceId type = ReadResourceId(buffer, tableOffset, typeValue);
            for (int index = 0; index < count; index++)
            {
                int offsetUnits = ReadWord(buffer, ref position);
                int lengthUnits = ReadWord(buffer, ref position);
                int flags = ReadWord(buffer, ref position);
                int nameValue = ReadWord(buffer, ref position);
                int handle = ReadWord(buffer, ref position);
                int usage = ReadWord(buffer, ref position);
                ResourceId name = ReadResourceId(buffer, tableOffset, nameValue);
                // Shifting in long keeps a 16-bit unit shifted by up to 31 from overflowing; with
                // shift 4, offsetUnits 0x20 gives offset 0x200 and lengthUnits 3 gives 48 bytes.
                long offset = (long)offsetUnits << alignShift;
                long length = (long)lengthUnits << alignShift;
                // An offset beyond int becomes -1 and is rejected below; an oversized length
                // becomes 0, but offset plus length then exceeds the buffer, so that entry is
                // rejected too.
                int fileOffset = offset < 0L || offset > int.MaxValue ? -1 : (int)offset;
                int fileLength = length < 0L || length > int.MaxValue ? 0 : (int)length;
                // Rejected entries are still added, with empty data, ItemFlags.Invalid and their
                // raw flags, handle and usage words.
                if (fileOffset < 0 || fileLength < 0 || fileLength > 0x10000000 || offset > buffer.GetLength() || offset + length > buffer.GetLength())
                {
                    limiter.Consume(0);
                    records.Add(new RecordBlock(type, name, (ushort)0, new byte[0], ItemFlags.Invalid, (ushort)flags, (ushort)handle, (ushort)usage, fileOffset, fileLength));
                }
                else
                {
                    limiter.Consume((int)length);
                    if (length == 0L)
                    {
                        records.Add(new RecordBlock(type, name, (ushort)0, new byte[0], (ushort)flags, (ushort)handle, (ushort)usage, fileOffset, fileLength));
                    }
                    else
                    {
                        records.Add(RecordBlock.Create(type, name, (ushort)0, buffer, (int)offset, (int)length, ItemFlags.None, (ushort)0, 0u, 0u, 0u, (ushort)flags, (ushort)handle, (ushort)usage, fileOffset, fileLength));
                    }
                }
            }
        }
        return true;
    }

    private static bool TryGetHeaderOffset(MappedBuffer buffer, out int headerOffset)
    {
        headerOffset = 0;
        // Needs at least 64 bytes and a two-byte signature at the start, plus a second one at the
        // header, whose offset is the int32 at byte 60 and which must lie past byte 0 and leave 40
        // bytes.
        if (buffer == null || buffer.GetLength() < 64 || buffer[0] != 77 || buffer[1] != 90)
        {
            return false;
        }
        int offset = buffer.ReadInt32(60);
        if (offset <= 0 || offset > buffer.GetLength() - 40)
        {
            return false;
        }
        if (buffer[offset] != 78 || buffer[offset + 1] != 69)
        {
            return false;
        }
        headerOffset = offset;
        return true;
    }

    private static ResourceId ReadResourceId(MappedBuffer buffer, int tableOffset, int value)
    {
        // A set high bit marks an ordinal in the low 15 bits, so 0x8005 gives 5.
        if ((value & 0x8000) != 0)
        {
            return new ResourceId((uint)(value & 0x7FFF));
        }
        // Otherwise the value is an offset from the table start to a length-prefixed ANSI string;
        // if that position or the string runs past the buffer, the low 15 bits become an ordinal
        // instead.
        int position = tableOffset + value;
        if (value < 0 || position < 0 || position >= buffer.GetLength())
        {
            return new ResourceId((uint)(value & 0x7FFF));
        }
        int length = buffer[position];
        if (position + 1 + length > buffer.GetLength())
        {
            return new ResourceId((uint)(value & 0x7FFF));
        }
        return new ResourceId(buffer.ReadAnsiString(position + 1, length));
    }

    private static int ReadUInt16(MappedBuffer buffer, int offset)
    {
        if (offset < 0 || offset > buffer.GetLength() - 2)
        {
            throw new SearchException(StringTable.GetResourceString(2071043695));
        }
        return buffer[offset] | buffer[offset + 1] << 8;
    }

    private static int ReadWord(MappedBuffer buffer, ref int position)
    {
        int value = ReadUInt16(buffer, position);
        position = position + 2;
        return value;
    }

    private static void SkipDWord(MappedBuffer buffer, ref int position)
    {
        if (position < 0 || position > buffer.GetLength() - 4)
        {
            throw new SearchException(StringTable.GetResourceString(2071043595));
        }
        position = position + 4;
    }
}
