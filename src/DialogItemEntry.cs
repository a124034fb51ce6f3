using System;
using System.IO;
using System.Runtime.InteropServices;

/// <summary>
/// Item of a DIALOGEX template: help id, extended style, style, position, size and a 32-bit id,
/// then the class, the text and the extra data, whose length does not count itself.
/// </summary>
public sealed class DialogItemEntry : DialogItemRecord
{
	private uint helpId;
	private uint exStyle;
	private uint style;
	private short x;
	private short y;
	private short cx;
	private short cy;
	private int id;

	public DialogItemEntry()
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

	public int ControlId() => this.id;

	public void ControlId(int value) => this.id = value;

	public uint HelpId() => this.helpId;

	public void HelpId(uint value) => this.helpId = value;

	protected override bool HasSizePrefix()
	{
		return false;
	}

	internal override IntPtr Read(IntPtr pointer)
	{
		BinaryHelpers.CheckBounds(pointer, 24);
		this.helpId = (uint)Marshal.ReadInt32(pointer, 0);
		this.exStyle = (uint)Marshal.ReadInt32(pointer, 4);
		this.style = (uint)Marshal.ReadInt32(pointer, 8);
		this.x = Marshal.ReadInt16(pointer, 12);
		this.y = Marshal.ReadInt16(pointer, 14);
		this.cx = Marshal.ReadInt16(pointer, 16);
		this.cy = Marshal.ReadInt16(pointer, 18);
		this.id = Marshal.ReadInt32(pointer, 20);
		return base.Read(new IntPtr(pointer.ToInt64() + 24));
	}

	public override void Write(BinaryWriter writer)
	{
		writer.Write(this.helpId);
		writer.Write(this.exStyle);
		writer.Write(this.style);
		writer.Write(this.x);
		writer.Write(this.y);
		writer.Write(this.cx);
		writer.Write(this.cy);
		writer.Write(this.id);
		base.Write(writer);
	}
}
