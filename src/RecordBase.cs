using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

/// <summary>
/// Block of a version resource: header, then a null-terminated UTF-16 name padded to 4 bytes.
/// Subclasses read and write what follows the name.
/// </summary>
public class RecordBase
{
	protected Win32Resources.RESOURCE_HEADER header;

	protected string name;

	public RecordBase()
	{
	}

	public RecordBase(string name)
	{
		this.name = name;
	}

	internal RecordBase(IntPtr address)
	{
		this.ReadFromNative(address);
	}

	public string GetName()
	{
		return this.name;
	}

	public Win32Resources.RESOURCE_HEADER GetHeader()
	{
		return this.header;
	}

	public void SetHeader(Win32Resources.RESOURCE_HEADER value)
	{
		this.header = value;
	}

	/// <summary>
	/// Reads the header and the name and returns the address of the value, the next 4-byte
	/// boundary after the name's terminator.
	/// </summary>
	internal virtual IntPtr ReadFromNative(IntPtr address)
	{
		int size = Marshal.SizeOf(typeof(Win32Resources.RESOURCE_HEADER));
		BinaryHelpers.CheckBounds(address, size);
		this.header = (Win32Resources.RESOURCE_HEADER)Marshal.PtrToStructure(address, typeof(Win32Resources.RESOURCE_HEADER));
		// A block shorter than its own header would never advance the readers that walk the
		// blocks by wLength.
		if ((int)this.header.wLength < size)
		{
			throw new SearchException(StringTable.LookupString(2071043419));
		}
		IntPtr namePtr = new IntPtr(address.ToInt64() + size);
		this.name = BinaryHelpers.ReadNullTerminatedString(namePtr);
		return BinaryHelpers.AlignUp4(namePtr.ToInt64() + (this.name.Length + 1) * 2);
	}

	/// <summary>
	/// Writes the header as it stands, the name and its terminator, and the padding to 4 bytes;
	/// subclasses patch wLength once their value and children are written.
	/// </summary>
	internal virtual void WriteTo(BinaryWriter writer)
	{
		writer.Write(this.header.wLength);
		writer.Write(this.header.wValueLength);
		writer.Write(this.header.wType);
		writer.Write(Encoding.Unicode.GetBytes(this.name ?? string.Empty));
		writer.Write((ushort)0);
		BinaryHelpers.PadStreamTo4(writer);
	}

	public virtual string ToDisplayString(int indent)
	{
		return string.Format(StringTable.LookupString(2071048713), new string(' ', indent), this.name) + Environment.NewLine;
	}
}
