/*
 * Reads one entry from native memory into an ordinal, an opaque copy of the header bytes and two
 * names, and returns the pointer just past the face name so that the next entry can be read.
 * WriteTo writes the same fields back in the same order.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

/// <summary>
/// One font of a font directory: the font's ordinal, its 113-byte FONTDIRENTRY header, then the
/// device and face names as null-terminated ANSI strings.
/// </summary>
public sealed class FontResource
{
	private ushort ordinal;
	private byte[] header;
	private string deviceName;
	private string faceName;

	public FontResource()
	{
	}

	public ushort GetOrdinal()
	{
		return this.ordinal;
	}

	public string GetDeviceName()
	{
		return this.deviceName;
	}

	public string GetFaceName()
	{
		return this.faceName;
	}

	internal IntPtr ReadFrom(IntPtr data)
	{
		// 115 bytes: the 2-byte ordinal and the 113-byte header.
		BinaryHelpers.CheckBounds(data, 115);
		this.ordinal = (ushort)Marshal.ReadInt16(data);
		this.header = new byte[113];
		Marshal.Copy(new IntPtr(data.ToInt64() + 2), this.header, 0, this.header.Length);
		data = new IntPtr(data.ToInt64() + 115);
		data = ReadAnsiString(data, out this.deviceName);
		return ReadAnsiString(data, out this.faceName);
	}

	private static IntPtr ReadAnsiString(IntPtr data, out string text)
	{
		int length = 0;
		BinaryHelpers.CheckBounds(data, 1);
		// Before each byte is read, the span up to and including it is bounds-checked, so a
		// missing terminator stops at the check.
		while (Marshal.ReadByte(data, length) != 0)
		{
			length++;
			BinaryHelpers.CheckBounds(data, length + 1);
		}
		byte[] bytes = new byte[length];
		Marshal.Copy(data, bytes, 0, length);
		text = Encoding.GetEncoding(1252).GetString(bytes);
		// The extra byte skips the terminator.
		return new IntPtr(data.ToInt64() + length + 1);
	}

	internal void WriteTo(BinaryWriter writer)
	{
		writer.Write(this.ordinal);
		// The header is null until ReadFrom has run, so WriteTo needs a read entry.
		writer.Write(this.header);
		writer.Write(Encoding.GetEncoding(1252).GetBytes(this.deviceName ?? string.Empty));
		writer.Write((byte)0);
		writer.Write(Encoding.GetEncoding(1252).GetBytes(this.faceName ?? string.Empty));
		writer.Write((byte)0);
	}
}
