/*
 * Turns resource payloads into display text and memoizes the results in two process-wide
 * concurrent dictionaries. GetInfoDetailed looks up a key built from the payload array's identity
 * and the resource type. On a miss it runs DecodeUncached, which picks a decoder by type: a
 * structured description for menus, dialogs, string tables, accelerators and version info;
 * ParseMessageTable for message tables; text decoding for manifests and HTML; a content resolver
 * for other types; and null for images and fonts. GetText separately caches ScanStrings output per
 * payload and display settings. Keys compare arrays by reference, so callers that change a
 * payload's bytes in place must call Invalidate.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

/// <summary>
/// Decodes the raw payload of a resource into text (Menu, Dialog, String Table,
/// Version Info, Accelerator, Message Table, Manifest, HTML) and caches the results.
/// </summary>
public static partial class ResourceInfoCache
{
    // Decoded text and its description for a given resource payload, keyed on the payload's array identity.
    private static readonly ConcurrentDictionary<CacheKey, CacheEntry> TextCache = new ConcurrentDictionary<CacheKey, CacheEntry>();

    // Formatted string scans of a payload, keyed on the payload and the display parameters.
    private static readonly ConcurrentDictionary<CacheKey, string> StringLineCache = new ConcurrentDictionary<CacheKey, string>();

    /// <summary>
    /// Drops every entry in both caches whose key holds this exact array, whatever its display
    /// value. It walks all keys, so its cost grows with cache size.
    /// </summary>
    public static void Invalidate(byte[] payload)
    {
        if (payload == null) return;
        foreach (CacheKey key in TextCache.Keys)
        {
            if (key.HoldsBuffer(payload)) { CacheEntry removed; TextCache.TryRemove(key, out removed); }
        }
        foreach (CacheKey key in StringLineCache.Keys)
        {
            if (key.HoldsBuffer(payload)) { string removed; StringLineCache.TryRemove(key, out removed); }
        }
    }

    // Once a cache exceeds its limit, entries are dropped until about half of the limit remain.
    private static void TrimCache<T>(System.Collections.Concurrent.ConcurrentDictionary<CacheKey, T> cache, int limit)
    {
        // Nothing happens at or below the limit. Above it, enough keys are removed to leave limit
        // / 2: for 4001 entries and a limit of 4000, excess is 4001 - 2000 = 2001. Keys go in the
        // dictionary's enumeration order, not by age.
        if (cache.Count <= limit) return;
        int excess = cache.Count - limit / 2;
        foreach (CacheKey key in cache.Keys)
        {
            if (excess-- <= 0) break;
            T removed; cache.TryRemove(key, out removed);
        }
    }

    /// <summary>
    /// Cache-only lookup: it never decodes, and it returns false until GetInfoDetailed has stored
    /// an entry.
    /// </summary>
    public static bool TryGetInfo(ResourceEntry5 item, out string text, out string category, out string subtype)
    {
        bool isSpecialType;
        return TryGetInfoDetailed(item, out text, out category, out subtype, out isSpecialType);
    }

    public static bool TryGetInfoDetailed(ResourceEntry5 item, out string text, out string category, out string subtype, out bool isSpecialType)
    {
        CacheEntry hit;
        // A null item reports a miss here instead of throwing.
        if (item != null && TextCache.TryGetValue(new CacheKey(item.GetData(), (int)item.GetResourceType()), out hit))
        {
            text = hit.Text; category = hit.Category; subtype = hit.Subtype; isSpecialType = hit.IsSpecialType; return true;
        }
        text = null; category = null; subtype = null; isSpecialType = false; return false;
    }

    public static string GetInfo(ResourceEntry5 item, out string category, out string subtype)
    {
        bool isSpecialType;
        return GetInfoDetailed(item, out category, out subtype, out isSpecialType);
    }

    /// <summary>
    /// Unlike TryGetInfoDetailed, this needs a non-null item and fills the cache on a miss.
    /// </summary>
    public static string GetInfoDetailed(ResourceEntry5 item, out string category, out string subtype, out bool isSpecialType)
    {
        CacheKey key = new CacheKey(item.GetData(), (int)item.GetResourceType());
        CacheEntry hit;
        if (TextCache.TryGetValue(key, out hit))
        {
            category = hit.Category;
            subtype = hit.Subtype;
            isSpecialType = hit.IsSpecialType;
            return hit.Text;
        }

        bool isDecoded;
        string text = DecodeUncached(item, out category, out subtype, out isSpecialType, out isDecoded);
        // Concurrent callers may decode the same payload at once; the indexer keeps whichever
        // write lands last.
        TextCache[key] = new CacheEntry
        {
            Text = text, Category = category, Subtype = subtype, IsSpecialType = isSpecialType, IsDecoded = isDecoded
        };
        // Trimming after the insert may evict the entry just stored, but the text already in hand
        // is still returned.
        TrimCache<CacheEntry>(TextCache, 4000);
        return text;
    }

    public static bool HasCachedInfo(ResourceEntry5 item)
    {
        if (item == null)
        {
            return false;
        }
        string category, subtype;
        bool isSpecialType;
        // Forces a decode on a miss. The result is true only for entries from the structured
        // decoders that finished without error, or from message tables. Fallbacks, manifests,
        // HTML, resolver results and null results give false.
        GetInfoDetailed(item, out category, out subtype, out isSpecialType);
        CacheEntry entry;
        return TextCache.TryGetValue(new CacheKey(item.GetData(), (int)item.GetResourceType()), out entry) && entry.IsDecoded;
    }

    private static string DecodeUncached(ResourceEntry5 item, out string category, out string subtype, out bool isSpecialType, out bool isDecoded)
    {
        // These defaults remain for every branch that does not set its own, including the
        // structured types and the null results.
        category = StringTable.epw(2071028595);
        subtype = StringTable.epw(2071003387);
        isSpecialType = false;
        isDecoded = false;
        string text;
        Encoding detectedEncoding;

        switch (item.GetResourceType())
        {
            case Win32Resources.ResourceTypes.RT_MENU:
            case Win32Resources.ResourceTypes.RT_DIALOG:
            case Win32Resources.ResourceTypes.RT_STRING:
            case Win32Resources.ResourceTypes.RT_ACCELERATOR:
            case Win32Resources.ResourceTypes.RT_VERSION:
            {
                // A payload that cannot be turned into a typed resource yields null, and that null
                // is still cached.
                ResourceEntry2 resource = item.TryGetResource();
                if (resource == null)
                {
                    return null;
                }

                try
                {
                    // isDecoded is set before the call so success leaves it true; an
                    // InvalidOperationException resets it and falls back to the resource's own
                    // ToString text.
                    isDecoded = true;
                    text = ResourceTextWriter.DescribeResource(resource);
                }
                catch (InvalidOperationException)
                {
                    isDecoded = false;
                    text = resource.ToString();
                }
                break;
            }
            case Win32Resources.ResourceTypes.RT_MESSAGETABLE:
            {
                isDecoded = true;
                // Message tables count as decoded even when ParseMessageTable ends with its error
                // line.
                return ParseMessageTable(item.GetData());
            }
            case Win32Resources.ResourceTypes.RT_MANIFEST:
            {
                category = StringTable.epw(2071063566);
                subtype = StringTable.epw(2071003994);
                isSpecialType = true;
                // Decoded with encoding detection; trailing NUL padding is cut off.
                return ResourceTypeResolver.Decode(item.GetData(), out detectedEncoding).TrimEnd('\0');
            }
            case Win32Resources.ResourceTypes.RT_HTML:
            {
                category = StringTable.epw(2071047822);
                subtype = StringTable.epw(2071003990);
                isSpecialType = true;
                return ResourceTypeResolver.Decode(item.GetData(), out detectedEncoding).TrimEnd('\0');
            }
            case Win32Resources.ResourceTypes.RT_CURSOR:
            case Win32Resources.ResourceTypes.RT_BITMAP:
            case Win32Resources.ResourceTypes.RT_ICON:
            case Win32Resources.ResourceTypes.RT_FONTDIR:
            case Win32Resources.ResourceTypes.RT_FONT:
            case Win32Resources.ResourceTypes.RT_GROUP_CURSOR:
            case Win32Resources.ResourceTypes.RT_GROUP_ICON:
            case Win32Resources.ResourceTypes.RT_ANICURSOR:
            case Win32Resources.ResourceTypes.RT_ANIICON:
                // Image, cursor and font types have no text form here.
                return null;

            default:
            {
                string decoded;
                // Only a string resource name is passed to the resolver; an ordinal or missing
                // name passes null, so the resolver judges from the bytes alone.
                ResolveResult renderType = ResourceTypeResolver.Resolve(item.GetResourceName() != null && !item.GetResourceName().IsOrdinal() ? item.GetResourceName().GetStringName() : null, item.GetData(), out decoded);
                switch (renderType)
                {
                    case ResolveResult.Manifest:
                        category = StringTable.epw(2071063566);
                        subtype = StringTable.epw(2071006337);
                        isSpecialType = true;
                        return decoded;
                    case ResolveResult.Html:
                        category = StringTable.epw(2071047822);
                        subtype = StringTable.epw(2071003990);
                        isSpecialType = true;
                        return decoded;
                    case ResolveResult.PlainText:
                        category = StringTable.epw(2071053810);
                        subtype = StringTable.epw(2071026360);
                        isSpecialType = true;
                        return decoded;
                    default:
                        return null;
                }
            }
        }
        return text;
    }

    /// <summary>
    /// Memoised form of ScanStrings(): the same payload and display parameters always
    /// produce the same string block.
    /// </summary>
    public static string GetText(byte[] buffer, int minLength, int maxLines)
    {
        // Packs both settings into one int: minLength 4 and maxLines 500 give 400500. Pairs stay
        // distinct only while maxLines is below 100000.
        CacheKey key = new CacheKey(buffer, minLength * 100000 + maxLines);
        string cached;
        if (buffer != null && StringLineCache.TryGetValue(key, out cached))
        {
            return cached;
        }
        // A null buffer gives an empty string and is never cached.
        string result = buffer == null ? string.Empty : ScanStrings(buffer, minLength, maxLines);
        if (buffer != null)
        {
            StringLineCache[key] = result;
            TrimCache(StringLineCache, 400);
        }
        return result;
    }

    /// <summary>
    /// Lists readable strings found anywhere in the buffer.
    /// </summary>
    private static string ScanStrings(byte[] buffer, int minLength, int maxLines)
    {
        List<KeyValuePair<int, string>> found = new List<KeyValuePair<int, string>>();

        // ASCII runs
        int start = -1;
        // The loop runs one step past the end, so a run that reaches the last byte is still closed
        // and emitted.
        for (int i = 0; i <= buffer.Length; i++)
        {
            bool printable = (i < buffer.Length) && IsPrintable(buffer[i]);
            if (printable && start < 0) start = i;
            else if (!printable && start >= 0)
            {
                // A run is kept only if its byte length reaches minLength; a 3-byte run is dropped
                // when minLength is 4.
                if (i - start >= minLength) found.Add(new KeyValuePair<int, string>(start, StringTable.epw(2071028577) + Encoding.ASCII.GetString(buffer, start, i - start)));
                start = -1;
            }
        }
        // UTF-16 runs
        for (int start2 = 0; start2 < 2; start2++)
        {
            start = -1;
            // Two passes, starting at even and at odd offsets, so UTF-16 text aligned either way
            // is found.
            for (int i = start2; i <= buffer.Length; i += 2)
            {
                // A character counts only when its high byte is zero and its low byte is
                // printable. The i + 1 bound also closes a run at the end of the buffer.
                bool printable = (i + 1 < buffer.Length) && buffer[i + 1] == 0 && IsPrintable(buffer[i]);
                if (printable && start < 0) start = i;
                else if (!printable && start >= 0)
                {
                    // Length is measured in characters. Bytes 0 to 8 holding four such characters
                    // give (8 - 0) / 2 = 4, which passes minLength 4, while the same bytes form
                    // four 1-byte ASCII runs that are too short.
                    if ((i - start) / 2 >= minLength) found.Add(new KeyValuePair<int, string>(start, StringTable.epw(2071028587) + Encoding.Unicode.GetString(buffer, start, i - start)));
                    start = -1;
                }
            }
        }

        StringBuilder sb = new StringBuilder();
        // Hits from all three passes are merged by offset and cut to maxLines. OrderBy is stable,
        // so at equal offsets ASCII hits stay ahead of UTF-16 ones.
        foreach (KeyValuePair<int, string> kv in found.OrderBy(k => k.Key).Take(maxLines))
        {
            sb.AppendFormat(StringTable.epw(2071030941), kv.Key, kv.Value).AppendLine();
        }
        return sb.ToString();
    }

    private static bool IsPrintable(byte b)
    {
        // Printable means 0x20 to 0x7E, plus tab.
        return (b >= 0x20 && b < 0x7f) || b == 9;
    }

    /// <summary>
    /// Decodes a RT_MESSAGETABLE resource - the block of MessageId/Language/Text entries that
    /// FormatMessage() and the Event Viewer read message IDs from.
    /// </summary>
    public static string ParseMessageTable(byte[] rawData)
    {
        StringBuilder sb = new StringBuilder();
        try
        {
            // The first uint32 is the block count. Block headers follow at 4 + block * 12, so
            // block 1 starts at byte 16.
            int blockCount = BitConverter.ToInt32(rawData, 0);
            for (int block = 0; block < blockCount; block++)
            {
                // MESSAGE_RESOURCE_BLOCK: LowId, HighId, OffsetToEntries - all uint32.
                int headerPosition = 4 + (block * 12);
                uint lowId = BitConverter.ToUInt32(rawData, headerPosition);
                uint highId = BitConverter.ToUInt32(rawData, headerPosition + 4);
                int offset = BitConverter.ToInt32(rawData, headerPosition + 8);

                // Ids run from lowId to highId inclusive, one entry each, and each entry starts
                // where the previous one ended. The loop also stops once fewer than 4 bytes
                // remain.
                for (uint id = lowId; id <= highId && offset + 4 <= rawData.Length; id++)
                {
                    // MESSAGE_RESOURCE_ENTRY: Length (uint16, includes the other 4 bytes), Flags
                    // (uint16), then Length - 4 bytes of Text.
                    int length = BitConverter.ToUInt16(rawData, offset);
                    int flags = BitConverter.ToUInt16(rawData, offset + 2);
                    // A length below 4, or one running past the buffer, ends this block only, not
                    // the whole table.
                    if (length < 4 || offset + length > rawData.Length) break;
                    // Flag bit 0 set means UTF-16 text; otherwise code page 1252 is used.
                    string text = (flags & 1) != 0
                        ? Encoding.Unicode.GetString(rawData, offset + 4, length - 4)
                        : Encoding.GetEncoding(1252).GetString(rawData, offset + 4, length - 4);
                    // Trailing NULs and line breaks are stripped before the text is appended.
                    text = text.TrimEnd('\0', '\r', '\n');
                    sb.AppendFormat(CultureInfo.InvariantCulture, StringTable.epw(2071030921), id, (flags & 1) != 0 ? StringTable.epw(2071030997) : StringTable.epw(2071068198)).AppendLine();
                    sb.AppendLine(text);
                    sb.AppendLine(StringTable.epw(2071037540));
                    sb.AppendLine();
                    offset += length;
                }
            }
        }
        catch (ArgumentException)
        {
            // A header or entry lying outside the buffer makes BitConverter or GetString throw
            // ArgumentException or a subclass. The text built so far is kept, and a fixed line is
            // appended.
            sb.AppendLine(StringTable.epw(2071031003));
        }
        return sb.ToString();
    }

    // The payload array itself together with a display value.
    private sealed partial class CacheKey : IEquatable<CacheKey>
    {
        private readonly byte[] m_oBuffer;
        private readonly int m_iDisplayHash;
        private readonly int m_iHash;

        public CacheKey(byte[] buffer, int display)
        {
            m_oBuffer = buffer;
            m_iDisplayHash = display;
            // Uses the runtime identity hash of the array, so equal contents in different arrays
            // give different keys; a null buffer hashes as 0.
            m_iHash = (buffer == null ? 0 : System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(buffer)) * 31 + display;
        }

        public bool HoldsBuffer(byte[] buffer)
        {
            return m_oBuffer == buffer;
        }

        public bool Equals(CacheKey other)
        {
            // Compares arrays by reference, matching the identity hash.
            return other != null && other.m_iDisplayHash == m_iDisplayHash && other.m_oBuffer == m_oBuffer;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as CacheKey);
        }

        public override int GetHashCode()
        {
            return m_iHash;
        }
    }

    /// <summary>
    /// Cached outcome of DecodeUncached; IsDecoded separates real decodes from fallbacks.
    /// </summary>
    private sealed class CacheEntry
    {
        public string Text, Category, Subtype;
        public bool IsSpecialType, IsDecoded;
    }
}
