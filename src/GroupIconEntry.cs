using System;
using System.IO;
using System.Runtime.InteropServices;

/// <summary>
/// Icon group entry: width, height, colour count and a reserved byte, then the common fields.
/// </summary>
public sealed class GroupIconEntry : ResourceDataEntry
{
	private byte width;
	private byte height;
	private byte colorCount;
	private byte reserved;

	public GroupIconEntry()
		: base(Win32Resources.ResourceTypes.RT_ICON)
	{
	}

	/// <summary>
	/// Sizes and colour data come from the image's directory entry; planes and bitCount are
	/// inherited fields and are set here too.
	/// </summary>
	public GroupIconEntry(IconImage image, ResourceId name, ushort language)
		: base(Win32Resources.ResourceTypes.RT_ICON, image, name, language)
	{
		this.width = image.GetEntry().bWidth;
		this.height = image.GetEntry().bHeight;
		this.colorCount = image.GetEntry().bColors;
		this.planes = image.GetEntry().wPlanes;
		this.bitCount = image.GetEntry().wBitsPerPixel;
	}

	public byte GetWidth()
	{
		return this.width;
	}

	public byte GetHeight()
	{
		return this.height;
	}

	public byte GetColorCount()
	{
		return this.colorCount;
	}

	protected override void ReadSize(IntPtr data)
	{
		// The byte order is width, height, colour count, reserved; WriteSize writes the same
		// order, so the two must change together.
		this.width = Marshal.ReadByte(data, 0);
		this.height = Marshal.ReadByte(data, 1);
		this.colorCount = Marshal.ReadByte(data, 2);
		// reserved is kept as read rather than zeroed, so a read then a write gives back the same
		// bytes.
		this.reserved = Marshal.ReadByte(data, 3);
	}

	protected override void WriteSize(BinaryWriter writer)
	{
		writer.Write(this.width);
		writer.Write(this.height);
		writer.Write(this.colorCount);
		writer.Write(this.reserved);
	}
}
