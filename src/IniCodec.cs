/*
 * Turns text into one VersionInfoStrings row per line and writes rows back to bytes, using that
 * type's fields as per-line slots. Parse decodes the bytes and marks each line as blank
 * (isHidden), table-prefixed or a section header (isEnabled), a known key with comma-separated
 * fields (isReadOnly), or a key=value pair. Each row also records its section in author. Serialize
 * rebuilds the lines in order, writing headers from author and rebuilding rows flagged isSystem
 * from their fields. Encode then matches the original file's byte-order mark and trailing zero.
 */
using System;
using System.Collections.Generic;
using System.Text;

public static class IniCodec
{
	/// <summary>
	/// Seven table-supplied key names, compared case-insensitively by IsKnownKey, that mark a line
	/// as a comma-field entry.
	/// </summary>
	private static readonly string[] KnownKeys = new string[7]
	{
		StringTable.Get(2071066720),
		StringTable.Get(2071066731),
		StringTable.Get(2071067038),
		StringTable.Get(2071067009),
		StringTable.Get(2071067019),
		StringTable.Get(2071067070),
		StringTable.Get(2071067041)
	};

	public static bool Parse(byte[] fileContents, out List<VersionInfoStrings> dotNetRows, out string errorMessage)
	{
		dotNetRows = new List<VersionInfoStrings>();
		errorMessage = null;
		string text = ContentEncoder.DecodeText(fileContents ?? new byte[0]);
		string currentSection = string.Empty;
		// After the table replacement every '\r' also becomes '\n', so each line becomes its own
		// row even when line endings are mixed.
		string[] array = text.Replace(StringTable.Get(2071051571), StringTable.Get(2071068345)).Replace('\r', '\n').Split(new char[] { '\n' });
		foreach (string source in array)
		{
			VersionInfoStrings dotNetRow = new VersionInfoStrings();
			// Every row keeps its raw line in title and the current section name in author.
			dotNetRow.title = source;
			dotNetRow.author = currentSection;
			string text2 = source.Trim();
			if (text2.Length == 0)
			{
				dotNetRow.isHidden = true;
			}
			else if (text2.StartsWith(StringTable.Get(2071067092)))
			{
				// Lines starting with the table prefix are flagged isEnabled and kept as they are
				// in title.
				dotNetRow.isEnabled = true;
			}
			else if (text2.StartsWith(StringTable.Get(2071051902)) && text2.EndsWith(StringTable.Get(2071051878)) && text2.IndexOf(']') == text2.Length - 1)
			{
				// A header must have no ']' before its last character. Its name is the text
				// between the first and last characters, and the title is rebuilt around that name
				// without the whitespace that Trim removed.
				currentSection = text2.Substring(1, text2.Length - 2);
				dotNetRow.author = currentSection;
				dotNetRow.isEnabled = true;
				dotNetRow.title = StringTable.Get(2071051902) + currentSection + StringTable.Get(2071051878);
			}
			else
			{
				List<string> list = SplitFields(text2);
				if (list.Count > 0 && IsKnownKey(list[0]))
				{
					dotNetRow.isReadOnly = true;
					dotNetRow.copyright = list[0];
					dotNetRow.description = ((list.Count > 1) ? list[1] : string.Empty);
					dotNetRow.version = ((list.Count > 2) ? list[2] : string.Empty);
					if (list.Count >= 5)
					{
						dotNetRow.comments = list[3];
						dotNetRow.product = list[4];
					}
					else if (list.Count == 4)
					{
						dotNetRow.comments = list[3];
					}
					dotNetRow.company = FormatKey(dotNetRow);
					dotNetRow.author = currentSection;
				}
				else
				{
					// Splits at the first '=' outside double quotes; for example, "k=1"=v gives
					// company "k=1" with its quotes kept and product v.
					int num = FindSeparator(text2);
					if (num >= 0)
					{
						dotNetRow.company = text2.Substring(0, num).Trim();
						dotNetRow.product = text2.Substring(num + 1).Trim();
					}
					else
					{
						dotNetRow.company = text2;
					}
				}
			}
			dotNetRows.Add(dotNetRow);
		}
		// A trailing blank row is kept only when the raw text ends in '\n', so the empty line left
		// by a final newline survives a round trip through Serialize.
		if (dotNetRows.Count > 0 && dotNetRows[dotNetRows.Count - 1].isHidden && text.Length > 0 && text[text.Length - 1] != '\n')
		{
			dotNetRows.RemoveAt(dotNetRows.Count - 1);
		}
		// Parsing never fails: it always returns true and leaves errorMessage null.
		return true;
	}

	public static byte[] Serialize(IList<VersionInfoStrings> dotNetRows, byte[] originalFileData)
	{
		StringBuilder stringBuilder = new StringBuilder();
		string text = string.Empty;
		for (int i = 0; i < dotNetRows.Count; i++)
		{
			VersionInfoStrings dotNetRow = dotNetRows[i];
			// The separator goes before every row after the first, hidden rows included, so blank
			// rows come back as empty lines.
			if (i > 0)
			{
				stringBuilder.Append(StringTable.Get(2071051571));
			}
			if (dotNetRow.isHidden)
			{
				continue;
			}
			// Header rows are written from author, not from title, and become the current section.
			if (dotNetRow.isEnabled && dotNetRow.title.StartsWith(StringTable.Get(2071051902)))
			{
				text = dotNetRow.author;
				stringBuilder.Append('[').Append(dotNetRow.author).Append(']');
				continue;
			}
			// A row from a different section than the last one written gets a header built from
			// its author first; either inner branch adds a separator whenever text has already
			// been written.
			if (!dotNetRow.isEnabled && dotNetRow.author != text)
			{
				if (stringBuilder.Length > 0 && !stringBuilder.ToString().EndsWith(StringTable.Get(2071051571)))
				{
					stringBuilder.Append(StringTable.Get(2071051571));
				}
				else if (i > 0 && stringBuilder.Length > 0)
				{
					stringBuilder.Append(StringTable.Get(2071051571));
				}
				stringBuilder.Append('[').Append(dotNetRow.author).Append(StringTable.Get(2071067100));
				text = dotNetRow.author;
			}
			// Rows flagged isSystem are rebuilt from their fields, and all other rows are written
			// back unchanged from title.
			stringBuilder.Append(dotNetRow.isSystem ? FormatLine(dotNetRow) : dotNetRow.title);
		}
		return Encode(stringBuilder.ToString(), originalFileData);
	}

	public static string FormatKey(VersionInfoStrings dotNetRow)
	{
		string text = dotNetRow.copyright;
		if (!string.IsNullOrEmpty(dotNetRow.description))
		{
			text = text + StringTable.Get(2071067078) + dotNetRow.description;
		}
		if (!string.IsNullOrEmpty(dotNetRow.version))
		{
			text = text + StringTable.Get(2071040489) + dotNetRow.version;
		}
		if (!string.IsNullOrEmpty(dotNetRow.comments))
		{
			text = text + StringTable.Get(2071040489) + dotNetRow.comments;
		}
		return text;
	}

	private static string FormatLine(VersionInfoStrings dotNetRow)
	{
		if (!dotNetRow.isReadOnly)
		{
			// A pair with an empty value keeps its separator when the original line had '='; a
			// title of k= stays k= rather than becoming k.
			if (!string.IsNullOrEmpty(dotNetRow.product) || dotNetRow.title.IndexOf('=') >= 0)
			{
				return dotNetRow.company + StringTable.Get(2071067086) + dotNetRow.product;
			}
			return dotNetRow.company;
		}
		// Known-key rows are refreshed from company first, so edits to the joined key are written
		// out. The fifth field appears only when product or comments is non-empty.
		SplitKey(dotNetRow);
		StringBuilder stringBuilder = new StringBuilder();
		stringBuilder.Append(dotNetRow.copyright);
		stringBuilder.Append(',').Append(Quote(dotNetRow.description));
		stringBuilder.Append(',').Append(Quote(dotNetRow.version));
		stringBuilder.Append(',').Append(dotNetRow.comments ?? string.Empty);
		if (!string.IsNullOrEmpty(dotNetRow.product) || !string.IsNullOrEmpty(dotNetRow.comments))
		{
			stringBuilder.Append(',').Append(Quote(dotNetRow.product));
		}
		return stringBuilder.ToString();
	}

	private static void SplitKey(VersionInfoStrings dotNetRow)
	{
		string[] array = (dotNetRow.company ?? string.Empty).Split(new string[] { StringTable.Get(2071040489) }, StringSplitOptions.None);
		string text = ((array.Length != 0) ? array[0] : dotNetRow.copyright);
		int num = text.IndexOf('\\');
		if (num < 0)
		{
			dotNetRow.copyright = text;
			dotNetRow.description = string.Empty;
		}
		else
		{
			dotNetRow.copyright = text.Substring(0, num);
			dotNetRow.description = text.Substring(num + 1);
		}
		dotNetRow.version = ((array.Length > 1) ? array[1] : string.Empty);
		dotNetRow.comments = ((array.Length > 2) ? array[2] : dotNetRow.comments);
	}

	private static string Quote(string value)
	{
		if (string.IsNullOrEmpty(value))
		{
			return string.Empty;
		}
		// A value containing a comma, space, double quote, '=' or backslash is wrapped in the
		// table delimiter, and any copies of that delimiter inside it are replaced by another
		// table string.
		if (value.IndexOfAny(new char[4] { ',', ' ', '"', '=' }) >= 0 || value.IndexOf('\\') >= 0)
		{
			return StringTable.Get(2071040139) + value.Replace(StringTable.Get(2071040139), StringTable.Get(2071049779)) + StringTable.Get(2071040139);
		}
		return value;
	}

	private static bool IsKnownKey(string data)
	{
		string[] array = KnownKeys;
		for (int i = 0; i < array.Length; i++)
		{
			if (data.Equals(array[i], StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}
		}
		// A name not in the list still matches if it starts with a table-supplied prefix, also
		// compared case-insensitively.
		return data.StartsWith(StringTable.Get(2071067126), StringComparison.OrdinalIgnoreCase);
	}

	private static int FindSeparator(string s)
	{
		bool flag = false;
		for (int i = 0; i < s.Length; i++)
		{
			if (s[i] == '"')
			{
				flag = !flag;
			}
			else if (s[i] == '=' && !flag)
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Inside double quotes commas are kept and "" gives one quote, so a,"b,""c""",d yields a,
	/// b,"c" and d. At least one field always comes back, so an empty string gives one empty field.
	/// </summary>
	private static List<string> SplitFields(string s)
	{
		List<string> result = new List<string>();
		StringBuilder stringBuilder = new StringBuilder();
		bool flag = false;
		for (int i = 0; i < s.Length; i++)
		{
			char c = s[i];
			if (flag)
			{
				if (c == '"')
				{
					if (i + 1 < s.Length && s[i + 1] == '"')
					{
						stringBuilder.Append('"');
						i++;
					}
					else
					{
						flag = false;
					}
				}
				else
				{
					stringBuilder.Append(c);
				}
			}
			else switch (c)
			{
			case '"':
				flag = true;
				break;
			case ',':
				result.Add(stringBuilder.ToString());
				stringBuilder.Length = 0;
				break;
			default:
				stringBuilder.Append(c);
				break;
			}
		}
		result.Add(stringBuilder.ToString());
		return result;
	}

	private static byte[] Encode(string s, byte[] originalFileData)
	{
		// FF FE at the start of the original selects UTF-16 little-endian output with the same
		// mark, and a zero last byte means a terminator is appended.
		bool num = originalFileData != null && originalFileData.Length >= 2 && originalFileData[0] == byte.MaxValue && originalFileData[1] == 254;
		bool flag = originalFileData != null && originalFileData.Length != 0 && originalFileData[originalFileData.Length - 1] == 0;
		if (num)
		{
			byte[] bytes = Encoding.Unicode.GetBytes(s);
			// The two extra bytes stay zero and form the UTF-16 terminator.
			byte[] array = new byte[2 + bytes.Length + (flag ? 2 : 0)];
			array[0] = byte.MaxValue;
			array[1] = 254;
			Buffer.BlockCopy(bytes, 0, array, 2, bytes.Length);
			return array;
		}
		// Otherwise the text is encoded as Windows-1252, with one zero byte added when the
		// original ended in zero.
		byte[] bytes2 = Encoding.GetEncoding(1252).GetBytes(s);
		if (!flag)
		{
			return bytes2;
		}
		byte[] array2 = new byte[bytes2.Length + 1];
		Buffer.BlockCopy(bytes2, 0, array2, 0, bytes2.Length);
		return array2;
	}
}
