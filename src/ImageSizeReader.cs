using System;
using System.Drawing;

/// <summary>
/// Reads the pixel size of an image resource from its headers, for the tree labels.
/// </summary>
public static class ImageSizeReader
{
    /// <summary>
    /// Null when the entry is no image or its header cannot be read. A group gives the size of its
    /// largest member.
    /// </summary>
    public static string GetResourceSize(ResourceEntry5 entry)
    {
        Size size = ReadSize(entry);
        return size.IsEmpty ? null : string.Format(StringTable.Get(2071066664), size.Width, size.Height);
    }

    private static Size ReadSize(ResourceEntry5 entry)
    {
        byte[] data = entry.GetData();
        if (data == null)
        {
            return Size.Empty;
        }
        try
        {
            switch (entry.GetResourceType())
            {
                case Win32Resources.ResourceTypes.RT_ICON:
                    return IconCodec.GetImageSize(data);
                case Win32Resources.ResourceTypes.RT_CURSOR:
                    // Cursor data starts with the hotspot, which ParseCursorEntry strips.
                    return IconCodec.GetImageSize(IconCodec.ParseCursorEntry(data).Data);
                case Win32Resources.ResourceTypes.RT_BITMAP:
                    // A bitmap's height is not doubled for a mask, unlike an icon's; a negative
                    // height marks a top-down image.
                    PageMargins info = IconCodec.ParseImageInfo(data);
                    return new Size(info.TopMargin, Math.Abs(info.RightMargin));
                case Win32Resources.ResourceTypes.RT_GROUP_ICON:
                case Win32Resources.ResourceTypes.RT_GROUP_CURSOR:
                    Size largest = Size.Empty;
                    foreach (ItemEntry member in ResourceImageHelper.GetIconEntries(entry))
                    {
                        Size memberSize = new Size(member.Definition.GetWidth(), member.Definition.GetHeight());
                        if (memberSize.Width * memberSize.Height > largest.Width * largest.Height)
                        {
                            largest = memberSize;
                        }
                    }
                    return largest;
            }
            if (!ResourceImageHelper.IsStandardImage(entry))
            {
                return Size.Empty;
            }
            ImageMagick.MagickImageInfo imageInfo = new ImageMagick.MagickImageInfo(data);
            return new Size((int)imageInfo.Width, (int)imageInfo.Height);
        }
        catch (ArgumentException)
        {
            return Size.Empty;
        }
        catch (ImageMagick.MagickException)
        {
            return Size.Empty;
        }
    }
}
