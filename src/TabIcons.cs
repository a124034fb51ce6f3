using System.Drawing;

/// <summary>
/// The icons shown on the document tabs.
/// </summary>
public static class TabIcons
{
    /// <summary>
    /// Returns a copy of the document's icon, since the tab disposes the image it is given; null
    /// when the document has no icon.
    /// </summary>
    public static Image FromDocument(ResourceDocument document)
    {
        Image icon = IconResolver.GetIcon(document);
        return icon == null ? null : new Bitmap(icon);
    }
}
