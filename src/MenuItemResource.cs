/*
 * Holds one extended menu item, a MENUEXITEMTEMPLATE header plus its text, and moves it between
 * native memory and a binary stream. ReadFromMemory fills both fields from a pointer and returns
 * the address just past the text, so overriding subclasses can continue reading from there.
 * Serialize writes the header fields, then the text as UTF-16 with a terminator, then padding to a
 * 4-byte boundary. Display text comes from subclasses through GetDisplayText, which ToString calls
 * with 0.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

public abstract class MenuItemResource
{
    protected NativeStructs.MENUEXITEMTEMPLATE ItemTemplate;
    protected string ItemText;

    public string GetItemText()
    {
        return ItemText;
    }

    public void SetItemText(string x)
    {
        ItemText = x;
    }

    public uint GetItemType()
    {
        return ItemTemplate.dwType;
    }

    public void SetItemType(uint x)
    {
        ItemTemplate.dwType = x;
    }

    public uint GetItemState()
    {
        return ItemTemplate.dwState;
    }

    public void SetItemState(uint x)
    {
        ItemTemplate.dwState = x;
    }

    public uint GetItemId()
    {
        return ItemTemplate.dwMenuId;
    }

    public void SetItemId(uint x)
    {
        ItemTemplate.dwMenuId = x;
    }

    internal void SetResourceFlags(bool x, bool y)
    {
        // Only bits 0x01 and 0x80 are cleared and then set from the two flags, and all other bits
        // are kept, so 0x81 with (false, true) becomes 0x80.
        UInt16 ua = (UInt16)(ItemTemplate.bResInfo & ~0x81);
        if (x)
        {
            ua |= 0x01;
        }
        if (y)
        {
            ua |= 0x80;
        }
        ItemTemplate.bResInfo = ua;
    }

    internal virtual IntPtr ReadFromMemory(IntPtr x)
    {
        BinaryHelpers.CheckBounds(x, Marshal.SizeOf(typeof(NativeStructs.MENUEXITEMTEMPLATE)));
        ItemTemplate = (NativeStructs.MENUEXITEMTEMPLATE)Marshal.PtrToStructure(x, typeof(NativeStructs.MENUEXITEMTEMPLATE));
        x = new IntPtr(x.ToInt64() + Marshal.SizeOf(ItemTemplate));
        BinaryHelpers.CheckBounds(x, 2);
        Int16 na = Marshal.ReadInt16(x);
        // A zero first character means empty text, which still occupies 2 bytes for its
        // terminator.
        if (na == 0)
        {
            ItemText = string.Empty;
            x = new IntPtr(x.ToInt64() + 2);
        }
        else
        {
            ItemText = BinaryHelpers.ReadNullTerminatedString(x);
            // Each UTF-16 character takes 2 bytes, plus 2 for the terminator, so "Hi" advances the
            // pointer by 6 bytes.
            x = new IntPtr(x.ToInt64() + (ItemText.Length + 1) * 2);
        }
        return x;
    }

    internal virtual void Serialize(BinaryWriter x)
    {
        x.Write(ItemTemplate.dwType);
        x.Write(ItemTemplate.dwState);
        x.Write(ItemTemplate.dwMenuId);
        x.Write(ItemTemplate.bResInfo);
        byte[] ba = Encoding.Unicode.GetBytes(ItemText ?? string.Empty);
        x.Write(ba);
        x.Write((UInt16)0);
        BinaryHelpers.PadStreamTo4(x);
    }

    public abstract string GetDisplayText(int p0);

    public override string ToString()
    {
        return GetDisplayText(0);
    }
}
