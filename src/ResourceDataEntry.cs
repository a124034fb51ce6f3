using System;
using System.IO;
using System.Runtime.InteropServices;

/// <summary>
/// One 14-byte entry of an icon or cursor group: the image size (4 bytes, laid out by the
/// subclass), planes, bit count, bytes in the image resource and the image's id. An entry built
/// from a file image also holds that image.
/// </summary>
public abstract class ResourceDataEntry : ResourceEntry2
{
	protected IconImage image;
	protected ushort planes;
	protected ushort bitCount;
	protected uint bytesInRes;
	protected ushort id;

	internal ResourceDataEntry(Win32Resources.ResourceTypes type)
	{
		this.ResourceType = new ResourceId(type);
	}

	internal ResourceDataEntry(Win32Resources.ResourceTypes type, IconImage image, ResourceId name, ushort language)
		: base(IntPtr.Zero, IntPtr.Zero, new ResourceId(type), name, language, (int)image.GetImageSize())
	{
		this.image = image;
		this.id = (ushort)name.GetOrdinal();
		this.planes = image.GetImageData().GetInfoHeader().biPlanes;
		this.bitCount = image.GetImageData().GetInfoHeader().biBitCount;
		this.bytesInRes = image.GetImageSize();
	}

	public IconImage GetUnmanagedData()
	{
		return this.image;
	}

	/// <summary>
	/// The id of the single image resource this entry points at.
	/// </summary>
	public ushort GetImageId()
	{
		return this.id;
	}

	public ushort GetPlanes()
	{
		return this.planes;
	}

	public void SetPlanes(ushort value)
	{
		this.planes = value;
	}

	public ushort GetBitCount()
	{
		return this.bitCount;
	}

	public void SetBitCount(ushort value)
	{
		this.bitCount = value;
	}

	public uint GetBytesInRes()
	{
		return this.bytesInRes;
	}

	/// <summary>
	/// The bytes of the single image resource this entry was built from.
	/// </summary>
	protected virtual byte[] GetImageBytes()
	{
		return this.image.ToBytes();
	}

	protected abstract void ReadSize(IntPtr data);

	protected abstract void WriteSize(BinaryWriter writer);

	internal override IntPtr WriteToHandle(IntPtr module, IntPtr data)
	{
		BinaryHelpers.CheckBounds(data, 14);
		this.ReadSize(data);
		this.planes = (ushort)Marshal.ReadInt16(data, 4);
		this.bitCount = (ushort)Marshal.ReadInt16(data, 6);
		this.bytesInRes = (uint)Marshal.ReadInt32(data, 8);
		this.id = (ushort)Marshal.ReadInt16(data, 12);
		this.ResourceName = new ResourceId((uint)this.id);
		return new IntPtr(data.ToInt64() + 14);
	}

	internal override void WriteToStream(BinaryWriter writer)
	{
		this.WriteSize(writer);
		writer.Write(this.planes);
		writer.Write(this.bitCount);
		writer.Write(this.bytesInRes);
		writer.Write(this.id);
	}

	/// <summary>
	/// Writes the image this entry was built from as its own resource; an entry read from a group
	/// holds no image and writes nothing.
	/// </summary>
	internal void SaveEntryFile(string path)
	{
		if (this.image != null)
		{
			UpdateFileData(path, this.ResourceType, new ResourceId((uint)this.id), this.Language, this.GetImageBytes());
		}
	}
}
