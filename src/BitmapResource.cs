/*
 * Resource entry for bitmaps that keeps its payload as a DibImage. WriteToHandle copies Size bytes
 * from unmanaged memory into a new DibImage. WriteToStream writes that image's raw bytes back out.
 * The parameterless constructor creates an RT_BITMAP entry with ordinal name 1, language 0 and
 * size 0.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

/// <summary>
/// Bitmap resource holding a device independent bitmap.
/// </summary>
public sealed class BitmapResource : ResourceEntry2
{
	/// <summary>
	/// Null until WriteToHandle or SetBitmapPayload sets it, and WriteToStream needs it set.
	/// </summary>
	private DibImage bitmap;

	public BitmapResource(IntPtr module, IntPtr handle, ResourceId type, ResourceId name, ushort language, int size)
		: base(module, handle, type, name, language, size)
	{
	}

	public BitmapResource()
		: base(IntPtr.Zero, IntPtr.Zero, new ResourceId(Win32Resources.ResourceTypes.RT_BITMAP), new ResourceId(1u), 0, 0)
	{
	}

	internal override IntPtr WriteToHandle(IntPtr module, IntPtr data)
	{
		byte[] bytes = new byte[Size];
		Marshal.Copy(data, bytes, 0, bytes.Length);
		bitmap = new DibImage(bytes);
		// Returns the pointer just past the consumed bytes; data at 0x1000 with Size 40 gives
		// 0x1028.
		return new IntPtr(data.ToInt64() + Size);
	}

	internal override void WriteToStream(BinaryWriter writer)
	{
		writer.Write(bitmap.GetRawBytes());
	}

	public DibImage GetBitmapPayload()
	{
		return bitmap;
	}

	public void SetBitmapPayload(DibImage value)
	{
		bitmap = value;
	}
}
