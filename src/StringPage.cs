/*
 * Holds one block of a string-table resource, mapping string ids to text. Block n covers ids (n -
 * 1) * 16 to (n - 1) * 16 + 15, and the block id is stored as the numeric resource name. Strings
 * are read either from a native block of 16 length-prefixed UTF-16 entries or, through
 * TryLoadStrings, from a block with 8-bit lengths and code page 1252 text. The stringsLoaded flag
 * selects which of the two layouts WriteToStream produces.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

/// <summary>
/// Bloque de 16 cadenas de un recurso de tabla de cadenas.
/// </summary>
public sealed class StringPage : ResourceEntry2
{
    /// <summary>
    /// Indica si las cadenas se cargaron en formato de 8 bits.
    /// </summary>
    private bool stringsLoaded;

    /// <summary>
    /// Cadenas del bloque por identificador.
    /// </summary>
    private Dictionary<ushort, string> strings = new Dictionary<ushort, string>();

    public StringPage()
        : base(IntPtr.Zero, IntPtr.Zero, new ResourceId(Win32Resources.ResourceTypes.RT_STRING), (ResourceId)null, BinaryHelpers.PackedEmpty(), 0)
    {
    }

    public StringPage(ResourceId name)
        : base(IntPtr.Zero, IntPtr.Zero, new ResourceId(Win32Resources.ResourceTypes.RT_STRING), name, BinaryHelpers.PackedEmpty(), 0)
    {
    }

    /// <summary>
    /// The block id becomes the numeric resource name that GetBlockId later reads back.
    /// </summary>
    public StringPage(ushort blockId)
        : this(new ResourceId((uint)blockId))
    {
    }

    public StringPage(IntPtr hModule, IntPtr hResource, ResourceId type, ResourceId name, ushort language, int size)
        : base(hModule, hResource, type, name, language, size)
    {
    }

    public Dictionary<ushort, string> GetStrings()
    {
        return this.strings;
    }

    public void SetStrings(Dictionary<ushort, string> value)
    {
        this.strings = value;
    }

    public string this[ushort id]
    {
        get
        {
            return this.strings[id];
        }
        set
        {
            this.strings[id] = value;
        }
    }

    /// <summary>
    /// Devuelve el identificador del bloque que contiene la cadena indicada.
    /// </summary>
    public static ushort BlockIdFor(int stringId)
    {
        // For string id 35 this gives 35 / 16 + 1 = 3, and block 3 covers ids 32 to 47.
        return (ushort)(stringId / 16 + 1);
    }

    public ushort GetBlockId()
    {
        // The name's handle value is cut to 16 bits, so it is meaningful only for numeric names.
        return (ushort)this.GetResourceName().GetHandle().ToInt64();
    }

    public void SetBlockId(ushort value)
    {
        this.SetResourceName(new ResourceId((uint)value));
    }

    public bool IsStringsLoaded()
    {
        return this.stringsLoaded;
    }

    public void SetStringsLoaded(bool value)
    {
        this.stringsLoaded = value;
    }

    /// <summary>
    /// Intenta cargar las cadenas como un bloque con longitudes de 8 bits.
    /// </summary>
    internal static bool TryLoadStrings(StringPage page, byte[] data)
    {
        int offset, index, length;
        int ansiSize = GetTableSize(data, false);
        int unicodeSize = GetTableSize(data, true);
        // The 8-bit layout is accepted only if it parses and is strictly larger than the UTF-16
        // reading. A UTF-16 result of -1 always passes. For example, 8-bit size 40 with UTF-16
        // size 32 is accepted, but equal sizes are rejected.
        if (ansiSize < 0 || unicodeSize >= ansiSize)
        {
            return false;
        }

        offset = 0;
        for (index = 0; index < 16; index++)
        {
            // Each of the 16 entries is one length byte followed by that many bytes; a zero length
            // adds no string for that index.
            length = data[offset++];
            if (length > 0)
            {
                // The id is derived from the block id: block 3, index 2 gives (3 - 1) * 16 + 2 =
                // 34.
                ushort id = (ushort)((page.GetBlockId() - 1) * 16 + index);
                page.GetStrings()[id] = Encoding.GetEncoding(1252).GetString(data, offset, length);
                offset += length;
            }
        }

        page.SetStringsLoaded(true);
        return true;
    }

    /// <summary>
    /// Calcula el tamaño de las 16 entradas del bloque, o -1 si no es válido.
    /// </summary>
    private static int GetTableSize(byte[] data, bool unicode)
    {
        // Walks all 16 entries and returns the bytes consumed. It returns -1 as soon as a length
        // prefix or its text would run past the end of data.
        if (data == null)
        {
            return -1;
        }

        int offset = 0;
        for (int index = 0; index < 16; index++)
        {
            int length;
            if (unicode)
            {
                if (offset + 2 > data.Length)
                {
                    return -1;
                }

                // Each UTF-16 length is a little-endian 16-bit count of characters, so the text
                // takes twice that many bytes.
                length = data[offset] | data[offset + 1] << 8;
                offset += 2;
                if (length < 0 || offset > data.Length - length * 2)
                {
                    return -1;
                }

                offset += length * 2;
            }
            else
            {
                if (offset >= data.Length)
                {
                    return -1;
                }

                length = data[offset++];
                if (offset > data.Length - length)
                {
                    return -1;
                }

                offset += length;
            }
        }

        return offset;
    }

    internal override IntPtr WriteToHandle(IntPtr hModule, IntPtr lpRes)
    {
        for (int index = 0; index < 16; index++)
        {
            BinaryHelpers.CheckBounds(lpRes, 2);
            // Each entry is a 16-bit character count followed by the UTF-16 text; a zero count
            // means no string for that index.
            ushort length = (ushort)Marshal.ReadInt16(lpRes);
            if (length != 0)
            {
                ushort id = (ushort)((this.GetBlockId() - 1) * 16 + index);
                string value = BinaryHelpers.ReadUnicodeString(new IntPtr(lpRes.ToInt64() + 2L), (int)length);
                // Add throws if the id already exists, so this expects a dictionary without
                // strings for this block.
                this.strings.Add(id, value);
            }

            // The pointer moves past the count and its text. The value returned points just after
            // the 16th entry.
            lpRes = new IntPtr(lpRes.ToInt64() + 2L + length * 2);
        }

        return lpRes;
    }

    internal override void WriteToStream(BinaryWriter writer)
    {
        int index;
        byte[] bytes;
        int unicodeIndex;
        string value;
        ushort id, unicodeId;

        // Strings loaded in the 8-bit layout are written back the same way, and missing ids get a
        // zero length byte. Only ids inside this block are written.
        if (this.IsStringsLoaded())
        {
            for (index = 0; index < 16; index++)
            {
                id = (ushort)((this.GetBlockId() - 1) * 16 + index);
                string text;
                this.strings.TryGetValue(id, out text);
                bytes = Encoding.GetEncoding(1252).GetBytes(text ?? string.Empty);
                // The length must fit in one byte, so encoded text over 255 bytes stops the write
                // with an exception.
                if (bytes.Length > 255)
                {
                    throw new InvalidOperationException(StringTable.LookupString(2071048742));
                }

                writer.Write((byte)bytes.Length);
                if (bytes.Length != 0)
                {
                    writer.Write(bytes);
                }
            }

            return;
        }

        for (unicodeIndex = 0; unicodeIndex < 16; unicodeIndex++)
        {
            unicodeId = (ushort)((this.GetBlockId() - 1) * 16 + unicodeIndex);
            value = null;
            if (this.strings.TryGetValue(unicodeId, out value))
            {
                // The count is the number of UTF-16 code units, matching the byte count
                // Encoding.Unicode produces, which is twice that.
                writer.Write((ushort)value.Length);
                writer.Write(Encoding.Unicode.GetBytes(value));
            }
            else
            {
                writer.Write((ushort)0);
            }
        }
    }

    public override string ToString()
    {
        StringBuilder builder = new StringBuilder(StringTable.LookupString(2071044473));
        builder.AppendLine();
        builder.AppendLine(StringTable.LookupString(2071041477));
        // Entries are listed in ascending id order regardless of the dictionary's own order.
        foreach (KeyValuePair<ushort, string> pair in this.strings.OrderBy(entry => entry.Key))
        {
            builder.AppendLine(string.Format(StringTable.LookupString(2071048822), pair.Key, EscapeString(pair.Value)));
        }

        builder.AppendLine(StringTable.LookupString(2071041532));
        return builder.ToString();
    }

    /// <summary>
    /// Escapa los caracteres especiales de una cadena.
    /// </summary>
    public static string EscapeString(string value)
    {
        StringBuilder builder = new StringBuilder(value.Length);
        // Quote, backslash, newline, carriage return, tab and NUL are each replaced by a looked-up
        // string; every other character is copied unchanged.
        foreach (char c in value)
        {
            switch (c)
            {
                case '"':
                    builder.Append(StringTable.LookupString(2071049779));
                    continue;
                case '\\':
                    builder.Append(StringTable.LookupString(2071048802));
                    continue;
                case '\n':
                    builder.Append(StringTable.LookupString(2071048811));
                    continue;
                case '\r':
                    builder.Append(StringTable.LookupString(2071049116));
                    continue;
                case '\t':
                    builder.Append(StringTable.LookupString(2071043801));
                    continue;
                case '\0':
                    builder.Append(StringTable.LookupString(2071049093));
                    continue;
            }

            builder.Append(c);
        }

        return builder.ToString();
    }
}
