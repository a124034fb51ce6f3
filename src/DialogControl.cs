using System;
using System.IO;
using System.Runtime.InteropServices;

/// <summary>
/// Item of a DIALOG template: style, extended style, position, size and a 16-bit id, then the
/// class, the text and the extra data.
/// </summary>
public sealed class DialogControl : DialogItemRecord
{
	private uint style;
	private uint exStyle;
	private short x;
	private short y;
	private short cx;
	private short cy;
	private short id;

	public DialogControl()
	{
	}

	public override short GetX() => this.x;

	public override void SetX(short value) => this.x = value;

	public override short GetY() => this.y;

	public override void SetY(short value) => this.y = value;

	public override short ReadShort() => this.cx;

	public override void SetShort(short value) => this.cx = value;

	public override short ReadSmallField() => this.cy;

	public override void WriteSmallField(short value) => this.cy = value;

	public override uint GetStyle() => this.style;

	public override void SetStyle(uint value) => this.style = value;

	public override uint GetExStyle() => this.exStyle;

	public override void SetExtendedStyle(uint value) => this.exStyle = value;

	public short ControlId() => this.id;

	public void ControlId(short value) => this.id = value;

	internal override IntPtr Read(IntPtr pointer)
	{
		BinaryHelpers.CheckBounds(pointer, 18);
		this.style = (uint)Marshal.ReadInt32(pointer, 0);
		this.exStyle = (uint)Marshal.ReadInt32(pointer, 4);
		this.x = Marshal.ReadInt16(pointer, 8);
		this.y = Marshal.ReadInt16(pointer, 10);
		this.cx = Marshal.ReadInt16(pointer, 12);
		this.cy = Marshal.ReadInt16(pointer, 14);
		this.id = Marshal.ReadInt16(pointer, 16);
		return base.Read(new IntPtr(pointer.ToInt64() + 18));
	}

	public override void Write(BinaryWriter writer)
	{
		writer.Write(this.style);
		writer.Write(this.exStyle);
		writer.Write(this.x);
		writer.Write(this.y);
		writer.Write(this.cx);
		writer.Write(this.cy);
		writer.Write(this.id);
		base.Write(writer);
	}
}
