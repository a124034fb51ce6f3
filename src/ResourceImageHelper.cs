/*
 * Static helpers that turn Win32 resource entries (bitmaps, icons, cursors, their group resources
 * and embedded image files) into Bitmaps, previews and exported files. Group resources are
 * resolved by GetIconEntries to child icon or cursor entries in the same project, and most
 * decoding paths try IconCodec first and fall back to ImageMagick through DecodePixels.
 * GetExportActions builds an ordered list of CommandDescriptors whose handlers are the private
 * Save methods. FindExportAction picks one of them, and ExtractResourcesParallel runs the chosen
 * handler for every live entry of a document on worker threads. Re-encoding always passes through
 * a PNG byte array produced by EncodeAsPng.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ImageMagick;
using Resource_Cracker.Services;

using Paths = System.IO.Path;
using ResourceTypes = Win32Resources.ResourceTypes;

public static class ResourceImageHelper
{
    /// <summary>
    /// Extension keys paired with ImageMagick formats. The order sets the order of the format
    /// export actions, and SaveImage and EncodeImage look formats up here by key.
    /// </summary>
    private static readonly KeyValuePair<string, ImageMagick.MagickFormat>[] Formats =
    {
        new KeyValuePair<string, ImageMagick.MagickFormat>(StringTable.Get(2071050312), ImageMagick.MagickFormat.Png),
        new KeyValuePair<string, ImageMagick.MagickFormat>(StringTable.Get(2071061250), ImageMagick.MagickFormat.Bmp),
        new KeyValuePair<string, ImageMagick.MagickFormat>(StringTable.Get(2071061304), ImageMagick.MagickFormat.Jpeg),
        new KeyValuePair<string, ImageMagick.MagickFormat>(StringTable.Get(2071061335), ImageMagick.MagickFormat.Gif),
        new KeyValuePair<string, ImageMagick.MagickFormat>(StringTable.Get(2071061338), ImageMagick.MagickFormat.Tiff),
        new KeyValuePair<string, ImageMagick.MagickFormat>(StringTable.Get(2071061361), ImageMagick.MagickFormat.WebP)
    };

    /// <summary>
    /// Export-menu descriptions keyed by the same extensions as Formats; GetExportActions indexes
    /// it with every Formats key, so each key must appear here.
    /// </summary>
    private static readonly Dictionary<string, string> FormatDescriptions = new Dictionary<string, string>
    {
        { StringTable.Get(2071050312), StringTable.Get(2071026125) },
        { StringTable.Get(2071061250), StringTable.Get(2071064244) },
        { StringTable.Get(2071061304), StringTable.Get(2071026173) },
        { StringTable.Get(2071061335), StringTable.Get(2071026158) },
        { StringTable.Get(2071061338), StringTable.Get(2071025950) },
        { StringTable.Get(2071061361), StringTable.Get(2071025935) }
    };

    public static string GetProductName() => LocalizedStrings.GetProductName();

    /// <summary>
    /// True for the five bitmap, icon and cursor resource types, otherwise true only when the data
    /// is recognized as an image file.
    /// </summary>
    public static bool CanRender(ResourceEntry5 value)
    {
        ResourceTypes resourceType = value.GetResourceType();
        if (resourceType is ResourceTypes.RT_BITMAP
             or ResourceTypes.RT_ICON
             or ResourceTypes.RT_CURSOR
             or ResourceTypes.RT_GROUP_CURSOR
             or ResourceTypes.RT_GROUP_ICON)
        {
            return true;
        }

        return IsStandardImage(value);
    }

    /// <summary>
    /// Excludes the native bitmap, icon and cursor types, so for any entry at most one of "native
    /// type" and "standard image" holds.
    /// </summary>
    public static bool IsStandardImage(ResourceEntry5 value)
    {
        ResourceTypes resourceType = value.GetResourceType();
        if (resourceType is ResourceTypes.RT_BITMAP
             or ResourceTypes.RT_ICON
             or ResourceTypes.RT_CURSOR
             or ResourceTypes.RT_GROUP_CURSOR
             or ResourceTypes.RT_GROUP_ICON)
        {
            return false;
        }

        return IconCodec.IsImageData(value.GetData());
    }

    public static bool IsGroupResource(ResourceEntry5 value)
    {
        return value.GetResourceType() is ResourceTypes.RT_GROUP_ICON or ResourceTypes.RT_GROUP_CURSOR;
    }

    public static bool IsCursorResource(ResourceEntry5 value)
    {
        return value.GetResourceType() is ResourceTypes.RT_CURSOR or ResourceTypes.RT_GROUP_CURSOR;
    }

    /// <summary>
    /// Group entries render their best child image; every other type goes through DecodeResource
    /// with the ImageMagick fallback enabled. Returns null instead of throwing when nothing can be
    /// decoded.
    /// </summary>
    public static Bitmap LoadBitmap(ResourceEntry5 value)
    {
        ResourceTypes resourceType = value.GetResourceType();

        if (resourceType is ResourceTypes.RT_GROUP_ICON or ResourceTypes.RT_GROUP_CURSOR)
        {
            try
            {
                // Picks the widest child and, among equal widths, the one with the highest bit
                // count. For example, 32x32 at 32 bpp beats 48x48 at 8 bpp only if no larger width
                // exists.
                ItemEntry item = GetIconEntries(value)
                     .OrderByDescending(resource => resource.Definition.GetWidth())
                     .ThenByDescending(resource => resource.Definition.GetBitCount())
                     .FirstOrDefault();

                return item is null ? null : IconCodec.LoadIconAsBitmap(item.Definition.Data);
            }
            catch (Exception)
            {
                return null;
            }
        }

        return DecodeResource(value.GetResourceType(), value.GetData(), @try: true);
    }

    /// <summary>
    /// Returns null when nothing decodes, otherwise a list of labelled bitmaps plus a summary in
    /// message; message stays empty on the null paths.
    /// </summary>
    public static List<KeyValuePair<string, Bitmap>> GetPreviewImages(ResourceEntry5 value, out string message)
    {
        message = string.Empty;

        if (IsGroupResource(value))
        {
            List<ItemEntry> groups;

            try
            {
                groups = GetIconEntries(value);
            }
            catch (Exception)
            {
                return null;
            }

            var images = new List<KeyValuePair<string, Bitmap>>();

            foreach (ItemEntry group in groups)
            {
                try
                {
                    // Each child is decoded on its own, so a corrupt child is skipped and does not
                    // hide the others.
                    images.Add(new KeyValuePair<string, Bitmap>(string.Format(StringTable.Get(2071025976), group.Definition.GetWidth(), group.Definition.GetHeight(), group.Definition.GetBitCount()), IconCodec.LoadIconAsBitmap(group.Definition.Data)));
                }
                catch (Exception)
                {
                }
            }

            if (images.Count == 0)
            {
                return null;
            }

            // The second format argument is empty for exactly one image and a separate string
            // otherwise, which lets the format string vary its wording with the count.
            message = string.Format(StringTable.Get(2071026007), images.Count, images.Count == 1 ? string.Empty : StringTable.Get(2071067263));
            return images;
        }

        Bitmap bitmap = LoadBitmap(value);

        if (bitmap is null)
        {
            return null;
        }

        message = string.Format(StringTable.Get(2071066664), bitmap.Width, bitmap.Height);
        // A single non-group image has a null label because there is only one image to tell apart.
        return new List<KeyValuePair<string, Bitmap>> { new KeyValuePair<string, Bitmap>(null, bitmap) };
    }

    public static Bitmap DecodeResource(ResourceTypes resourceType, byte[] buffer, bool @try)
    {
        try
        {
            switch (resourceType)
            {
                case ResourceTypes.RT_BITMAP:
                    return IconCodec.LoadDibImage(buffer);

                case ResourceTypes.RT_ICON:
                    return DecodeImage(buffer, @try);

                case ResourceTypes.RT_CURSOR:
                    // Cursor entries are run through ParseCursorEntry first, and only the Data it
                    // returns is decoded as an icon image.
                    return DecodeImage(IconCodec.ParseCursorEntry(buffer).Data, @try);

                case ResourceTypes.RT_GROUP_CURSOR:
                case ResourceTypes.RT_GROUP_ICON:
                    // Group resources hold only child ids and no pixels; callers decode them
                    // through GetIconEntries or LoadBitmap.
                    return null;

                default:
                    if (IconCodec.IsImageData(buffer))
                    {
                        Bitmap bitmap = IconCodec.TryLoadImage(buffer);

                        // With @try false an IconCodec failure is returned as null; with @try true
                        // ImageMagick gets a second chance at the same bytes.
                        if (bitmap is not null || !@try)
                        {
                            return bitmap;
                        }

                        return DecodePixels(buffer);
                    }

                    break;
            }
        }
        catch (Exception)
        {
        }

        return null;
    }

    /// <summary>
    /// Decodes one icon image entry, returning null for null input or any exception.
    /// </summary>
    public static Bitmap DecodeImage(byte[] value, bool @try)
    {
        if (value is null)
        {
            return null;
        }

        try
        {
            // PNG-encoded entries are tried through ImageMagick first when @try is set; if that
            // yields null, IconCodec decodes the same bytes.
            if (@try && IconCodec.IsPngData(value))
            {
                Bitmap normalized = DecodePixels(value);
                if (normalized is not null)
                {
                    return normalized;
                }
            }

            return IconCodec.LoadIconAsBitmap(value);
        }
        catch (Exception)
        {
            return null;
        }
    }

    public static Bitmap GetThumbnail(ResourceEntry5 value, int desiredSize)
    {
        return IconRenderer.CreateThumbnail(IconRenderer.GetImage(value), desiredSize);
    }

    /// <summary>
    /// Resolves a group icon or cursor resource into its child images in the order the group lists
    /// their ids. Children that cannot be found are skipped, so the result may be shorter than the
    /// id list or empty.
    /// </summary>
    public static List<ItemEntry> GetIconEntries(ResourceEntry5 value)
    {
        var returnValue = new List<ItemEntry>();
        bool isCursor = value.GetResourceType() == ResourceTypes.RT_GROUP_CURSOR;
        var resourceType = new ResourceId(isCursor ? ResourceTypes.RT_CURSOR : ResourceTypes.RT_ICON);

        foreach (ushort id in IconCodec.ReadGroupIconIds(value.GetData()))
        {
            // Looks for the child in the group's own language first, then repeats the lookup with
            // a null language.
            ResourceEntry5 child = value.GetProject().FindEntry(resourceType, new ResourceId((uint)id), value.GetLanguage()) ?? value.GetProject().FindEntry(resourceType, new ResourceId((uint)id), null);
            if (child is null)
            {
                continue;
            }

            // Cursor children are run through ParseCursorEntry before being stored; icon child
            // data is stored unchanged.
            IconImage2 size = isCursor
                ? IconCodec.ParseCursorEntry(child.GetData())
                : new IconImage2 { Data = child.GetData() };

            returnValue.Add(new ItemEntry { Code = id, Definition = size, Owner = child });
        }

        return returnValue;
    }

    /// <summary>
    /// Builds the export choices for an entry in display order; the first entry is the default that
    /// FindExportAction falls back to. A raw-data action is always appended last, so the list is
    /// never empty.
    /// </summary>
    public static List<CommandDescriptor> GetExportActions(ResourceEntry5 value)
    {
        var returnValue = new List<CommandDescriptor>();
        ResourceTypes resourceType = value.GetResourceType();

        if (CanRender(value))
        {
            if (resourceType is ResourceTypes.RT_GROUP_ICON or ResourceTypes.RT_ICON)
            {
                // Icon and cursor types first offer a native icon or cursor file built by
                // GetResourceBytes.
                returnValue.Add(new CommandDescriptor(StringTable.Get(2071003506), StringTable.Get(2071061349), (item, fileName) => File.WriteAllBytes(fileName, GetResourceBytes(item)), false));
            }
            else if (resourceType is ResourceTypes.RT_GROUP_CURSOR or ResourceTypes.RT_CURSOR)
            {
                returnValue.Add(new CommandDescriptor(StringTable.Get(2071003469), StringTable.Get(2071061352), (item, fileName) => File.WriteAllBytes(fileName, GetResourceBytes(item)), false));
            }
            else if (IsStandardImage(value))
            {
                // Embedded image files first offer their bytes unchanged under their detected
                // extension, with a description built the same way as GetFormatDescription's
                // fallback.
                string fileExtension = ResourceNames.GetDataKind(value);

                returnValue.Add(new CommandDescriptor(StringTable.Get(2071025986) + fileExtension.TrimStart('.').ToUpperInvariant() + StringTable.Get(2071064180), fileExtension, (item, fileName) => SaveRawData(item, fileName), true));
            }

            foreach (KeyValuePair<string, ImageMagick.MagickFormat> entry in Formats)
            {
                // Copied into a variable declared inside the loop so each lambda captures its own
                // format instead of sharing one.
                var magickFormat = entry.Value;

                if (resourceType is ResourceTypes.RT_BITMAP && magickFormat is ImageMagick.MagickFormat.Bmp)
                {
                    // For RT_BITMAP the BMP conversion moves to index 0 and becomes the default
                    // action, ahead of every other format.
                    returnValue.Insert(0, new CommandDescriptor(StringTable.Get(2071064244), StringTable.Get(2071061250), (item, fileName) => SaveResourceAs(item, fileName, ImageMagick.MagickFormat.Bmp), false));
                }
                else
                {
                    returnValue.Add(new CommandDescriptor(FormatDescriptions[entry.Key], entry.Key, (item, fileName) => SaveResourceAs(item, fileName, magickFormat), false));
                }
            }

            // Conversion to icon and to cursor is offered only when the resource is not already of
            // that kind.
            if (resourceType is not ResourceTypes.RT_ICON and not ResourceTypes.RT_GROUP_ICON)
            {
                returnValue.Add(new CommandDescriptor(StringTable.Get(2071026034), StringTable.Get(2071061349), (item, fileName) => SaveResourceAsIcon(item, fileName, false), false));
            }

            if (resourceType is not ResourceTypes.RT_CURSOR and not ResourceTypes.RT_GROUP_CURSOR)
            {
                returnValue.Add(new CommandDescriptor(StringTable.Get(2071026025), StringTable.Get(2071061352), (item, fileName) => SaveResourceAsIcon(item, fileName, true), false));
            }
        }
        else
        {
            string name;
            string message;

            // Entries with no renderable image are checked with ResourceInfoCache first; the
            // message it returns chooses which pair of text or raw exports is offered.
            if (ResourceInfoCache.GetInfo(value, out name, out message) is not null)
            {
                if (message == StringTable.Get(2071003387))
                {
                    returnValue.Add(new CommandDescriptor(StringTable.Get(2071026306), StringTable.Get(2071003387), (item, fileName) => SaveText(item, fileName), false));
                    returnValue.Add(new CommandDescriptor(StringTable.Get(2071050695), StringTable.Get(2071026360), (item, fileName) => SaveText(item, fileName), false));
                }
                else if (message == StringTable.Get(2071003994))
                {
                    returnValue.Add(new CommandDescriptor(StringTable.Get(2071003725), StringTable.Get(2071003994), (item, fileName) => SaveRawData(item, fileName), true));
                    returnValue.Add(new CommandDescriptor(StringTable.Get(2071026339), StringTable.Get(2071006337), (item, fileName) => SaveRawData(item, fileName), true));
                }
                else if (message == StringTable.Get(2071003990))
                {
                    returnValue.Add(new CommandDescriptor(StringTable.Get(2071026398), StringTable.Get(2071003990), (item, fileName) => SaveRawData(item, fileName), true));
                    returnValue.Add(new CommandDescriptor(StringTable.Get(2071050695), StringTable.Get(2071026360), (item, fileName) => SaveText(item, fileName), false));
                }
                else if (message == StringTable.Get(2071006337))
                {
                    returnValue.Add(new CommandDescriptor(StringTable.Get(2071026339), StringTable.Get(2071006337), (item, fileName) => SaveRawData(item, fileName), true));
                    returnValue.Add(new CommandDescriptor(StringTable.Get(2071050695), StringTable.Get(2071026360), (item, fileName) => SaveText(item, fileName), false));
                }
                else
                {
                    returnValue.Add(new CommandDescriptor(StringTable.Get(2071050695), StringTable.Get(2071026360), (item, fileName) => SaveText(item, fileName), false));
                }
            }
            else
            {
                string fileExtension = ResourceNames.GetDataKind(value);

                // Skips the detected-extension action when it equals the extension of the final
                // raw-data action, so the same choice is not listed twice.
                if (fileExtension != StringTable.Get(2071064302))
                {
                    returnValue.Add(new CommandDescriptor(GetFormatDescription(fileExtension), fileExtension, (item, fileName) => SaveRawData(item, fileName), true));
                }
            }
        }

        returnValue.Add(new CommandDescriptor(StringTable.Get(2071026378), StringTable.Get(2071064302), (item, fileName) => SaveRawData(item, fileName), true));

        return returnValue;
    }

    /// <summary>
    /// Returns false for a null entry, null data or when building the actions throws; otherwise
    /// true as soon as an action reports GetVisible() as false.
    /// </summary>
    public static bool HasExportOptions(ResourceEntry5 value)
    {
        if (value is null || value.GetData() is null)
        {
            return false;
        }

        try
        {
            foreach (CommandDescriptor task in GetExportActions(value))
            {
                if (!task.GetVisible())
                {
                    return true;
                }
            }
        }
        catch (Exception)
        {
            return false;
        }

        return false;
    }

    /// <summary>
    /// Only a standalone image (RT_BITMAP or an embedded image file) may pick an action by
    /// extension, comparing GetTooltip to suggestedExtension case-insensitively. Icons, cursors and
    /// groups always get their first action, for example the native icon file for RT_ICON.
    /// </summary>
    public static CommandDescriptor FindExportAction(ResourceEntry5 value, string suggestedExtension)
    {
        var returnValue = GetExportActions(value);

        if (CanRender(value)
            && !IsGroupResource(value) && value.GetResourceType() is not ResourceTypes.RT_ICON and not ResourceTypes.RT_CURSOR
            && returnValue.FirstOrDefault(action => action.GetTooltip().Equals(suggestedExtension, StringComparison.OrdinalIgnoreCase)) is { } info1)
        {
            return info1;
        }

        // Index 0 exists because GetExportActions always appends the raw-data action.
        return returnValue[0];
    }

    public static int ExtractResources(ResourceDocument workspace, string workingPath, string formatName, List<string> alerts)
    {
        return ExtractResourcesParallel(workspace, workingPath, formatName, alerts, null, CancellationToken.None);
    }

    /// <summary>
    /// Exports every live entry into per-type subfolders of workingPath and returns the number
    /// written. Failures are counted and reported through alerts as "file: message" strings, and
    /// cancellation stops the loop quietly while keeping the counts and messages gathered so far.
    /// </summary>
    public static int ExtractResourcesParallel(ResourceDocument workspace, string workingPath, string formatName, List<string> alerts, Action<int, int> progress, CancellationToken cancellation)
    {
        int handled = 0;
        int failed = 0;
        var errorMessages = new ConcurrentBag<string>();
        var resources = workspace.GetLiveEntries().ToList();

        try
        {
            // A thread count below 1 in the settings is raised to 1, since MaxDegreeOfParallelism
            // rejects 0.
            Parallel.ForEach(resources, new ParallelOptions { MaxDegreeOfParallelism = Math.Max(1, AppSettings.Current.ThreadCount), CancellationToken = cancellation }, (value) =>
             {
                 string fileName = null;

                 try
                 {
                     CommandDescriptor mainTask = FindExportAction(value, formatName);

                     string folder = Path.Combine(workingPath, ResourceNames.GetTypeName(value.GetTypeId()));
                     Directory.CreateDirectory(folder);

                     // The file name is the formatted resource id and language followed by the
                     // chosen action's GetTooltip value, placed in a folder named for the resource
                     // type.
                     fileName = Path.Combine(folder, ResourceNames.FormatResourceId(value.GetResourceName(), value.GetLanguage()) + mainTask.GetTooltip());

                     mainTask.GetHandler()(value, fileName);
                     Interlocked.Increment(ref handled);
                 }
                 catch (Exception ex)
                 {
                     Interlocked.Increment(ref failed);
                     // ConcurrentBag allows adds from several worker threads at once; messages are
                     // copied into alerts only after the loop ends.
                     errorMessages.Add($"{fileName}: {ex.Message}");
                 }
                 finally
                 {
                     // Reported from worker threads after each entry, whether it succeeded or
                     // failed, so the first argument climbs to the entry count; the callback must
                     // accept calls from any thread.
                     progress?.Invoke(Volatile.Read(ref handled) + Volatile.Read(ref failed), resources.Count);
                 }
             });
        }
        catch (OperationCanceledException)
        {
        }

        // Runs after a cancellation too, so errors from entries already processed are still
        // reported.
        alerts.AddRange(errorMessages);

        return handled;
    }

    /// <summary>
    /// Produces the bytes of an icon or cursor file: a single entry becomes a one-image file, and a
    /// group becomes a file holding all resolved children. Throws for groups with no resolvable
    /// children and for any other resource type.
    /// </summary>
    public static byte[] GetResourceBytes(ResourceEntry5 value)
    {
        switch (value.GetResourceType())
        {
            case ResourceTypes.RT_ICON:
                return IconCodec.WriteIconFile(new IconImage2[] { new IconImage2 { Data = value.GetData() } }, false);

            case ResourceTypes.RT_CURSOR:
                return IconCodec.WriteIconFile(new IconImage2[] { IconCodec.ParseCursorEntry(value.GetData()) }, true);

            case ResourceTypes.RT_GROUP_CURSOR:
            case ResourceTypes.RT_GROUP_ICON:
                var images = GetIconEntries(value);

                if (images.Count == 0)
                {
                    throw new InvalidOperationException(StringTable.Get(2071026425));
                }

                return IconCodec.WriteIconFile(images.Select(image => image.Definition).ToList(), value.GetResourceType() == ResourceTypes.RT_GROUP_CURSOR);
        }

        throw new InvalidOperationException(StringTable.Get(2071026231));
    }

    /// <summary>
    /// Re-encodes a Bitmap through ImageMagick by loading its PNG bytes and writing them in the
    /// requested format.
    /// </summary>
    public static void SaveWithFormat(Bitmap value, string fileName, ImageMagick.MagickFormat format)
    {
        using (var image = new ImageMagick.MagickImage())
        {
            image.Read(EncodeAsPng(value));

            // JPEG has no alpha channel, so transparency is flattened onto white before encoding
            // at quality 92.
            if (format is ImageMagick.MagickFormat.Jpeg)
            {
                image.BackgroundColor = ImageMagick.MagickColors.White;
                image.Alpha(ImageMagick.AlphaOption.Remove);
                image.Quality = 92;
            }

            image.Write(fileName, format);
        }
    }

    /// <summary>
    /// Chooses the output format from the file extension, compared lower-cased.
    /// </summary>
    public static void SaveImage(Bitmap value, string fileName)
    {
        string extension = Paths.GetExtension(fileName).ToLowerInvariant();

        // Two alternative extensions are rewritten to the keys that Formats uses, so the lookup
        // below finds them.
        if (extension == StringTable.Get(2071061283))
        {
            extension = StringTable.Get(2071061304);
        }

        if (extension == StringTable.Get(2071061325))
        {
            extension = StringTable.Get(2071061338);
        }

        // The same two extensions used by the icon and cursor export actions produce a one-image
        // icon or cursor file instead of an ImageMagick encoding.
        if (extension == StringTable.Get(2071061349) || extension == StringTable.Get(2071061352))
        {
            File.WriteAllBytes(fileName, IconCodec.WriteIconFile(new IconImage2[] { CreateIconImage(value) }, extension == StringTable.Get(2071061352)));
            return;
        }

        // An unmatched extension gives the default pair with a null Key, which selects PNG.
        var info = Formats.FirstOrDefault(format => format.Key == extension);

        ResourceImageHelper.SaveWithFormat(value, fileName, info.Key is null ? ImageMagick.MagickFormat.Png : info.Value);
    }

    /// <summary>
    /// Returns encoded bytes in the format named by extension, matched case-insensitively against
    /// Formats.
    /// </summary>
    public static byte[] EncodeImage(Bitmap value, string extension)
    {
        string actualExtension = extension;

        actualExtension = actualExtension.ToLowerInvariant();

        // The first Formats key returns the GDI+ PNG bytes directly without an ImageMagick round
        // trip.
        if (actualExtension == StringTable.Get(2071050312))
        {
            return ResourceImageHelper.EncodeAsPng(value);
        }

        var info = Formats.FirstOrDefault(format => format.Key == actualExtension);

        using (var image = new ImageMagick.MagickImage())
        {
            image.Read(EncodeAsPng(value));

            if (info.Value == ImageMagick.MagickFormat.Jpeg)
            {
                image.BackgroundColor = ImageMagick.MagickColors.White;
                image.Alpha(ImageMagick.AlphaOption.Remove);
                image.Quality = 92;
            }

            // As in SaveImage, an unknown extension falls back to PNG.
            return image.ToByteArray(info.Key is null ? ImageMagick.MagickFormat.Png : info.Value);
        }
    }

    public static byte[] EncodeAsPng(Bitmap value)
    {
        using (var memory = new MemoryStream())
        {
            value.Save(memory, System.Drawing.Imaging.ImageFormat.Png);
            return memory.ToArray();
        }
    }

    /// <summary>
    /// Loads an image file from disk and throws InvalidDataException when it cannot be decoded.
    /// </summary>
    public static Bitmap LoadImageFile(string fileName)
    {
        byte[] bytes = System.IO.File.ReadAllBytes(fileName);

        // Try to ingest as icon first, use the largest available size.
        if (IconCodec.IsValidIconFile(bytes, out _))
        {
            IconImage2 bestIcon = IconCodec.ReadIconFile(bytes, out _)
                 .OrderByDescending(image => image.GetWidth())
                 .ThenByDescending(image => image.GetBitCount())
                 .FirstOrDefault();

            if (bestIcon is not null)
            {
                return IconCodec.LoadIconAsBitmap(bestIcon.Data);
            }
        }

        // Reached for non-icon files and for icon files that yield no images.
        var result = DecodePixels(bytes);

        if (result is null)
        {
            throw new InvalidDataException(string.Format(StringTable.Get(2071026269), Paths.GetFileName(fileName)));
        }

        return result;
    }

    /// <summary>
    /// Always returns a new bitmap the caller must dispose, even when the size already matches.
    /// </summary>
    public static Bitmap ResizeBitmap(Bitmap value, int width, int height)
    {
        if (value.Width == width && value.Height == height)
        {
            return new Bitmap(value);
        }

        using (var image = new ImageMagick.MagickImage())
        {
            image.Read(EncodeAsPng(value));
            image.FilterType = ImageMagick.FilterType.Lanczos;
            // IgnoreAspectRatio makes the output exactly width by height, stretching if the ratios
            // differ.
            image.Resize(new ImageMagick.MagickGeometry((uint)width, (uint)height) { IgnoreAspectRatio = true });
            // ConvertTo32bpp copies the pixels into a new bitmap and disposes the stream-backed
            // one, so the result does not depend on the MemoryStream it was read from.
            return ConvertTo32bpp(new Bitmap(new MemoryStream(image.ToByteArray(ImageMagick.MagickFormat.Png))));
        }
    }

    /// <summary>
    /// Wraps a bitmap as one icon image, scaling it down proportionally when either side exceeds
    /// 256 pixels.
    /// </summary>
    public static IconImage2 CreateIconImage(Bitmap value)
    {
        const int MAX_ICON_SIZE = 256;

        if (value.Width > MAX_ICON_SIZE || value.Height > MAX_ICON_SIZE)
        {
            // The longer side becomes 256. For example, 512x300 scales by 0.5 to 256x150, and
            // 3000x5 gives 256 by 0.43, truncated to 0 and then raised to 1 by Math.Max.
            double scale = (double)MAX_ICON_SIZE / Math.Max(value.Width, value.Height);

            int newWidth = Math.Max(1, (int)(value.Width * scale));
            int newHeight = Math.Max(1, (int)(value.Height * scale));

            using (var scaled = ResizeBitmap(value, newWidth, newHeight))
            {
                return new IconImage2 { Data = IconCodec.BitmapToImageBytes(scaled, false) };
            }
        }

        return new IconImage2 { Data = IconCodec.BitmapToImageBytes(value, false) };
    }

    /// <summary>
    /// Tries IconCodec first and falls back to ImageMagick; returns null when both fail.
    /// </summary>
    public static Bitmap DecodeBytes(byte[] value)
    {
        return IconCodec.TryLoadImage(value) ?? DecodePixels(value);
    }

    /// <summary>
    /// Decodes any ImageMagick-readable data into top-down BGRA bytes, four per pixel. Returns
    /// false, with zero sizes or null pixels, for unreadable data, empty dimensions or a short
    /// pixel buffer.
    /// </summary>
    public static bool TryDecodePixels(byte[] value, out int width, out int height, out byte[] pixels)
    {
        width = height = 0;
        pixels = null;

        try
        {
            using (var image = new ImageMagick.MagickImage(value))
            {
                // Forcing true colour with alpha ensures four channels, so the BGRA export has the
                // width * height * 4 layout that CreateBitmapFromPixels expects.
                image.ColorType = ImageMagick.ColorType.TrueColorAlpha;
                width = (int)image.Width;
                height = (int)image.Height;

                if (width <= 0 || height <= 0)
                {
                    return false;
                }

                pixels = image.GetPixels().ToByteArray(ImageMagick.PixelMapping.BGRA);
                return pixels != null && pixels.Length >= width * height * 4;
            }
        }
        catch (ImageMagick.MagickException)
        {
            return false;
        }
    }

    /// <summary>
    /// Returns null when TryDecodePixels fails or CreateBitmapFromPixels rejects the buffer.
    /// </summary>
    private static Bitmap DecodePixels(byte[] value)
    {
        if (!TryDecodePixels(value, out int width, out int height, out byte[] pixels))
        {
            return null;
        }

        Bitmap result = null;
        // Bitmap creation goes through IconRenderer.RunOnUiThread rather than running directly
        // on the calling thread.
        IconRenderer.RunOnUiThread(() => result = CreateBitmapFromPixels(pixels, width, height));
        return result;
    }

    /// <summary>
    /// Copies tightly packed BGRA rows into a new 32-bit ARGB bitmap, whose in-memory byte order is
    /// also BGRA. Returns null for null pixels, non-positive sizes or a buffer shorter than width *
    /// height * 4.
    /// </summary>
    public static Bitmap CreateBitmapFromPixels(byte[] pixels, int width, int height)
    {
        if (pixels is null || width <= 0 || height <= 0 || pixels.Length < width * height * 4)
        {
            return null;
        }

        var bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
        BitmapData data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);

        try
        {
            int stride = width * 4;

            for (int row = 0; row < height; row++)
            {
                // Source rows are exactly width * 4 bytes, but the locked bitmap's Stride may be
                // larger, so each row is copied separately. For width 3, source row 1 starts at
                // byte 12 and the target at Scan0 + Stride.
                Marshal.Copy(pixels, row * stride, data.Scan0 + (row * data.Stride), stride);
            }
        }
        finally
        {
            bitmap.UnlockBits(data);
        }

        return bitmap;
    }

    /// <summary>
    /// Takes ownership of value and disposes it, returning a 32-bit ARGB copy drawn at its original
    /// size.
    /// </summary>
    public static Bitmap ConvertTo32bpp(Bitmap value)
    {
        using (value)
        {
            var returnValue = new Bitmap(value.Width, value.Height, PixelFormat.Format32bppArgb);

            using (Graphics graphics = Graphics.FromImage(returnValue))
            {
                graphics.DrawImage(value, 0, 0, value.Width, value.Height);
            }

            return returnValue;
        }
    }

    /// <summary>
    /// Export handler that throws InvalidDataException when the resource cannot be decoded;
    /// ExtractResourcesParallel records the throw as a failure.
    /// </summary>
    private static void SaveResourceAs(ResourceEntry5 value, string fileName, ImageMagick.MagickFormat format)
    {
        using (Bitmap bitmap = LoadBitmap(value))
        {
            if (bitmap is null)
            {
                throw new InvalidDataException(StringTable.Get(2071026287));
            }

            ResourceImageHelper.SaveWithFormat(bitmap, fileName, format);
        }
    }

    /// <summary>
    /// Same as SaveResourceAs, but writes a one-image icon or cursor file built from the decoded
    /// bitmap.
    /// </summary>
    private static void SaveResourceAsIcon(ResourceEntry5 value, string fileName, bool cursor)
    {
        using (Bitmap bitmap = LoadBitmap(value))
        {
            if (bitmap is null)
            {
                throw new InvalidDataException(StringTable.Get(2071026287));
            }

            File.WriteAllBytes(fileName, IconCodec.WriteIconFile(new IconImage2[] { CreateIconImage(bitmap) }, cursor));
        }
    }

    /// <summary>
    /// Writes the resource bytes unchanged.
    /// </summary>
    private static void SaveRawData(ResourceEntry5 value, string fileName)
    {
        File.WriteAllBytes(fileName, value.GetData());
    }

    /// <summary>
    /// Writes the text ResourceInfoCache produces for the entry as UTF-8, or an empty file when it
    /// returns null.
    /// </summary>
    private static void SaveText(ResourceEntry5 value, string fileName)
    {
        File.WriteAllText(fileName, ResourceInfoCache.GetInfo(value, out _, out _) ?? string.Empty, Encoding.UTF8);
    }

    /// <summary>
    /// Maps known extensions to export descriptions; any other extension becomes its upper-cased
    /// name without the leading dot plus a fixed suffix.
    /// </summary>
    private static string GetFormatDescription(string value)
    {
        if (value == StringTable.Get(2071004011))
        {
            return StringTable.Get(2071026614);
        }

        if (value == StringTable.Get(2071004029))
        {
            return StringTable.Get(2071026599);
        }

        if (value == StringTable.Get(2071003960))
        {
            return StringTable.Get(2071026647);
        }

        if (value == StringTable.Get(2071003939))
        {
            return StringTable.Get(2071054546);
        }

        if (value == StringTable.Get(2071006337))
        {
            return StringTable.Get(2071026339);
        }

        if (value == StringTable.Get(2071050312))
        {
            return StringTable.Get(2071026125);
        }

        if (value == StringTable.Get(2071061335))
        {
            return StringTable.Get(2071026158);
        }

        if (value == StringTable.Get(2071061304))
        {
            return StringTable.Get(2071026173);
        }

        return value.TrimStart('.').ToUpperInvariant() + StringTable.Get(2071064180);
    }
}
