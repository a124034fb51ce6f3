/*
 * Decides which paths the program can open and maps file extensions to Win32 resource types. It
 * also converts files, or other resources, into entries of a ResourceDocument. Plain types go into
 * one entry. An icon or cursor group is split into one member entry per image under fresh numeric
 * ids, plus a group entry written by IconCodec.WriteIconFile. Replacing or deleting a group marks
 * its old members unless another live group of the same type still lists them, and group changes
 * run between document.BeginBatch and EndBatch.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;

public static partial class FileSearch
{
	/// <summary>
	/// IsExecutableFile looks this up with the path's lowercased extension and an exact comparison;
	/// a file whose extension is not listed can still pass by its header bytes.
	/// </summary>
	public static readonly string[] ExecutableExtensions = new string[]
	{
		StringTable.epw(2071029238),
		StringTable.epw(2071029241),
		StringTable.epw(2071029228),
		StringTable.epw(2071029015),
		StringTable.epw(2071029018),
		StringTable.epw(2071029005),
		StringTable.epw(2071025711),
		StringTable.epw(2071025746),
		StringTable.epw(2071029040),
		StringTable.epw(2071029051),
		StringTable.epw(2071029037)
	};

	/// <summary>
	/// Kept largest first: LoadIconImages filters it in this order, so images rendered from a
	/// picture come out in the same largest-first order that OrderBySize gives icon files.
	/// </summary>
	private static readonly ushort[] IconSizes = new ushort[]
	{
		256,
		48,
		32,
		16
	};

	public static string ImageFileFilter()
	{
		return LocalizedStrings.asm();
	}

	public static string IconFileFilter()
	{
		return LocalizedStrings.asl();
	}

	public static string ExecutableFileFilter()
	{
		return LocalizedStrings.asn();
	}

	public static string ResourceFileFilter()
	{
		return LocalizedStrings.aso();
	}

	/// <summary>
	/// Runs the executable test first, which may open the file; the second test only compares the
	/// extension.
	/// </summary>
	public static bool IsSupportedFile(string path)
	{
		return FileSearch.IsExecutableFile(path) || FileSearch.IsFileWithExtension(path);
	}

	public static bool IsFileWithExtension(string path)
	{
		// Null, empty and folder paths are rejected before the extension is examined, so a folder
		// whose name ends in a matching extension does not count.
		if (string.IsNullOrEmpty(path) || Directory.Exists(path))
		{
			return false;
		}
		return string.Equals(Path.GetExtension(path), StringTable.epw(2071048408), StringComparison.OrdinalIgnoreCase);
	}

	public static bool IsExecutableFile(string path)
	{
		if (string.IsNullOrEmpty(path) || Directory.Exists(path))
		{
			return false;
		}
		if (FileSearch.ExecutableExtensions.Contains(Path.GetExtension(path).ToLowerInvariant()))
		{
			return true;
		}
		try
		{
			// Falls back to the file header: true only if the first two bytes are 77 and 90, ASCII
			// "MZ", the signature at the start of DOS and PE executables. A file shorter than two
			// bytes makes ReadByte return -1 and so gives false.
			using (FileStream fileStream = File.OpenRead(path))
			{
				return fileStream.ReadByte() == 77 && fileStream.ReadByte() == 90;
			}
		}
		catch (IOException)
		{
		}
		catch (UnauthorizedAccessException)
		{
		}
		// Files that cannot be opened, through I/O errors or missing permission, count as not
		// executable instead of throwing.
		return false;
	}

	/// <summary>
	/// Maps the lowercased extension to a resource type: some extensions give a standard Win32
	/// type, others a named type built from a string, and any unmatched extension falls back to
	/// RT_RCDATA. The path must not be null, since Path.GetExtension then returns null and
	/// ToLowerInvariant throws.
	/// </summary>
	public static ResourceId GetResourceTypeForPath(string path)
	{
		string text = Path.GetExtension(path).ToLowerInvariant();
		if (text == StringTable.epw(2071061349))
		{
			return new ResourceId(Win32Resources.ResourceTypes.RT_GROUP_ICON);
		}
		if (text == StringTable.epw(2071061352))
		{
			return new ResourceId(Win32Resources.ResourceTypes.RT_GROUP_CURSOR);
		}
		if (text == StringTable.epw(2071003960))
		{
			return new ResourceId(Win32Resources.ResourceTypes.RT_ANICURSOR);
		}
		if (text == StringTable.epw(2071061250) || text == StringTable.epw(2071061301))
		{
			return new ResourceId(Win32Resources.ResourceTypes.RT_BITMAP);
		}
		if (text == StringTable.epw(2071003994))
		{
			return new ResourceId(Win32Resources.ResourceTypes.RT_MANIFEST);
		}
		if (text == StringTable.epw(2071003990) || text == StringTable.epw(2071029072))
		{
			return new ResourceId(Win32Resources.ResourceTypes.RT_HTML);
		}
		if (text == StringTable.epw(2071003939))
		{
			return new ResourceId(Win32Resources.ResourceTypes.RT_FONT);
		}
		if (text == StringTable.epw(2071050312))
		{
			return new ResourceId(StringTable.epw(2071027322));
		}
		if (text == StringTable.epw(2071061335))
		{
			return new ResourceId(StringTable.epw(2071029083));
		}
		if (text == StringTable.epw(2071061304) || text == StringTable.epw(2071061283))
		{
			return new ResourceId(StringTable.epw(2071029069));
		}
		if (text == StringTable.epw(2071004029))
		{
			return new ResourceId(StringTable.epw(2071025190));
		}
		if (text == StringTable.epw(2071004011))
		{
			return new ResourceId(StringTable.epw(2071004000));
		}
		if (text == StringTable.epw(2071006337))
		{
			return new ResourceId(StringTable.epw(2071063566));
		}
		return new ResourceId(Win32Resources.ResourceTypes.RT_RCDATA);
	}

	/// <summary>
	/// True for RT_GROUP_ICON and RT_GROUP_CURSOR only; named types fail TryGetResourceType and
	/// give false. isCursor becomes true only for the cursor group, because the assignment inside
	/// the expression is reached only when the type is not RT_GROUP_ICON.
	/// </summary>
	private static bool IsIconGroupType(ResourceId type, out bool isCursor)
	{
		isCursor = false;
		Win32Resources.ResourceTypes resourceTypes;
		return type.TryGetResourceType(out resourceTypes) && (resourceTypes == Win32Resources.ResourceTypes.RT_GROUP_ICON || ((isCursor = (resourceTypes == Win32Resources.ResourceTypes.RT_GROUP_CURSOR)) && true));
	}

	/// <summary>
	/// Turns a file into the bytes of one resource entry. Named types, and standard types with no
	/// case below, get the file bytes unchanged. Icon and cursor groups throw, because they need
	/// several entries and go through ReplaceResource or SetIconFromFile instead.
	/// </summary>
	public static byte[] ConvertResourceFile(ResourceId type, string path)
	{
		byte[] array = File.ReadAllBytes(path);
		Win32Resources.ResourceTypes resourceTypes;
		if (!type.TryGetResourceType(out resourceTypes))
		{
			return array;
		}
		byte[] result;
		switch (resourceTypes)
		{
		case Win32Resources.ResourceTypes.RT_ICON:
		{
			bool flag;
			// An icon container contributes its largest image only. Anything else is loaded as a
			// picture and rendered as one square image whose side is the larger dimension capped
			// at 256: 600x400 gives 256, and 40x20 gives 40.
			if (IconCodec.IsValidIconFile(array, out flag))
			{
				return Enumerable.First<IconImage2>(FileSearch.OrderBySize(IconCodec.ReadIconFile(array, out flag))).Data;
			}
			Bitmap bitmap = ResourceImageHelper.LoadImageFile(path);
			try
			{
				result = FileSearch.CreateIconImage(bitmap, Math.Min(256, Math.Max(bitmap.Width, bitmap.Height))).Data;
			}
			finally
			{
				if (bitmap != null)
				{
					bitmap.Dispose();
				}
			}
			break;
		}
		case Win32Resources.ResourceTypes.RT_CURSOR:
		{
			bool flag2;
			// The chosen image is passed through FormatCursorEntry; a picture that is not a cursor
			// file is always rendered at 32 pixels.
			if (IconCodec.IsValidIconFile(array, out flag2))
			{
				return IconCodec.FormatCursorEntry(Enumerable.First<IconImage2>(FileSearch.OrderBySize(IconCodec.ReadIconFile(array, out flag2))));
			}
			Bitmap bitmap2 = ResourceImageHelper.LoadImageFile(path);
			try
			{
				result = IconCodec.FormatCursorEntry(FileSearch.CreateIconImage(bitmap2, 32));
			}
			finally
			{
				if (bitmap2 != null)
				{
					bitmap2.Dispose();
				}
			}
			break;
		}
		case Win32Resources.ResourceTypes.RT_BITMAP:
		{
			// A BMP file goes through RemoveBitmapFileHeader; any other picture is decoded and
			// converted through BitmapToDib.
			if (IconCodec.IsBitmapFile(array))
			{
				return IconCodec.RemoveBitmapFileHeader(array);
			}
			Bitmap bitmap3 = ResourceImageHelper.LoadImageFile(path);
			try
			{
				result = IconCodec.BitmapToDib(bitmap3);
			}
			finally
			{
				if (bitmap3 != null)
				{
					bitmap3.Dispose();
				}
			}
			break;
		}
		case Win32Resources.ResourceTypes.RT_GROUP_CURSOR:
		case Win32Resources.ResourceTypes.RT_GROUP_ICON:
			throw new InvalidOperationException(StringTable.epw(2071029104));
		default:
			result = array;
			break;
		}
		return result;
	}

	/// <summary>
	/// Sorts largest width first, then by bit depth descending, so First() gives the largest image.
	/// </summary>
	private static IEnumerable<IconImage2> OrderBySize(IEnumerable<IconImage2> images)
	{
		// Ties on both keys keep their input order, since LINQ ordering is stable.
		return Enumerable.ThenByDescending<IconImage2, int>(Enumerable.OrderByDescending<IconImage2, int>(images, (IconImage2 image) => image.GetWidth()), (IconImage2 image) => (int)image.GetBitDepth());
	}

	/// <summary>
	/// Renders source into a new size-by-size bitmap, encodes it, and disposes only the resized
	/// copy, so the caller still owns source. BitmapToImageBytes gets true only for sizes of 256
	/// and above.
	/// </summary>
	private static IconImage2 CreateIconImage(Bitmap source, int size)
	{
		Bitmap bitmap = ResourceImageHelper.ResizeBitmap(source, size, size);
		IconImage2 result;
		try
		{
			result = new IconImage2
			{
				Data = IconCodec.BitmapToImageBytes(bitmap, size >= 256)
			};
		}
		finally
		{
			if (bitmap != null)
			{
				bitmap.Dispose();
			}
		}
		return result;
	}

	/// <summary>
	/// Builds the images a new icon or cursor group will hold. An icon container yields all of its
	/// images, largest first, and throws InvalidDataException if it has none. Any other file is
	/// loaded as a picture.
	/// </summary>
	private static List<IconImage2> LoadIconImages(string path, bool isCursor)
	{
		byte[] array = File.ReadAllBytes(path);
		bool flag;
		if (IconCodec.IsValidIconFile(array, out flag))
		{
			List<IconImage2> list = Enumerable.ToList<IconImage2>(FileSearch.OrderBySize(IconCodec.ReadIconFile(array, out flag)));
			if (list.Count == 0)
			{
				throw new InvalidDataException(StringTable.epw(2071029429));
			}
			return list;
		}
		else
		{
			List<IconImage2> result;
			using (Bitmap bitmap = ResourceImageHelper.LoadImageFile(path))
			{
				// For icons, keeps each of 256, 48, 32 and 16 that does not exceed the larger
				// side: a 100x60 picture gives 48, 32 and 16. A picture under 16 pixels on both
				// sides gives an empty list without throwing. Cursors always get one 32-pixel
				// image.
				int dimension = Math.Max(bitmap.Width, bitmap.Height);
				IEnumerable<ushort> enumerable;
				if (!isCursor)
				{
					enumerable = Enumerable.Where<ushort>(FileSearch.IconSizes, (ushort size) => (int)size <= dimension);
				}
				else
				{
					enumerable = new ushort[]
					{
						32
					};
				}
				// ToList must run inside the using block: Select is lazy, and its lambda reads
				// bitmap, which is disposed when the block ends.
				result = Enumerable.ToList<IconImage2>(Enumerable.Select<ushort, IconImage2>(enumerable, (ushort size) => FileSearch.CreateIconImage(bitmap, (int)size)));
			}
			return result;
		}
	}

	/// <summary>
	/// For group types, all images are loaded and the existing-entry check is made before anything
	/// is added, so either failure leaves the document unchanged. The member entries and the group
	/// entry are then added in one batch, which EndBatch closes even if an add throws.
	/// </summary>
	public static ResourceEntry5 ReplaceResource(ResourceDocument document, ResourceId type, ResourceId name, ushort language, string path)
	{
		bool flag;
		if (!FileSearch.IsIconGroupType(type, out flag))
		{
			return document.AddEntry(type, name, language, FileSearch.ConvertResourceFile(type, path));
		}
		List<IconImage2> list = FileSearch.LoadIconImages(path, flag);
		if (document.FindEntry(type, name, language) != null)
		{
			throw new InvalidOperationException(string.Format(StringTable.epw(2071003276), ResourceNames.GetTypeName(type), name, language));
		}
		document.BeginBatch();
		ResourceEntry5 result;
		try
		{
			List<KeyValuePair<ushort, IconImage2>> list2 = FileSearch.BuildIconEntries(document, list, flag, language);
			result = document.AddEntry(type, name, language, IconCodec.WriteIconFile(list2, flag));
		}
		finally
		{
			document.EndBatch();
		}
		return result;
	}

	/// <summary>
	/// Adds one member entry per image, in list order, under an id from GetNextFreeId, which is
	/// asked again after each member is added. Cursor members are stored through FormatCursorEntry
	/// and icon members as raw image data. The returned id and image pairs are what WriteIconFile
	/// turns into the group's data.
	/// </summary>
	private static List<KeyValuePair<ushort, IconImage2>> BuildIconEntries(ResourceDocument document, List<IconImage2> images, bool isCursor, ushort language)
	{
		ResourceId type = new ResourceId(isCursor ? Win32Resources.ResourceTypes.RT_CURSOR : Win32Resources.ResourceTypes.RT_ICON);
		List<KeyValuePair<ushort, IconImage2>> list = new List<KeyValuePair<ushort, IconImage2>>();
		foreach (IconImage2 iconImage in images)
		{
			ushort num = document.GetNextFreeId(type);
			document.AddEntry(type, new ResourceId((uint)num), language, isCursor ? IconCodec.FormatCursorEntry(iconImage) : iconImage.Data);
			list.Add(new KeyValuePair<ushort, IconImage2>(num, iconImage));
		}
		return list;
	}

	/// <summary>
	/// For groups, the members listed in the target's current data are marked first, then new
	/// members are added and the target's data is rewritten to list them, all in one batch.
	/// </summary>
	public static void SetIconFromFile(ResourceEntry5 target, string path)
	{
		bool flag;
		if (!FileSearch.IsIconGroupType(target.GetTypeId(), out flag))
		{
			target.SetData(FileSearch.ConvertResourceFile(target.GetTypeId(), path));
			return;
		}
		List<IconImage2> list = FileSearch.LoadIconImages(path, flag);
		ResourceDocument resourceDocument = target.GetProject();
		ResourceId type = new ResourceId(flag ? Win32Resources.ResourceTypes.RT_CURSOR : Win32Resources.ResourceTypes.RT_ICON);
		resourceDocument.BeginBatch();
		try
		{
			foreach (ushort num in IconCodec.ReadGroupIconIds(target.GetData()))
			{
				ushort id = num;
				// A member is marked only if no other live group of the same type still lists its id,
				// so members shared by several groups are kept.
				bool flag2 = Enumerable.Any<ResourceEntry5>(resourceDocument.GetLiveEntries(), (ResourceEntry5 entry) => entry != target && entry.GetTypeId().Equals(target.GetTypeId()) && IconCodec.ReadGroupIconIds(entry.GetData()).Contains(id));
				// Looks for the member in the group's language first, then in any language, so a
				// member stored under another language is still found.
				ResourceEntry5 resourceData = resourceDocument.FindEntry(type, new ResourceId((uint)id), target.GetLanguage()) ?? resourceDocument.FindEntry(type, new ResourceId((uint)id), default(ushort?));
				if (!flag2 && resourceData != null)
				{
					resourceData.Mark();
				}
			}
			List<KeyValuePair<ushort, IconImage2>> list2 = FileSearch.BuildIconEntries(resourceDocument, list, flag, target.GetLanguage());
			target.SetData(IconCodec.WriteIconFile(list2, flag));
		}
		finally
		{
			resourceDocument.EndBatch();
		}
	}

	/// <summary>
	/// Follows the same steps as ReplaceResource, but the images come from the members of the group
	/// in source rather than from a file; for non-group types, source's data is copied as is.
	/// </summary>
	public static ResourceEntry5 ReplaceResourceFromNode(ResourceDocument document, ResourceId type, ResourceId name, ushort language, ResourceEntry5 source)
	{
		bool flag;
		if (!FileSearch.IsIconGroupType(type, out flag))
		{
			return document.AddEntry(type, name, language, source.GetData());
		}
		List<IconImage2> list = FileSearch.ReadIconEntries(source, flag);
		if (document.FindEntry(type, name, language) != null)
		{
			throw new InvalidOperationException(string.Format(StringTable.epw(2071003276), ResourceNames.GetTypeName(type), name, language));
		}
		document.BeginBatch();
		ResourceEntry5 result;
		try
		{
			List<KeyValuePair<ushort, IconImage2>> list2 = FileSearch.BuildIconEntries(document, list, flag, language);
			result = document.AddEntry(type, name, language, IconCodec.WriteIconFile(list2, flag));
		}
		finally
		{
			document.EndBatch();
		}
		return result;
	}

	/// <summary>
	/// Follows the same steps as SetIconFromFile, with the images read from the members of source's
	/// group. They are read before target's old members are marked, so copying a group onto itself
	/// still finds its members.
	/// </summary>
	public static void CopyIconResources(ResourceEntry5 target, ResourceEntry5 source)
	{
		bool flag;
		if (!FileSearch.IsIconGroupType(target.GetTypeId(), out flag))
		{
			target.SetData(source.GetData());
			return;
		}
		List<IconImage2> list = FileSearch.ReadIconEntries(source, flag);
		ResourceDocument resourceDocument = target.GetProject();
		ResourceId type = new ResourceId(flag ? Win32Resources.ResourceTypes.RT_CURSOR : Win32Resources.ResourceTypes.RT_ICON);
		resourceDocument.BeginBatch();
		try
		{
			foreach (ushort num in IconCodec.ReadGroupIconIds(target.GetData()))
			{
				ushort id = num;
				bool flag2 = Enumerable.Any<ResourceEntry5>(resourceDocument.GetLiveEntries(), (ResourceEntry5 entry) => entry != target && entry.GetTypeId().Equals(target.GetTypeId()) && IconCodec.ReadGroupIconIds(entry.GetData()).Contains(id));
				ResourceEntry5 resourceData = resourceDocument.FindEntry(type, new ResourceId((uint)id), target.GetLanguage()) ?? resourceDocument.FindEntry(type, new ResourceId((uint)id), default(ushort?));
				if (!flag2 && resourceData != null)
				{
					resourceData.Mark();
				}
			}
			List<KeyValuePair<ushort, IconImage2>> list2 = FileSearch.BuildIconEntries(resourceDocument, list, flag, target.GetLanguage());
			target.SetData(IconCodec.WriteIconFile(list2, flag));
		}
		finally
		{
			resourceDocument.EndBatch();
		}
	}

	/// <summary>
	/// True only for RT_GROUP_ICON, RT_ANIICON, RT_GROUP_CURSOR, RT_ANICURSOR and RT_BITMAP; null,
	/// named types and the single RT_ICON and RT_CURSOR types give false.
	/// </summary>
	public static bool IsImageResourceType(ResourceId type)
	{
		if (type != null)
		{
			Win32Resources.ResourceTypes resourceTypes;
			if (type.TryGetResourceType(out resourceTypes))
			{
				switch (resourceTypes)
				{
				case Win32Resources.ResourceTypes.RT_GROUP_ICON:
				case Win32Resources.ResourceTypes.RT_ANIICON:
				case Win32Resources.ResourceTypes.RT_GROUP_CURSOR:
				case Win32Resources.ResourceTypes.RT_ANICURSOR:
				case Win32Resources.ResourceTypes.RT_BITMAP:
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Looks up each id in the group's data among RT_ICON or RT_CURSOR entries, in the group's
	/// language and then in any language. A missing member throws, and so does a group with no ids.
	/// Cursor members go through ParseCursorEntry; icon members are taken as raw data.
	/// </summary>
	private static List<IconImage2> ReadIconEntries(ResourceEntry5 group, bool isCursor)
	{
		ResourceId type = new ResourceId(isCursor ? Win32Resources.ResourceTypes.RT_CURSOR : Win32Resources.ResourceTypes.RT_ICON);
		List<IconImage2> list = new List<IconImage2>();
		foreach (ushort num in IconCodec.ReadGroupIconIds(group.GetData()))
		{
			ResourceEntry5 resourceData = group.GetProject().FindEntry(type, new ResourceId((uint)num), group.GetLanguage()) ?? group.GetProject().FindEntry(type, new ResourceId((uint)num), default(ushort?));
			if (resourceData == null)
			{
				throw new InvalidOperationException(StringTable.epw(2071029461) + num.ToString(CultureInfo.InvariantCulture) + StringTable.epw(2071029466));
			}
			List<IconImage2> list2 = list;
			IconImage2 item;
			if (!isCursor)
			{
				item = new IconImage2
				{
					Data = resourceData.GetData()
				};
			}
			else
			{
				item = IconCodec.ParseCursorEntry(resourceData.GetData());
			}
			list2.Add(item);
		}
		if (list.Count == 0)
		{
			throw new InvalidOperationException(StringTable.epw(2071029498));
		}
		return list;
	}

	/// <summary>
	/// Marks target and, for a group, each member that no other live group of the same type still
	/// lists. If the group's data cannot be parsed, the id list is empty and only the group itself
	/// is marked.
	/// </summary>
	public static void DeleteIconResources(ResourceEntry5 target)
	{
		bool flag;
		if (!FileSearch.IsIconGroupType(target.GetTypeId(), out flag))
		{
			target.Mark();
			return;
		}
		ResourceDocument resourceDocument = target.GetProject();
		ResourceId type = new ResourceId(flag ? Win32Resources.ResourceTypes.RT_CURSOR : Win32Resources.ResourceTypes.RT_ICON);
		List<ushort> list;
		try
		{
			list = IconCodec.ReadGroupIconIds(target.GetData());
		}
		catch (Exception)
		{
			list = new List<ushort>();
		}
		resourceDocument.BeginBatch();
		try
		{
			target.Mark();
			foreach (ushort num in list)
			{
				ushort id = num;
				// Unlike SetIconFromFile, this test does not skip target. It runs after
				// target.Mark(), so it relies on a marked entry no longer being returned by
				// GetLiveEntries; otherwise every member would look shared and stay.
				bool flag2 = Enumerable.Any<ResourceEntry5>(resourceDocument.GetLiveEntries(), (ResourceEntry5 entry) => entry.GetTypeId().Equals(target.GetTypeId()) && IconCodec.ReadGroupIconIds(entry.GetData()).Contains(id));
				ResourceEntry5 resourceData = resourceDocument.FindEntry(type, new ResourceId((uint)id), target.GetLanguage()) ?? resourceDocument.FindEntry(type, new ResourceId((uint)id), default(ushort?));
				if (!flag2 && resourceData != null)
				{
					resourceData.Mark();
				}
			}
		}
		finally
		{
			resourceDocument.EndBatch();
		}
	}

	/// <summary>
	/// Lists the supported files of a folder, or the path itself when it is a supported file.
	/// </summary>
	public static IEnumerable<string> EnumerateStrings(string path)
	{
		return new FileSearch.FileEnumerator(-2)
		{
			pathArgument = path
		};
	}
}
