/*
 * WriteToHandle copies Size bytes of native resource data into fontData and returns the pointer
 * past them. WriteToStream writes those bytes back unchanged.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

/// <summary>
/// A font resource (RT_FONT): the font file's bytes, kept whole.
/// </summary>
public sealed class FontResourceTemplate : ResourceEntry2
{
	private byte[] fontData;

	public FontResourceTemplate(IntPtr module, IntPtr handle, ResourceId type, ResourceId name, ushort language, int size)
		: base(module, handle, type, name, language, size)
	{
	}

	public byte[] GetFontData()
	{
		return this.fontData;
	}

	public void SetFontData(byte[] value)
	{
		this.fontData = value;
	}

	internal override IntPtr WriteToHandle(IntPtr module, IntPtr data)
	{
		this.fontData = new byte[Size];
		Marshal.Copy(data, this.fontData, 0, this.fontData.Length);
		return new IntPtr(data.ToInt64() + Size);
	}

	internal override void WriteToStream(BinaryWriter writer)
	{
		// fontData must already be loaded or set, since it stays null otherwise.
		writer.Write(this.fontData);
	}
}
