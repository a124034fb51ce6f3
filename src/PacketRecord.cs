using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

public sealed class PacketRecord : PointerSerializer
{
    private NativeStructs.MenuItemTemplateHeader header;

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
    /// Marks the record as set, forces versionNumber to zero and stores value in offset.
    /// </summary>
    internal void SetHeader(ushort value)
    {
        SetFlag(true);
        header.versionNumber = 0;
        header.offset = value;
    }

    internal override IntPtr Serialize(IntPtr pointer)
    {
        // The header is read from native memory and replaces any header set earlier.
        header = (NativeStructs.MenuItemTemplateHeader)Marshal.PtrToStructure(pointer, typeof(NativeStructs.MenuItemTemplateHeader));
        // The payload starts after the header plus offset extra bytes, for example 8 after a 4-byte
        // header with offset 4.
        IntPtr next = new IntPtr(pointer.ToInt64() + Marshal.SizeOf(header) + header.offset);
        return payload.ReadItems(next);
    }

    internal override void Serialize(BinaryWriter writer)
    {
        writer.Write(header.versionNumber);
        writer.Write(header.offset);
        // Padding follows the two header fields and depends on offset, matching the extra bytes
        // skipped on read.
        BinaryHelpers.WritePadding(writer, header.offset);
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
