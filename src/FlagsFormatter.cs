/*
 * ReadResourceId decodes one field at a native pointer and returns the pointer just past it, so
 * the caller can read the next field. WriteResourceId writes the matching form for a null, ordinal
 * or named value.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

/// <summary>
/// The name-or-ordinal fields of dialog templates: 0x0000 for none, 0xFFFF followed by a 16-bit
/// ordinal, or a null-terminated UTF-16 name.
/// </summary>
internal static class FlagsFormatter
{
	internal static IntPtr ReadResourceId(IntPtr pointer, out ResourceId value)
	{
		BinaryHelpers.CheckBounds(pointer, 2);
		// Cast to ushort so 0xFFFF compares as 65535 rather than -1.
		ushort first = (ushort)Marshal.ReadInt16(pointer);
		if (first == 0)
		{
			value = null;
			return new IntPtr(pointer.ToInt64() + 2);
		}
		if (first == 65535)
		{
			BinaryHelpers.CheckBounds(pointer, 4);
			// Through ushort, so ordinals of 0x8000 and above stay positive.
			value = new ResourceId((uint)(ushort)Marshal.ReadInt16(pointer, 2));
			return new IntPtr(pointer.ToInt64() + 4);
		}
		string name = BinaryHelpers.ReadNullTerminatedString(pointer);
		value = new ResourceId(name);
		// Name characters plus terminator, two bytes each: "OK" advances six bytes.
		return new IntPtr(pointer.ToInt64() + (name.Length + 1) * 2);
	}

	internal static void WriteResourceId(BinaryWriter writer, ResourceId value)
	{
		if (value == null)
		{
			writer.Write((ushort)0);
		}
		else if (value.IsOrdinal())
		{
			writer.Write((ushort)65535);
			writer.Write((ushort)value.GetOrdinal());
		}
		else
		{
			// A null name writes only the terminator, the same bytes as the none form.
			writer.Write(Encoding.Unicode.GetBytes(value.GetStringName() ?? string.Empty));
			writer.Write((ushort)0);
		}
	}
}
