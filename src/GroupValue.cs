/*
 * Holds one keyed string entry of a Win32 resource block: a RESOURCE_HEADER, a key and an optional
 * value. ReadFromMemory parses the entry from unmanaged memory. WriteTo writes it back and patches
 * both length fields once the sizes are known.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;


public sealed class GroupValue
{
	public GroupValue(string key)
	{
		this.headerkey = key;
		this.header.wType = 1;
		this.header.wLength = 0;
		this.header.wValueLength = 0;
	}

	internal GroupValue(IntPtr p)
	{
		this.ReadFromMemory(p);
	}

	public Win32Resources.RESOURCE_HEADER GetHeader()
	{
		return this.header;
	}

	public string GetKey()
	{
		return this.headerkey;
	}

	/// <summary>
	/// Drops the value's last character; a null value is returned as null.
	/// </summary>
	public string GetTrimmedValue()
	{
		if (this.resource == null)
		{
			return this.resource;
		}
		return this.resource.Substring(0, this.resource.Length - 1);
	}

	public string GetValue()
	{
		return this.resource;
	}

	public void SetValue(string value)
	{
		if (value == null)
		{
			this.resource = null;
			this.header.wValueLength = 0;
			return;
		}
		// A suffix from the string table is added unless the value already ends in '\0';
		// wValueLength then counts characters, suffix included.
		if (value.Length == 0 || value[value.Length - 1] != '\0')
		{
			this.resource = value + StringTable.LookupString(2071049181);
		}
		else
		{
			this.resource = value;
		}
		this.header.wValueLength = (ushort)this.resource.Length;
	}

	internal void ReadFromMemory(IntPtr p)
	{
		int num = Marshal.SizeOf(typeof(Win32Resources.RESOURCE_HEADER));
		BinaryHelpers.CheckBounds(p, num);
		this.header = (Win32Resources.RESOURCE_HEADER)Marshal.PtrToStructure(p, typeof(Win32Resources.RESOURCE_HEADER));
		// A total length smaller than the header itself means the entry is malformed.
		if ((int)this.header.wLength < num)
		{
			throw new SearchException(StringTable.LookupString(2071043419));
		}
		BinaryHelpers.CheckBounds(p, (int)this.header.wLength);
		IntPtr intPtr = new IntPtr(p.ToInt64() + (long)num);
		this.headerkey = BinaryHelpers.ReadNullTerminatedString(intPtr);
		// The value starts after the key's UTF-16 characters and their two-byte terminator,
		// rounded up to a 4-byte address; a 5-character key at address 262 ends at 274, so the
		// value starts at 276.
		IntPtr intPtr2 = BinaryHelpers.AlignUp4(intPtr.ToInt64() + (long)((this.headerkey.Length + 1) * 2));
		if (this.header.wValueLength > 0)
		{
			this.resource = BinaryHelpers.ReadUnicodeString(intPtr2, (int)this.header.wValueLength);
			if (this.resource.Length == 0 || this.resource[this.resource.Length - 1] != '\0')
			{
				this.resource += StringTable.LookupString(2071049181);
			}
		}
	}

	internal void WriteTo(BinaryWriter writer)
	{
		// Header lengths are written first as placeholders and then overwritten: wValueLength at
		// position+2 becomes the value's byte count halved (its character count), and wLength at
		// position becomes the entry's total bytes.
		long position = writer.BaseStream.Position;
		writer.Write(this.header.wLength);
		writer.Write(this.header.wValueLength);
		writer.Write(this.header.wType);
		writer.Write(Encoding.Unicode.GetBytes(this.headerkey));
		writer.Write((ushort)0);
		BinaryHelpers.PadStreamTo4(writer);
		long position2 = writer.BaseStream.Position;
		if (this.resource != null)
		{
			writer.Write(Encoding.Unicode.GetBytes(this.resource));
		}
		BinaryHelpers.WriteUInt16At(writer, (writer.BaseStream.Position - position2) / (long)2, 2L + position);
		// AlignPadding is static, so one setting decides for every instance whether trailing
		// padding is counted in wLength.
		if (GroupValue.AlignPadding)
		{
			BinaryHelpers.PadStreamTo4(writer);
		}
		BinaryHelpers.WriteUInt16At(writer, writer.BaseStream.Position - position, position);
	}

	private Win32Resources.RESOURCE_HEADER header;

	private string headerkey;

	private string resource;

	public static bool AlignPadding;
}
