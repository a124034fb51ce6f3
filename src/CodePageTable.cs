using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

/// <summary>
/// Encapsulates a variable header, which contains mappings of language identifiers to code pages.
/// </summary>
public sealed class CodePageTable : RecordBase
{
	// Private Fields
	private Dictionary<ushort, ushort> codePages = new Dictionary<ushort, ushort>();

	// Public Constructors
	public CodePageTable()
		: base()
	{
	}

	public CodePageTable(string s)
		: base(s)
	{
	}

	// Internal Constructor
	internal CodePageTable(IntPtr ptr)
	{
		this.ReadFromNative(ptr);
	}

	// Public Properties
	public Dictionary<ushort, ushort> GetCodePages()
	{
		return this.codePages;
	}

	// Internal Methods
	internal override System.IntPtr ReadFromNative(IntPtr ptr)
	{
		// Cleared first so a second read replaces the mappings instead of adding to them.
		this.codePages.Clear();

		// Determine where the variable header data begins in the specified binary stream.
		IntPtr entryPtr = base.ReadFromNative(ptr);

		// Read the mappings one entry at a time.
		while (entryPtr.ToInt64() < ptr.ToInt64() + this.header.wLength)
		{
			// Read the mapping into a structure.
			Win32Resources.VAR_HEADER mapping = (Win32Resources.VAR_HEADER)Marshal.PtrToStructure(entryPtr, typeof(Win32Resources.VAR_HEADER));
			// Add throws on a repeated language identifier, so the table never holds duplicate
			// keys.
			this.codePages.Add(mapping.wLanguageIDMS, mapping.wCodePageIBM);
			// Each entry is the fixed marshalled size of VAR_HEADER.
			entryPtr = new IntPtr(entryPtr.ToInt64() + Marshal.SizeOf(typeof(Win32Resources.VAR_HEADER)));
		}

		// Return a pointer to the next byte in the input stream directly after the variable header data.
		return new IntPtr(ptr.ToInt64() + this.header.wLength);
	}

	internal override void WriteTo(BinaryWriter bw)
	{
		// The start position is kept so both length fields can be patched after the data size is
		// known.
		long baseStreamPos = bw.BaseStream.Position;
		base.WriteTo(bw);
		long valuePos = bw.BaseStream.Position;

		// Write the mappings.
		foreach (KeyValuePair<ushort, ushort> kvp in this.codePages)
		{
			bw.Write(kvp.Key);
			bw.Write(kvp.Value);
		}

		// Update the value length field of the variable header.
		BinaryHelpers.WriteUInt16At(bw, bw.BaseStream.Position - valuePos, baseStreamPos + 2);

		// Pad the stream to a 4-byte boundary.
		BinaryHelpers.PadStreamTo4(bw);

		// Update the wLength field of the header.
		BinaryHelpers.WriteUInt16At(bw, bw.BaseStream.Position - baseStreamPos, baseStreamPos);
	}

	// Public Indexers
	public ushort this[ushort key]
	{
		get
		{
			return this.codePages[key];
		}

		set
		{
			this.codePages[key] = value;
		}
	}

	// Public Methods
	public override string ToDisplayString(int i)
	{
		StringBuilder sb = new StringBuilder();
		sb.AppendLine(String.Format(StringTable.GetString(2071043428), new String(' ', i)));

		foreach (KeyValuePair<ushort, ushort> kvp in this.codePages)
		{
			sb.AppendLine(String.Format(StringTable.GetString(2071049157), new String(' ', i + 1), kvp.Key, kvp.Value));
		}

		sb.AppendLine(String.Format(StringTable.GetString(2071043435), new String(' ', i)));

		return sb.ToString();
	}
}
