/*
 * Turns a binary resource container into a TreeNode3 tree for display. The data must begin with
 * the "DELP" signature and hold an entry count at offset 12. Each 20-byte entry after the 16-byte
 * header carries a 16-byte identifier and the offset of a "DELF" data section. Each section lists
 * block pointers, and each block becomes child nodes through a signature-specific element layout
 * or, failing that, a scan for length-prefixed UTF-16 strings. When a table is empty or out of
 * range, ScanBlocks walks the raw bytes looking for known block signatures. Header failures come
 * back as localized text through the error out parameter.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

public static class ResourceParser
{
    /// <summary>
    /// Returns false only when the header or entry table fails validation; entries whose data
    /// sections are bad still become nodes with a placeholder child, and the result is true. For
    /// example, an entry_count of 3 needs at least 16 + 3 * 20 = 76 bytes, and the long arithmetic
    /// keeps that product from overflowing.
    /// </summary>
    public static bool TryParseResources(byte[] data, out TreeNode3 file_list, out string error)
    {
        // Initialize defaults
        file_list = null;
        error = null;

        // Null/minimum size validation
        if (data == null || data.Length < 16 || ReadSignature(data, 0) != "DELP")
        {
            error = LocalizedStrings.InvalidResourceFile();
            return false;
        }

        // Extract file entry count from header at offset 12
        int entry_count = BitConverter.ToInt32(data, 12);

        // Validate file entry count is reasonable (0-10000)
        if (entry_count < 0 || entry_count > 10000 || 16L + entry_count * 20L > data.Length)
        {
            error = LocalizedStrings.InvalidEntryCount();
            return false;
        }

        // Create root node for file list
        file_list = new TreeNode3()
        {
            Text = LocalizedStrings.ResourceFilesRoot()
        };

        // Process each file entry (20 bytes each)
        for (int entry_index = 0; entry_index < entry_count; entry_index++)
        {
            // Calculate entry offset from header start
            int entry_offset = 16 + entry_index * 20;

            // Extract data offset
            int data_offset;

            // The data offset sits in the last 4 bytes of the entry, after the 16-byte identifier
            // that ReadGuid reads at entry_offset. For example, entry 2 starts at 16 + 40 = 56 and
            // its offset is read at 72.
            data_offset = BitConverter.ToInt32(data, entry_offset + 16);

            // Create entry node with guid identifier
            TreeNode3 entry = new TreeNode3()
            {
                Text = string.Format(LocalizedStrings.ResourceFileEntry(), ReadGuid(data, entry_offset)),
            };

            // Validate data section exists and has correct signature
            if (data_offset >= 0 && data_offset + 20 <= data.Length && ReadSignature(data, data_offset) == "DELF")
            {
                // Process actual file data section
                ParseDataSection(data, data_offset, entry);
            }
            else
            {
                // Add placeholder for missing/invalid data section
                entry.Children.Add(new TreeNode3() { Text = LocalizedStrings.MissingDataSection() });
            }

            // Add completed entry to file list
            file_list.Children.Add(entry);
        }

        // A node is added for every entry, so this branch runs only when entry_count is 0; the
        // whole buffer is then scanned for blocks, and they go directly under the root.
        if (file_list.Children.Count == 0)
        {
            ScanBlocks(data, file_list);
        }

        return true;
    }

    /// <summary>
    /// Section layout: "DELF" at 0, a hash at 8, the block count at 12, and a pointer table from
    /// offset 20. Pointers are 8 bytes apart, and only the first 4 bytes of each are used as the
    /// block offset, so pointer i is read at section_offset + 20 + 8 * i.
    /// </summary>
    private static void ParseDataSection(byte[] data, int section_offset, TreeNode3 entry)
    {
        // Extract block count from header at offset 12
        int block_count = BitConverter.ToInt32(data, section_offset + 12);
        uint hash = BitConverter.ToUInt32(data, section_offset + 8);

        // uint.MaxValue means the section carries no hash, so the entry text is left unchanged.
        if (hash != uint.MaxValue)
        {
            entry.Text = entry.Text + " · HASH: " + FormatHash(hash);
        }

        // Validate block count and table boundaries
        if (block_count < 0 || block_count > 1000 || section_offset + 20L + block_count * 8L > data.Length)
        {
            // When the block table is implausible, the entire buffer is scanned, not just this
            // section, and every block found is placed under this entry.
            ScanBlocks(data, entry);

            return;
        }

        // Process each block pointer (8 bytes each)
        for (int block_index = 0; block_index < block_count; block_index++)
        {
            // Calculate block pointer offset
            int block_pointer = BitConverter.ToInt32(data, section_offset + 20 + block_index * 8);
            // Process actual block data
            ParseBlock(data, block_pointer, entry);
        }
    }

    /// <summary>
    /// Block layout: signature at 0, total size at 4, a count at 8, and data from 12. A size may
    /// run up to 8 bytes past the buffer before it is adjusted, and block_end is always clamped to
    /// data.Length. For example, with a 200-byte buffer, an offset of 100 and a size of 104, the
    /// check passes (204 &lt;= 208) and block_end becomes min(200, 204) = 200.
    /// </summary>
    private static void ParseBlock(byte[] data, int block_offset, TreeNode3 parent)
    {
        // Validate block data bounds (minimum 12 bytes)
        if (block_offset < 0 || block_offset + 12 > data.Length)
        {
            return;
        }

        // Read block signature
        string signature = ReadSignature(data, block_offset);

        // Read block size (bytes 4-7)
        int block_size = BitConverter.ToInt32(data, block_offset + 4);

        // Validate block size bounds
        if (block_size < 12 || block_offset + block_size > data.Length + 8)
        {
            // Adjust to available data
            block_size = Math.Min(data.Length - block_offset, Math.Max(block_size, 12));
        }

        // Calculate block data bounds
        int block_end = Math.Min(data.Length, block_offset + Math.Max(block_size, 12));

        // Create block node with translated signature text
        TreeNode3 block_node = new TreeNode3()
        {
            Text = TranslateSignature(signature)
        };

        // Parse block data candidates using signature-aware pipeline
        int typeSize = BitConverter.ToInt32(data, block_offset + 8);
        // The value at offset 8 serves as the element count for the signature-specific layouts.
        var candidates = ExtractCandidates(data, signature, block_offset, block_end, typeSize);

        // Fallback to brute-force scan if no candidates found
        if (candidates.Count == 0)
        {
            // The string scan starts after the 12-byte block header and stops at block_end.
            candidates = ScanStrings(data, block_offset + 12, block_end);
        }

        // Add all parsed candidate data blocks as leaf nodes
        foreach (var data_block in candidates)
        {
            block_node.Children.Add(new TreeNode3() { Text = data_block });
        }

        if (block_node.Children.Count == 0)
        {
            // A block with no readable strings shows the value at offset 8 instead, but only when
            // it lies in 0..99999.
            block_node.Text = block_node.Text + (typeSize >= 0 && typeSize < 100000 ? " [" + typeSize.ToString(CultureInfo.InvariantCulture) + " bytes]" : string.Empty);
        }

        parent.Children.Add(block_node);
    }

    // Signature-aware candidate extraction pipeline
    private static List<string> ExtractCandidates(byte[] data, string signature, int block_offset, int block_end, int typeSize)
    {
        // Each known signature has a fixed element size, the offset of a pointer to a name record,
        // and the offset of a 32-bit value shown as a hash. An unknown signature or a bad count
        // returns an empty list, which makes ParseBlock fall back to ScanStrings.
        var blocks = new List<string>();

        // Reject implausible element counts
        if (typeSize <= 0 || typeSize > 100000)
        {
            return blocks;
        }

        int element_size;
        int name_offset;
        int value_offset;

        switch (signature)
        {
            case "VFTL":
                element_size = 16;
                name_offset = 4;
                value_offset = 12;
                break;
            case "VDAR":
            case "TADM":
                element_size = 12;
                name_offset = 8;
                value_offset = 4;
                break;
            case "TPUP":
                element_size = 16;
                name_offset = 12;
                value_offset = 8;
                break;
            case "EOCS":
                element_size = 28;
                name_offset = 24;
                value_offset = 4;
                break;
            case "XTAM":
                element_size = 48;
                name_offset = 40;
                value_offset = 16;
                break;
            default:
                return blocks;
        }

        int first_element = signature == "XTAM" ? block_offset + 16 : block_offset + 12;
        // The table may end up to one element past block_end. For example, a "VFTL" block at
        // offset 0 with block_end 60 and a count of 4 needs 12 + 64 = 76 <= 76, so it is accepted.
        if (first_element + (long)typeSize * (long)element_size > block_end + element_size)
        {
            return blocks;
        }

        int valid_count = 0;
        for (int i = 0; i < typeSize; i++)
        {
            int element_offset = first_element + i * element_size;
            // The end of the buffer is a hard stop, even though the check above allows the table
            // to overrun block_end.
            if (element_offset + element_size > data.Length)
                break;

            int name_pointer = BitConverter.ToInt32(data, element_offset + name_offset);
            string name = ReadIndirectString(data, name_pointer);
            uint value = BitConverter.ToUInt32(data, element_offset + value_offset);

            // "XTAM" elements always yield an entry. When there is no name, the label becomes
            // "Item_" followed by the 16-bit id at the element start; the byte at +2 is appended
            // as the type.
            if (signature == "XTAM")
            {
                ushort mtOption = BitConverter.ToUInt16(data, element_offset);
                byte mtCmdType = data[element_offset + 2];
                name = string.IsNullOrEmpty(name) ? "Item_" + mtOption.ToString(CultureInfo.InvariantCulture) : name;
                name = name + " [ID: " + mtOption.ToString(CultureInfo.InvariantCulture) + ", Type: " + mtCmdType.ToString(CultureInfo.InvariantCulture);
                valid_count++;
            }

            if (!string.IsNullOrEmpty(name))
            {
                // Values of 0 and uint.MaxValue are treated as absent.
                if (value != 0 && value != uint.MaxValue)
                {
                    name = name + " · HASH: " + FormatHash(value);
                }

                blocks.Add(name);
                valid_count++;
            }
        }

        // For the other layouts, if fewer than half of the elements have readable names, the table
        // is discarded as misread. For example, a count of 5 needs at least 3 names, because 3 * 2
        // >= 5.
        if (signature != "XTAM" && (valid_count * 2 < typeSize))
        {
            blocks.Clear();
        }

        return blocks;
    }

    // Resolves Unicode string at indirect pointer, with tolerance for pointer misalignment
    private static string ReadIndirectString(byte[] data, int pointer)
    {
        if (pointer <= 0) return null;

        // Tolerant retry: up to 5 attempts with 4-byte steps (0..16)
        for (int retry = 0; retry <= 16; retry += 4)
        {
            // Tries the pointer itself and then +4, +8, +12 and +16; the first offset that holds a
            // valid string record wins.
            string result = ReadStringRecord(data, pointer + retry);
            if (result != null)
                return result;
        }

        return null;
    }

    // Attempts to read a length-prefixed UTF-16LE string record at given offset
    private static string ReadStringRecord(byte[] data, int offset)
    {
        // Bounds check: need at least 6 bytes
        if (offset < 0 || offset + 6 > data.Length)
            return null;

        // Read record size (first 4 bytes, little-endian)
        int strt_size = BitConverter.ToInt32(data, offset);

        // Sanity checks on record size: >= 6, <= 1024, even (UTF-16), within data
        if (strt_size < 6 || strt_size > 1024 || strt_size % 2 != 0 || offset + strt_size > data.Length)
            return null;

        // Extract string data (skip 4-byte size field)
        string result = Encoding.Unicode.GetString(data, offset + 4, strt_size - 4);

        // Terminate at first null
        int terminator = result.IndexOf('\0');

        // Require at least 2 characters and null-termination
        if (terminator < 2)
            return null;

        // The record's 4-byte size includes the size field, so a size of 10 leaves 3 UTF-16
        // characters. "AB\0" has its terminator at index 2 and yields "AB", while a terminator at
        // index 0 or 1 rejects the record.
        result = result.Substring(0, terminator);

        string temp = result;

        // One character outside printable ASCII (32..126) rejects the whole record.
        for (int i = 0; i < temp.Length; i++)
        {
            char ch = temp[i];
            if (ch < 32 || ch > 126)
                return null;
        }

        return result;
    }

    // Fallback string extraction with tolerant record boundary walking
    private static List<string> ScanStrings(byte[] data, int start, int end)
    {
        var blocks = new List<string>();

        // On a hit the cursor jumps by the record size, which is at least 6, so it always
        // advances. On a miss it steps 2 bytes to keep UTF-16 alignment relative to start.
        int current = start;
        while (current + 6 <= end)
        {
            string result = ReadStringRecord(data, current);
            if (result != null)
            {
                blocks.Add(result);
                int strt_size = BitConverter.ToInt32(data, current);
                current += strt_size;
            }
            else
            {
                current += 2;
            }
        }

        return blocks;
    }

    /// <summary>
    /// Only offsets whose four bytes translate to a known name are tried. The size check matches
    /// ParseBlock's tolerance of 8 bytes past the end.
    /// </summary>
    private static void ScanBlocks(byte[] data, TreeNode3 parent)
    {
        for (int i = 0; i + 8 <= data.Length; i++)
        {
            string sig = ReadSignature(data, i);

            // TranslateSignature returns unknown signatures unchanged, including the empty string
            // that ReadSignature gives for bytes outside A-Z, so equality means "not a block".
            if (TranslateSignature(sig) == sig)
            {
                continue;
            }

            int block_size = BitConverter.ToInt32(data, i + 4);
            if (block_size < 12 || (long)i + block_size > data.Length + 8L)
                continue;

            ParseBlock(data, i, parent);
            // Skips past the parsed block; the -1 offsets the loop's own increment. For example, a
            // 32-byte block at i = 40 leaves i at 71, and the increment brings it to 72.
            i += Math.Max(4, block_size) - 1;
        }
    }

    private static string TranslateSignature(string signature)
    {
        // Each case compares the string directly after matching the hash, so a colliding hash
        // cannot return the wrong label. Unmatched input comes back unchanged, and null comes back
        // as an empty string.
        switch (Fnv1aHasher.Hash(signature))
        {
            case 2845797545u:
                if (signature == "VFTL") { return "Music Note"; }
                break;
            case 1751366248u:
                if (signature == "VDAR") { return "Sound Tone"; }
                break;
            case 2957032012u:
                if (signature == "TADM") { return "Control"; }
                break;
            case 4190746988u:
                if (signature == "EOCS") { return "Object Pointer"; }
                break;
            case 2657476609u:
                if (signature == "TPUP") { return "Menu Item"; }
                break;
            case 2560822448u:
                if (signature == "XTAM") { return "Item List"; }
                break;
            case 2065020134u:
                if (signature == StringTable.GetString(2071064016)) { return StringTable.GetString(2071063884); }
                break;
            case 3281356123u:
                if (signature == StringTable.GetString(2071064027)) { return StringTable.GetString(2071063927); }
                break;
            case 2819576774u:
                if (signature == StringTable.GetString(2071064014)) { return StringTable.GetString(2071063911); }
                break;
            case 3273820103u:
                if (signature == StringTable.GetString(2071064049)) { return StringTable.GetString(2071064213); }
                break;
            case 2237968581u:
                if (signature == StringTable.GetString(2071064036)) { return StringTable.GetString(2071064196); }
                break;
            case 2896362961u:
                if (signature == StringTable.GetString(2071064047)) { return StringTable.GetString(2071064244); }
                break;
        }
        return signature ?? string.Empty;
    }

    private static string ReadSignature(byte[] data, int offset)
    {
        // Returns an empty string unless all four bytes are uppercase ASCII letters.
        if (offset < 0 || offset + 4 > data.Length)
        {
            return string.Empty;
        }

        for (int i = 0; i < 4; i++)
        {
            if (((char)data[offset + i]) < 'A' || ((char)data[offset + i]) > 'Z')
            {
                return string.Empty;
            }
        }

        return Encoding.ASCII.GetString(data, offset, 4);
    }

    /// <summary>
    /// Out-of-range and all-zero identifiers get fixed placeholder texts. Any other value is
    /// formatted as an uppercase GUID in braces, with the first three GUID fields read
    /// little-endian by the Guid constructor.
    /// </summary>
    private static string ReadGuid(byte[] data, int offset)
    {
        if (offset < 0 || offset + 16 > data.Length)
        {
            return StringTable.GetString(2071064249);
        }

        bool empty = true;

        for (int i = 0; i < 16; i++)
        {
            if (data[offset + i] != 0)
            {
                empty = false;
                break;
            }
        }

        if (empty)
        {
            return StringTable.GetString(2071064233);
        }

        byte[] guid_bytes = new byte[16];
        Buffer.BlockCopy(data, offset, guid_bytes, 0, 16);

        return new Guid(guid_bytes).ToString("B").ToUpperInvariant();
    }

    private static string FormatHash(uint hash)
    {
        // The hash is always written as 8 uppercase hex digits, so 255 becomes "000000FF" after
        // the table prefix.
        return StringTable.GetString(2071041120) + hash.ToString("X8");
    }
}
