/*
 * Models an extended dialog template as a fixed 26-byte header held in a native struct, then the
 * base class's part, an optional font block and the control items. ReadTemplate marshals the
 * header from unmanaged memory, lets the base read its part, reads the font block only when style
 * bit 64 is set, and passes the rest to item reading. WriteTemplate emits the same fields in the
 * same order through a BinaryWriter. Position, size and style properties read and write the struct
 * directly, while font weight, italic flag and character set live in separate fields.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

public sealed class DialogTemplate : DialogBase
{
    /// <summary>
    /// The header's fields back most properties, so replacing the whole struct in ReadTemplate
    /// replaces all of them at once.
    /// </summary>
    private NativeStructs.DIALOGEXTEMPLATE template;
    private byte charSet;
    private ushort fontWeight;
    private bool italic;

    public DialogTemplate()
    {
    }

    public byte CharSet
    {
        get
        {
            return charSet;
        }
        set
        {
            charSet = value;
        }
    }

    public override short X
    {
        get
        {
            return template.x;
        }
        set
        {
            template.x = value;
        }
    }

    public override short Y
    {
        get
        {
            return template.y;
        }
        set
        {
            template.y = value;
        }
    }

    public override short Width
    {
        get
        {
            return template.cx;
        }
        set
        {
            template.cx = value;
        }
    }

    public override short Height
    {
        get
        {
            return template.cy;
        }
        set
        {
            template.cy = value;
        }
    }

    public override uint Style
    {
        get
        {
            return template.style;
        }
        set
        {
            template.style = value;
        }
    }

    public override uint ExtendedStyle
    {
        get
        {
            return template.exStyle;
        }
        set
        {
            template.exStyle = value;
        }
    }

    public uint HelpId
    {
        get
        {
            return template.helpID;
        }
        set
        {
            template.helpID = value;
        }
    }

    public ushort FontWeight
    {
        get
        {
            return fontWeight;
        }
        set
        {
            fontWeight = value;
        }
    }

    public bool Italic
    {
        get
        {
            return italic;
        }
        set
        {
            italic = value;
        }
    }

    /// <summary>
    /// Reports the count read from the header, while WriteTemplate writes the current control
    /// list's count, so the two can differ after controls are added or removed.
    /// </summary>
    public override ushort ItemCount
    {
        get
        {
            return template.cDlgItems;
        }
    }

    /// <summary>
    /// Sets the two leading header fields; an instance that skips this writes zero for both.
    /// </summary>
    internal void InitTemplate()
    {
        template.dlgVer = 1;
        template.signature = 65535;
    }

    /// <summary>
    /// True when style bit 64 is set; the same test guards the font block in ReadTemplate and
    /// WriteTemplate, so all three must change together.
    /// </summary>
    protected override bool HasFontBlock()
    {
        return (Style & 64u) > 0u || (Style & 72u) == 72u;
    }

    internal override IntPtr ReadTemplate(IntPtr ptr)
    {
        template = (NativeStructs.DIALOGEXTEMPLATE)Marshal.PtrToStructure(ptr, typeof(NativeStructs.DIALOGEXTEMPLATE));
        // Skips the header: seven 2-byte and three 4-byte fields make 26 bytes, matching what
        // WriteTemplate emits.
        ptr = base.ReadTemplate(new IntPtr(ptr.ToInt64() + 26L));

        if ((Style & 64u) > 0u || (Style & 72u) == 72u)
        {
            FontWeight = (ushort)Marshal.ReadInt16(ptr);
            ptr = new IntPtr(ptr.ToInt64() + 2L);
            Italic = Marshal.ReadByte(ptr) > 0;
            ptr = new IntPtr(ptr.ToInt64() + 1L);
            CharSet = Marshal.ReadByte(ptr);
            ptr = new IntPtr(ptr.ToInt64() + 1L);
            SetFontName(Marshal.PtrToStringUni(ptr));
            // Advances past the UTF-16 name and its terminator: a 5-character name takes (5 + 1) *
            // 2 = 12 bytes.
            ptr = new IntPtr(ptr.ToInt64() + (GetFontName().Length + 1) * 2);
        }

        return ReadItems(ptr);
    }

    internal override IntPtr ReadItem(IntPtr ptr)
    {
        DialogItemEntry item = new DialogItemEntry();
        // The entry joins the control list before its data is read; its Read returns the pointer
        // just past the item.
        GetControls().Add(item);
        return item.Read(ptr);
    }

    public override void WriteTemplate(BinaryWriter writer)
    {
        writer.Write(template.dlgVer);
        writer.Write(template.signature);
        writer.Write(template.helpID);
        writer.Write(template.exStyle);
        writer.Write(template.style);
        writer.Write((ushort)GetControls().Count);
        writer.Write(template.x);
        writer.Write(template.y);
        writer.Write(template.cx);
        writer.Write(template.cy);

        base.WriteTemplate(writer);

        if ((Style & 64u) > 0u || (Style & 72u) == 72u)
        {
            writer.Write(FontWeight);
            writer.Write((byte)(Italic ? 1 : 0));
            writer.Write(CharSet);
            // A null font name writes only the terminator below, which reads back as an empty
            // name.
            writer.Write(Encoding.Unicode.GetBytes(GetFontName() ?? string.Empty));
            writer.Write((ushort)0);
        }

        WriteItems(writer);
    }

    public override string ToString()
    {
        return string.Format(StringTable.Get(2071041882), base.ToString());
    }
}
