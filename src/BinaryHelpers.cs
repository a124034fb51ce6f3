/*
 * Aligns offsets and pads a BinaryWriter's stream with zero bytes, back-patches a 16-bit value at
 * an earlier address, packs a 10-bit id and a 6-bit count into one ushort, marshals a struct to
 * bytes and names the matching members of a flags enum. The string readers take UTF-16 text from
 * unmanaged memory and check it through CheckBounds against a per-thread address window.
 * SetThreadBounds sets that window and ResetThreadBounds clears it, so only reads on the same
 * thread between those two calls are checked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

public static class BinaryHelpers
{
	/// <summary>
	/// Start and end address of this thread's read window. ThreadStatic keeps windows set on
	/// different threads apart, and an end address of zero means no window is active.
	/// </summary>
	[ThreadStatic]
	private static long _sizeToCheck;

	[ThreadStatic]
	private static long _maxSizeAddr;

	/// <summary>
	/// Rounds up to the next multiple of 4, since + binds tighter than &amp;: 5 gives 8 &amp; -4 =
	/// 8, and 8 stays 8.
	/// </summary>
	internal static IntPtr AlignUp4(long offset)
	{
		return new IntPtr(offset + 3 & -4);
	}

	internal static IntPtr AlignUp4(IntPtr offset)
	{
		return AlignUp4(offset.ToInt64());
	}

	/// <summary>
	/// Writes zero bytes until the position is even and returns the new position; a position of 7
	/// gets one byte and returns 8.
	/// </summary>
	internal static long PadStreamToEven(BinaryWriter writer)
	{
		long position = writer.BaseStream.Position;
		if (position % 2 != 0L)
		{
			long num = 2 - position % 2;
			WritePadding(writer, (ushort)num);
			position += num;
		}
		return position;
	}

	/// <summary>
	/// The same for a 4-byte boundary: a position of 6 gets two bytes and returns 8.
	/// </summary>
	internal static long PadStreamTo4(BinaryWriter writer)
	{
		long position = writer.BaseStream.Position;
		if (position % 4 != 0L)
		{
			long num = 4 - position % 4;
			WritePadding(writer, (ushort)num);
			position += num;
		}
		return position;
	}

	internal static ushort GetHighWord(uint v)
	{
		return (ushort)((v & 0xFFFF0000u) >> 16);
	}

	internal static ushort GetLowWord(uint v)
	{
		return (ushort)(v & 0xFFFFu);
	}

	/// <summary>
	/// Writes a 16-bit value at an earlier address, then seeks back to the saved position so later
	/// writes carry on after the current data.
	/// </summary>
	internal static void WriteUInt16At(BinaryWriter writer, long pos, long addr)
	{
		long position = writer.BaseStream.Position;
		writer.Seek((int)addr, SeekOrigin.Begin);
		writer.Write((ushort)pos);
		writer.Seek((int)position, SeekOrigin.Begin);
	}

	internal static long WritePadding(BinaryWriter writer, ushort n)
	{
		while (n-- > 0)
		{
			writer.Write((byte)0);
		}
		return writer.BaseStream.Position;
	}

	public static ushort PackedEmpty()
	{
		return PackBits(0, 0);
	}

	public static ushort PackedDefault()
	{
		return PackBits(9, 1);
	}

	/// <summary>
	/// The count takes the top 6 bits and the id the low 10, so PackBits(9, 1) = 1024 | 9 = 1033;
	/// GetLowBits and GetHighBits recover both only for ids 0 to 1023 and counts 0 to 63.
	/// </summary>
	public static ushort PackBits(int id, int count)
	{
		return (ushort)((ushort)count << 10 | (ushort)id);
	}

	public static ushort GetLowBits(ushort memFlags)
	{
		return (ushort)(memFlags & 0x3FFu);
	}

	public static ushort GetHighBits(ushort memFlags)
	{
		return (ushort)(memFlags >> 10);
	}

	/// <summary>
	/// Marshals the value into a temporary unmanaged buffer of its marshaled size, copies that
	/// buffer out and then frees it.
	/// </summary>
	internal static byte[] StructToBytes<T>(T no)
	{
		int num = Marshal.SizeOf<T>(no);
		IntPtr intPtr = Marshal.AllocHGlobal(num);
		Marshal.StructureToPtr<T>(no, intPtr, false);
		byte[] array = new byte[num];
		Marshal.Copy(intPtr, array, 0, num);
		Marshal.FreeHGlobal(intPtr);
		return array;
	}

	internal static List<string> GetFlagNames<T>(uint flags)
	{
		List<string> list = new List<string>();
		Array values = Enum.GetValues(typeof(T));
		for (int j = 0; j < values.Length; j++)
		{
			T val = (T)values.GetValue(j);
			uint num = Convert.ToUInt32(val);
			// A member matches if it shares any bit with flags or equals flags exactly, which is
			// how a zero member is listed when flags is 0; with flags 3 a zero member is skipped.
			if ((flags & num) > 0 || flags == num)
			{
				list.Add(val.ToString());
			}
		}
		return list;
	}

	internal static string FlagsToString<T>(uint flags)
	{
		List<string> list = new List<string>();
		list.AddRange(GetFlagNames<T>(flags));
		return string.Join(StringTable.Get(2071040489), list.ToArray());
	}

	/// <summary>
	/// Turns on checks for this thread over mem up to mem + size, with a negative size treated as
	/// 0.
	/// </summary>
	internal static void SetThreadBounds(IntPtr mem, int size)
	{
		_sizeToCheck = mem.ToInt64();
		_maxSizeAddr = _sizeToCheck + Math.Max(0, size);
	}

	internal static void ResetThreadBounds()
	{
		_sizeToCheck = 0L;
		_maxSizeAddr = 0L;
	}

	internal static void CheckBounds(IntPtr strAddr, int chars)
	{
		if (_maxSizeAddr != 0L)
		{
			long num = strAddr.ToInt64();
			// The second argument is a byte count. With a window from 1000 to 1100, address 1090
			// with 20 bytes fails because 1090 > 1100 - 20.
			if (num < _sizeToCheck || chars < 0 || num > _maxSizeAddr - chars)
			{
				throw new SearchException(StringTable.Get(2071043419));
			}
		}
	}

	internal static string ReadNullTerminatedString(IntPtr mem)
	{
		CheckBounds(mem, 2);
		// Scan limit in UTF-16 units: 1048576 when no window is set, otherwise the bytes left
		// before the window end, halved. Address 1000 with end 1100 gives 50.
		int num = ((_maxSizeAddr == 0L) ? 1048576 : ((int)((_maxSizeAddr - mem.ToInt64()) / 2)));
		for (int i = 0; i < num; i++)
		{
			if (Marshal.ReadInt16(mem, i * 2) == 0)
			{
				return Marshal.PtrToStringUni(mem, i) ?? string.Empty;
			}
		}
		throw new SearchException(StringTable.Get(2071043419));
	}

	internal static string ReadUnicodeString(IntPtr strAddr, int chars)
	{
		// A negative count is rejected here because CheckBounds only sees the doubled byte count.
		if (chars < 0)
		{
			throw new SearchException(StringTable.Get(2071043419));
		}
		CheckBounds(strAddr, chars * 2);
		return Marshal.PtrToStringUni(strAddr, chars) ?? string.Empty;
	}
}
