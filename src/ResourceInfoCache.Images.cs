using System;
using System.Collections.Concurrent;
using System.IO;

public static partial class ResourceInfoCache
{
	/// <summary>
	/// Index of the image that gets a path when an entry's images are not numbered: the first.
	/// </summary>
	public const int UnnumberedImageIndex = 0;

	private static readonly ConcurrentDictionary<ushort, byte[][]> ImageCache = new ConcurrentDictionary<ushort, byte[][]>();

	/// <summary>
	/// The images last written for a language by <see cref="WriteImages"/>, or null when none were.
	/// </summary>
	public static byte[][] GetWrittenImages(ushort language, out int count)
	{
		byte[][] images;
		if (!ImageCache.TryGetValue(language, out images))
		{
			count = 0;
			return null;
		}
		count = images.Length;
		return images;
	}

	/// <summary>
	/// Writes the entry's images to the paths given (a null path skips that image), the entry's
	/// own data to <paramref name="path"/>, and remembers the images under the entry's language.
	/// For an icon or cursor group the images are its member resources.
	/// </summary>
	public static void WriteImages(string path, ResourceEntry5 entry, string[] imagePaths)
	{
		byte[][] images = GetImages(entry);
		for (int i = 0; i < imagePaths.Length && i < images.Length; i++)
		{
			if (imagePaths[i] != null)
			{
				File.WriteAllBytes(imagePaths[i], images[i]);
			}
		}
		File.WriteAllBytes(path, entry.GetData());
		ImageCache[entry.GetOriginalLanguageId()] = images;
	}

	private static byte[][] GetImages(ResourceEntry5 entry)
	{
		if (!entry.IsIconOrCursorGroup)
		{
			return new byte[][] { entry.GetData() };
		}
		ResourceId memberType = new ResourceId(entry.GetResourceType() == Win32Resources.ResourceTypes.RT_GROUP_CURSOR ? Win32Resources.ResourceTypes.RT_CURSOR : Win32Resources.ResourceTypes.RT_ICON);
		var ids = IconCodec.ReadGroupIconIds(entry.GetData());
		var images = new System.Collections.Generic.List<byte[]>();
		foreach (ushort id in ids)
		{
			ResourceEntry5 member = entry.GetProject().FindEntry(memberType, new ResourceId((uint)id), entry.GetLanguage()) ?? entry.GetProject().FindEntry(memberType, new ResourceId((uint)id), null);
			if (member != null)
			{
				images.Add(member.GetData());
			}
		}
		return images.ToArray();
	}
}
