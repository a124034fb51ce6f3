/*
 * Reads native resources out of a loaded module and also holds several helpers: a parser that
 * turns a binary blob with a fixed signature into labelled key/value pairs, a text style built
 * from XML attributes, a byte value holder, an editable byte list that raises events, a
 * length-prefixed record with named child blocks, and a tree node that renders itself as text. In
 * the resource reader, Load drives nested native enumerations (types, then names, then languages).
 * The innermost callback hands each resource to CreateResource, which picks a wrapper class by
 * type. The lists built there are shared state that the getters, the indexer and enumeration read,
 * so Load must run first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Xml;
using TextEditorPlus.Actions;

public sealed class NativeResourceReader : IEnumerable<ResourceEntry2>, IEnumerable, IDisposable
{
	/// <summary>
	/// Set by OnResourceLanguage when building an entry fails, so Load can attach the failing
	/// resource's name, type and language to the error it throws; cleared by Unload.
	/// </summary>
	private Exception lastError;

	/// <summary>
	/// Entries grouped by resource type. A type gets its list as soon as any of its languages is
	/// visited, so a list can be empty when every resource of that type was skipped.
	/// </summary>
	private Dictionary<ResourceId, List<ResourceEntry2>> resources;

	private List<ResourceId> resourceTypes;

	/// <summary>
	/// Handle returned by LoadLibraryEx; IntPtr.Zero means nothing is loaded. Unload frees it, but
	/// the collected entries stay readable afterwards because Unload does not clear them.
	/// </summary>
	private IntPtr module = IntPtr.Zero;

	public NativeResourceReader()
	{
	}

	/// <summary>
	/// Returns the field itself, not a copy: it is null until Load runs, and edits made through it
	/// are seen by the indexer and enumeration.
	/// </summary>
	public Dictionary<ResourceId, List<ResourceEntry2>> GetResourcesByType()
	{
		return resources;
	}

	public List<ResourceId> GetResourceTypes()
	{
		return resourceTypes;
	}

	public void Unload()
	{
		// The guard lets Unload run again with nothing loaded, as Load and Dispose both may do.
		if (module != IntPtr.Zero)
		{
			Win32Resources.FreeLibrary(module);
			module = IntPtr.Zero;
		}
		lastError = null;
	}

	public void Load(string path)
	{
		// Unload first frees any previous module and clears lastError, so an error recorded by an
		// earlier load cannot be attached to this one.
		Unload();
		resourceTypes = new List<ResourceId>();
		resources = new Dictionary<ResourceId, List<ResourceEntry2>>();
		module = Win32Resources.LoadLibraryEx(path, IntPtr.Zero, 3u);
		// A zero handle is a failed load. It is reported with the last Win32 error and is not
		// wrapped by the catch below, which only covers enumeration.
		if (IntPtr.Zero == module)
		{
			throw new Win32Exception(Marshal.GetLastWin32Error());
		}
		try
		{
			// EnumResourceTypes calls OnResourceType for each type before it returns, and through
			// it the name and language callbacks fill resourceTypes and resources.
			if (!Win32Resources.EnumResourceTypes(module, new Win32Resources.EnumResourceTypeCallback(OnResourceType), IntPtr.Zero))
			{
				throw new Win32Exception(Marshal.GetLastWin32Error());
			}
		}
		catch (Exception ex)
		{
			// Any failure during enumeration is rethrown as one error combining the formatted path
			// message, lastError (non-null only if building an entry failed) and the caught
			// exception.
			throw new CompositeException(string.Format(StringTable.LookupString(2071048232), path), lastError, ex);
		}
	}

	/// <summary>
	/// Records the type and walks its names. Returning true keeps the outer enumeration going; a
	/// failed name enumeration stops it by throwing.
	/// </summary>
	private bool OnResourceType(IntPtr hModule, IntPtr type, IntPtr param)
	{
		ResourceId typeId = new ResourceId(type);
		resourceTypes.Add(typeId);
		if (!Win32Resources.EnumResourceNames(hModule, type, new Win32Resources.EnumResourceNameCallback(OnResourceName), IntPtr.Zero))
		{
			throw new Win32Exception(Marshal.GetLastWin32Error());
		}
		return true;
	}

	private bool OnResourceName(IntPtr hModule, IntPtr type, IntPtr name, IntPtr param)
	{
		// Each name is expanded into one callback per language, since a resource is identified by
		// type, name and language together.
		if (!Win32Resources.EnumResourceLanguages(hModule, type, name, new Win32Resources.EnumResourceLanguageCallback(OnResourceLanguage), IntPtr.Zero))
		{
			throw new Win32Exception(Marshal.GetLastWin32Error());
		}
		return true;
	}

	/// <summary>
	/// Picks a wrapper for the resource by ordinal type. String-named types, ordinal types not
	/// listed, and the three types that break out of the switch all become RawResource. For example
	/// an RT_DIALOG entry is built as DialogTemplate2, while RT_RCDATA stays raw.
	/// </summary>
	protected ResourceEntry2 CreateResource(IntPtr hModule, IntPtr data, ResourceId type, ResourceId name, ushort language, int size)
	{
		if (type.IsOrdinal())
		{
			switch (type.GetResourceType())
			{
			case Win32Resources.ResourceTypes.RT_ICON:
			case Win32Resources.ResourceTypes.RT_RCDATA:
			case Win32Resources.ResourceTypes.RT_MESSAGETABLE:
				break;
			case Win32Resources.ResourceTypes.RT_VERSION:
				return new VersionResource(hModule, data, type, name, language, size);
			case Win32Resources.ResourceTypes.RT_GROUP_CURSOR:
				return new CursorGroupResource(hModule, data, type, name, language, size);
			case Win32Resources.ResourceTypes.RT_GROUP_ICON:
				return new GroupIconResource(hModule, data, type, name, language, size);
			case Win32Resources.ResourceTypes.RT_MANIFEST:
				return new ManifestResource(hModule, data, type, name, language, size);
			case Win32Resources.ResourceTypes.RT_BITMAP:
				return new BitmapResource(hModule, data, type, name, language, size);
			case Win32Resources.ResourceTypes.RT_MENU:
				return new MenuResource(hModule, data, type, name, language, size);
			case Win32Resources.ResourceTypes.RT_DIALOG:
				return new DialogTemplate2(hModule, data, type, name, language, size);
			case Win32Resources.ResourceTypes.RT_STRING:
				return new StringPage(hModule, data, type, name, language, size);
			case Win32Resources.ResourceTypes.RT_FONTDIR:
				return new FontDirectory(hModule, data, type, name, language, size);
			case Win32Resources.ResourceTypes.RT_FONT:
				return new FontResourceTemplate(hModule, data, type, name, language, size);
			case Win32Resources.ResourceTypes.RT_ACCELERATOR:
				return new AcceleratorTable(hModule, data, type, name, language, size);
			}
		}
		return new RawResource(hModule, data, type, name, language, size);
	}

	private bool OnResourceLanguage(IntPtr hModule, IntPtr type, IntPtr name, ushort language, IntPtr param)
	{
		ResourceId typeId;
		int size;
		List<ResourceEntry2> list = null;
		typeId = new ResourceId(type);
		// The type's list is created before the resource is looked up, so the type appears in
		// resources even if this resource is skipped below.
		if (!resources.TryGetValue(typeId, out list))
		{
			list = new List<ResourceEntry2>();
			resources[typeId] = list;
		}
		IntPtr resourceInfo;
		ResourceId nameId = new ResourceId(name);
		resourceInfo = Win32Resources.FindResourceEx(hModule, type, name, language);
		if (resourceInfo == IntPtr.Zero)
		{
			// A missing, unloadable or out-of-range resource is skipped by returning true, which
			// keeps enumeration going instead of failing the whole load.
			return true;
		}
		IntPtr resourceData = Win32Resources.LoadResource(hModule, resourceInfo);
		if (resourceData == IntPtr.Zero)
		{
			return true;
		}
		size = Win32Resources.SizeofResource(hModule, resourceInfo);
		// Sizes of zero or below, or above 268435456 bytes, are skipped.
		if (size <= 0 || size > 268435456)
		{
			return true;
		}
		// The wrapper is built from the handle of an AlignedNativeBuffer made over the resource
		// data, not from the module pointer directly. The finally below disposes that buffer as
		// soon as CreateResource returns or throws.
		AlignedNativeBuffer buffer = new AlignedNativeBuffer(resourceData, size);
		try
		{
			list.Add(CreateResource(hModule, buffer.GetHandle(), typeId, nameId, language, size));
			return true;
		}
		catch (Exception ex)
		{
			// Records which resource failed so Load can include it; the exception is then rethrown
			// to stop enumeration.
			lastError = new Exception(string.Format(StringTable.LookupString(2071048697), nameId, typeId.GetDisplayName(), language), ex);
			throw ex;
		}
		finally
		{
			buffer.Dispose();
		}
	}

	public void Dispose()
	{
		Unload();
	}

	/// <summary>
	/// Looks up by ordinal type. A type absent from the module throws KeyNotFoundException, and use
	/// before Load fails because resources is still null.
	/// </summary>
	public List<ResourceEntry2> this[Win32Resources.ResourceTypes type]
	{
		get
		{
			return resources[new ResourceId(type)];
		}
		set
		{
			resources[new ResourceId(type)] = value;
		}
	}

	public List<ResourceEntry2> GetResources(string type)
	{
		return resources[new ResourceId(type)];
	}

	public void SetResources(string type, List<ResourceEntry2> list)
	{
		resources[new ResourceId(type)] = list;
	}

	/// <summary>
	/// Flattens all lists type by type, yielding each entry once. Adding or replacing a type's list
	/// during iteration makes the dictionary enumerator throw.
	/// </summary>
	public IEnumerator<ResourceEntry2> GetEnumerator()
	{
		using (Dictionary<ResourceId, List<ResourceEntry2>>.Enumerator enumerator = resources.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				foreach (ResourceEntry2 item in enumerator.Current.Value)
				{
					yield return item;
				}
			}
		}
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}
}
public static class ContentParser
{
	/// <summary>
	/// Returns false with a localized error only for null, short or wrongly signed input. Otherwise
	/// it returns true, with header fields first, then one pair per in-range descriptor, then an
	/// optional size warning. Fields are read at offsets 0, 4, 8, 16 and 24, and bytes 28–43 and
	/// 44–59 are shown as hex.
	/// </summary>
	public static bool TryParse(byte[] data, out List<StringPair> entries, out string error)
	{
		entries = new List<StringPair>();
		error = null;
		// The 80-byte minimum covers every fixed header field read below; the last hex block ends
		// at byte 59.
		if (data == null || data.Length < 80)
		{
			error = LocalizedStrings.DataTooShort();
			return false;
		}
		if (BitConverter.ToUInt32(data, 0) != 4274912973u)
		{
			error = LocalizedStrings.InvalidSignature();
			return false;
		}
		uint totalSize = BitConverter.ToUInt32(data, 4);
		uint version = BitConverter.ToUInt32(data, 8);
		int start;
		uint kind = BitConverter.ToUInt32(data, 16);
		uint flags = BitConverter.ToUInt32(data, 24);
		entries.Add(new StringPair
		{
			Key = StringTable.LookupString(2071068648),
			Value = StringTable.LookupString(2071068440)
		});
		entries.Add(new StringPair
		{
			Key = StringTable.LookupString(2071068431),
			Value = totalSize.ToString(CultureInfo.InvariantCulture) + StringTable.LookupString(2071068466)
		});
		// The version word is split into its high and low 16 bits, so 0x00020001 shows as 2 and 1
		// joined by a looked-up separator.
		entries.Add(new StringPair
		{
			Key = StringTable.LookupString(2071068455),
			Value = (version >> 16).ToString(CultureInfo.InvariantCulture) + StringTable.LookupString(2071037540) + (version & 0xFFFFu).ToString(CultureInfo.InvariantCulture)
		});
		entries.Add(new StringPair
		{
			Key = StringTable.LookupString(2071068501),
			Value = DescribeKind(kind)
		});
		entries.Add(new StringPair
		{
			Key = StringTable.LookupString(2071068485),
			Value = StringTable.LookupString(2071041120) + flags.ToString(StringTable.LookupString(2071038718))
		});
		entries.Add(new StringPair
		{
			Key = StringTable.LookupString(2071068534),
			Value = FormatHex(data, 28, 16)
		});
		entries.Add(new StringPair
		{
			Key = StringTable.LookupString(2071068517),
			Value = FormatHex(data, 44, 16)
		});
		// Descriptors start at byte 84 and are 8-byte pairs of offset and length; FindDataEnd
		// decides where the table stops.
		start = 84;
		int end = FindDataEnd(data, start);
		int position = start;
		int textCount = 0;
		int valueCount = 0;
		// Both bounds are checked because end may be smaller than data.Length. With a 200-byte
		// input whose first pair points at offset 116, end is 116, and the pairs at 84, 92, 100
		// and 108 are read.
		while (position + 8 <= end && position + 8 <= data.Length)
		{
			int offset = BitConverter.ToInt32(data, position);
			int length = BitConverter.ToInt32(data, position + 4);
			position += 8;
			// Pairs with a non-positive field, or a range running past the array, are dropped
			// without an entry. Testing length against data.Length - offset avoids the overflow
			// that offset + length could cause.
			if (offset > 0 && length > 0 && offset <= data.Length && length <= data.Length - offset)
			{
				string text = TryReadText(data, offset, length);
				// Printable UTF-16 text becomes a text entry; anything else is shown as a number
				// or as hex.
				if (text != null)
				{
					textCount++;
					entries.Add(new StringPair
					{
						Key = GetTextCaption(text, textCount),
						Value = text
					});
				}
				else
				{
					valueCount++;
					entries.Add(new StringPair
					{
						Key = ((valueCount == 1) ? StringTable.LookupString(2071066755) : (StringTable.LookupString(2071066780) + valueCount.ToString(CultureInfo.InvariantCulture))),
						Value = FormatValue(data, offset, length)
					});
				}
			}
		}
		// A header size of zero counts as unset. Any other value that differs from the array
		// length adds a warning entry, but parsing still succeeds.
		if (totalSize != 0 && (int)totalSize != data.Length)
		{
			entries.Add(new StringPair
			{
				Key = StringTable.LookupString(2071066801),
				Value = LocalizedStrings.SizeMismatch()
			});
		}
		return true;
	}

	/// <summary>
	/// Treats the smallest offset that lies past its own descriptor as the start of the data area,
	/// so the descriptor table ends there. Each such offset below the current end lowers it, the
	/// scan stops on reaching the lowered end, and offsets at or before their own slot are ignored.
	/// </summary>
	private static int FindDataEnd(byte[] data, int start)
	{
		int end = data.Length;
		for (int position = start; position + 8 <= data.Length && position < end; position += 8)
		{
			int offset = BitConverter.ToInt32(data, position);
			if (offset > position && offset < end)
			{
				end = offset;
			}
		}
		return end;
	}

	/// <summary>
	/// Two kind codes have named descriptions. Any other is shown as a prefix plus the number,
	/// formatted with a looked-up format.
	/// </summary>
	private static string DescribeKind(uint kind)
	{
		if (kind == 17)
		{
			return StringTable.LookupString(2071066788);
		}
		if (kind == 18)
		{
			return StringTable.LookupString(2071066835);
		}
		return StringTable.LookupString(2071041120) + kind.ToString(StringTable.LookupString(2071038718));
	}

	/// <summary>
	/// index is the running count of text entries, so unnamed texts are numbered 1, 2 and so on.
	/// </summary>
	private static string GetTextCaption(string text, int index)
	{
		if (text.Equals(StringTable.LookupString(2071063796), StringComparison.OrdinalIgnoreCase))
		{
			return StringTable.LookupString(2071066870);
		}
		if (IsLanguageTag(text))
		{
			return StringTable.LookupString(2071066854);
		}
		return StringTable.LookupString(2071066645) + index.ToString(CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Accepts 2 to 16 ASCII letters or hyphens with at least one hyphen not in first place: en-US
	/// passes, while enUS and -en fail.
	/// </summary>
	private static bool IsLanguageTag(string text)
	{
		if (text.Length < 2 || text.Length > 16)
		{
			return false;
		}
		string value = text;
		for (int i = 0; i < value.Length; i++)
		{
			char c = value[i];
			if ((c < 'a' || c > 'z') && (c < 'A' || c > 'Z') && c != '-')
			{
				return false;
			}
		}
		return text.IndexOf('-') > 0;
	}

	/// <summary>
	/// Needs an even length of at least 2 because UTF-16 uses two bytes per character. Trailing
	/// NULs are trimmed, then every remaining character must lie between space and tilde. Bytes 61
	/// 00 62 00 00 00 give "ab", while an all-NUL range gives null.
	/// </summary>
	private static string TryReadText(byte[] data, int offset, int length)
	{
		if (length < 2 || length % 2 != 0)
		{
			return null;
		}
		string text = Encoding.Unicode.GetString(data, offset, length).TrimEnd('\0');
		if (text.Length == 0)
		{
			return null;
		}
		string text2 = text;
		foreach (char c in text2)
		{
			if (c < ' ' || c > '~')
			{
				return null;
			}
		}
		return text;
	}

	/// <summary>
	/// Exactly 4 bytes are shown as one formatted 32-bit number, and exactly 8 bytes as two such
	/// numbers with a separator; other lengths fall back to hex.
	/// </summary>
	private static string FormatValue(byte[] data, int offset, int length)
	{
		if (length == 4)
		{
			return StringTable.LookupString(2071041120) + BitConverter.ToUInt32(data, offset).ToString(StringTable.LookupString(2071038718));
		}
		if (length == 8)
		{
			return StringTable.LookupString(2071041120) + BitConverter.ToUInt32(data, offset).ToString(StringTable.LookupString(2071038718)) + StringTable.LookupString(2071066649) + BitConverter.ToUInt32(data, offset + 4).ToString(StringTable.LookupString(2071038718));
		}
		return FormatHex(data, offset, length);
	}

	/// <summary>
	/// Shows at most 32 bytes in space-separated groups of four, each byte formatted with a
	/// looked-up format, plus a looked-up suffix when bytes were cut off. A 6-byte range gives one
	/// group of four bytes and one group of two.
	/// </summary>
	private static string FormatHex(byte[] data, int offset, int length)
	{
		StringBuilder builder = new StringBuilder();
		int num = Math.Min(length, 32);
		for (int i = 0; i < num; i += 4)
		{
			if (builder.Length > 0)
			{
				builder.Append(' ');
			}
			int num2 = Math.Min(4, num - i);
			for (int j = 0; j < num2; j++)
			{
				builder.Append(data[offset + i + j].ToString(StringTable.LookupString(2071049073)));
			}
		}
		if (length > 32)
		{
			builder.Append(StringTable.LookupString(2071066636));
		}
		return builder.ToString();
	}
}
/// <summary>
/// Edit action whose Execute ignores the context and changes nothing.
/// </summary>
public sealed class NoOpEditAction3 : EditAction
{
	public NoOpEditAction3()
	{
	}

	public override void Execute(EditorContext context)
	{
	}
}
/// <summary>
/// Text style whose colors are stored raw and passed through the shared Map on every read.
/// </summary>
public sealed class CellStyle
{
	private readonly bool bold;

	private readonly bool italic;

	/// <summary>
	/// Static and shared by every instance. When set, both color getters return Map of the stored
	/// color, so replacing it restyles all existing styles at once.
	/// </summary>
	public static Func<Color, Color> Map;

	private Color backgroundColor = Color.Transparent;

	private Color foregroundColor = Color.Transparent;

	/// <summary>
	/// Each attribute missing from the element is inherited from parent, which is dereferenced for
	/// every missing attribute. A color that is neither hex nor system-color text also falls back
	/// to the parent. Parent colors are read from the raw fields, so Map is not applied twice.
	/// </summary>
	public CellStyle(XmlElement element, CellStyle parent)
	{
		if (element.Attributes[StringTable.LookupString(2070971160)] != null)
		{
			// bool.Parse accepts only True or False, ignoring case, and throws on any other text.
			bold = bool.Parse(element.Attributes[StringTable.LookupString(2070971160)].InnerText);
		}
		else
		{
			bold = parent.Bold;
		}
		if (element.Attributes[StringTable.LookupString(2070971139)] != null)
		{
			italic = bool.Parse(element.Attributes[StringTable.LookupString(2070971139)].InnerText);
		}
		else
		{
			italic = parent.Italic;
		}
		if (element.Attributes[StringTable.LookupString(2071054474)] != null)
		{
			string foreground = element.Attributes[StringTable.LookupString(2071054474)].InnerText;
			// An empty attribute value throws here, because index 0 is read before any length
			// check.
			if (foreground[0] == '#')
			{
				foregroundColor = ParseHexColor(foreground);
			}
			else if (foreground.StartsWith(StringTable.LookupString(2070971184)))
			{
				// Drops the first 13 characters and passes the rest to ParseSystemColor.
				foregroundColor = ParseSystemColor(foreground.Substring(13));
			}
			else
			{
				foregroundColor = parent.foregroundColor;
			}
		}
		else
		{
			foregroundColor = parent.foregroundColor;
		}
		if (element.Attributes[StringTable.LookupString(2070971180)] != null)
		{
			string background = element.Attributes[StringTable.LookupString(2070971180)].InnerText;
			if (background[0] == '#')
			{
				backgroundColor = ParseHexColor(background);
				return;
			}
			if (background.StartsWith(StringTable.LookupString(2070971184)))
			{
				backgroundColor = ParseSystemColor(background.Substring(13));
				return;
			}
			backgroundColor = parent.backgroundColor;
		}
		else
		{
			backgroundColor = parent.backgroundColor;
		}
	}

	/// <summary>
	/// Parentless form: missing flags stay false and missing colors stay Transparent. A color that
	/// is neither hex nor system-color text is looked up by reflection as a static Color property,
	/// so Red yields Color.Red and an unknown name throws.
	/// </summary>
	public CellStyle(XmlElement element)
	{
		if (element.Attributes[StringTable.LookupString(2070971160)] != null)
		{
			bold = bool.Parse(element.Attributes[StringTable.LookupString(2070971160)].InnerText);
		}
		if (element.Attributes[StringTable.LookupString(2070971139)] != null)
		{
			italic = bool.Parse(element.Attributes[StringTable.LookupString(2070971139)].InnerText);
		}
		if (element.Attributes[StringTable.LookupString(2071054474)] != null)
		{
			string foreground = element.Attributes[StringTable.LookupString(2071054474)].InnerText;
			if (foreground[0] == '#')
			{
				foregroundColor = ParseHexColor(foreground);
			}
			else if (foreground.StartsWith(StringTable.LookupString(2070971184)))
			{
				foregroundColor = ParseSystemColor(foreground.Substring(13));
			}
			else
			{
				foregroundColor = (Color)typeof(Color).InvokeMember(foreground, BindingFlags.GetProperty, null, Color, new object[0]);
			}
		}
		else
		{
			foregroundColor = Color.Transparent;
		}
		if (element.Attributes[StringTable.LookupString(2070971180)] != null)
		{
			string background = element.Attributes[StringTable.LookupString(2070971180)].InnerText;
			if (background[0] == '#')
			{
				backgroundColor = ParseHexColor(background);
				return;
			}
			if (background.StartsWith(StringTable.LookupString(2070971184)))
			{
				backgroundColor = ParseSystemColor(background.Substring(13));
				return;
			}
			backgroundColor = (Color)typeof(Color).InvokeMember(background, BindingFlags.GetProperty, null, Color, new object[0]);
		}
	}

	public CellStyle(Color color, bool bold = false, bool italic = false)
	{
		foregroundColor = color;
		this.bold = bold;
		this.italic = italic;
	}

	public CellStyle(Color color, Color background, bool bold = false, bool italic = false)
	{
		foregroundColor = color;
		backgroundColor = background;
		this.bold = bold;
		this.italic = italic;
	}

	public CellStyle()
	{
	}

	/// <summary>
	/// Compares the mapped color, so the result depends on Map as well as on the stored value.
	/// </summary>
	public bool HasForeground => Color != Color.Transparent;

	public bool HasBackground => BackgroundColor != Color.Transparent;

	public bool Bold => bold;

	public bool Italic => italic;

	public Color BackgroundColor
	{
		get
		{
			if (Map != null)
			{
				return Map(backgroundColor);
			}
			return backgroundColor;
		}
	}

	public Color Color
	{
		get
		{
			if (Map != null)
			{
				return Map(foregroundColor);
			}
			return foregroundColor;
		}
	}

	/// <summary>
	/// Splits on '*'. The first part names a SystemColors property, and an optional second part is
	/// a percentage that scales red, green and blue. Control*50 halves each channel. The result is
	/// built from three channels, so alpha becomes 255, and a factor that pushes a channel above
	/// 255 makes FromArgb throw.
	/// </summary>
	private Color ParseSystemColor(string text)
	{
		string[] parts = text.Split('*');
		Color color = (Color)typeof(SystemColors).GetProperty(parts[0], BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public).GetValue(null, null);
		if (parts.Length == 2)
		{
			double factor = double.Parse(parts[1]) / 100.0;
			color = Color.FromArgb((int)((double)(int)color.R * factor), (int)((double)(int)color.G * factor), (int)((double)(int)color.B * factor));
		}
		return color;
	}

	/// <summary>
	/// Reads #RRGGBB with alpha 255, or #AARRGGBB when the text is longer than 7 characters:
	/// #80FF0000 gives alpha 128, red 255, green 0 and blue 0.
	/// </summary>
	private static Color ParseHexColor(string text)
	{
		int a = 255;
		int num = 0;
		if (text.Length > 7)
		{
			num = 2;
			a = int.Parse(text.Substring(1, 2), NumberStyles.HexNumber);
		}
		int r = int.Parse(text.Substring(1 + num, 2), NumberStyles.HexNumber);
		int g = int.Parse(text.Substring(3 + num, 2), NumberStyles.HexNumber);
		int b = int.Parse(text.Substring(5 + num, 2), NumberStyles.HexNumber);
		return Color.FromArgb(a, r, g, b);
	}
}
/// <summary>
/// Base for typed value holders. Kind is an integer tag that AssignFrom implementations switch on
/// to cast the source to its concrete class.
/// </summary>
internal abstract class ValueBase
{
	private Type dataType;

	public Type DataType
	{
		get
		{
			return dataType;
		}
		set
		{
			dataType = value;
		}
	}

	public abstract object BoxedValue { get; }

	public abstract int Kind { get; }

	public abstract void SetValue(object value);

	public abstract ValueBase AssignFrom(ValueBase source);

	public abstract ValueBase Clone();

	protected ValueBase()
	{
	}
}
internal sealed class CharValue : ValueBase
{
	private byte current;

	public CharValue()
	{
	}

	public byte Value
	{
		get
		{
			return current;
		}
		set
		{
			current = value;
		}
	}

	/// <summary>
	/// New holder with the same byte and DataType.
	/// </summary>
	public override ValueBase Clone()
	{
		CharValue copy = new CharValue();
		copy.Value = current;
		copy.DataType = DataType;
		return copy;
	}

	public override object BoxedValue
	{
		get
		{
			return Value;
		}
	}

	/// <summary>
	/// Boxed numbers must be unboxed to their exact type before the byte cast, because unboxing to
	/// a different type throws. In an unchecked context the cast keeps only the low 8 bits, so 300
	/// becomes 44. Anything else goes through Convert.ToByte, which throws on values outside 0–255.
	/// </summary>
	public override void SetValue(object value)
	{
		if (value is short)
		{
			Value = (byte)(short)value;
			return;
		}
		if (value is int)
		{
			Value = (byte)(int)value;
			return;
		}
		if (value is long)
		{
			Value = (byte)(long)value;
			return;
		}
		if (value is ushort)
		{
			Value = (byte)(ushort)value;
			return;
		}
		if (value is uint)
		{
			Value = (byte)(uint)value;
			return;
		}
		if (value is ulong)
		{
			Value = (byte)(ulong)value;
			return;
		}
		if (value is float)
		{
			Value = (byte)(float)value;
			return;
		}
		if (value is double)
		{
			Value = (byte)(double)value;
			return;
		}
		Value = Convert.ToByte(value);
	}

	public override int Kind
	{
		get
		{
			return 22;
		}
	}

	/// <summary>
	/// Copies DataType, then converts the source's value by its Kind tag. A Kind not listed throws
	/// ArgumentOutOfRangeException, and a tag that does not match the source's class makes the cast
	/// throw. Returns this so calls can be chained.
	/// </summary>
	public override ValueBase AssignFrom(ValueBase source)
	{
		DataType = source.DataType;
		switch (source.Kind)
		{
		case 2:
			// Convert.ToByte maps true to 1 and false to 0.
			Value = Convert.ToByte(((BoolValue)source).Value);
			break;
		case 22:
			Value = ((CharValue)source).Value;
			break;
		case 15:
			Value = (byte)((Int16Value)source).ShortValue;
			break;
		case 7:
			Value = (byte)((IntegerValue)source).GetValue();
			break;
		case 11:
			Value = (byte)((Int64Variant)source).GetValue();
			break;
		case 9:
			Value = (byte)((ByteValue)source).GetValue();
			break;
		case 24:
			Value = Convert.ToByte(((DoubleValue2)source).GetValue());
			break;
		case 17:
			Value = (byte)((DoubleValue)source).Value();
			break;
		case 10:
			Value = (byte)((FloatValue)source).GetValue();
			break;
		case 14:
			Value = (byte)(int)((PointerValue)source).GetValue();
			break;
		case 8:
			Value = (byte)(uint)((UIntPtrValue)source).GetPointerValue();
			break;
		case 0:
			Value = (byte)((UInt16Variant)source).GetValue();
			break;
		case 21:
			Value = (byte)((UIntValue)source).GetValue();
			break;
		case 19:
			Value = (byte)((UnsignedLongValue)source).GetValue();
			break;
		case 4:
			Value = Convert.ToByte(((ObjectValue)source).GetValue());
			break;
		default:
			throw new ArgumentOutOfRangeException();
		}
		return this;
	}
}
/// <summary>
/// Editable byte list that marks itself changed on every edit and notifies listeners about content
/// and length changes.
/// </summary>
public sealed class ByteBuffer2 : IByteStream
{
	private bool hasChanges;

	private List<byte> bytes;

	private EventHandler changed;

	private EventHandler lengthChanged;

	public ByteBuffer2(byte[] data)
		: this(new List<byte>(data))
	{
	}

	/// <summary>
	/// Keeps the caller's list itself, so edits made directly to that list raise no events and
	/// leave hasChanges untouched. The byte[] constructor wraps a new list instead.
	/// </summary>
	public ByteBuffer2(List<byte> data)
	{
		bytes = data;
	}

	private void OnChanged(EventArgs e)
	{
		// Set before the handlers run, so a handler already sees HasChanges return true.
		hasChanges = true;
		if (changed != null)
		{
			changed(this, e);
		}
	}

	private void OnLengthChanged(EventArgs e)
	{
		if (lengthChanged != null)
		{
			lengthChanged(this, e);
		}
	}

	public List<byte> GetBytes()
	{
		return bytes;
	}

	public bool HasChanges()
	{
		return hasChanges;
	}

	/// <summary>
	/// Only clears the flag; no event is raised.
	/// </summary>
	public void ApplyChanges()
	{
		hasChanges = false;
	}

	/// <summary>
	/// Lock-free add: combines the handler with a snapshot and retries if another thread changed
	/// the delegate between the read and CompareExchange.
	/// </summary>
	public void AddChanged(EventHandler handler)
	{
		EventHandler current = changed;
		EventHandler eventHandler;
		do
		{
			eventHandler = current;
			EventHandler value = (EventHandler)Delegate.Combine(eventHandler, handler);
			current = Interlocked.CompareExchange(ref changed, value, eventHandler);
		}
		while (current != eventHandler);
	}

	/// <summary>
	/// Same retry loop as AddChanged, removing the handler instead.
	/// </summary>
	public void RemoveChanged(EventHandler handler)
	{
		EventHandler current = changed;
		EventHandler eventHandler;
		do
		{
			eventHandler = current;
			EventHandler value = (EventHandler)Delegate.Remove(eventHandler, handler);
			current = Interlocked.CompareExchange(ref changed, value, eventHandler);
		}
		while (current != eventHandler);
	}

	/// <summary>
	/// Subscribe and Unsubscribe manage the length-changed handlers with the same retry loop.
	/// </summary>
	public void Subscribe(EventHandler handler)
	{
		EventHandler current = lengthChanged;
		EventHandler eventHandler;
		do
		{
			eventHandler = current;
			EventHandler value = (EventHandler)Delegate.Combine(eventHandler, handler);
			current = Interlocked.CompareExchange(ref lengthChanged, value, eventHandler);
		}
		while (current != eventHandler);
	}

	public void Unsubscribe(EventHandler handler)
	{
		EventHandler current = lengthChanged;
		EventHandler eventHandler;
		do
		{
			eventHandler = current;
			EventHandler value = (EventHandler)Delegate.Remove(eventHandler, handler);
			current = Interlocked.CompareExchange(ref lengthChanged, value, eventHandler);
		}
		while (current != eventHandler);
	}

	public byte ReadByte(long index)
	{
		return bytes[(int)index];
	}

	public void WriteByte(long index, byte value)
	{
		bytes[(int)index] = value;
		OnChanged(EventArgs.Empty);
	}

	/// <summary>
	/// Removes bytes rather than writing them: count is the smaller of the current length and
	/// length, starting at max(0, index). With 10 bytes, index 8 and length 5, it tries to remove 5
	/// bytes from position 8, and RemoveRange throws because only 2 remain.
	/// </summary>
	public void WriteInt64(long index, long length)
	{
		int start = (int)Math.Max(0L, index);
		int count = (int)Math.Min((int)Length, length);
		bytes.RemoveRange(start, count);
		// Length listeners run before content listeners, the same order WriteBytes uses.
		OnLengthChanged(EventArgs.Empty);
		OnChanged(EventArgs.Empty);
	}

	public void WriteBytes(long index, byte[] data)
	{
		// Inserts data before index; an index equal to Length appends.
		bytes.InsertRange((int)index, data);
		OnLengthChanged(EventArgs.Empty);
		OnChanged(EventArgs.Empty);
	}

	public long Length
	{
		get
		{
			return bytes.Count;
		}
	}

	public bool SupportsWriteByte()
	{
		return true;
	}

	public bool SupportsInsertBytes()
	{
		return true;
	}

	public bool SupportsDeleteBytes()
	{
		return true;
	}
}
/// <summary>
/// Record that owns named child blocks and reads and writes them as one length-prefixed unit.
/// </summary>
public sealed class PrimaryEntry : RecordBase
{
	private Dictionary<string, ConfigurationBlock> tables = new Dictionary<string, ConfigurationBlock>();

	public PrimaryEntry()
		: base(StringTable.LookupString(2071045028))
	{
		// A new entry gets wType 1; entries read from memory take it from the native header.
		header.wType = 1;
	}

	internal PrimaryEntry(IntPtr address)
	{
		ReadFromNative(address);
	}

	public Dictionary<string, ConfigurationBlock> GetTables()
	{
		return tables;
	}

	/// <summary>
	/// The base call reads this record's own header and returns where the children start. Children
	/// are read until wLength bytes from address are consumed, and each child begins at the
	/// previous child's end aligned up to 4 bytes. A repeated child name makes Dictionary.Add
	/// throw.
	/// </summary>
	internal override IntPtr ReadFromNative(IntPtr address)
	{
		// Clears first, so rereading does not mix old and new children.
		tables.Clear();
		IntPtr intPtr = base.ReadFromNative(address);
		while (intPtr.ToInt64() < address.ToInt64() + header.wLength)
		{
			ConfigurationBlock configurationBlock = new ConfigurationBlock(intPtr);
			tables.Add(configurationBlock.GetName(), configurationBlock);
			intPtr = BinaryHelpers.AlignUp4(intPtr.ToInt64() + configurationBlock.GetHeader().wLength);
		}
		// Returns the end computed from wLength, not the last child's aligned end, so the caller
		// continues right after this record.
		return new IntPtr(address.ToInt64() + (long)header.wLength);
	}

	internal override void WriteTo(BinaryWriter writer)
	{
		long position = writer.BaseStream.Position;
		base.WriteTo(writer);
		Dictionary<string, ConfigurationBlock>.Enumerator enumerator = tables.GetEnumerator();
		while (enumerator.MoveNext())
		{
			enumerator.Current.Value.WriteTo(writer);
		}
		// The length is known only after the children are written, so it is patched in at the
		// start position, excluding the padding added next. A record starting at 100 and ending at
		// 160 passes a count of 60 with position 100.
		BinaryHelpers.WriteUInt16At(writer, writer.BaseStream.Position - position, position);
		BinaryHelpers.PadStreamTo4(writer);
	}

	public ConfigurationBlock GetFirstTable()
	{
		using (Dictionary<string, ConfigurationBlock>.Enumerator enumerator = tables.GetEnumerator())
		{
			if (enumerator.MoveNext())
			{
				return enumerator.Current.Value;
			}
		}
		return null;
	}

	/// <summary>
	/// Reads and writes keys of the first child table only. With no children, GetFirstTable returns
	/// null and the access throws NullReferenceException.
	/// </summary>
	public string this[string key]
	{
		get
		{
			return GetFirstTable()[key];
		}
		set
		{
			GetFirstTable()[key] = value;
		}
	}

	/// <summary>
	/// Children are indented one level deeper than this record's own lines.
	/// </summary>
	public override string ToDisplayString(int indent)
	{
		StringBuilder stringBuilder = new StringBuilder();
		stringBuilder.AppendLine(string.Format(StringTable.LookupString(2071043428), new string(' ', indent)));
		stringBuilder.AppendLine(string.Format(StringTable.LookupString(2071048713), new string(' ', indent + 1), name));
		foreach (ConfigurationBlock value in tables.Values)
		{
			stringBuilder.Append(value.ToDisplayString(indent + 1));
		}
		stringBuilder.AppendLine(string.Format(StringTable.LookupString(2071043435), new string(' ', indent)));
		return stringBuilder.ToString();
	}
}
/// <summary>
/// Node of a parsed tree whose text form is built from prefix, local name, negation and modifier;
/// Children are not part of that text.
/// </summary>
public sealed class TreeItem
{
	public bool Negated;

	public string Modifier;

	public string ModifierArgument;

	public string Prefix = string.Empty;

	public string LocalName = string.Empty;

	public List<TreeItem> Children = new List<TreeItem>();

	public TreeItem()
	{
	}

	public string ToDisplayString()
	{
		// Prefix and name are joined by a looked-up separator only when Prefix is non-empty;
		// otherwise the local name stands alone.
		string text = ((!string.IsNullOrEmpty(Prefix)) ? (Prefix + StringTable.LookupString(2071040393) + LocalName) : LocalName);
		if (Negated)
		{
			text = StringTable.LookupString(2071067130) + text;
		}
		// The modifier and its argument are appended inside looked-up delimiters. ModifierArgument
		// is used even when null, which string concatenation treats as empty.
		if (!string.IsNullOrEmpty(Modifier))
		{
			text = text + StringTable.LookupString(2071051565) + Modifier + StringTable.LookupString(2071067117) + ModifierArgument + StringTable.LookupString(2071051978);
		}
		return text;
	}
}
