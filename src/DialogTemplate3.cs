/*
 * Holds a dialog template and converts it between three forms: a native layout read through
 * pointers, a binary form written with BinaryWriter, and a compact byte format handled by Load and
 * WriteRawTemplate. ReadTemplate parses the fixed header, passes the rest to the base
 * ReadTemplate, then reads an optional font name and the items, adding one DialogControl per item
 * through ReadItem. The rawHeader flag, set by Load or EnableRawMode, makes WriteTemplate emit the
 * compact format, so bytes given to Load are written back in that same layout.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

public sealed class DialogTemplate3 : DialogBase
{
  private NativeStructs.DIALOGTEMPLATE template;
  /// <summary>
  /// Once true it stays true, because the private setter is only ever called with true.
  /// </summary>
  private bool rawHeader;

  public override short X { get => this.template.x; set => this.template.x = value; }

  public override short Y { get => this.template.y; set => this.template.y = value; }

  public override short Width { get => this.template.cx; set => this.template.cx = value; }

  public override short Height { get => this.template.cy; set => this.template.cy = value; }

  public override uint Style { get => this.template.style; set => this.template.style = value; }

  public override uint ExtendedStyle { get => this.template.dwExtendedStyle; set => this.template.dwExtendedStyle = value; }

  /// <summary>
  /// Reports the count as read into the header; both writers emit the current control list size
  /// instead, so the two can differ after the list changes.
  /// </summary>
  public override ushort ItemCount => this.template.cdit;

  /// <summary>
  /// True when Style has bit 0x40 or bit 0x08 set; the compact format in Load and WriteRawTemplate
  /// tests only 0x40.
  /// </summary>
  protected override bool HasFontBlock() => (this.Style & 64U) > 0U || (this.Style & 72U) > 0U;

  internal override IntPtr ReadTemplate(IntPtr x)
  {
    // The header is 18 bytes, the same size WriteTemplate writes field by field: two 32-bit
    // styles, a 16-bit count and four 16-bit coordinates.
    BinaryHelpers.CheckBounds(x, 18);
    this.template = (NativeStructs.DIALOGTEMPLATE) Marshal.PtrToStructure(x, typeof (NativeStructs.DIALOGTEMPLATE));
    x = new IntPtr(x.ToInt64() + 18L);
    x = base.ReadTemplate(x);
    if ((this.Style & 64U) > 0U || (this.Style & 72U) > 0U)
    {
      this.SetFontName(Marshal.PtrToStringUni(x));
      // Skips the UTF-16 name and its terminator: a 5-character name advances 12 bytes.
      x = new IntPtr(x.ToInt64() + (long) ((this.GetFontName().Length + 1) * 2));
    }
    return this.ReadItems(x);
  }

  internal override IntPtr ReadItem(IntPtr x)
  {
    DialogControl control = new DialogControl();
    // The control joins the list before it reads itself; the pointer past the item is returned.
    this.GetControls().Add((DialogItemRecord) control);
    return control.Read(x);
  }

  internal bool IsRawHeader() => this.rawHeader;

  private void SetRawHeader(bool x) => this.rawHeader = x;

  internal void EnableRawMode() => this.SetRawHeader(true);

  public override void WriteTemplate(BinaryWriter x)
  {
    if (this.IsRawHeader())
    {
      this.WriteRawTemplate(x);
    }
    else
    {
      x.Write(this.template.style);
      x.Write(this.template.dwExtendedStyle);
      // The count comes from the control list rather than cdit.
      x.Write((ushort) this.GetControls().Count);
      x.Write(this.template.x);
      x.Write(this.template.y);
      x.Write(this.template.cx);
      x.Write(this.template.cy);
      base.WriteTemplate(x);
      if ((this.Style & 64U) > 0U || (this.Style & 72U) > 0U)
      {
        // The font name is UTF-16 followed by a 16-bit zero terminator; a null name writes only
        // the terminator.
        x.Write(Encoding.Unicode.GetBytes(this.GetFontName() ?? string.Empty));
        x.Write((ushort) 0);
      }
      this.WriteItems(x);
    }
  }

  internal void Load(byte[] x)
  {
    // Marking the template raw first means a later WriteTemplate reproduces this compact layout.
    this.SetRawHeader(true);
    TemplateReader reader = new TemplateReader(x);
    uint style = reader.ReadUInt32();
    // The control count is a single byte, so at most 255 controls.
    int count = reader.ReadByte();
    this.template.style = style;
    // The compact format has no extended styles, so they are zeroed here and for each control.
    this.template.dwExtendedStyle = 0U;
    this.template.cdit = (ushort) count;
    this.template.x = (short) reader.ReadUInt16();
    this.template.y = (short) reader.ReadUInt16();
    this.template.cx = (short) reader.ReadUInt16();
    this.template.cy = (short) reader.ReadUInt16();
    this.SetMenu(reader.ReadNameOrId());
    this.SetWindowClass(reader.ReadNameOrId());
    ResourceId caption = reader.ReadNameOrId();
    // A missing or ordinal caption becomes an empty string.
    this.SetCaption(caption == null || caption.IsOrdinal() ? string.Empty : caption.GetStringName());
    if (((int) style & 64) != 0)
    {
      this.SetFontSize(reader.ReadUInt16());
      ResourceId font = reader.ReadNameOrId();
      this.SetFontName(font == null || font.IsOrdinal() ? string.Empty : font.GetStringName());
    }
    // Existing controls are discarded before the parsed ones are appended.
    this.GetControls().Clear();
    for (int index = 0; index < count; ++index)
    {
      DialogControl control = new DialogControl();
      control.SetX((short) reader.ReadUInt16());
      control.SetY((short) reader.ReadUInt16());
      control.SetShort((short) reader.ReadUInt16());
      control.WriteSmallField((short) reader.ReadUInt16());
      control.ControlId((short) reader.ReadUInt16());
      control.SetStyle(reader.ReadUInt32());
      control.SetExtendedStyle(0U);
      control.SetSecondary(reader.ReadClassId());
      control.SetPrimary(reader.ReadNameOrId() ?? new ResourceId(string.Empty));
      // Item data carries a one-byte length prefix, so at most 255 bytes.
      control.SetData(reader.ReadBytes((int) reader.ReadByte()));
      this.GetControls().Add((DialogItemRecord) control);
    }
  }

  private void WriteRawTemplate(BinaryWriter x)
  {
    // Counts and data lengths are stored as single bytes, so more than 255 controls or data bytes
    // throw rather than being truncated.
    if (this.GetControls().Count > (int) byte.MaxValue)
      throw new InvalidOperationException(StringTable.epw(2071040179));
    x.Write(this.Style);
    x.Write((byte) this.GetControls().Count);
    x.Write((ushort) this.X);
    x.Write((ushort) this.Y);
    x.Write((ushort) this.Width);
    x.Write((ushort) this.Height);
    // Fields are written in exactly the order Load reads them; changing either order breaks round
    // trips.
    DialogTemplate3.WriteNameOrOrdinal(x, this.GetMenu());
    DialogTemplate3.WriteNameOrOrdinal(x, this.GetWindowClass());
    DialogTemplate3.WriteCompactName(x, this.GetCaption());
    if ((this.Style & 64U) != 0U)
    {
      x.Write(this.GetFontSize());
      DialogTemplate3.WriteCompactName(x, this.GetFontName());
    }
    foreach (DialogItemRecord item in this.GetControls())
    {
      x.Write((ushort) item.GetX());
      x.Write((ushort) item.GetY());
      x.Write((ushort) item.ReadShort());
      x.Write((ushort) item.ReadSmallField());
      BinaryWriter binaryWriter = x;
      DialogControl control = item as DialogControl;
      // Items that are not DialogControl have no id and write 0.
      int id = control != null ? control.ControlId() : 0;
      binaryWriter.Write((ushort) id);
      x.Write(item.GetStyle());
      DialogTemplate3.WriteCompactName(x, item.Secondary());
      DialogTemplate3.WriteNameOrOrdinal(x, item.Primary());
      byte[] buffer = item.Data() ?? new byte[0];
      if (buffer.Length > (int) byte.MaxValue)
        throw new InvalidOperationException(StringTable.epw(2071040192));
      x.Write((byte) buffer.Length);
      if (buffer.Length != 0)
        x.Write(buffer);
    }
  }

  private static void WriteCompactName(BinaryWriter x, ResourceId y)
  {
    // Ordinals 128 to 255 fit in one byte, so ordinal 0x82 is written as the single byte 0x82;
    // every other value goes through WriteNameOrOrdinal.
    if (y != null && y.IsOrdinal())
    {
      int ordinal = y.GetOrdinal();
      if (ordinal >= 128 /*0x80*/ && ordinal <= (int) byte.MaxValue)
      {
        x.Write((byte) ordinal);
        return;
      }
    }
    DialogTemplate3.WriteNameOrOrdinal(x, y);
  }

  private static void WriteNameOrOrdinal(BinaryWriter x, ResourceId y)
  {
    // Null or an empty name is one zero byte; an ordinal is 0xFF followed by a little-endian
    // 16-bit value, so ordinal 5 becomes FF 05 00; a name is code-page 1252 text ending in a zero
    // byte.
    if (y == null || !y.IsOrdinal() && string.IsNullOrEmpty(y.GetStringName()))
    {
      x.Write((byte) 0);
    }
    else
    {
      if (y.IsOrdinal())
      {
        x.Write((byte) byte.MaxValue);
        x.Write((ushort) y.GetOrdinal());
      }
      else
        DialogTemplate3.WriteCompactName(x, y.GetStringName());
    }
  }

  private static void WriteCompactName(BinaryWriter x, string y)
  {
    // A null or empty string writes only the zero terminator, the same byte that marks no name.
    if (!string.IsNullOrEmpty(y))
      x.Write(Encoding.GetEncoding(1252).GetBytes(y));
    x.Write((byte) 0);
  }

  public override string ToString() => string.Format(StringTable.epw(2071040049), (object) base.ToString());
}
