using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

/// <summary>
/// Dialog template that reads the fixed header layout and can also load and write a compact raw
/// layout. Raw mode is chosen by Load or EnableRawMode.
/// </summary>
public sealed class DialogTemplate3 : DialogBase
{
  private NativeStructs.DIALOGTEMPLATE template;
  private bool rawHeader;

  public override short X() => this.template.x;

  public override void X(short x) => this.template.x = x;

  public override short Y() => this.template.y;

  public override void Y(short x) => this.template.y = x;

  public override short Width() => this.template.cx;

  public override void Width(short x) => this.template.cx = x;

  public override short Height() => this.template.cy;

  public override void Height(short x) => this.template.cy = x;

  public override uint Style() => this.template.style;

  public override void Style(uint x) => this.template.style = x;

  public override uint ExtendedStyle() => this.template.dwExtendedStyle;

  public override void ExtendedStyle(uint x) => this.template.dwExtendedStyle = x;

  public override ushort ItemCount() => this.template.cdit;

  internal override IntPtr ReadTemplate(IntPtr x)
  {
    // The fixed header is 18 bytes and is checked before marshalling.
    BinaryHelpers.CheckBounds(x, 18);
    this.template = (NativeStructs.DIALOGTEMPLATE) Marshal.PtrToStructure(x, typeof (NativeStructs.DIALOGTEMPLATE));
    x = new IntPtr(x.ToInt64() + 18L);
    x = base.ReadTemplate(x);
    // The font name is present when bit 0x40 or bit 0x08 of the style is set.
    if ((this.Style() & 64U) > 0U || (this.Style() & 72U) > 0U)
    {
      this.ffw(Marshal.PtrToStringUni(x));
      x = new IntPtr(x.ToInt64() + (long) ((this.ffw().Length + 1) * 2));
    }
    return this.ffy(x);
  }

  internal override IntPtr ReadItem(IntPtr x)
  {
    DialogControl control = new DialogControl();
    this.ket().Add((DialogItemRecord) control);
    return control.__nd4d55e3859781deaa17ed230(x);
  }

  internal bool IsRawHeader() => this.rawHeader;

  private void SetRawHeader(bool x) => this.rawHeader = x;

  internal void EnableRawMode() => this.SetRawHeader(true);

  /// <summary>
  /// In raw mode the template is written back in the compact layout it was loaded from.
  /// </summary>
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
      // The count comes from the current item list, not from the value read, so added or removed
      // items are reflected.
      x.Write((ushort) this.ket().Count);
      x.Write(this.template.x);
      x.Write(this.template.y);
      x.Write(this.template.cx);
      x.Write(this.template.cy);
      base.WriteTemplate(x);
      if ((this.Style() & 64U) > 0U || (this.Style() & 72U) > 0U)
      {
        // A null font name is written as an empty string followed by its terminator.
        x.Write(Encoding.Unicode.GetBytes(this.ffw() ?? string.Empty));
        x.Write((ushort) 0);
      }
      this.ffw(x);
    }
  }

  /// <summary>
  /// Switching to raw mode here makes a later write use the same compact layout. The extended style
  /// is zero because this layout does not carry it.
  /// </summary>
  internal void Load(byte[] x)
  {
    this.SetRawHeader(true);
    TemplateReader reader = new TemplateReader(x);
    uint style = reader.kxl();
    int count = reader.idy();
    this.template.style = style;
    this.template.dwExtendedStyle = 0U;
    this.template.cdit = (ushort) count;
    this.template.x = (short) reader.kxk();
    this.template.y = (short) reader.kxk();
    this.template.cx = (short) reader.kxk();
    this.template.cy = (short) reader.kxk();
    this.ffw(reader.kxm());
    this.ffx(reader.kxm());
    ResourceId caption = reader.kxm();
    // An ordinal caption cannot be kept as text and becomes empty.
    this.ffx(caption == null || caption.IsOrdinal() ? string.Empty : caption.GetStringName());
    if (((int) style & 64) != 0)
    {
      this.ffw(reader.kxk());
      ResourceId font = reader.kxm();
      this.ffw(font == null || font.IsOrdinal() ? string.Empty : font.GetStringName());
    }
    this.ket().Clear();
    for (int index = 0; index < count; ++index)
    {
      DialogControl control = new DialogControl();
      control.__nd4d55e3859781deaa17ed230((short) reader.kxk());
      control.__ndaac95bc95cfd291db6fc947((short) reader.kxk());
      control.SetShort((short) reader.kxk());
      control.WriteSmallField((short) reader.kxk());
      control.gpl((short) reader.kxk());
      control.__nd4d55e3859781deaa17ed230(reader.kxl());
      control.__ndaac95bc95cfd291db6fc947(0U);
      control.SetSecondary(reader.idz());
      control.SetPrimary(reader.kxm() ?? new ResourceId(string.Empty));
      control.SetData(reader.idy((int) reader.idy()));
      this.ket().Add((DialogItemRecord) control);
    }
  }

  private void WriteRawTemplate(BinaryWriter x)
  {
    // Both the item count and each data length are stored in one byte, so more than 255 is
    // rejected rather than truncated.
    if (this.ket().Count > (int) byte.MaxValue)
      throw new InvalidOperationException(StringTable.epw(2071040179));
    x.Write(this.Style());
    x.Write((byte) this.ket().Count);
    x.Write((ushort) this.X());
    x.Write((ushort) this.Y());
    x.Write((ushort) this.Width());
    x.Write((ushort) this.Height());
    DialogTemplate3.WriteNameOrOrdinal(x, this.kes());
    DialogTemplate3.WriteNameOrOrdinal(x, this.kev());
    DialogTemplate3.WriteCompactName(x, this.keu());
    if ((this.Style() & 64U) != 0U)
    {
      x.Write(this.ffx());
      DialogTemplate3.WriteCompactName(x, this.ffw());
    }
    foreach (DialogItemRecord item in this.ket())
    {
      x.Write((ushort) item.__nd4d55e3859781deaa17ed230());
      x.Write((ushort) item.__ndaac95bc95cfd291db6fc947());
      x.Write((ushort) item.ReadShort());
      x.Write((ushort) item.ReadSmallField());
      BinaryWriter binaryWriter = x;
      DialogControl control = item as DialogControl;
      int id = control != null ? control.gpl() : 0;
      binaryWriter.Write((ushort) id);
      x.Write(item.__nd4d55e3859781deaa17ed230());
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

  /// <summary>
  /// Ordinals 128 to 255 take one byte, so 200 is written as the single byte 0xC8. Any other
  /// ordinal uses the longer form.
  /// </summary>
  private static void WriteCompactName(BinaryWriter x, ResourceId y)
  {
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

  /// <summary>
  /// Null or empty names are a single 0 byte. Other ordinals are 0xFF followed by a 16-bit value,
  /// so 5 becomes FF 05 00.
  /// </summary>
  private static void WriteNameOrOrdinal(BinaryWriter x, ResourceId y)
  {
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

  /// <summary>
  /// Names are written in the system ANSI code page and always end with a 0 byte, even when empty.
  /// </summary>
  private static void WriteCompactName(BinaryWriter x, string y)
  {
    if (!string.IsNullOrEmpty(y))
      x.Write(Encoding.GetEncoding(1252).GetBytes(y));
    x.Write((byte) 0);
  }

  public override string ToString() => string.Format(StringTable.epw(2071040049), (object) base.ToString());
}
