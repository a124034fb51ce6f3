/*
 * Fills a tool strip with one item per resource type, sorted by display name, and builds default
 * payloads for new resources. CreateResource sends group icon and group cursor types down a path
 * that first adds an icon or cursor entry under the next free id. It then adds a group entry that
 * refers to it, inside one document batch. Every other type becomes a single entry whose bytes
 * come from DefaultResource. Default images are 16 by 16 bitmaps with a filled circle on white.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

/// <summary>
/// Builds the menu of resource types and creates default resources of each type.
/// </summary>
public static class ResourceTypeMenu
{
    public static void PopulateMenu(ToolStripItemCollection oToolStrip, Action<Win32Resources.ResourceTypes> oHandleClickEvent)
    {
        // Sorted in the current culture ignoring case, so menu order follows the user's locale.
        foreach (KeyValuePair<Win32Resources.ResourceTypes, string> pair in ResourceNames.GetTypeNames().OrderBy(p => p.Value, System.StringComparer.CurrentCultureIgnoreCase))
        {
            oToolStrip.Add(pair.Value, null, delegate (Object sender, EventArgs e)
            {
                // Each handler captures its own loop pair, so a click reports that item's type.
                oHandleClickEvent(pair.Key);
            });
        }
    }

    /// <summary>
    /// Adds a default resource of the given type to the document.
    /// </summary>
    public static ResourceEntry5 CreateResource(ResourceDocument document, Win32Resources.ResourceTypes type, ResourceId name, ushort language)
    {
        if (type == Win32Resources.ResourceTypes.RT_GROUP_ICON || type == Win32Resources.ResourceTypes.RT_GROUP_CURSOR)
        {
            return DefaultGroupIconResource(document, type, name, language);
        }
        return document.AddEntry(new ResourceId(type), name, language, DefaultResource(type, name));
    }

    private static ResourceEntry5 DefaultGroupIconResource(ResourceDocument document, Win32Resources.ResourceTypes type, ResourceId name, ushort language)
    {
        bool isCursor = type == Win32Resources.ResourceTypes.RT_GROUP_CURSOR;
        IconImage2 icon = DefaultIcon(isCursor);

        // Add the icon first, then the group that describes it.
        ResourceId iconType = new ResourceId(isCursor ? Win32Resources.ResourceTypes.RT_CURSOR : Win32Resources.ResourceTypes.RT_ICON);
        // The id is taken before the batch starts and is written into the group data too, so the
        // group points at the entry added just before it.
        ushort iconId = document.GetNextFreeId(iconType);

        // EndBatch sits in finally, so the batch is closed even if adding either entry throws.
        document.BeginBatch();
        try
        {
            // Cursor entries are stored through FormatCursorEntry, while icon entries use the raw
            // image bytes.
            document.AddEntry(iconType, new ResourceId((uint)iconId), language, isCursor ? IconCodec.FormatCursorEntry(icon) : icon.Data);

            byte[] groupData = IconCodec.WriteIconFile(new KeyValuePair<ushort, IconImage2>[] { new KeyValuePair<ushort, IconImage2>(iconId, icon) }, isCursor);
            return document.AddEntry(new ResourceId(type), name, language, groupData);
        }
        finally
        {
            document.EndBatch();
        }
    }

    private static byte[] DefaultResource(Win32Resources.ResourceTypes type, ResourceId name)
    {
        switch (type)
        {
            case Win32Resources.ResourceTypes.RT_DIALOG:
                return ResourceTextWriter.BuildResource(type, StringTable.epw(2071035521), false, name);
            case Win32Resources.ResourceTypes.RT_MENU:
                return ResourceTextWriter.BuildResource(type, StringTable.epw(2071035483), false, name);
            case Win32Resources.ResourceTypes.RT_STRING:
            {
                // Falls back to block 1 when the name is missing, a string, or ordinal zero; the
                // chosen block number also becomes the new resource's name.
                int n = name != null && name.IsOrdinal() && name.GetOrdinal() > 0 ? name.GetOrdinal() : 1;
                // First string id used for block n: n = 3 gives (3 - 1) * 16 + 1 = 33, and n = 1
                // gives 1.
                int ordinal = (n - 1) * 16 + 1;
                return ResourceTextWriter.BuildResource(type, StringTable.epw(2071035844) + ordinal.ToString(System.Globalization.CultureInfo.InvariantCulture) + StringTable.epw(2071035899), false, new ResourceId((uint)n));
            }
            case Win32Resources.ResourceTypes.RT_ACCELERATOR:
                return ResourceTextWriter.BuildResource(type, StringTable.epw(2071035674), false, name);
            case Win32Resources.ResourceTypes.RT_VERSION:
                return ResourceTextWriter.BuildResource(type, StringTable.epw(2071035712), false, name);
            case Win32Resources.ResourceTypes.RT_MESSAGETABLE:
                return StringTableCodec.Build(new StringTableCodec.Entry[] { new StringTableCodec.Entry() { Id = 1u, Flags = 1, Text = StringTable.epw(2071033967) } });
            case Win32Resources.ResourceTypes.RT_BITMAP:
                // The bitmap is disposed as soon as its DIB bytes are produced.
                using (Bitmap bitmap = DefaultBitmap(System.Drawing.Color.SteelBlue))
                {
                    return IconCodec.BitmapToDib(bitmap);
                }
            case Win32Resources.ResourceTypes.RT_CURSOR:
            case Win32Resources.ResourceTypes.RT_ICON:
                IconImage2 icon = DefaultIcon(type == Win32Resources.ResourceTypes.RT_CURSOR);
                return type != Win32Resources.ResourceTypes.RT_CURSOR ? icon.Data : IconCodec.FormatCursorEntry(icon);
            case Win32Resources.ResourceTypes.RT_HTML:
                return System.Text.Encoding.UTF8.GetBytes(StringTable.epw(2071034246));
            case Win32Resources.ResourceTypes.RT_MANIFEST:
                return System.Text.Encoding.UTF8.GetBytes(StringTable.epw(2071034323));
            case Win32Resources.ResourceTypes.RT_DLGINCLUDE:
                return System.Text.Encoding.ASCII.GetBytes(StringTable.epw(2071034551));
            case Win32Resources.ResourceTypes.RT_RCDATA:
                return System.Text.Encoding.ASCII.GetBytes(StringTable.epw(2071034529));
            case Win32Resources.ResourceTypes.RT_FONTDIR:
                // Two zero bytes serve as the font directory default.
                return new byte[2];
            case Win32Resources.ResourceTypes.RT_FONT:
                return System.Text.Encoding.ASCII.GetBytes(StringTable.epw(2071034583));
            case Win32Resources.ResourceTypes.RT_ANIICON:
                return System.Text.Encoding.ASCII.GetBytes(StringTable.epw(2071034563));
            case Win32Resources.ResourceTypes.RT_ANICURSOR:
                return System.Text.Encoding.ASCII.GetBytes(StringTable.epw(2071034592));
            case Win32Resources.ResourceTypes.RT_PLUGPLAY:
                return System.Text.Encoding.ASCII.GetBytes(StringTable.epw(2071034375));
            case Win32Resources.ResourceTypes.RT_VXD:
                return System.Text.Encoding.ASCII.GetBytes(StringTable.epw(2071034404));
        }
        // Types not listed above, including custom ones, get a fixed ASCII payload.
        return System.Text.Encoding.ASCII.GetBytes(StringTable.epw(2071034455));
    }

    private static IconImage2 DefaultIcon(bool isCursor)
    {
        // Cursors are drawn in black and icons in blue; the bitmap is needed only while converting
        // it to image bytes.
        using (Bitmap bitmap = DefaultBitmap(isCursor ? System.Drawing.Color.Black : System.Drawing.Color.DodgerBlue))
        {
            return new IconImage2()
            {
                Data = IconCodec.BitmapToImageBytes(bitmap, false),
                Planes = 8,
                Flags = 8
            };
        }
    }

    private static Bitmap DefaultBitmap(System.Drawing.Color color)
    {
        // Returns a new bitmap that the caller owns and must dispose. The circle spans pixels 1 to
        // 15, leaving a one-pixel white border.
        Bitmap bitmap = new Bitmap(16, 16);
        using (Graphics g = Graphics.FromImage(bitmap))
        using (Brush brush = new SolidBrush(color))
        {
            g.Clear(System.Drawing.Color.White);
            g.FillEllipse(brush, 1, 1, 14, 14);
        }
        return bitmap;
    }
}
