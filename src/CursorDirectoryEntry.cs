using System;
using System.IO;
using System.Runtime.InteropServices;

/// <summary>
/// Cursor group entry: 16-bit width and height (the height counts the colour and mask halves),
/// then the common fields.
/// </summary>
public sealed class CursorDirectoryEntry : ResourceDataEntry
{
	private ushort width;
	private ushort height;

	public CursorDirectoryEntry()
		: base(Win32Resources.ResourceTypes.RT_CURSOR)
	{
	}

	public CursorDirectoryEntry(IconImage image, ResourceId name, ushort language)
		: base(Win32Resources.ResourceTypes.RT_CURSOR, image, name, language)
	{
		this.width = image.GetWidth();
		this.height = (ushort)(image.GetHeight() * 2);
		// The cursor image resource starts with the hotspot, two 16-bit values.
		this.bytesInRes += 4;
	}

	public ushort GetWidth()
	{
		return this.width;
	}

	public ushort GetHeight()
	{
		return this.height;
	}

	/// <summary>
	/// The hotspot, which a cursor file keeps in its entry's planes and bit count fields, followed
	/// by the image.
	/// </summary>
	protected override byte[] GetImageBytes()
	{
		byte[] data = this.image.ToBytes();
		byte[] bytes = new byte[4 + data.Length];
		BitConverter.GetBytes(this.image.GetEntry().wPlanes).CopyTo(bytes, 0);
		BitConverter.GetBytes(this.image.GetEntry().wBitsPerPixel).CopyTo(bytes, 2);
		data.CopyTo(bytes, 4);
		return bytes;
	}

	protected override void ReadSize(IntPtr data)
	{
		this.width = (ushort)Marshal.ReadInt16(data, 0);
		this.height = (ushort)Marshal.ReadInt16(data, 2);
	}

	protected override void WriteSize(BinaryWriter writer)
	{
		writer.Write(this.width);
		writer.Write(this.height);
	}
}
