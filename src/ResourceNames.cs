/*
 * Static helpers that turn resource ids, languages and data into UI text and file names, and parse
 * user text back. Predefined types found in typeToName get its names; any other id falls back to
 * its own string name or ordinal. ParseResourceId and ParseLanguageId accept decimal, "0x" hex or
 * text and report bad input as FormatException. GetDataKind picks a file kind from the resource
 * type, or for unlisted types from the leading bytes of the data.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

/// <summary>
/// Display names, parsing and file names for resources.
/// </summary>
public static class ResourceNames
{
	/// <summary>
	/// Display names for predefined types. Predefined types missing here fall back to the id's own
	/// display name.
	/// </summary>
	private static readonly Dictionary<Win32Resources.ResourceTypes, string> typeToName = new Dictionary<Win32Resources.ResourceTypes, string>{
	  { Win32Resources.ResourceTypes.RT_CURSOR , "Cursor"},
	  { Win32Resources.ResourceTypes.RT_BITMAP , "Bitmap"},
	  { Win32Resources.ResourceTypes.RT_ICON , "Icon"},
	  { Win32Resources.ResourceTypes.RT_MENU , "Menu"},
	  { Win32Resources.ResourceTypes.RT_DIALOG , "Dialog"},
	  { Win32Resources.ResourceTypes.RT_STRING , "String"},
	  { Win32Resources.ResourceTypes.RT_FONTDIR , "Font Directory"},
	  { Win32Resources.ResourceTypes.RT_FONT , "Font"},
	  { Win32Resources.ResourceTypes.RT_ACCELERATOR , "Accelarator"},
	  { Win32Resources.ResourceTypes.RT_RCDATA , "User-Data"},
	  { Win32Resources.ResourceTypes.RT_MESSAGETABLE , "Message-Table"},
	  { Win32Resources.ResourceTypes.RT_GROUP_CURSOR, "Cursor Group"},
	  { Win32Resources.ResourceTypes.RT_GROUP_ICON, "Icon Group"},
	  { Win32Resources.ResourceTypes.RT_VERSION , "Version"},
	  { Win32Resources.ResourceTypes.RT_DLGINCLUDE , "Dialog-Include"},
	  { Win32Resources.ResourceTypes.RT_PLUGPLAY, "Plug-and-Play"},
	  { Win32Resources.ResourceTypes.RT_VXD, "Virtual-Device"},
	  { Win32Resources.ResourceTypes.RT_ANICURSOR, "Animated-Cursor"},
	  { Win32Resources.ResourceTypes.RT_ANIICON, "Animated-Icon"},
	  { Win32Resources.ResourceTypes.RT_HTML, "Hypertext"},
	  { Win32Resources.ResourceTypes.RT_MANIFEST, "Side-by-Side Manifest"},
	  };

	/// <summary>
	/// Get list of type names for UI.
	/// </summary>
	public static IEnumerable<KeyValuePair<Win32Resources.ResourceTypes, string>> GetTypeNames()
	{
		return typeToName;
	}

	/// <summary>
	/// Helper to get name for UI.
	/// </summary>
	public static string GetTypeName(ResourceId id)
	{
		Win32Resources.ResourceTypes predefinedId;
		string knownName;
		// Uses the table name only when the id maps to a predefined type that has an entry here.
		return id.TryGetResourceType(out predefinedId) && typeToName.TryGetValue(predefinedId, out knownName)
		  ? knownName
		  : id.GetDisplayName();
	}

	/// <summary>
	/// Helper to get description text for UI.
	/// </summary>
	public static string GetResourceLabel(ResourceId id)
	{
		Win32Resources.ResourceTypes predefinedId;
		string knownName;
		// Known types are labelled with both their display name and their enum value.
		if (id.TryGetResourceType(out predefinedId) && typeToName.TryGetValue(predefinedId, out knownName))
			return string.Format(StringTable.Get(2071003772), knownName, predefinedId);
		// use special name for Resource.mui
		if (!id.IsOrdinal() && id.GetStringName() == "WINRESOURCE")
			return StringTable.Get(2071004050);
		if (!id.IsOrdinal())
			return id.GetStringName();
		// Remaining ordinals are shown with a "#" prefix, so 5 becomes "#5".
		return "#" + id.GetOrdinal().ToString();
	}

	/// <summary>
	/// Helper to get name for UI.
	/// </summary>
	public static string GetLanguageName(ushort lang)
	{
		// Language 0 gets a fixed label. Other ids are shown with their culture's English name, or
		// as a plain number when no culture matches.
		if (lang == 0)
			return StringTable.Get(2071004042);
		try
		{
			return string.Format(StringTable.Get(2071037228), lang, CultureInfo.GetCultureInfo(lang).EnglishName);
		}
		catch (CultureNotFoundException)
		{
			return lang.ToString();
		}
	}

	/// <summary>
	/// Helper to get description text for UI.
	/// </summary>
	public static string FormatResourceId(ResourceId id, ushort lang)
	{
		// String names are quoted and ordinals are not, so the two kinds can be told apart.
		return string.Format(StringTable.Get(2071004090), id.IsOrdinal() ? id.GetOrdinal().ToString() : "\"" + id.GetStringName() + "\"", lang);
	}

	/// <summary>
	/// Convert string of the form "123" or "#123" or "Type" into a ResourceId. Throws if empty or out of range.
	/// </summary>
	public static ResourceId ParseResourceId(string s)
	{
		// Null and whitespace-only input both end up empty and are rejected.
		s = (s ?? string.Empty).Trim();
		if (s.Length == 0) {
			throw new FormatException(StringTable.Get(2071004074));
		}

		// Look for old format #123 where the number could be any valid ushort
		string number = s.StartsWith("#", StringComparison.Ordinal) ? s.Substring(1) : s;
		uint val;
		// Decimal parsing uses NumberStyles.None, which rejects signs and embedded spaces. Text
		// like "bitmap" fails both parses and becomes a name.
		if (number.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
		  ? uint.TryParse(number.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out val)
		  : uint.TryParse(number, NumberStyles.None, CultureInfo.InvariantCulture, out val))
		{
			// Ordinals must be 1 to 65535: "0" and "70000" throw, while "#65535" is accepted.
			if (val == 0 || val >= 0x10000) {
				throw new FormatException(StringTable.Get(2071004105));
			}
			return new ResourceId(val);
		}

		// Fallback to new format "Type" or unquoted type name
		if (s.StartsWith("\"", StringComparison.Ordinal)
			&& s.EndsWith("\"", StringComparison.Ordinal)
			&& s.Length >= 2)
			s = s.Substring(1, s.Length - 2); // strip quotes

		// names are kept in upper case
		return new ResourceId(s.ToUpperInvariant());
	}

	/// <summary>
	/// Convert integer string or culture name to language id. Throws if not understood.
	/// </summary>
	public static ushort ParseLanguageId(string s)
	{
		// Only the text before the first space is tried as a number, so "1033 English" gives 1033.
		// Values above 65535 fail the ushort parse and fall through to the culture lookup.
		s = (s ?? string.Empty).Trim();
		int space = s.IndexOf(' ');
		string number = space > 0 ? s.Substring(0, space) : s;
		ushort val;
		if (number.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
		  ? ushort.TryParse(number.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out val)
		  : ushort.TryParse(number, NumberStyles.None, CultureInfo.InvariantCulture, out val))
		{
			return val;
		}
		try
		{
			// The culture lookup uses the whole trimmed string, for example "en-US", and its LCID
			// is cast to ushort.
			return (ushort)CultureInfo.GetCultureInfo(s).LCID;
		}
		catch (CultureNotFoundException)
		{
			throw new FormatException(string.Format(StringTable.Get(2071003930), s));
		}
	}

	/// <summary>
	/// Guess the most appropriate file kind for the data of a resource.
	/// </summary>
	public static string GetDataKind(ResourceEntry5 entry)
	{
		// A null entry or null data both give the default kind.
		byte[] data = entry == null ? null : entry.GetData();
		if (data == null)
			return StringTable.Get(2071064302);

		switch (entry.GetResourceType())
		{
			case Win32Resources.ResourceTypes.RT_BITMAP:
				return StringTable.Get(2071061301);
			case Win32Resources.ResourceTypes.RT_ICON:
				// Icon data is classified as PNG or not through IconCodec.IsPngData.
				if (!IconCodec.IsPngData(data))
					return StringTable.Get(2071061301);
				return StringTable.Get(2071050312);
			case Win32Resources.ResourceTypes.RT_ANICURSOR:
				return StringTable.Get(2071003960);
			case Win32Resources.ResourceTypes.RT_ANIICON:
				return StringTable.Get(2071003960);
			case Win32Resources.ResourceTypes.RT_FONT:
				return StringTable.Get(2071003939);
			case Win32Resources.ResourceTypes.RT_HTML:
				return StringTable.Get(2071003990);
			case Win32Resources.ResourceTypes.RT_MANIFEST:
				return StringTable.Get(2071003994);
			case Win32Resources.ResourceTypes.RT_CURSOR:
			case Win32Resources.ResourceTypes.RT_MENU:
			case Win32Resources.ResourceTypes.RT_DIALOG:
			case Win32Resources.ResourceTypes.RT_STRING:
			case Win32Resources.ResourceTypes.RT_ACCELERATOR:
			case Win32Resources.ResourceTypes.RT_MESSAGETABLE:
			case Win32Resources.ResourceTypes.RT_GROUP_CURSOR:
			case Win32Resources.ResourceTypes.RT_GROUP_ICON:
			case Win32Resources.ResourceTypes.RT_VERSION:
				return StringTable.Get(2071064302);
			default:
				// For types not listed, the leading bytes are checked in order: PNG, "GIF", 0xFF
				// 0xD8, "RIFF" followed by a form type, then a leading '<'. Each length check
				// requires more bytes than the test reads.
				if (IconCodec.IsPngData(data))
					return StringTable.Get(2071050312);
				if (data.Length > 4 && data[0] == (byte)'G' && data[1] == (byte)'I' && data[2] == (byte)'F')
					return StringTable.Get(2071061335);
				if (data.Length > 3 && data[0] == 0xFF && data[1] == 0xD8)
					return StringTable.Get(2071061304);
				if (data.Length > 12 && data[0] == (byte)'R' && data[1] == (byte)'I' && data[2] == (byte)'F' && data[3] == (byte)'F')
				{
					// The RIFF form type is the four ASCII bytes at offset 8, which the length
					// check above guarantees exist.
					string format = Encoding.ASCII.GetString(data, 8, 4);
					if (format == StringTable.Get(2071003978))
						return StringTable.Get(2071004029);
					if (format == StringTable.Get(2071004000))
						return StringTable.Get(2071004011);
					if (format == StringTable.Get(2071006366))
						return StringTable.Get(2071003960);
				}
				if (data.Length > 5 && data[0] == (byte)'<')
					return StringTable.Get(2071006337);
				return StringTable.Get(2071064302);
		}
	}

	/// <summary>
	/// Get file name for a resource.
	/// </summary>
	public static string GetFileName(ResourceEntry5 entry)
	{
		// Uses the string name or the decimal ordinal as the base name.
		string name = !entry.GetResourceName().IsOrdinal()
			? entry.GetResourceName().GetStringName()
			: entry.GetResourceName().GetOrdinal().ToString();
		// Ordinal types use their enum name with a table string removed and lower-cased; string
		// types use their name unchanged.
		string type = entry.GetTypeId().IsOrdinal()
			? entry.GetResourceType().ToString().Replace(StringTable.Get(2071006388), string.Empty).ToLowerInvariant()
			: entry.GetTypeId().GetStringName();
		// Characters not allowed in file names are replaced by '_' in both the name and the type
		// before they are combined.
		foreach (char invalid in Path.GetInvalidFileNameChars())
		{
			name = name.Replace(invalid, '_');
			type = type.Replace(invalid, '_');
		}
		return string.Format(StringTable.Get(2071006398), type, name, entry.GetLanguage());
	}
}
