/*
 * Holds a parsed version resource: its header record, the fixed file info block and the child
 * blocks in file order, keyed by name. WriteToHandle fills these from native memory: it reads the
 * header, reads the fixed info only when the header declares a value, then reads children one
 * after another until the header's total length is used up. StringFileInfo children are read as
 * PrimaryEntry and all others as BinaryEntry. WriteToStream writes the same parts back and then
 * patches the total length at the start. ToString renders the fixed info and the children between
 * BEGIN and END.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Text;

/// <summary>
/// Standard version resource. Consists of a VS_VERSIONINFO header holding the fixed file info, followed by
/// child blocks such as StringFileInfo.
/// </summary>
public sealed class VersionResource : ResourceEntry2
{
    private RecordBase vsHeader = new RecordBase("VS_VERSION_INFO");
    private VersionInfoBlock fixedFileInfo = new VersionInfoBlock();
    /// <summary>
    /// Keys are child block names; OrderedDictionary keeps them in the order they were read.
    /// </summary>
    private OrderedDictionary fields = new OrderedDictionary();

    public VersionResource(IntPtr hModule, IntPtr hResInfo, ResourceId lpszType, ResourceId resourceName, ushort wLanguage, int Size)
        : base(hModule, hResInfo, lpszType, resourceName, wLanguage, Size)
    {
    }

    /// <summary>
    /// Builds an empty resource of type RT_VERSION with id 1, whose header value length is set to
    /// the size of the fixed info block.
    /// </summary>
    public VersionResource()
        : base(IntPtr.Zero, IntPtr.Zero, new ResourceId(Win32Resources.ResourceTypes.RT_VERSION), new ResourceId(1u), BinaryHelpers.PackedDefault(), 0)
    {
        vsHeader.SetHeader(new Win32Resources.RESOURCE_HEADER(fixedFileInfo.ByteSize()));
    }

    public RecordBase GetHeader()
    {
        return vsHeader;
    }

    public VersionInfoBlock GetFixedFileInfo()
    {
        return fixedFileInfo;
    }

    /// <summary>
    /// Return the fields collection to the caller.
    /// </summary>
    public OrderedDictionary GetChildren()
    {
        return fields;
    }

    internal override IntPtr WriteToHandle(IntPtr hModule, IntPtr lpData)
    {
        // Cleared first, because OrderedDictionary.Add throws on a key that already exists if the
        // data is read again.
        fields.Clear();
        IntPtr curPos = vsHeader.ReadFromNative(lpData);
        // A zero value length means no fixed info follows, and the previous block is kept.
        if (vsHeader.GetHeader().wValueLength != 0)
        {
            fixedFileInfo = new VersionInfoBlock();
            fixedFileInfo.LoadFromPointer(curPos);
        }
        // Children start after the value, at the position given by AlignUp4.
        IntPtr childPos = BinaryHelpers.AlignUp4(curPos.ToInt64() + vsHeader.GetHeader().wValueLength);

        // The loop is bounded by wLength counted from lpData, so children beyond the declared size
        // are never read.
        while (childPos.ToInt64() < lpData.ToInt64() + (long)vsHeader.GetHeader().wLength)
        {
            // The generic record is read first only to learn the name, then read again as the
            // matching specific type.
            RecordBase child = new RecordBase(childPos);
            if (child.GetName() == "StringFileInfo")
            {
                child = new PrimaryEntry(childPos);
            }
            else
            {
                child = new BinaryEntry(childPos);
            }
            fields.Add(child.GetName(), child);
            childPos = BinaryHelpers.AlignUp4(childPos.ToInt64() + child.GetHeader().wLength);
        }
        // Returns the address just past the whole resource, using the header's length and not the
        // position the loop stopped at.
        return new IntPtr(lpData.ToInt64() + vsHeader.GetHeader().wLength);
    }

    public string GetStringValue()
    {
        return fixedFileInfo.FileVersion();
    }

    public void SetStringValue(string value)
    {
        fixedFileInfo.SetFileVersion(value);
    }

    /// <summary>
    /// Returns the FileFlags value of the fixed file info.
    /// </summary>
    public uint GetVersionNumber()
    {
        return fixedFileInfo.FileFlags();
    }

    public void SetVersionNumber(uint value)
    {
        fixedFileInfo.SetFileFlags(value);
    }

    /// <summary>
    /// Returns the ProductVersion string of the fixed file info.
    /// </summary>
    public string GetLanguage2()
    {
        return fixedFileInfo.ProductVersion();
    }

    public void SetLanguage(string value)
    {
        fixedFileInfo.SetProductVersion(value);
    }

    internal override void WriteToStream(System.IO.BinaryWriter binWriter)
    {
        Int64 rPos = binWriter.BaseStream.Position;
        vsHeader.WriteTo(binWriter);
        if (fixedFileInfo != null)
        {
            fixedFileInfo.WriteTo(binWriter);
        }
        foreach (System.Collections.DictionaryEntry entry in fields)
        {
            ((RecordBase)entry.Value).WriteTo(binWriter);
        }
        // The byte count written since rPos is written as a 16-bit value at rPos, so a record
        // written from 100 to 400 gets 300 at offset 100.
        BinaryHelpers.WriteUInt16At(binWriter, binWriter.BaseStream.Position - rPos, rPos);
    }

    public RecordBase this[string key]
    {
        get => (RecordBase)GetChildren()[key];
        set => GetChildren()[key] = value;
    }

    /// <summary>
    /// The int index follows the order the children were read or added in, and throws when it is
    /// out of range.
    /// </summary>
    public RecordBase GetChildAt(int key)
    {
        return (RecordBase)GetChildren()[key];
    }

    public void SetChildAt(int key, RecordBase value)
    {
        GetChildren()[key] = value;
    }

    public override string ToString()
    {
        StringBuilder data = new StringBuilder();
        if (fixedFileInfo != null)
        {
            data.Append(fixedFileInfo.ToString());
        }
        data.AppendLine("BEGIN");
        foreach (System.Collections.DictionaryEntry dataLines in fields)
        {
            // Children are rendered at indent level 1, between the BEGIN and END lines.
            data.Append(((RecordBase)dataLines.Value).ToDisplayString(1));
        }
        data.AppendLine("END");
        return data.ToString();
    }
}
