using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

public sealed class PacketRecord : PointerSerializer
{
    private NativeStructs.ajs header;

    private bool isSet;

    private MenuItemList payload = new MenuItemList();

    public PacketRecord()
    {
    }

    public MenuItemList GetPayload()
    {
        return payload;
    }

    public void SetPayload(MenuItemList value)
    {
        payload = value;
    }

    internal bool IsSet()
    {
        return isSet;
    }

    private void SetFlag(bool value)
    {
        isSet = value;
    }

    /// <summary>
    /// Marks the record as set, forces jip to zero and stores value in jiq.
    /// </summary>
    internal void SetHeader(ushort value)
    {
        SetFlag(true);
        header.jip = 0;
        header.jiq = value;
    }

    internal override IntPtr Serialize(IntPtr pointer)
    {
        // The header is read from native memory and replaces any header set earlier.
        header = (NativeStructs.ajs)Marshal.PtrToStructure(pointer, typeof(NativeStructs.ajs));
        // The payload starts after the header plus jiq extra bytes, for example 8 after a 4-byte
        // header with jiq 4.
        IntPtr next = new IntPtr(pointer.ToInt64() + Marshal.SizeOf(header) + header.jiq);
        return payload.ReadItems(next);
    }

    internal override void Serialize(BinaryWriter writer)
    {
        writer.Write(header.jip);
        writer.Write(header.jiq);
        // Padding follows the two header fields and depends on jiq, matching the extra bytes
        // skipped on read.
        BinaryHelpers.WritePadding(writer, header.jiq);
        // The set flag is passed to the payload before it is written, so it can shape the output.
        payload.SetIncludeHeader(IsSet());
        payload.WriteItems(writer);
    }

    public override string ToString()
    {
        StringBuilder stringBuilder = new StringBuilder(StringTable.epw(2071043584));
        stringBuilder.AppendLine();
        stringBuilder.Append(payload.ToString());
        return stringBuilder.ToString();
    }
}
