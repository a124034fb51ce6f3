/*
 * Wraps a single VS_FIXEDFILEINFO value that starts from GetWindowsDefault and exposes its fields
 * through get/set pairs. Versions are stored as two 32-bit words, each made of two 16-bit halves,
 * and are converted to and from four-part strings; the file date is two 32-bit words joined into
 * one ulong. LoadFromPointer fills the structure from unmanaged memory. WriteTo emits it followed
 * by padding to a 4-byte boundary, and ToString renders a multi-line summary.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

public sealed class VersionInfoBlock
{
	public VersionInfoBlock()
	{
	}

	private Win32Resources.VS_FIXEDFILEINFO fileInfo = Win32Resources.VS_FIXEDFILEINFO.GetWindowsDefault();

	public Win32Resources.VS_FIXEDFILEINFO FileInfo()
	{
		return this.fileInfo;
	}

	public void SetFileInfo(Win32Resources.VS_FIXEDFILEINFO value)
	{
		this.fileInfo = value;
	}

	public uint FileFlagsMask()
	{
		return this.fileInfo.dwFileFlagsMask;
	}

	public void SetFileFlagsMask(uint value)
	{
		this.fileInfo.dwFileFlagsMask = value;
	}

	public uint FileOs()
	{
		return this.fileInfo.dwFileOS;
	}

	public void SetFileOs(uint value)
	{
		this.fileInfo.dwFileOS = value;
	}

	public uint FileType()
	{
		return this.fileInfo.dwFileType;
	}

	public void SetFileType(uint value)
	{
		this.fileInfo.dwFileType = value;
	}

	public uint FileSubtype()
	{
		return this.fileInfo.dwFileSubtype;
	}

	public void SetFileSubtype(uint value)
	{
		this.fileInfo.dwFileSubtype = value;
	}

	public ulong FileDate()
	{
		// The MS word is the high half, so dwFileDateMS 1 and dwFileDateLS 2 give 4294967298.
		return (ulong)this.fileInfo.dwFileDateMS << 32 | (ulong)this.fileInfo.dwFileDateLS;
	}

	public void SetFileDate(ulong value)
	{
		// Splits the value back: the upper 32 bits go to MS, and the truncating cast keeps the
		// lower 32 bits for LS.
		this.fileInfo.dwFileDateMS = (uint)(value >> 32);
		this.fileInfo.dwFileDateLS = (uint)value;
	}

	internal void LoadFromPointer(IntPtr pointer)
	{
		// CheckBounds runs with the marshalled size of the structure before PtrToStructure copies
		// it.
		BinaryHelpers.CheckBounds(pointer, Marshal.SizeOf(typeof(Win32Resources.VS_FIXEDFILEINFO)));
		this.fileInfo = (Win32Resources.VS_FIXEDFILEINFO)Marshal.PtrToStructure(pointer, typeof(Win32Resources.VS_FIXEDFILEINFO));
	}

	public string FileVersion()
	{
		// Each 32-bit word yields two numbers, high 16 bits first, so MS 65538 and LS 196612
		// format as the parts 1, 2, 3 and 4.
		return string.Format(StringTable.Get(2071040275), new object[]
		{
			BinaryHelpers.GetHighWord(this.fileInfo.dwFileVersionMS),
			BinaryHelpers.GetLowWord(this.fileInfo.dwFileVersionMS),
			BinaryHelpers.GetHighWord(this.fileInfo.dwFileVersionLS),
			BinaryHelpers.GetLowWord(this.fileInfo.dwFileVersionLS)
		});
	}

	public void SetFileVersion(string value)
	{
		uint major = 0U;
		uint minor = 0U;
		uint build = 0U;
		uint revision = 0U;
		// At most four parts are split off, and any missing part stays 0. uint.Parse throws on an
		// empty or non-numeric part, and because fileInfo is assigned only after all parsing, it
		// is left unchanged in that case.
		string[] array = value.Split(StringTable.Get(2071037540).ToCharArray(), 4);
		if (array.Length >= 1)
		{
			major = uint.Parse(array[0]);
		}
		if (array.Length >= 2)
		{
			minor = uint.Parse(array[1]);
		}
		if (array.Length >= 3)
		{
			build = uint.Parse(array[2]);
		}
		if (array.Length >= 4)
		{
			revision = uint.Parse(array[3]);
		}
		// The parts 1, 2, 3, 4 give MS = (1 << 16) + 2 = 65538 and LS = (3 << 16) + 4 = 196612.
		// Each part has to fit in 16 bits, because a larger minor or revision adds into the upper
		// half.
		this.fileInfo.dwFileVersionMS = (major << 16) + minor;
		this.fileInfo.dwFileVersionLS = (build << 16) + revision;
	}

	public string ProductVersion()
	{
		return string.Format(StringTable.Get(2071040275), new object[]
		{
			BinaryHelpers.GetHighWord(this.fileInfo.dwProductVersionMS),
			BinaryHelpers.GetLowWord(this.fileInfo.dwProductVersionMS),
			BinaryHelpers.GetHighWord(this.fileInfo.dwProductVersionLS),
			BinaryHelpers.GetLowWord(this.fileInfo.dwProductVersionLS)
		});
	}

	public void SetProductVersion(string value)
	{
		uint major = 0U;
		uint minor = 0U;
		uint build = 0U;
		uint revision = 0U;
		// Follows the same parsing rules as SetFileVersion, applied to the product version words.
		string[] array = value.Split(StringTable.Get(2071037540).ToCharArray(), 4);
		if (array.Length >= 1)
		{
			major = uint.Parse(array[0]);
		}
		if (array.Length >= 2)
		{
			minor = uint.Parse(array[1]);
		}
		if (array.Length >= 3)
		{
			build = uint.Parse(array[2]);
		}
		if (array.Length >= 4)
		{
			revision = uint.Parse(array[3]);
		}
		this.fileInfo.dwProductVersionMS = (major << 16) + minor;
		this.fileInfo.dwProductVersionLS = (build << 16) + revision;
	}

	public uint FileFlags()
	{
		return this.fileInfo.dwFileFlags;
	}

	public void SetFileFlags(uint value)
	{
		this.fileInfo.dwFileFlags = value;
	}

	public void WriteTo(BinaryWriter writer)
	{
		writer.Write(BinaryHelpers.StructToBytes<Win32Resources.VS_FIXEDFILEINFO>(this.fileInfo));
		// Padding after the structure keeps the next write on a 4-byte boundary, and ByteSize does
		// not count it.
		BinaryHelpers.PadStreamTo4(writer);
	}

	public ushort ByteSize()
	{
		// Returns the marshalled size of the structure alone, cast to ushort.
		return (ushort)Marshal.SizeOf<Win32Resources.VS_FIXEDFILEINFO>(this.fileInfo);
	}

	public override string ToString()
	{
		StringBuilder stringBuilder = new StringBuilder();
		string value = string.Format(StringTable.Get(2071040265), new object[]
		{
			BinaryHelpers.GetHighWord(this.fileInfo.dwFileVersionMS),
			BinaryHelpers.GetLowWord(this.fileInfo.dwFileVersionMS),
			BinaryHelpers.GetHighWord(this.fileInfo.dwFileVersionLS),
			BinaryHelpers.GetLowWord(this.fileInfo.dwFileVersionLS)
		});
		stringBuilder.AppendLine(value);
		stringBuilder.AppendLine(string.Format(StringTable.Get(2071040299), new object[]
		{
			BinaryHelpers.GetHighWord(this.fileInfo.dwProductVersionMS),
			BinaryHelpers.GetLowWord(this.fileInfo.dwProductVersionMS),
			BinaryHelpers.GetHighWord(this.fileInfo.dwProductVersionLS),
			BinaryHelpers.GetLowWord(this.fileInfo.dwProductVersionLS)
		}));
		// The mask 63 (0x3F) gets a fixed line from the string table; any other mask is printed as
		// its decimal value.
		if (this.fileInfo.dwFileFlagsMask == 63U)
		{
			stringBuilder.AppendLine(StringTable.Get(2071040368));
		}
		else
		{
			stringBuilder.AppendLine(string.Format(StringTable.Get(2071040665), this.fileInfo.dwFileFlagsMask.ToString()));
		}
		// Zero flags print a fixed string instead of FlagsToString output.
		stringBuilder.AppendLine(string.Format(StringTable.Get(2071040701), (this.fileInfo.dwFileFlags == 0U) ? StringTable.Get(2071038694) : BinaryHelpers.FlagsToString<VersionEnums.FileFlags>(this.fileInfo.dwFileFlags)));
		stringBuilder.AppendLine(string.Format(StringTable.Get(2071040681), BinaryHelpers.FlagsToString<VersionEnums.FileOs>(this.fileInfo.dwFileOS)));
		stringBuilder.AppendLine(string.Format(StringTable.Get(2071040730), BinaryHelpers.FlagsToString<VersionEnums.FileType>(this.fileInfo.dwFileType)));
		stringBuilder.AppendLine(string.Format(StringTable.Get(2071040757), BinaryHelpers.FlagsToString<VersionEnums.FileSubType>(this.fileInfo.dwFileSubtype)));
		return stringBuilder.ToString();
	}
}
