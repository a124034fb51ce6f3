using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

/// <summary>
/// Fields shared by both dialog template forms: after the fixed header come the menu and the
/// window class (each none, an ordinal or a name), the caption, the font size when the template
/// has a font block, and then the items, each on a 4-byte boundary.
/// </summary>
public abstract class DialogBase
{
    private ResourceId menu;
    private ResourceId windowClass;
    private string caption;
    private string fontName;
    private ushort fontSize;
    private List<DialogItemRecord> controls = new List<DialogItemRecord>();

    public abstract short X { get; set; }

    public abstract short Y { get; set; }

    public abstract short Width { get; set; }

    public abstract short Height { get; set; }

    public abstract uint Style { get; set; }

    public abstract uint ExtendedStyle { get; set; }

    /// <summary>
    /// The item count of the header as read.
    /// </summary>
    public abstract ushort ItemCount { get; }

    /// <summary>
    /// Each form keeps its own test of the style bits for the font block.
    /// </summary>
    protected abstract bool HasFontBlock();

    public short GetX()
    {
        return X;
    }

    public void SetX(short value)
    {
        X = value;
    }

    public short GetY()
    {
        return Y;
    }

    public void SetY(short value)
    {
        Y = value;
    }

    public short GetWidth()
    {
        return Width;
    }

    public void SetWidth(short value)
    {
        Width = value;
    }

    public short GetHeight()
    {
        return Height;
    }

    public void SetHeight(short value)
    {
        Height = value;
    }

    public uint GetStyle()
    {
        return Style;
    }

    public void SetStyle(uint value)
    {
        Style = value;
    }

    public uint GetExStyle()
    {
        return ExtendedStyle;
    }

    public void SetExStyle(uint value)
    {
        ExtendedStyle = value;
    }

    public ResourceId GetMenu()
    {
        return menu;
    }

    public void SetMenu(ResourceId value)
    {
        menu = value;
    }

    public ResourceId GetWindowClass()
    {
        return windowClass;
    }

    public void SetWindowClass(ResourceId value)
    {
        windowClass = value;
    }

    public string GetCaption()
    {
        return caption;
    }

    public void SetCaption(string value)
    {
        caption = value;
    }

    public string GetFontName()
    {
        return fontName;
    }

    public void SetFontName(string value)
    {
        fontName = value;
    }

    public ushort GetFontSize()
    {
        return fontSize;
    }

    public void SetFontSize(ushort value)
    {
        fontSize = value;
    }

    public List<DialogItemRecord> GetControls()
    {
        return controls;
    }

    /// <summary>
    /// Reads the fields after the fixed header; the subclass reads the header before and the rest
    /// of the font block after. An empty caption is read as null.
    /// </summary>
    internal virtual IntPtr ReadTemplate(IntPtr ptr)
    {
        ptr = FlagsFormatter.ReadResourceId(ptr, out menu);
        ptr = FlagsFormatter.ReadResourceId(ptr, out windowClass);
        BinaryHelpers.CheckBounds(ptr, 2);
        if ((ushort)Marshal.ReadInt16(ptr) == 0)
        {
            caption = null;
            ptr = new IntPtr(ptr.ToInt64() + 2);
        }
        else
        {
            caption = BinaryHelpers.ReadNullTerminatedString(ptr);
            ptr = new IntPtr(ptr.ToInt64() + (caption.Length + 1) * 2);
        }
        if (HasFontBlock())
        {
            BinaryHelpers.CheckBounds(ptr, 2);
            fontSize = (ushort)Marshal.ReadInt16(ptr);
            ptr = new IntPtr(ptr.ToInt64() + 2);
        }
        return ptr;
    }

    public virtual void WriteTemplate(BinaryWriter writer)
    {
        FlagsFormatter.WriteResourceId(writer, menu);
        FlagsFormatter.WriteResourceId(writer, windowClass);
        writer.Write(Encoding.Unicode.GetBytes(caption ?? string.Empty));
        writer.Write((ushort)0);
        if (HasFontBlock())
        {
            writer.Write(fontSize);
        }
    }

    /// <summary>
    /// Reads as many items as the header counts, each starting on a 4-byte boundary, and returns
    /// the address past the last one.
    /// </summary>
    internal IntPtr ReadItems(IntPtr ptr)
    {
        controls.Clear();
        for (int i = 0; i < ItemCount; i++)
        {
            ptr = ReadItem(BinaryHelpers.AlignUp4(ptr));
        }
        return ptr;
    }

    internal void WriteItems(BinaryWriter writer)
    {
        foreach (DialogItemRecord control in controls)
        {
            BinaryHelpers.PadStreamTo4(writer);
            control.Write(writer);
        }
    }

    /// <summary>
    /// Reads one item of this form at ptr, adds it to the controls and returns the address past it.
    /// </summary>
    internal abstract IntPtr ReadItem(IntPtr ptr);
}
