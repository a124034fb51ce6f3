/*
 * Base for a dialog item record: subclasses supply the coordinates and styles, while this class
 * keeps two resource ids and an optional block of extra bytes. Read walks unmanaged memory in the
 * order secondary id, primary id, ushort count, data, and Write emits the same order to a
 * BinaryWriter. HasSizePrefix decides whether that count includes its own two bytes. ItemClass and
 * ItemClassName read the secondary id either as a predefined class ordinal or as a name.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

public abstract class DialogItemRecord
{
	private ResourceId primary;

	private ResourceId secondary;

	private byte[] data;

	public abstract short GetX();

	public abstract void SetX(short value);

	public abstract short GetY();

	public abstract void SetY(short value);

	public abstract short ReadShort();

	public abstract void SetShort(short value);

	public abstract short ReadSmallField();

	public abstract void WriteSmallField(short value);

	public abstract uint GetStyle();

	public abstract void SetStyle(uint value);

	public abstract uint GetExStyle();

	public abstract void SetExtendedStyle(uint value);

	public short X { get => this.GetX(); set => this.SetX(value); }

	public short Y { get => this.GetY(); set => this.SetY(value); }

	public uint Style { get => this.GetStyle(); set => this.SetStyle(value); }

	public uint ExStyle { get => this.GetExStyle(); set => this.SetExtendedStyle(value); }

	public uint __nd4d55e3859781deaa17ed230() => this.GetStyle();

	public uint __ndaac95bc95cfd291db6fc947() => this.GetExStyle();

	protected DialogItemRecord()
	{
	}

	public ResourceId Primary()
	{
		return this.primary;
	}

	public void SetPrimary(ResourceId value)
	{
		this.primary = value;
	}

	public ResourceId Secondary()
	{
		return this.secondary;
	}

	public void SetSecondary(ResourceId value)
	{
		this.secondary = value;
	}

	public NativeStructs.DialogItemClass ItemClass()
	{
		// A null or named secondary id yields default(DialogItemClass), which is the same value an
		// ordinal of 0 gives.
		if (this.Secondary() == null || !this.Secondary().IsOrdinal())
		{
			return default(NativeStructs.DialogItemClass);
		}
		return (NativeStructs.DialogItemClass)(uint)this.Secondary().GetOrdinal();
	}

	public string ItemClassName()
	{
		if (this.Secondary() == null)
		{
			return string.Empty;
		}
		if (!this.Secondary().IsOrdinal())
		{
			return this.Secondary().GetStringName();
		}
		// An ordinal with no matching enum member is shown as its plain number, so an unknown
		// ordinal 200 becomes "200".
		if (!Enum.IsDefined(typeof(NativeStructs.DialogItemClass), this.ItemClass()))
		{
			return this.Secondary().GetOrdinal().ToString();
		}
		return this.ItemClass().ToString();
	}

	protected virtual bool HasSizePrefix()
	{
		return true;
	}

	public byte[] Data()
	{
		return this.data;
	}

	public void SetData(byte[] value)
	{
		this.data = value;
	}

	internal virtual IntPtr Read(IntPtr pointer)
	{
		pointer = FlagsFormatter.ReadResourceId(pointer, out this.secondary);
		pointer = FlagsFormatter.ReadResourceId(pointer, out this.primary);
		// A zero count means there are no extra bytes. Only the count is skipped, and data keeps
		// whatever it held before.
		if ((ushort)Marshal.ReadInt16(pointer) == 0)
		{
			pointer = new IntPtr(pointer.ToInt64() + 2L);
		}
		else
		{
			ushort size = (ushort)Marshal.ReadInt16(pointer);
			// When the prefix is counted, a stored 10 gives 8 data bytes. Math.Max turns a stored
			// 1 into 0 instead of a negative length.
			int length = this.HasSizePrefix() ? Math.Max(0, (int)(size - 2)) : ((int)size);
			pointer = new IntPtr(pointer.ToInt64() + 2L);
			// CheckBounds is called with the data start and length before any bytes are copied.
			BinaryHelpers.CheckBounds(pointer, length);
			this.data = new byte[length];
			Marshal.Copy(pointer, this.data, 0, this.data.Length);
			pointer = new IntPtr(pointer.ToInt64() + (long)length);
		}
		return pointer;
	}

	public virtual void Write(BinaryWriter writer)
	{
		FlagsFormatter.WriteResourceId(writer, this.secondary);
		FlagsFormatter.WriteResourceId(writer, this.primary);
		if (this.data == null || this.data.Length == 0)
		{
			writer.Write((ushort)0);
			return;
		}
		// Padding to an even offset is written before the count, and only when there is data to
		// write.
		BinaryHelpers.PadStreamToEven(writer);
		// This reverses Read: when HasSizePrefix is true, 8 data bytes are written with a count of
		// 10.
		writer.Write((ushort)(this.data.Length + (this.HasSizePrefix() ? 2 : 0)));
		writer.Write(this.data);
	}
}
