/*
 * Holds a block record whose children are keyed GroupValue entries, read from native memory and
 * written back through a BinaryWriter. ReadFromNative lets the base class consume the header, then
 * parses children until header.wLength is used up. WriteTo mirrors this and patches the block's
 * length after each child. The name string also carries a version pair, four hex digits each.
 */
using System;
using System.Collections.Generic;
using System.Text;

public sealed class ConfigurationBlock : RecordBase
{
    #region Fields

    /// <summary>
    /// Keyed by each child's GetKey(); GetEntries returns this same instance, so changes callers
    /// make to it reach WriteTo.
    /// </summary>
    private Dictionary<string, GroupValue> _fields = new Dictionary<string, GroupValue>();

    #endregion

    #region Constructors

    public ConfigurationBlock()
    {
    }

    public ConfigurationBlock(string name)
        : base(name)
    {
        header.wType = 1;
    }

    internal ConfigurationBlock(IntPtr data)
    {
        this.ReadFromNative(data);
    }

    #endregion

    #region Properties

    public Dictionary<string, GroupValue> GetEntries()
    {
        return this._fields;
    }

    #endregion

    #region Methods

    internal override IntPtr ReadFromNative(IntPtr pData)
    {
        this._fields.Clear();
        IntPtr data = base.ReadFromNative(pData);

        // header.wLength is the block's total size counted from pData, so parsing stops once the
        // next child would start at or past the block's end.
        while (data.ToInt64() < (pData.ToInt64() + header.wLength))
        {
            GroupValue field = new GroupValue(data);
            // Add throws ArgumentException if two children share a key.
            this._fields.Add(field.GetKey(), field);
            // Steps past the child's own wLength, then aligns through AlignUp4 before reading the
            // next child.
            data = BinaryHelpers.AlignUp4(data.ToInt64() + field.GetHeader().wLength);
        }

        // The end comes from the header, not the loop cursor, so alignment after the last child
        // cannot shift the caller's position.
        return new IntPtr((pData.ToInt64() + header.wLength));
    }

    internal override void WriteTo(System.IO.BinaryWriter bw)
    {
        long pos = bw.BaseStream.Position;
        base.WriteTo(bw);

        int count = this._fields.Count;

        foreach (GroupValue field in this._fields.Values)
        {
            field.WriteTo(bw);
            // pos is where the header starts; after each child the UInt16 at pos is rewritten with
            // the byte count so far, so after the loop it holds the whole block size.
            BinaryHelpers.WriteUInt16At(bw, bw.BaseStream.Position - pos, pos);

            // Padding goes only between children, so the recorded length ends at the last child's
            // final byte.
            if (--count != 0)
            {
                BinaryHelpers.PadStreamTo4(bw);
            }
        }
    }

    public ushort GetMajorVersion()
    {
        if (string.IsNullOrEmpty(this.name))
        {
            return 0;
        }

        // Major is the first four name characters read as hex, and minor is the next four: name
        // "040904B0" gives major 0x0409 = 1033 and minor 0x04B0 = 1200.
        return Convert.ToUInt16(this.name.Substring(0, 4), 16);
    }

    public void SetMajorVersion(ushort type)
    {
        // Rebuilds the whole name, so the current minor must still parse; an empty name
        // contributes 0.
        this.name = string.Format(StringTable.epw(2071049102), type, this.GetMinorVersion());
    }

    public ushort GetMinorVersion()
    {
        if (string.IsNullOrEmpty(this.name))
        {
            return 0;
        }

        return Convert.ToUInt16(this.name.Substring(4, 4), 16);
    }

    public void SetMinorVersion(ushort version)
    {
        this.name = string.Format(StringTable.epw(2071049102), this.GetMajorVersion(), version);
    }

    #endregion

    [System.Runtime.CompilerServices.IndexerName("Entry")]
    public string this[string name]
    {
        get
        {
            return this._fields[name].GetValue();
        }
        set
        {
            GroupValue field = null;
            if (!this._fields.TryGetValue(name, out field))
            {
                field = new GroupValue(name);
                this._fields.Add(name, field);
            }
            field.SetValue(value);
        }
    }

    public override string ToDisplayString(int offset)
    {
        StringBuilder sb = new StringBuilder();

        sb.AppendLine(string.Format(StringTable.epw(2071043428), new string(' ', offset)));
        sb.AppendLine(string.Format(StringTable.epw(2071048713), new string(' ', offset + 1), this.name));
        sb.AppendLine(string.Format(StringTable.epw(2071043428), new string(' ', offset + 1)));

        foreach (GroupValue field in this._fields.Values)
        {
            sb.AppendLine(string.Format(StringTable.epw(2071049145), new string(' ', offset + 2), field.GetKey(), field.GetValue()));
        }

        sb.AppendLine(string.Format(StringTable.epw(2071043435), new string(' ', offset + 1)));
        sb.AppendLine(string.Format(StringTable.epw(2071043435), new string(' ', offset)));
        return sb.ToString();
    }
}
