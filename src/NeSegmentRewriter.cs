public static partial class NeSegmentRewriter
{
    /// <summary>
    /// Returns a copy of an NE executable whose resource table is rebuilt from the given resources
    /// and whose payloads are written at aligned file offsets; the input array is cloned before any
    /// write. The new table overwrites the old one at the same offset, growing in place or by
    /// sliding the NE tables that follow it. Each payload reuses its own old location when it still
    /// fits, else takes an unused old resource range or is appended at the end, and the table's
    /// offset and length fields are patched last.
    /// </summary>
    public static byte[] RewriteImage(byte[] image, System.Collections.Generic.IList<RecordBlock> resources)
    {
        if (image == null) throw new System.ArgumentNullException(StringTable.epw(2071043977));
        if (resources == null) throw new System.ArgumentNullException(StringTable.epw(2071044028));
        int neOffset = GetNeHeaderOffset(image);
        foreach (RecordBlock resource in resources)
        {
            // Every resource must be non-null and of category ItemFlags.jgl; one bad entry rejects
            // the whole call before anything is written.
            if (resource == null) throw new System.ArgumentNullException(StringTable.epw(2071044007));
            if (resource.GetCategory() != ItemFlags.jgl) throw new ImageFormatException(ImageErrorCode.jpz);
        }

        // The resources already in the image give the file ranges whose space may be reused.
        if (!ResourceTableReader.TryRead(image, out System.Collections.Generic.List<RecordBlock> existing)) throw new ImageFormatException(ImageErrorCode.jpx);

        // The resource table offset at NE+36 is relative to the NE header, so neOffset is added to
        // it.
        int tableOffset = neOffset + ReadUInt16(image, neOffset + 36);
        if (tableOffset < 0 || tableOffset + 2 > image.Length) throw new ImageFormatException(ImageErrorCode.jpx);
        // The low byte of the table's first word is the alignment shift; capping it at 30 keeps 1
        // << alignShift a positive int, e.g. shift 4 gives alignment 16.
        int alignShift = ReadUInt16(image, tableOffset) & 0xff;
        if (alignShift > 30) throw new ImageFormatException(ImageErrorCode.jpx);
        int alignment = 1 << alignShift;
        // The whole first word is copied into the new table unchanged; offset and length fields
        // stay zero and are listed in relocations for patching once placement is known.
        byte[] table = BuildResourceTable(resources, ReadUInt16(image, tableOffset), out System.Collections.Generic.List<RelocationEntry> relocations);
        byte[] output = (byte[])image.Clone();
        System.Collections.Generic.List<Interval> segments = ReadSegmentIntervals(output, neOffset);
        System.Collections.Generic.List<Interval> oldData = new System.Collections.Generic.List<Interval>();
        System.Collections.Generic.Dictionary<int, int> oldSizes = new System.Collections.Generic.Dictionary<int, int>();
        // Only old resources with a real file range count; when two share an offset, oldSizes
        // keeps the first length seen while oldData keeps every range.
        foreach (RecordBlock old in existing)
        {
            if (old.GetFileOffset() >= 0 && old.GetFileLength() > 0)
            {
                if (!oldSizes.ContainsKey(old.GetFileOffset())) oldSizes[old.GetFileOffset()] = old.GetFileLength();
                oldData.Add(new Interval(old.GetFileOffset(), old.GetFileOffset() + old.GetFileLength()));
            }
        }

        // The non-resident name table's offset at NE+44 is a 32-bit absolute file offset and its
        // size is at NE+32; if either is zero the interval stays empty.
        int nonResidentOffset = (int)ReadUInt32(output, neOffset + 44);
        int nonResidentSize = ReadUInt16(output, neOffset + 32);
        Interval nonResident = nonResidentOffset > 0 && nonResidentSize > 0 ? new Interval(nonResidentOffset, nonResidentOffset + nonResidentSize) : new Interval(0, 0);
        // The table may grow up to the first segment or old resource data that starts after it, or
        // to the file end if none does.
        int tableLimit = FindTableLimit(output.Length, tableOffset, segments, oldData, new Interval(0, 0));
        // FindMovableTables may lower tableLimit and reports the span of NE tables after the
        // resource table that can slide forward; moveStart stays int.MaxValue when there is none.
        FindMovableTables(output, neOffset, tableOffset, nonResident, ref tableLimit, out int moveStart, out int moveEnd);
        int room = moveStart == int.MaxValue ? tableLimit : moveStart;
        // If the new table would overrun its room, the movable tables are shifted by exactly the
        // overflow. Example: tableOffset 0x400, moveStart 0x440 and table length 0x50 give shift
        // 0x10, and moveEnd + 0x10 must stay within tableLimit and clear of segments and old data.
        if (table.Length > room - tableOffset)
        {
            if (moveStart == int.MaxValue) throw new ImageFormatException(ImageErrorCode.jpy);
            int shift = table.Length - (moveStart - tableOffset);
            if (shift < 0 || moveEnd + shift > tableLimit) throw new ImageFormatException(ImageErrorCode.jpy);
            if (IntersectsAny(segments, moveStart, moveEnd + shift) || IntersectsAny(oldData, moveStart, moveEnd + shift)) throw new ImageFormatException(ImageErrorCode.jpy);
            // ShiftTables can resize the array, so output is reassigned.
            output = ShiftTables(output, neOffset, moveStart, moveEnd, shift, nonResident);
        }

        int[] offsets = new int[resources.Count];
        int[] sizes = new int[resources.Count];
        // Everything from the file start to the end of the new table is reserved, along with all
        // segments and the non-resident table at its possibly moved offset, which RelocateInterval
        // rereads from the header.
        System.Collections.Generic.List<Interval> used = new System.Collections.Generic.List<Interval>
        {
            new Interval(0, tableOffset + table.Length)
        };
        used.AddRange(segments);
        if (!nonResident.IsEmpty()) used.Add(RelocateInterval(output, neOffset, nonResident));
        System.Collections.Generic.List<Interval> previousData = new System.Collections.Generic.List<Interval>();
        Interval[] previous = new Interval[resources.Count];
        // A resource's previous range is the old resource range at its current file offset; the
        // default Interval is empty, and offsets start at -1 to mark unplaced items.
        for (int i = 0; i < resources.Count; i++)
        {
            int oldOffset = resources[i].GetFileOffset();
            if (oldOffset >= 0 && oldSizes.TryGetValue(oldOffset, out int oldSize) && oldSize > 0)
            {
                previous[i] = new Interval(oldOffset, oldOffset + oldSize);
                previousData.Add(previous[i]);
            }
            offsets[i] = -1;
        }

        for (int i = 0; i < resources.Count; i++)
        {
            // First pass: a resource stays at its old start if that start is aligned and its new
            // padded size overlaps no used range and no other resource's old range; growing within
            // its own old range, or past it into free space, is allowed.
            int size = AlignedSize(resources[i].GetPayload(), alignment);
            sizes[i] = size;
            if (size != 0 && !previous[i].IsEmpty() && (previous[i].Start & alignment - 1) == 0 && IsRangeAvailable(previous[i].Start, size, previous[i], used, previousData))
            {
                WritePadded(resources[i].GetPayload(), previous[i].Start, size, ref output);
                offsets[i] = previous[i].Start;
                used.Add(new Interval(previous[i].Start, previous[i].Start + size));
            }
        }

        // Second pass: remaining non-empty payloads go to the first fitting unused old resource
        // range, else to the aligned end of the growing output. Zero-size payloads are never
        // placed and keep offset -1.
        for (int i = 0; i < resources.Count; i++)
        {
            if (offsets[i] < 0 && sizes[i] != 0)
            {
                int offset = FindFreeOffset(sizes[i], alignment, output.Length, used, oldData);
                WritePadded(resources[i].GetPayload(), offset, sizes[i], ref output);
                offsets[i] = offset;
                used.Add(new Interval(offset, offset + sizes[i]));
            }
        }

        // Each entry's offset and length words are written in alignment units; an unplaced
        // zero-size item gets offset 0 and length 0.
        for (int i = 0; i < relocations.Count; i++)
        {
            RelocationEntry entry = relocations[i];
            int itemOffset = offsets[entry.ItemIndex];
            int itemSize = sizes[entry.ItemIndex];
            if (itemOffset < 0) itemOffset = 0;
            WriteShiftedValue(table, entry.DataOffset, itemOffset, alignShift, ImageErrorCode.jpw);
            WriteShiftedValue(table, entry.DataLength, itemSize, alignShift, ImageErrorCode.jpv);
        }

        // Writing the table at its original offset overwrites the old table and any bytes the
        // shift vacated.
        if (tableOffset + table.Length > output.Length) System.Array.Resize(ref output, tableOffset + table.Length);
        System.Buffer.BlockCopy(table, 0, output, tableOffset, table.Length);
        WriteUInt32(output, neOffset + 8, 0u);
        // The MZ page counts must match the final length, which may have grown.
        UpdateMzPageCounts(output);
        return output;
    }

    /// <summary>
    /// Groups resources by type in order of first appearance, keeping each one's index into the
    /// input list, and lays out the table: the alignment word, per type an 8-byte header (type id,
    /// count, four zero bytes) followed by 12-byte entries, a 2-byte zero terminator, then the name
    /// strings. Example: two types with 3 and 1 resources put the names at 2 + (8 + 36) + (8 + 12)
    /// + 2 = 68.
    /// </summary>
    private static byte[] BuildResourceTable(System.Collections.Generic.IList<RecordBlock> resources, int alignWord, out System.Collections.Generic.List<RelocationEntry> relocations)
    {
        System.Collections.Generic.List<System.Collections.Generic.List<IndexedResource>> groups = new System.Collections.Generic.List<System.Collections.Generic.List<IndexedResource>>();
        System.Collections.Generic.List<ResourceId> groupTypes = new System.Collections.Generic.List<ResourceId>();
        for (int i = 0; i < resources.Count; i++)
        {
            RecordBlock resource = resources[i];
            int groupIndex = -1;
            // Type lookup is a linear search using ResourceId.Equals.
            for (int j = 0; j < groupTypes.Count; j++)
            {
                if (groupTypes[j].Equals(resource.GetTypeId()))
                {
                    groupIndex = j;
                    break;
                }
            }

            if (groupIndex < 0)
            {
                groupTypes.Add(resource.GetTypeId());
                groups.Add(new System.Collections.Generic.List<IndexedResource>());
                groupIndex = groups.Count - 1;
            }

            groups[groupIndex].Add(new IndexedResource { Resource = resource, Index = i });
        }

        int namesOffset = 2;
        foreach (System.Collections.Generic.List<IndexedResource> group in groups)
        {
            // A group's count is stored in 16 bits, so more than 65535 resources of one type
            // cannot be encoded.
            if (group.Count > 65535) throw new ImageFormatException(ImageErrorCode.jqa);
            namesOffset += 8 + 12 * group.Count;
        }
        namesOffset += 2;

        // Each distinct name is stored once, matched ordinally; later uses share the first
        // string's offset.
        System.Collections.Generic.Dictionary<string, int> nameOffsets = new System.Collections.Generic.Dictionary<string, int>(System.StringComparer.Ordinal);
        System.Collections.Generic.List<byte> names = new System.Collections.Generic.List<byte>();
        int[] typeIds = new int[groups.Count];
        System.Collections.Generic.List<int> nameIds = new System.Collections.Generic.List<int>();
        // Ids are encoded in the same order as entries are written below, so nameIds is consumed
        // through nameIndex one entry at a time.
        for (int i = 0; i < groups.Count; i++)
        {
            typeIds[i] = EncodeResourceId(groupTypes[i], namesOffset, names, nameOffsets);
            foreach (IndexedResource item in groups[i])
                nameIds.Add(EncodeResourceId(item.Resource.GetName(), namesOffset, names, nameOffsets));
        }

        byte[] table = new byte[namesOffset + names.Count];
        table[0] = (byte)alignWord;
        table[1] = (byte)(alignWord >> 8);
        relocations = new System.Collections.Generic.List<RelocationEntry>();
        int position = 2;
        int nameIndex = 0;
        for (int i = 0; i < groups.Count; i++)
        {
            WriteUInt16(table, position, typeIds[i]);
            position += 2;
            WriteUInt16(table, position, groups[i].Count);
            position += 2;
            // The four reserved bytes stay zero because the new array is zero-filled.
            position += 4;
            foreach (IndexedResource item in groups[i])
            {
                // Only the table positions of the offset and length words are recorded here;
                // RewriteImage fills them in after placement.
                relocations.Add(new RelocationEntry { DataOffset = position, DataLength = position + 2, ItemIndex = item.Index });
                position += 4;
                ushort flags = item.Resource.GetNeFlags();
                // A resource with zero flags and no file offset gets flags 48.
                if (flags == 0 && item.Resource.GetFileOffset() < 0) flags = 48;
                WriteUInt16(table, position, flags);
                position += 2;
                WriteUInt16(table, position, nameIds[nameIndex]);
                position += 2;
                nameIndex++;
                WriteUInt16(table, position, item.Resource.GetNeHandle());
                position += 2;
                WriteUInt16(table, position, item.Resource.GetNeUsage());
                position += 2;
            }
        }

        System.Buffer.BlockCopy(names.ToArray(), 0, table, namesOffset, names.Count);
        return table;
    }

    /// <summary>
    /// Ordinals from 0 to 32767 are returned with bit 15 set. Names are returned as the table
    /// offset of a length-prefixed Windows-1252 string, which must stay below 32768 so bit 15 is
    /// clear; a null name is stored as the empty string. Example: with namesOffset 68, a first name
    /// "ICON" is appended as 4, 'I', 'C', 'O', 'N' and returns 68, and the next new name returns
    /// 73.
    /// </summary>
    private static int EncodeResourceId(ResourceId id, int namesOffset, System.Collections.Generic.List<byte> names, System.Collections.Generic.Dictionary<string, int> nameOffsets)
    {
        if (id.IsOrdinal())
        {
            int ordinal = id.GetOrdinal();
            if (ordinal < 0 || ordinal > 32767) throw new ImageFormatException(ImageErrorCode.jpu);
            return 32768 | ordinal;
        }
        string name = id.GetStringName() ?? string.Empty;
        if (!nameOffsets.TryGetValue(name, out int nameOffset))
        {
            byte[] bytes = System.Text.Encoding.GetEncoding(1252).GetBytes(name);
            if (bytes.Length > 255) throw new ImageFormatException(ImageErrorCode.jpt);
            nameOffset = names.Count;
            names.Add((byte)bytes.Length);
            names.AddRange(bytes);
            nameOffsets[name] = nameOffset;
        }
        int value = namesOffset + nameOffset;
        if (value < 0 || value >= 32768) throw new ImageFormatException(ImageErrorCode.jpt);
        return value;
    }

    /// <summary>
    /// Stores value divided by 2^shift as a 16-bit word; the value must be a non-negative multiple
    /// of the alignment and the quotient must fit 16 bits. Example: shift 4 and value 0x1230 store
    /// 0x0123, while 0x1231 throws the given error.
    /// </summary>
    private static void WriteShiftedValue(byte[] buffer, int offset, int value, int shift, ImageErrorCode error)
    {
        long mask = (1L << shift) - 1L;
        if (value < 0 || (value & mask) != 0L) throw new ImageFormatException(error);
        int shifted = value >> shift;
        if (shifted < 0 || shifted > 65535) throw new ImageFormatException(error);
        WriteUInt16(buffer, offset, shifted);
    }

    /// <summary>
    /// Rounds the payload length up to a multiple of alignment; null or empty gives 0. The size in
    /// alignment units must fit the 16-bit length field. Example: 100 bytes with alignment 16 give
    /// 112.
    /// </summary>
    private static int AlignedSize(byte[] data, int alignment)
    {
        int length = data == null ? 0 : data.Length;
        if (length == 0) return 0;
        long size = ((long)length + alignment - 1L) / alignment * alignment;
        if (size > 2147483647L || size / alignment > 65535L) throw new ImageFormatException(ImageErrorCode.jpv);
        return (int)size;
    }

    /// <summary>
    /// Tries each candidate range not wholly inside one used range at its first aligned start,
    /// taking it if the size fits before the candidate ends and overlaps nothing used. Otherwise
    /// the payload goes at end rounded up to alignment, which throws only if that spot overlaps a
    /// used range such as a segment reaching past the file end.
    /// </summary>
    private static int FindFreeOffset(int size, int alignment, int end, System.Collections.Generic.List<Interval> used, System.Collections.Generic.List<Interval> candidates)
    {
        System.Collections.Generic.List<Interval> free = new System.Collections.Generic.List<Interval>();
        foreach (Interval candidate in candidates) if (!IsContained(candidate, used)) free.Add(candidate);
        foreach (Interval candidate in free)
        {
            int start = AlignUp(candidate.Start, alignment);
            if (start >= 0 && candidate.End - start >= size && IsRangeAvailable(start, size, new Interval(0, 0), used, null)) return start;
        }
        int offset = AlignUp(end, alignment);
        if (!IsRangeAvailable(offset, size, new Interval(0, 0), used, null)) throw new ImageFormatException(ImageErrorCode.jpy);
        return offset;
    }

    /// <summary>
    /// A range counts as contained only if a single container covers it; a range covered by two
    /// adjacent containers is not.
    /// </summary>
    private static bool IsContained(Interval range, System.Collections.Generic.List<Interval> containers)
    {
        foreach (Interval container in containers) if (container.Start <= range.Start && container.End >= range.End) return true;
        return false;
    }

    /// <summary>
    /// Rounds up with a bit mask, so alignment must be a power of two. Example: 0x405 with
    /// alignment 16 gives 0x410; results above int.MaxValue throw.
    /// </summary>
    private static int AlignUp(int value, int alignment)
    {
        long aligned = ((long)value + alignment - 1L) & ~((long)alignment - 1L);
        if (aligned > int.MaxValue) throw new ImageFormatException(ImageErrorCode.jpw);
        return (int)aligned;
    }

    /// <summary>
    /// Checks the half-open range [start, start + length) against used ranges, and against reserved
    /// ranges only where the overlap reaches outside own. A zero length always fits; a range whose
    /// end would overflow int never does.
    /// </summary>
    private static bool IsRangeAvailable(int start, int length, Interval own, System.Collections.Generic.List<Interval> used, System.Collections.Generic.List<Interval> reserved)
    {
        if (length == 0) return true;
        if (start < 0 || start > int.MaxValue - length) return false;
        if (OverlapsAny(start, start + length, used)) return false;
        if (reserved != null && OverlapsOther(start, start + length, own, reserved)) return false;
        return true;
    }

    /// <summary>
    /// Intervals are half-open, so [0,16) and [16,32) do not overlap.
    /// </summary>
    private static bool OverlapsAny(int start, int end, System.Collections.Generic.List<Interval> ranges)
    {
        foreach (Interval range in ranges) if (start < range.End && range.Start < end) return true;
        return false;
    }

    /// <summary>
    /// An overlap is allowed only if it lies wholly inside own; with an empty own, any overlap
    /// counts.
    /// </summary>
    private static bool OverlapsOther(int start, int end, Interval own, System.Collections.Generic.List<Interval> ranges)
    {
        foreach (Interval range in ranges)
        {
            int overlapStart = System.Math.Max(start, range.Start);
            int overlapEnd = System.Math.Min(end, range.End);
            if (overlapStart < overlapEnd && (own.IsEmpty() || overlapStart < own.Start || overlapEnd > own.End)) return true;
        }
        return false;
    }

    /// <summary>
    /// Array.Resize replaces the array, which is why buffer is passed by ref. Bytes between the
    /// payload end and size are zeroed so reused space carries no old data.
    /// </summary>
    private static void WritePadded(byte[] data, int offset, int size, ref byte[] buffer)
    {
        if (offset + size > buffer.Length) System.Array.Resize(ref buffer, offset + size);
        int length = data == null ? 0 : data.Length;
        if (length > 0) System.Buffer.BlockCopy(data, 0, buffer, offset, length);
        for (int i = length; i < size; i++) buffer[offset + i] = 0;
    }

    /// <summary>
    /// Returns the smallest start strictly after tableOffset among both lists and extra, no greater
    /// than limit.
    /// </summary>
    private static int FindTableLimit(int limit, int tableOffset, System.Collections.Generic.List<Interval> first, System.Collections.Generic.List<Interval> second, Interval extra)
    {
        int result = limit;
        result = LowestStartAfter(result, tableOffset, first);
        result = LowestStartAfter(result, tableOffset, second);
        if (!extra.IsEmpty() && extra.Start > tableOffset && extra.Start < result) result = extra.Start;
        return result;
    }

    private static int LowestStartAfter(int limit, int offset, System.Collections.Generic.List<Interval> ranges)
    {
        foreach (Interval range in ranges) if (range.Start > offset && range.Start < limit) limit = range.Start;
        return limit;
    }

    /// <summary>
    /// Same half-open test as OverlapsAny, with the range arguments in the other order.
    /// </summary>
    private static bool IntersectsAny(System.Collections.Generic.List<Interval> ranges, int start, int end)
    {
        foreach (Interval range in ranges) if (range.Start < end && start < range.End) return true;
        return false;
    }

    /// <summary>
    /// Finds the span [moveStart, moveEnd) covering the NE tables that begin after the resource
    /// table and before limit: resident names, module references, imported names, entry table and
    /// non-resident names. Any of these that starts before limit but runs past it lowers limit to
    /// its start, so it is neither overwritten nor moved.
    /// </summary>
    private static void FindMovableTables(byte[] image, int neOffset, int tableOffset, Interval nonResident, ref int limit, out int moveStart, out int moveEnd)
    {
        moveStart = int.MaxValue;
        moveEnd = tableOffset;
        if (!nonResident.IsEmpty() && nonResident.Start > tableOffset && nonResident.Start < limit && nonResident.End > limit) limit = nonResident.Start;
        // These header fields hold offsets relative to the NE header, except the entry table
        // length at NE+6 and the module reference count at NE+30.
        int moduleRefCount = ReadUInt16(image, neOffset + 30);
        int entryTable = neOffset + ReadUInt16(image, neOffset + 4);
        int entryEnd = entryTable + ReadUInt16(image, neOffset + 6);
        int moduleRefs = neOffset + ReadUInt16(image, neOffset + 40);
        int importedNames = neOffset + ReadUInt16(image, neOffset + 42);
        int residentNames = neOffset + ReadUInt16(image, neOffset + 38);
        ClampLimit(residentNames, residentNames + 1, tableOffset, ref limit);
        ClampLimit(moduleRefs, moduleRefs + moduleRefCount * 2, tableOffset, ref limit);
        // The imported names table has no size field; its end is taken as the entry table start
        // when that follows it, else it is treated as empty.
        ClampLimit(importedNames, importedNames < entryTable ? entryTable : importedNames, tableOffset, ref limit);
        ClampLimit(entryTable, entryEnd, tableOffset, ref limit);
        if (!nonResident.IsEmpty()) ClampLimit(nonResident.Start, nonResident.End, tableOffset, ref limit);

        // The resident name table's length is not stored, so it is measured by scanning its
        // strings, bounded by the next table that starts after it.
        if (residentNames > tableOffset && residentNames < limit)
        {
            int nameLimit = limit;
            nameLimit = ClampEnd(nameLimit, residentNames, moduleRefs);
            nameLimit = ClampEnd(nameLimit, residentNames, importedNames);
            nameLimit = ClampEnd(nameLimit, residentNames, entryTable);
            if (!nonResident.IsEmpty()) nameLimit = ClampEnd(nameLimit, residentNames, nonResident.Start);
            int residentEnd = FindNameTableEnd(image, residentNames, nameLimit);
            ExtendSpan(residentNames, residentEnd, tableOffset, limit, ref moveStart, ref moveEnd);
        }
        ExtendSpan(moduleRefs, moduleRefs + moduleRefCount * 2, tableOffset, limit, ref moveStart, ref moveEnd);
        ExtendSpan(importedNames, importedNames < entryTable ? entryTable : importedNames, tableOffset, limit, ref moveStart, ref moveEnd);
        ExtendSpan(entryTable, entryEnd, tableOffset, limit, ref moveStart, ref moveEnd);
        if (!nonResident.IsEmpty() && nonResident.Start > tableOffset && nonResident.End <= limit) ExtendSpan(nonResident.Start, nonResident.End, tableOffset, limit, ref moveStart, ref moveEnd);
        if (moveStart != int.MaxValue && moveEnd > limit)
        {
            moveStart = int.MaxValue;
            moveEnd = tableOffset;
        }
    }

    /// <summary>
    /// Walks length-prefixed entries from start and returns the position just past the first zero
    /// length byte, capped at limit. An entry that would reach limit or run past the image returns
    /// limit, and at most 100000 entries are read. Example: bytes 3, x, y, z, 0 at start return
    /// start + 5.
    /// </summary>
    private static int FindNameTableEnd(byte[] image, int start, int limit)
    {
        for (int position = start, count = 0; position < limit && position < image.Length && count < 100000; count++)
        {
            int length = image[position];
            if (length == 0) return System.Math.Min(limit, position + 1);
            if (position + 1 + length >= limit || position + 1 + length > image.Length) return limit;
            position += 1 + length;
        }
        return limit;
    }

    /// <summary>
    /// ClampLimit pulls limit down to the start of a table that begins after 'after' and inside
    /// limit but ends beyond it; ClampEnd returns candidate when it lies between after and limit,
    /// else limit.
    /// </summary>
    private static void ClampLimit(int start, int end, int after, ref int limit) { if (start > after && start < limit && end > limit) limit = start; }
    private static int ClampEnd(int limit, int after, int candidate) { return (candidate > after && candidate < limit) ? candidate : limit; }

    /// <summary>
    /// Tables at or before after, at or past limit, or with end before start are ignored; an
    /// accepted table always widens spanStart but widens spanEnd only if it ends within limit.
    /// </summary>
    private static void ExtendSpan(int start, int end, int after, int limit, ref int spanStart, ref int spanEnd)
    {
        if (start <= after || start >= limit || end < start) return;
        if (start < spanStart) spanStart = start;
        if (end <= limit && end > spanEnd) spanEnd = end;
    }

    /// <summary>
    /// Copies bytes [start, end) forward by shift, growing the array if needed, then adds shift to
    /// each header offset whose table began inside that span: entry table, resident names, module
    /// references and imported names, plus the 32-bit non-resident offset. The vacated bytes keep
    /// their old content until the new table is written over them.
    /// </summary>
    private static byte[] ShiftTables(byte[] image, int neOffset, int start, int end, int shift, Interval nonResident)
    {
        int length = end - start;
        if (length > 0)
        {
            if (end + shift > image.Length) System.Array.Resize(ref image, end + shift);
            System.Buffer.BlockCopy(image, start, image, start + shift, length);
        }

        AdjustTableOffset(image, neOffset, 4, start, end, shift);
        AdjustTableOffset(image, neOffset, 38, start, end, shift);
        AdjustTableOffset(image, neOffset, 40, start, end, shift);
        AdjustTableOffset(image, neOffset, 42, start, end, shift);
        if (!nonResident.IsEmpty() && nonResident.Start >= start && nonResident.Start < end) WriteUInt32(image, neOffset + 44, (uint)(nonResident.Start + shift));
        return image;
    }

    private static void AdjustTableOffset(byte[] image, int neOffset, int field, int start, int end, int shift)
    {
        int tableStart = neOffset + ReadUInt16(image, neOffset + field);
        if (tableStart >= start && tableStart < end) WriteUInt16(image, neOffset + field, ReadUInt16(image, neOffset + field) + shift);
    }

    /// <summary>
    /// Rereads NE+44 so the interval follows the non-resident table if ShiftTables moved it,
    /// keeping its length.
    /// </summary>
    private static Interval RelocateInterval(byte[] image, int neOffset, Interval original)
    {
        int start = (int)ReadUInt32(image, neOffset + 44);
        return start == original.Start ? original : new Interval(start, start + (original.End - original.Start));
    }

    /// <summary>
    /// Reads the 8-byte segment entries: a sector number shifted by the value at NE+50, with 0
    /// meaning 9, and a length where 0 means 65536. Sector 0 has no file data and is skipped, and
    /// an entry past the image end stops the loop. Example: sector 4, shift 9 and length 0x100 give
    /// [2048, 2304).
    /// </summary>
    private static System.Collections.Generic.List<Interval> ReadSegmentIntervals(byte[] image, int neOffset)
    {
        System.Collections.Generic.List<Interval> segments = new System.Collections.Generic.List<Interval>();
        int segmentCount = ReadUInt16(image, neOffset + 28);
        int shift = ReadUInt16(image, neOffset + 50);
        if (shift == 0) shift = 9;
        if (shift > 31) throw new ImageFormatException(ImageErrorCode.jpx);
        int segmentTable = neOffset + ReadUInt16(image, neOffset + 34);
        for (int i = 0; i < segmentCount; i++)
        {
            int entry = segmentTable + i * 8;
            if (entry < 0 || entry + 8 > image.Length) break;
            int sector = ReadUInt16(image, entry);
            int length = ReadUInt16(image, entry + 2);
            if (sector != 0)
            {
                long start = (long)sector << shift;
                int size = length == 0 ? 65536 : length;
                if (start >= 0 && start <= int.MaxValue && start + size >= start) segments.Add(new Interval((int)start, (int)(start + size)));
            }
        }
        return segments;
    }

    /// <summary>
    /// Requires the MZ signature and a 64-byte header, reads the NE header offset from byte 60, and
    /// checks that at least 64 bytes remain there and start with NE.
    /// </summary>
    private static int GetNeHeaderOffset(byte[] image)
    {
        if (image.Length < 64 || image[0] != 'M' || image[1] != 'Z') throw new ImageFormatException(ImageErrorCode.jpx);
        int offset = System.BitConverter.ToInt32(image, 60);
        if (offset <= 0 || offset > image.Length - 64) throw new ImageFormatException(ImageErrorCode.jpx);
        if (image[offset] != 'N' || image[offset + 1] != 'E') throw new ImageFormatException(ImageErrorCode.jpx);
        return offset;
    }

    /// <summary>
    /// Writes the page count at byte 4 and the bytes used in the last 512-byte page at byte 2.
    /// Example: 1300 bytes give 3 pages and 276; exactly 1024 bytes give 2 pages and 0.
    /// </summary>
    private static void UpdateMzPageCounts(byte[] image)
    {
        int pages = (image.Length + 511) / 512;
        int lastPageBytes = image.Length % 512;
        if (pages > 65535) throw new ImageFormatException(ImageErrorCode.jpw);
        WriteUInt16(image, 2, lastPageBytes);
        WriteUInt16(image, 4, pages);
    }

    /// <summary>
    /// Little-endian reads that throw the format error when the field would pass the buffer end;
    /// the writes below do no bounds check.
    /// </summary>
    private static int ReadUInt16(byte[] buffer, int offset) { if (offset < 0 || offset > buffer.Length - 2) throw new ImageFormatException(ImageErrorCode.jpx); return buffer[offset] | (buffer[offset + 1] << 8); }
    private static uint ReadUInt32(byte[] buffer, int offset) { if (offset < 0 || offset > buffer.Length - 4) throw new ImageFormatException(ImageErrorCode.jpx); return (uint)(buffer[offset] | (buffer[offset + 1] << 8) | (buffer[offset + 2] << 16) | (buffer[offset + 3] << 24)); }
    private static void WriteUInt16(byte[] buffer, int offset, int value) { buffer[offset] = (byte)value; buffer[offset + 1] = (byte)(value >> 8); }
    private static void WriteUInt32(byte[] buffer, int offset, uint value) { buffer[offset] = (byte)value; buffer[offset + 1] = (byte)(value >> 8); buffer[offset + 2] = (byte)(value >> 16); buffer[offset + 3] = (byte)(value >> 24); }

    /// <summary>
    /// Pairs a resource with its index in the input list so its offset and size can be found after
    /// grouping reorders it.
    /// </summary>
    private sealed class IndexedResource { public RecordBlock Resource; public int Index; }
    private partial struct Interval { public int Start; public int End; public Interval(int start, int end) { Start = start; End = end; } public bool IsEmpty() { return End <= Start; } }
    /// <summary>
    /// DataOffset and DataLength are positions in the new table of a resource's offset and length
    /// words; ItemIndex indexes the input list.
    /// </summary>
    private struct RelocationEntry { public int DataOffset; public int DataLength; public int ItemIndex; }
}
