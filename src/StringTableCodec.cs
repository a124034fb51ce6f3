using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

/// <summary>
/// Message table codec: a block count, then per block its low id, high id and the offset of its
/// entries; each entry is a 16-bit length (counting its 4-byte head and padding), 16-bit flags
/// (bit 0: UTF-16 text) and the null-terminated text padded to 4 bytes.
/// </summary>
public static class StringTableCodec
{
	public sealed class Entry
	{
		public uint Id;
		public ushort Flags;
		public string Text;

		/// <summary>
		/// Bit 0 of the flags: the text is stored as UTF-16 rather than in the ANSI code page.
		/// </summary>
		public bool Enabled
		{
			get { return (Flags & 1) != 0; }
			set { Flags = (ushort)(value ? Flags | 1 : Flags & ~1); }
		}
	}

	public static bool Parse(byte[] data, out List<Entry> entries, out string error)
	{
		entries = new List<Entry>();
		error = null;
		if (data == null || data.Length < 4)
		{
			error = StringTable.epw(2071031003);
			return false;
		}
		uint blockCount = BitConverter.ToUInt32(data, 0);
		if (blockCount > (uint)((data.Length - 4) / 12))
		{
			error = StringTable.epw(2071031003);
			return false;
		}
		for (int block = 0; block < blockCount; block++)
		{
			int head = 4 + block * 12;
			uint lowId = BitConverter.ToUInt32(data, head);
			uint highId = BitConverter.ToUInt32(data, head + 4);
			uint offset = BitConverter.ToUInt32(data, head + 8);
			for (ulong id = lowId; id <= highId; id++)
			{
				if (offset > data.Length - 4)
				{
					error = StringTable.epw(2071031003);
					return false;
				}
				int length = BitConverter.ToUInt16(data, (int)offset);
				ushort flags = BitConverter.ToUInt16(data, (int)offset + 2);
				if (length < 4 || offset + length > data.Length)
				{
					error = StringTable.epw(2071031003);
					return false;
				}
				string text = (flags & 1) != 0
					? Encoding.Unicode.GetString(data, (int)offset + 4, (length - 4) & ~1)
					: Encoding.GetEncoding(1252).GetString(data, (int)offset + 4, length - 4);
				int end = text.IndexOf('\0');
				entries.Add(new Entry { Id = (uint)id, Flags = flags, Text = end < 0 ? text : text.Substring(0, end) });
				offset += (uint)length;
			}
		}
		return true;
	}

	/// <summary>
	/// Entries are written in the order given; each run of consecutive ids becomes one block.
	/// </summary>
	public static byte[] Build(List<Entry> entries)
	{
		List<int> starts = new List<int>();
		for (int i = 0; i < entries.Count; i++)
		{
			if (i == 0 || entries[i].Id != entries[i - 1].Id + 1)
			{
				starts.Add(i);
			}
		}
		MemoryStream stream = new MemoryStream();
		BinaryWriter writer = new BinaryWriter(stream);
		writer.Write((uint)starts.Count);
		uint offset = (uint)(4 + starts.Count * 12);
		List<byte[]> texts = new List<byte[]>();
		for (int b = 0; b < starts.Count; b++)
		{
			int last = (b + 1 < starts.Count ? starts[b + 1] : entries.Count) - 1;
			writer.Write(entries[starts[b]].Id);
			writer.Write(entries[last].Id);
			writer.Write(offset);
			for (int i = starts[b]; i <= last; i++)
			{
				Entry entry = entries[i];
				byte[] text = entry.Enabled
					? Encoding.Unicode.GetBytes((entry.Text ?? string.Empty) + "\0")
					: Encoding.GetEncoding(1252).GetBytes((entry.Text ?? string.Empty) + "\0");
				texts.Add(text);
				offset += (uint)((4 + text.Length + 3) & ~3);
			}
		}
		int index = 0;
		foreach (Entry entry in entries)
		{
			byte[] text = texts[index++];
			int length = (4 + text.Length + 3) & ~3;
			if (length > ushort.MaxValue)
			{
				throw new InvalidDataException(StringTable.epw(2071031003));
			}
			writer.Write((ushort)length);
			writer.Write(entry.Flags);
			writer.Write(text);
			BinaryHelpers.WritePadding(writer, (ushort)(length - 4 - text.Length));
		}
		writer.Flush();
		return stream.ToArray();
	}

	public static byte[] Build(Entry[] entries)
	{
		return Build(new List<Entry>(entries));
	}

	/// <summary>
	/// Reads the text ResourceInfoCache.ParseMessageTable writes: per entry a head line in that
	/// method's format (the id and the encoding word), the text lines, and a line holding only the
	/// end mark. Text lines end with a line break, as message texts do.
	/// </summary>
	public static byte[] Build(string text)
	{
		string idFormat;
		Regex head = HeadPattern(out idFormat);
		string endMark = StringTable.epw(2071037540);
		List<Entry> entries = new List<Entry>();
		Entry current = null;
		StringBuilder body = null;
		foreach (string line in (text ?? string.Empty).Replace("\r\n", "\n").Split('\n'))
		{
			if (current == null)
			{
				if (line.Trim().Length == 0)
				{
					continue;
				}
				Match match = head.Match(line.Trim());
				if (!match.Success || !match.Groups["id"].Success)
				{
					throw new FormatException(line);
				}
				current = new Entry { Id = ParseId(match.Groups["id"].Value, idFormat) };
				current.Enabled = !match.Groups["kind"].Success || match.Groups["kind"].Value == StringTable.epw(2071030997);
				body = new StringBuilder();
			}
			else if (line == endMark)
			{
				current.Text = body.ToString();
				entries.Add(current);
				current = null;
			}
			else
			{
				body.Append(line).Append("\r\n");
			}
		}
		if (current != null)
		{
			throw new FormatException(StringTable.epw(2071031003));
		}
		entries.Sort((a, b) => a.Id.CompareTo(b.Id));
		return Build(entries);
	}

	/// <summary>
	/// The head line's pattern, made from the same format string ParseMessageTable writes it with:
	/// item 0 is the id, item 1 the encoding word.
	/// </summary>
	private static Regex HeadPattern(out string idFormat)
	{
		idFormat = string.Empty;
		string format = StringTable.epw(2071030921);
		StringBuilder pattern = new StringBuilder("^");
		int position = 0;
		foreach (Match item in Regex.Matches(format, @"\{(\d+)(?:,[^:}]*)?(?::([^}]*))?\}"))
		{
			pattern.Append(Regex.Escape(format.Substring(position, item.Index - position).Replace("{{", "{").Replace("}}", "}")));
			if (item.Groups[1].Value == "0")
			{
				pattern.Append(@"(?<id>[0-9A-Fa-fxX]+)");
				idFormat = item.Groups[2].Value;
			}
			else
			{
				pattern.Append(@"(?<kind>\S+)");
			}
			position = item.Index + item.Length;
		}
		pattern.Append(Regex.Escape(format.Substring(position).Replace("{{", "{").Replace("}}", "}")));
		pattern.Append("$");
		return new Regex(pattern.ToString());
	}

	private static uint ParseId(string value, string format)
	{
		if (format.StartsWith("X", StringComparison.OrdinalIgnoreCase) || value.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
		{
			return uint.Parse(value.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? value.Substring(2) : value, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
		}
		return uint.Parse(value, CultureInfo.InvariantCulture);
	}
}
