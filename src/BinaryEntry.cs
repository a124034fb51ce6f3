/*
 * Reads and writes a length-prefixed native block whose body is a run of CodePageTable children,
 * keyed by each table's name. ReadFromNative walks the children up to the header's wLength,
 * WriteTo writes them and then patches wLength with the total written, and the indexer forwards to
 * the first table.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

public sealed class BinaryEntry : RecordBase
{
    /// <summary>
    /// Keyed by CodePageTable.GetName(); Dictionary.Add throws while reading if two tables share a
    /// name.
    /// </summary>
    private Dictionary<string, CodePageTable> _entries = new Dictionary<string, CodePageTable>();

    public BinaryEntry()
        : base(StringTable.LookupString(2071045073))
    {
        header.wType = 1;
    }

    internal BinaryEntry(IntPtr pointer)
    {
        ReadFromNative(pointer);
    }

    public Dictionary<string, CodePageTable> GetEntries()
    {
        return _entries;
    }

    internal override IntPtr ReadFromNative(IntPtr pointer)
    {
        _entries.Clear();
        var current = base.ReadFromNative(pointer);
        // Children are read until the pointer reaches pointer + wLength, and each one starts at
        // the previous end rounded up to 4 bytes; a child at 0x40 with wLength 0x1E ends at 0x5E,
        // so the next begins at 0x60.
        while (current.ToInt64() < pointer.ToInt64() + header.wLength)
        {
            var table = new CodePageTable(current);
            _entries.Add(table.GetName(), table);
            current = BinaryHelpers.AlignUp4(current.ToInt64() + table.GetHeader().wLength);
        }

        // The returned end is pointer + wLength, not the aligned end of the last child.
        return new IntPtr(pointer.ToInt64() + header.wLength);
    }

    internal override void WriteTo(BinaryWriter writer)
    {
        var start = writer.BaseStream.Position;
        base.WriteTo(writer);
        foreach (var pair in _entries)
        {
            pair.Value.WriteTo(writer);
        }

        // The block length is known only after the children are written, so it is written back as
        // 16 bits at the start position.
        BinaryHelpers.WriteUInt16At(writer, writer.BaseStream.Position - start, start);
    }

    public CodePageTable FirstEntry()
    {
        foreach (var pair in _entries)
        {
            return pair.Value;
        }

        return null;
    }

    public ushort this[ushort key]
    {
        get
        {
            // FirstEntry returns null when there are no tables, so this indexer needs at least
            // one.
            return FirstEntry()[key];
        }

        set
        {
            FirstEntry()[key] = value;
        }
    }

    public override string ToDisplayString(int indent)
    {
        var builder = new StringBuilder();
        builder.AppendLine(string.Format(StringTable.LookupString(2071043428), new string(' ', indent)));
        foreach (var table in _entries.Values)
        {
            builder.Append(table.ToDisplayString(indent + 1));
        }

        builder.AppendLine(string.Format(StringTable.LookupString(2071043435), new string(' ', indent)));
        return builder.ToString();
    }
}
