/*
 * Holds one shared set of four fonts derived from a base font; GetFont picks a variant by its bold
 * and italic flags, and returns null until SetBaseFont has run once.
 */
using System.Drawing;

public sealed class FontCache
{
    private static Font regularFont;

    private static Font boldFont;

    private static Font italicFont;

    private static Font boldItalicFont;

    public FontCache()
    {
    }

    /// <summary>
    /// For example, bold true and italic false returns boldFont.
    /// </summary>
    public static Font GetFont(bool bold, bool italic)
    {
        if (bold)
        {
            if (!italic)
            {
                return boldFont;
            }
            return boldItalicFont;
        }
        if (!italic)
        {
            return regularFont;
        }
        return italicFont;
    }

    public static void SetBaseFont(Font font)
    {
        regularFont = font;
        boldFont = new Font(regularFont, FontStyle.Bold);
        italicFont = new Font(regularFont, FontStyle.Italic);
        boldItalicFont = new Font(regularFont, FontStyle.Bold | FontStyle.Italic);
    }
}
