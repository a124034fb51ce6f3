/*
 * Sorts resource entries into thumbnail categories and reads or stores a tile size for each
 * category in AppSettings.Current. ResourceCategoryOf picks the category and TileSizeFor reads
 * that category's setting. Reads and writes both pass through NormalizeTileSize, so only sizes
 * listed in ResourceThumbnailView.ThumbnailSizes are kept.
 */
using System;
using Resource_Cracker.Services;

public static class LanguageGrouper
{
    public enum DisplayScale
    {
        supportIcon = 0,
        supportCursor = 1,
        supportBitmap = 2,
        supportDialog = 3,
        support64 = 4
    }

    public static DisplayScale ResourceCategoryOf(ResourceEntry5 entry)
    {
        // A null entry falls into support64 and so uses CatalogTileSize.
        if (entry == null)
            return DisplayScale.support64;

        switch (entry.GetResourceType())
        {
            case Win32Resources.ResourceTypes.RT_ICON:
            case Win32Resources.ResourceTypes.RT_GROUP_ICON:
            case Win32Resources.ResourceTypes.RT_ANIICON:
                return DisplayScale.supportIcon;

            case Win32Resources.ResourceTypes.RT_CURSOR:
            case Win32Resources.ResourceTypes.RT_GROUP_CURSOR:
            case Win32Resources.ResourceTypes.RT_ANICURSOR:
                return DisplayScale.supportCursor;

            case Win32Resources.ResourceTypes.RT_BITMAP:
                return DisplayScale.supportBitmap;

            case Win32Resources.ResourceTypes.RT_DIALOG:
                return DisplayScale.supportDialog;

            default:
                // Types not listed above count as bitmaps when ResourceImageHelper.IsStandardImage
                // accepts the entry.
                return ResourceImageHelper.IsStandardImage(entry) ? DisplayScale.supportBitmap : DisplayScale.support64;
        }
    }

    public static int TileSizeFor(DisplayScale options)
    {
        var settings = AppSettings.Current;
        switch (options)
        {
            case DisplayScale.supportIcon: return NormalizeTileSize(settings.IconTileSize, 64);
            case DisplayScale.supportCursor: return NormalizeTileSize(settings.CursorTileSize, 64);
            case DisplayScale.supportBitmap: return NormalizeTileSize(settings.BitmapTileSize, 64);
            // Dialogs fall back to 256 when the stored size is not in the list; every other
            // category falls back to 64.
            case DisplayScale.supportDialog: return NormalizeTileSize(settings.DialogTileSize, 256);
            default: return NormalizeTileSize(settings.CatalogTileSize, 64);
        }
    }

    public static int TileSizeOfResource(ResourceEntry5 entry) => TileSizeFor(ResourceCategoryOf(entry));

    public static void SetTileSize(DisplayScale options, int value)
    {
        // A value not in the list is stored as 64 for every category, dialogs included.
        value = NormalizeTileSize(value, 64);
        var settings = AppSettings.Current;
        switch (options)
        {
            case DisplayScale.supportIcon: settings.IconTileSize = value; break;
            case DisplayScale.supportCursor: settings.CursorTileSize = value; break;
            case DisplayScale.supportBitmap: settings.BitmapTileSize = value; break;
            case DisplayScale.supportDialog: settings.DialogTileSize = value; break;
            default: settings.CatalogTileSize = value; break;
        }
    }

    /// <summary>
    /// The value must appear exactly in ThumbnailSizes; otherwise the default is returned.
    /// </summary>
    private static int NormalizeTileSize(int currentValue, int defaultValue) => Array.IndexOf(ResourceThumbnailView.ThumbnailSizes, currentValue) >= 0 ? currentValue : defaultValue;
}
