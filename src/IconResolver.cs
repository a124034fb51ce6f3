/*
 * Classifies a resource document into a kind string and maps that kind to an embedded icon image.
 * ResolveKind checks the document's load source first, then the module file extensions, and only
 * then opens the file to read its PE optional-header magic. GetIcon compares the result against
 * the same string-table entries to pick an icon name, and LoadIcon loads and caches the image by
 * name in a static dictionary.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;

public static class IconResolver
{
    private static readonly Dictionary<string, Image> cachedIcons = new Dictionary<string, Image>();

    public static string ResolveKind(ResourceDocument document)
    {
        // A null document yields an empty kind, which GetIcon maps to its fallback icon.
        if (document == null)
            return string.Empty;
        if (document.GetSource() == LoadFlags.Script)
            return StringTable.Get(2071025834);
        if (document.GetSource() == LoadFlags.Compiled)
            return StringTable.Get(2071025887);
        if (document.GetSource() == LoadFlags.Binary)
            return StringTable.Get(2071025857);
        if (document.GetSource() == LoadFlags.Module || HasModuleExtension(document.GetFilePath()))
            return StringTable.Get(2071063796);

        ushort magic;
        // Only magic 0x20B (PE32+) gets its own kind; a PE32 image or a file that fails the probe
        // falls through to the default.
        if (TryReadPeMagic(document.GetFilePath(), out magic) && magic == 0x20B)
            return StringTable.Get(2071025866);

        return StringTable.Get(2071025917);
    }

    public static Image GetIcon(ResourceDocument document)
    {
        string iconName;
        string kind = ResolveKind(document);

        if (kind == StringTable.Get(2071025834))
            iconName = StringTable.Get(2071025888);
        else if (kind == StringTable.Get(2071063796))
            iconName = StringTable.Get(2071025685);
        else if (kind == StringTable.Get(2071025866))
            iconName = StringTable.Get(2071025691);
        else if (kind == StringTable.Get(2071025887))
            iconName = StringTable.Get(2071025674);
        else if (kind == StringTable.Get(2071025857))
            iconName = StringTable.Get(2071025674);
        else
            iconName = StringTable.Get(2071025720);

        return LoadIcon(iconName);
    }

    private static bool HasModuleExtension(string path)
    {
        string extension = Path.GetExtension(path ?? string.Empty);
        return extension.Equals(StringTable.Get(2071025711), StringComparison.OrdinalIgnoreCase)
            || extension.Equals(StringTable.Get(2071025746), StringComparison.OrdinalIgnoreCase);
    }

    private static bool TryReadPeMagic(string path, out ushort magic)
    {
        magic = 0;
        try
        {
            using (FileStream stream = File.OpenRead(path))
            {
                byte[] dosHeader = new byte[64];
                // Requires a full 64-byte DOS header starting with 'MZ'; the 4-byte offset of the
                // PE header sits at byte 60 of it.
                if (stream.Read(dosHeader, 0, dosHeader.Length) < dosHeader.Length || dosHeader[0] != (byte)'M' || dosHeader[1] != (byte)'Z')
                    return false;

                int peOffset = BitConverter.ToInt32(dosHeader, 60);
                // Rejects offsets that point inside the DOS header or too close to the end of the
                // file to hold the 26 bytes read next.
                if (peOffset < 64 || peOffset > stream.Length - 26L)
                    return false;

                stream.Position = peOffset;
                byte[] peHeader = new byte[26];
                if (stream.Read(peHeader, 0, peHeader.Length) < peHeader.Length || peHeader[0] != (byte)'P' || peHeader[1] != (byte)'E' || peHeader[2] != 0 || peHeader[3] != 0)
                    return false;

                // The 26 bytes are the 4-byte signature, the 20-byte file header and the 2-byte
                // optional-header magic at offset 24.
                magic = BitConverter.ToUInt16(peHeader, 24);
                return magic == 0x10B || magic == 0x20B;
            }
        }
        catch (IOException)
        {
            // IO and access failures become false rather than exceptions, so ResolveKind falls
            // back to its default kind.
            return false;
        }
        catch (UnauthorizedAccessException)
        {
            return false;
        }
    }

    private static Image LoadIcon(string name)
    {
        Image icon;
        if (cachedIcons.TryGetValue(name, out icon))
            return icon;

        using (Stream stream = typeof(IconResolver).Assembly.GetManifestResourceStream(StringTable.Get(2071025733) + name))
        {
            // A missing resource returns null and is not cached, so later calls look it up again.
            if (stream == null)
                return null;
            using (Image source = Image.FromStream(stream))
            {
                // Copying into a new Bitmap lets the stream and source image be disposed here; the
                // cached copy is handed to every caller.
                icon = new Bitmap(source);
            }
        }

        cachedIcons[name] = icon;
        return icon;
    }
}
