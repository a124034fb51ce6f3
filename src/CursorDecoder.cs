/*
 * Decodes cursor data held in a chunked container into a list of GDI+ bitmaps and a frame delay,
 * and keeps a one-entry cache of decoded frames that a caller can claim once. The file also holds
 * several helpers: an editor command that reselects text, text-navigation helpers, an int-array
 * comparer and byte XOR helpers. It also defines a wrapper that renders a stacked
 * device-independent bitmap through GDI, and two descriptor types. Container parsing feeds a
 * shared info header and the raw frame chunks to a per-frame decoder. That decoder picks
 * run-length or uncompressed pixel decoding and then writes the pixels into a 32-bit ARGB bitmap.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Text;

public static class CursorDecoder
{
    /// <summary>
    /// The four fields form a single cache slot keyed by the identity of the input array. They are
    /// read and written only under cacheLock.
    /// </summary>
    private static byte[] cachedData;
    private static List<Bitmap> cachedFrames;
    private static int cachedDelay;
    private static bool hasCache;
    private static readonly object cacheLock = new object();

    /// <summary>
    /// Decodes outside the lock so slow decoding does not hold it, then checks the key again before
    /// storing. A failed decode is still recorded, with null frames, so a later TakeCached for that
    /// array returns true with null frames.
    /// </summary>
    public static void CacheFrames(byte[] data)
    {
        if (data == null) { return; }

        object syncRoot = cacheLock;
        bool lockTaken = false;
        try
        {
            System.Threading.Monitor.Enter(syncRoot, ref lockTaken);
            // Identity comparison: an array with equal contents but a different reference counts
            // as a miss and is decoded again.
            if (hasCache && cachedData == data) { return; }
        }
        finally
        {
            if (lockTaken)
                System.Threading.Monitor.Exit(syncRoot);
        }

        // The frames decoded here belong to this call until they are stored or disposed below.
        var decoded = DecodeFrames(data, out List<Bitmap> frames, out int delay);

        syncRoot = cacheLock;
        lockTaken = false;
        try
        {
            System.Threading.Monitor.Enter(syncRoot, ref lockTaken);
            // Another thread may have cached the same array while this one was decoding; the
            // duplicate frames are disposed so that only one set is kept.
            if (hasCache && cachedData == data)
            {
                DisposeFrames(frames);
                return;
            }

            // The slot owns its frames, so replaced frames are disposed before the reference to
            // them is lost.
            DisposeFrames(cachedFrames);
            cachedData = data;
            cachedFrames = decoded ? frames : null;
            cachedDelay = delay;
            hasCache = true;
        }
        finally
        {
            if (lockTaken)
                System.Threading.Monitor.Exit(syncRoot);
        }
    }

    /// <summary>
    /// Hands the cached frames to the caller and empties the slot, so from then on the caller must
    /// dispose them. A second call with the same array misses and returns false, null frames and
    /// the default delay of 100.
    /// </summary>
    public static bool TakeCached(byte[] data, out List<Bitmap> frames, out int delay)
    {
        object syncRoot = cacheLock;
        try
        {
            System.Threading.Monitor.Enter(syncRoot);
            // As in CacheFrames, the match is on array identity.
            if (hasCache && cachedData == data)
            {
                frames = cachedFrames;
                delay = cachedDelay;
                cachedFrames = null;
                cachedData = null;
                hasCache = false;
                return true;
            }

            frames = null;
            delay = 100;
            return false;
        }
        finally
        {
            System.Threading.Monitor.Exit(syncRoot);
        }
    }

    /// <summary>
    /// Tolerates null because the cache slot may hold no frames.
    /// </summary>
    private static void DisposeFrames(List<Bitmap> frames)
    {
        if (frames == null)
            return;
        foreach (var frame in frames) { frame.Dispose(); }
    }

    /// <summary>
    /// Parses the container, then decodes every frame chunk against the one shared info header. Any
    /// frame that fails causes all bitmaps decoded so far to be disposed and false to be returned.
    /// On failure frames stays null and delay stays 100.
    /// </summary>
    public static bool DecodeFrames(byte[] data, out List<Bitmap> frames, out int delay)
    {
        frames = null;
        delay = 100;
        var decoded = new List<Bitmap>();

        // A container that has a header but no frame chunks counts as a failure.
        if (!ParseContainer(data, out byte[] header, out List<byte[]> frameChunks, out bool rawFrames, out int rate) || frameChunks.Count == 0)
        {
            return false;
        }

        try
        {
            foreach (var chunk in frameChunks)
            {
                // DecodeFrame returns null for unsupported or malformed frames, and any exception
                // thrown while drawing is caught below.
                var frame = DecodeFrame(header, chunk, rawFrames);
                if (frame == null)
                {
                    foreach (var item in decoded) { item.Dispose(); }
                    return false;
                }
                decoded.Add(frame);
            }
        }
        catch (Exception)
        {
            foreach (var item in decoded) { item.Dispose(); }
            return false;
        }

        frames = decoded;
        delay = rate;
        return true;
    }

    /// <summary>
    /// Builds a display name from the compression field at offset 16 and the bit count at offset 14
    /// of the first info-header chunk. It returns null when the container does not parse or the
    /// header is shorter than 40 bytes.
    /// </summary>
    public static string GetFormatName(byte[] data)
    {
        byte[] fourCC;
        string name;
        if (!ParseContainer(data, out byte[] header, out _, out _, out _) || header == null || header.Length < 40)
        {
            return null;
        }

        // These are the standard info-header offsets of the bit count and compression fields.
        var bitCount = BitConverter.ToInt16(header, 14);
        var compression = BitConverter.ToUInt32(header, 16);
        // Two compression values share one name; value 2 gets another.
        if (compression == 1 || compression == 541412434)
        {
            name = StringTable.epw(2071025192);
        }
        else if (compression == 2)
        {
            name = StringTable.epw(2071025241);
        }
        else
        {
            // For compression 0 the bit count is spliced between two stored strings, so a 24-bit
            // header yields the prefix, then "24", then the suffix.
            if (compression == 0)
            {
                name = StringTable.epw(2071025226) + bitCount.ToString() + StringTable.epw(2071025278);
            }
            else
            {
                // Any other compression value is shown as its four field bytes read as ASCII and
                // trimmed.
                fourCC = new byte[4];
                Array.Copy(header, 16, fourCC, 0, fourCC.Length);
                name = StringTable.epw(2071025226) + Encoding.ASCII.GetString(fourCC).Trim() + StringTable.epw(2071045254);
            }
        }

        return name;
    }

    /// <summary>
    /// Checks the 12-byte preamble: a four-character tag at 0, a little-endian size at 4 and a
    /// second tag at 8. It then walks the chunks after it. It succeeds only when an info-header
    /// chunk was found, so frames may still be empty.
    /// </summary>
    private static bool ParseContainer(byte[] data, out byte[] header, out List<byte[]> frames, out bool rawFrames, out int rate)
    {
        header = null;
        frames = new List<byte[]>();
        rawFrames = false;
        rate = 100;
        // Fewer than 12 bytes cannot hold the preamble, and ReadFourCC at offset 8 needs 4 bytes.
        if (data == null || data.Length < 12)
        {
            return false;
        }

        if (ReadFourCC(data, 0) != StringTable.epw(2071025250) || ReadFourCC(data, 8) != StringTable.epw(2071003978))
        {
            return false;
        }

        // The declared size counts the bytes after the first 8.
        var declaredSize = BitConverter.ToInt32(data, 4);
        // A positive size caps the walk at size + 8, clamped to the real length: size 100 with 200
        // bytes of data gives end 108. A size of zero or less means the whole array.
        var end = declaredSize > 0 ? Math.Min(data.Length, declaredSize + 8) : data.Length;
        bool hasRawFrames = false;

        ReadChunks(data, 12, end, ref header, frames, ref rate, ref hasRawFrames);
        rawFrames = hasRawFrames;
        // Success depends only on an info header having been seen.
        return header != null;
    }

    /// <summary>
    /// Walks a sequence of chunks, each an ASCII id, a 32-bit size and a body padded to an even
    /// length. It recurses into list chunks and fills the header, frame list, rate and raw flag
    /// that it shares by ref with its callers.
    /// </summary>
    private static void ReadChunks(byte[] data, int start, int end, ref byte[] header, List<byte[]> frames, ref int rate, ref bool rawFrames)
    {
        var position = start;
        // Eight bytes are needed for a chunk's id and size; position >= 0 stops the loop if the
        // arithmetic ever goes negative.
        while (position + 8 <= end && position >= 0)
        {
            var chunkId = ReadFourCC(data, position);
            var chunkSize = BitConverter.ToInt32(data, position + 4);
            // Stops at a chunk whose body would run past end. Position 12, size 30 and end 50 give
            // 12 > 50 - 8 - 30 = 12, which is false, so the body 20..50 is accepted.
            if (chunkSize < 0 || position > end - 8 - chunkSize)
            {
                break;
            }

            var body = position + 8;
            // List chunks begin with a 4-byte list type, which is skipped before the nested chunks
            // are read.
            if (chunkId == StringTable.epw(2071025557) && chunkSize >= 4)
            {
                ReadChunks(data, body + 4, body + chunkSize, ref header, frames, ref rate, ref rawFrames);
            }
            else if (chunkId == StringTable.epw(2071025560) && chunkSize >= 4)
            {
                // The value is divided by 1000 and clamped to 20..1000, so 60000 gives 60 and
                // 16667 gives 16, which is raised to 20. Zero or negative values leave the rate
                // unchanged.
                var value = BitConverter.ToInt32(data, body);
                if (value > 0)
                {
                    rate = Math.Max(20, Math.Min(1000, value / 1000));
                }
            }
            else if (chunkId == StringTable.epw(2071025539) && header == null)
            {
                // Only the first info-header chunk is kept; later ones are ignored.
                header = new byte[chunkSize];
                Buffer.BlockCopy(data, body, header, 0, chunkSize);
            }
            else if (chunkId == StringTable.epw(2071025590) || chunkId == StringTable.epw(2071025593))
            {
                // Frame chunks of the first pair of ids are stored as is and left with rawFrames
                // unchanged.
                var frame = new byte[chunkSize];
                Buffer.BlockCopy(data, body, frame, 0, chunkSize);
                frames.Add(frame);
            }
            else if (chunkId == StringTable.epw(2071025580) || chunkId == StringTable.epw(2071025623))
            {
                // The second pair of ids also marks the whole container as raw, which DecodeFrame
                // uses to choose between run-length and uncompressed decoding.
                var frame = new byte[chunkSize];
                Buffer.BlockCopy(data, body, frame, 0, chunkSize);
                frames.Add(frame);
                rawFrames = true;
            }

            // Odd sizes get one pad byte: a size of 7 advances 8 bytes past the body start.
            var paddedSize = chunkSize + (chunkSize & 1);
            position = body + paddedSize;
        }
    }

    /// <summary>
    /// Reads the info-header fields, chooses a decoding mode and builds a palette for indexed
    /// formats. It then fills an ARGB pixel array and copies that array into a new 32bpp bitmap. It
    /// returns null for sizes outside 1..4096, for unsupported modes or bit counts, and for data
    /// that is too short.
    /// </summary>
    private static Bitmap DecodeFrame(byte[] header, byte[] frameData, bool rawFrames)
    {
        if (header.Length < 40 || frameData == null)
        {
            return null;
        }

        // The standard offsets: width at 4, height at 8 and palette size at 32.
        var width = BitConverter.ToInt32(header, 4);
        var height = BitConverter.ToInt32(header, 8);
        // A negative height marks top-down row order; the magnitude is the row count.
        var topDown = height < 0;
        height = Math.Abs(height);
        var bitCount = BitConverter.ToInt16(header, 14);
        var compression = BitConverter.ToUInt32(header, 16);
        if (width <= 0 || height <= 0 || width > 4096 || height > 4096)
        {
            return null;
        }

        bool uncompressed;
        // Run-length decoding applies only to raw frames with one of the two run-length
        // compression values.
        var rle = rawFrames && (compression == 1 || compression == 541412434);
        if (rle)
        {
            uncompressed = false;
        }
        else
        {
            // Compression 0 and one other value are treated as plain. Non-raw frames with any
            // other compression are also decoded as plain, and raw frames with such values are
            // rejected.
            switch (compression)
            {
                case 0:
                case 541215044:
                    uncompressed = true;
                    break;
                default:
                    uncompressed = !rawFrames;
                    break;
            }
        }

        var plain = uncompressed;
        if (!rle && !plain)
        {
            return null;
        }

        // The plain path handles only 8-, 24- and 32-bit pixels; the run-length path reads each
        // index as a full byte.
        if (plain && bitCount != 8 && bitCount != 24 && bitCount != 32)
        {
            return null;
        }

        var colorCount = 0;
        int[] palette = null;
        if (bitCount <= 8)
        {
            // A zero palette-size field means the full 2^bitCount entries. The count is then
            // capped by the entries actually present after the 40-byte header: a 1064-byte header
            // holds (1064 - 40) / 4 = 256 entries.
            int usedColors = BitConverter.ToInt32(header, 32);
            colorCount = usedColors > 0 ? usedColors : 1 << bitCount;
            var available = Math.Max(0, (header.Length - 40) / 4);
            colorCount = Math.Min(colorCount, available);
            // At least one slot is allocated. With no entries present that slot stays 0, so every
            // index maps to transparent black.
            palette = new int[Math.Max(colorCount, 1)];
            for (var index = 0; index < colorCount; index++)
            {
                var offset = 40 + index * 4;
                // Entries are stored blue, green, red, reserved; alpha is forced to opaque.
                palette[index] = unchecked((int)0xFF000000) | (header[offset + 2] << 16) | (header[offset + 1] << 8) | header[offset];
            }
        }

        // The pixel array is always width * height in size and is laid out top row first by both
        // decoders.
        int[] pixels = new int[width * height];
        if (rle)
        {
            if (!DecodeRle(frameData, pixels, width, height, palette, topDown))
            {
                return null;
            }
        }
        else if (!DecodeUncompressed(frameData, pixels, width, height, bitCount, palette, topDown))
        {
            return null;
        }

        var bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
        var bounds = new Rectangle(0, 0, width, height);
        var bitmapData = bitmap.LockBits(bounds, ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
        try
        {
            // Each int is split into its low-to-high bytes, blue, green, red, alpha, which is the
            // memory order of Format32bppArgb.
            var buffer = new byte[width * height * 4];
            for (var index = 0; index < pixels.Length; index++)
            {
                var pixel = pixels[index];
                buffer[index * 4] = (byte)pixel;
                buffer[index * 4 + 1] = (byte)(pixel >> 8);
                buffer[index * 4 + 2] = (byte)(pixel >> 16);
                buffer[index * 4 + 3] = (byte)(pixel >> 24);
            }

            var stride = bitmapData.Stride;
            for (var row = 0; row < height; row++)
            {
                // Rows are copied one at a time because the locked bitmap's stride may be wider
                // than width * 4.
                System.Runtime.InteropServices.Marshal.Copy(buffer, row * width * 4, IntPtr.Add(bitmapData.Scan0, row * stride), width * 4);
            }
        }
        finally
        {
            bitmap.UnlockBits(bitmapData);
        }

        return bitmap;
    }

    /// <summary>
    /// Decodes 8-bit run-length data as byte pairs. A nonzero first byte repeats the second byte
    /// that many times. A zero first byte is an escape: 0 ends the line, 1 ends the image, 2 moves
    /// by two delta bytes, and larger values start a literal run. Every exit returns true, even
    /// when the data ends early.
    /// </summary>
    private static bool DecodeRle(byte[] data, int[] pixels, int width, int height, int[] palette, bool topDown)
    {
        int position;
        var x = 0;
        var y = 0;
        for (position = 0; position + 1 < data.Length;)
        {
            int deltaX;
            int deltaY;
            int index;
            // Example: the bytes 03 05 paint three pixels with index 5 and advance x by 3.
            var count = data[position++];
            var value = data[position++];
            if (count == 0)
            {
                // End of line: x returns to 0 and y advances one row. Row 0 is the bottom row
                // unless the image is top-down.
                if (value == 0)
                {
                    x = 0;
                    y++;
                    continue;
                }

                // End of image: the remaining pixels keep their zero value.
                if (value == 1)
                {
                    return true;
                }

                // A delta needs two more bytes; if they are missing, decoding stops.
                if (value == 2)
                {
                    if (position + 1 >= data.Length)
                    {
                        break;
                    }

                    deltaX = data[position];
                    position += 1;

                    deltaY = data[position];
                    position += 1;

                    x += deltaX;
                    y += deltaY;
                    continue;
                }

                // A literal run: 00 03 0A 0B 0C 00 paints indices 0A, 0B and 0C, then skips the
                // pad byte.
                for (index = 0; index < value; index++)
                {
                    if (position >= data.Length)
                    {
                        break;
                    }

                    SetPixel(pixels, width, height, palette, topDown, x++, y, data[position]);
                    position = position + 1;
                }

                // Literal runs are padded to an even byte count, so an odd run length skips one
                // extra byte.
                if ((value & 1) != 0 && position < data.Length)
                {
                    position = position + 1;
                }

                continue;
            }

            // Pixels beyond the row or image are dropped by SetPixel, so an overlong run cannot
            // write out of range.
            for (index = 0; index < count; index++)
            {
                SetPixel(pixels, width, height, palette, topDown, x++, y, value);
            }
        }

        return true;
    }

    /// <summary>
    /// Reads rows padded to 4 bytes, bottom-up unless topDown is set, and writes them top row first
    /// into pixels. It returns false when the data cannot hold every row.
    /// </summary>
    private static bool DecodeUncompressed(byte[] data, int[] pixels, int width, int height, int bitCount, int[] palette, bool topDown)
    {
        int bytesPerPixel = bitCount / 8;
        // Addition binds tighter than &, so this rounds up to a multiple of 4: width 3 at 24 bits
        // gives 9 + 3 & ~3 = 12.
        int stride = width * bytesPerPixel + 3 & ~3;
        // Example: stride 12 with height 2 requires at least 24 bytes.
        if (data.Length < stride * height)
        {
            return false;
        }

        for (var row = 0; row < height; row++)
        {
            // In a bottom-up image, output row 0 comes from the last stored row.
            int rowStart = (topDown ? row : height - 1 - row) * stride;
            var target = row * width;
            for (var column = 0; column < width; column++)
            {
                var offset = rowStart + column * bytesPerPixel;
                if (bitCount == 8)
                {
                    pixels[target + column] = GetPaletteColor(palette, (int)data[offset]);
                }
                else if (bitCount == 24)
                {
                    // 24-bit pixels have no alpha byte, so they are made opaque.
                    pixels[target + column] = unchecked((int)0xFF000000) | (data[offset + 2] << 16) | (data[offset + 1] << 8) | data[offset];
                }
                else
                {
                    // 32-bit pixels keep their stored alpha byte.
                    pixels[target + column] = (data[offset + 3] << 24) | (data[offset + 2] << 16) | (data[offset + 1] << 8) | data[offset];
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Silently ignores coordinates outside the image, which bounds both runs and deltas in
    /// DecodeRle.
    /// </summary>
    private static void SetPixel(int[] pixels, int width, int height, int[] palette, bool topDown, int x, int y, int index)
    {
        if (x < 0 || y < 0 || x >= width || y >= height)
        {
            return;
        }

        // Turns the decoder's y into an output row, with the same bottom-up flip as
        // DecodeUncompressed.
        var row = topDown ? y : height - 1 - y;
        pixels[row * width + x] = GetPaletteColor(palette, index);
    }

    /// <summary>
    /// Never fails: a missing palette gives opaque black, and an out-of-range index falls back to
    /// entry 0.
    /// </summary>
    private static int GetPaletteColor(int[] palette, int index)
    {
        if (palette == null || palette.Length == 0)
        {
            return unchecked((int)0xFF000000);
        }

        if (index < 0 || index >= palette.Length)
        {
            index = 0;
        }

        return palette[index];
    }

    /// <summary>
    /// The caller must make sure 4 bytes exist at offset; ReadChunks' loop guard ensures this.
    /// </summary>
    private static string ReadFourCC(byte[] data, int offset)
    {
        return Encoding.ASCII.GetString(data, offset, 4);
    }
}

/// <summary>
/// Records the caret before running the base command, then selects from that old caret position to
/// wherever the base command left the caret.
/// </summary>
public sealed class SelectionRestoreCommand2 : CommandBase
{
    public override void Execute(EditorContext context)
    {
        var selection = context.GetCaret().GetCaretPosition();
        base.Execute(context);
        // Extending is cleared before the selection is set explicitly.
        context.SetExtending(false);
        context.GetSelection().SetRange(selection, context.GetCaret().GetCaretPosition(), false);
    }
}

public sealed class SourceTextHelper
{
    /// <summary>
    /// Rewrites only the leading run of spaces and tabs. Each maxSpaces spaces become one tab, and
    /// an existing tab resets the count. The rest of the string is kept from the first other
    /// character on.
    /// </summary>
    public static string IndentToTabs(string value, int maxSpaces)
    {
        var result = new StringBuilder(value.Length);
        var spaceCount = 0;
        var idx = 0;
        for (idx = 0; idx < value.Length; idx++)
        {
            if (value[idx] == ' ')
            {
                spaceCount++;

                // Example with maxSpaces 4 and "      x": the first four spaces become a tab, two
                // spaces stay pending, and the loop breaks at 'x' with idx 6.
                if (spaceCount == maxSpaces)
                {
                    result.Append('\t');
                    spaceCount = 0;
                }
            }
            else if (value[idx] == '\t')
            {
                // A tab discards any pending spaces that have not made up a full tab.
                result.Append('\t');
                spaceCount = 0;
            }
            else
            {
                break;
            }
        }

        // Starting at idx - spaceCount hands the pending spaces on with the rest, so the example
        // gives "\t  x". If the string is all whitespace, idx reaches its length and those pending
        // spaces are dropped: "     " gives "\t".
        if (idx < value.Length)
            ArrayUtilities.AppendFromIndex(result, value, idx - spaceCount);

        return result.ToString();
    }

    public static bool IsWordChar(char c)
    {
        return char.IsLetterOrDigit(c) || c == '_';
    }

    /// <summary>
    /// Scans backward from position over identifiers, dots, "-&gt;", whitespace and bracketed
    /// groups, and returns the trimmed text from where the scan stopped up to the caret offset. For
    /// "x = obj.Name" it takes Name, the dot and obj, skips the space, stops at '=', and returns
    /// "obj.Name".
    /// </summary>
    public static string GetExpressionBefore(EditorContext context, int position)
    {
        var businessLogic = context.GetDocument();
        var beginning = position;
        var stop = false;

        // The condition beginning - 1 > 0 means the character at index 0 is never examined.
        while (!stop && beginning - 1 > 0)
        {
            switch (businessLogic.CharAt(beginning - 1))
            {
                // Line breaks and closing braces end the expression.
                case '\n':
                case '\r':
                case '}':
                    stop = true;
                    continue;

                case ']':
                    // A closing bracket jumps to the position returned by the match search, which
                    // starts just inside the bracket.
                    beginning = FindMatchingBracket(businessLogic, beginning - 2, '[', ']');
                    continue;

                case ')':
                    beginning = FindMatchingBracket(businessLogic, beginning - 2, '(', ')');
                    continue;

                case '.':
                    beginning--;
                    continue;

                // A quote returns null once the scan has moved back past the first character
                // before position; a quote directly before position yields a stored string.
                case '"':
                    return beginning < position - 1 ? null : StringTable.epw(2071049779);

                case '\'':
                    return beginning < position - 1 ? null : StringTable.epw(2070972908);

                // Only the two-character "->" is stepped over; any other '>' ends the scan.
                case '>':
                    if (businessLogic.CharAt(beginning - 2) != '-')
                    {
                        stop = true;
                        continue;
                    }

                    beginning -= 2;
                    continue;

                // Whitespace is consumed so that spaces between parts do not end the expression.
                default:
                    if (char.IsWhiteSpace(businessLogic.CharAt(beginning - 1)))
                    {
                        beginning--;
                        continue;
                    }

                    if (!IsWordChar(businessLogic.CharAt(beginning - 1)))
                    {
                        stop = true;
                        continue;
                    }

                    int charBeginning;
                    // Finds the start of the identifier that ends at beginning.
                    for (charBeginning = beginning - 1;
                         charBeginning > 0 && IsWordChar(businessLogic.CharAt(charBeginning - 1));
                         charBeginning--)
                    {
                    }

                    var s = businessLogic.GetText(charBeginning, beginning - charBeginning).Trim();
                    // The identifier ends the expression if it equals one of six stored strings.
                    if (s == StringTable.epw(2070972694) || s == StringTable.epw(2070972696) ||
                        s == StringTable.epw(2070972674) || s == StringTable.epw(2070972683) ||
                        s == StringTable.epw(2070972728) || s == StringTable.epw(2070972716) ||
                        s.Length > 0 && !IsWordChar(s[0]))
                    {
                        stop = true;
                        continue;
                    }

                    beginning = charBeginning;
                    continue;
            }
        }

        // A bracket search can leave beginning negative, which gives an empty result.
        if (beginning < 0)
        {
            return string.Empty;
        }

        // Only the part after the last line break in the trimmed text is kept.
        var lineBreakIdx = businessLogic.GetText(beginning, context.GetCaret().GetOffset() - beginning).Trim().LastIndexOf('\n');
        if (lineBreakIdx >= 0)
        {
            beginning += lineBreakIdx + 1;
        }

        // The end point is the caret offset, not the position argument.
        return businessLogic.GetText(beginning, context.GetCaret().GetOffset() - beginning).Trim();
    }

    public enum CharClass
    {
        Identifier,
        Whitespace,
        Other
    }

    /// <summary>
    /// The three classes drive the run-skipping methods below.
    /// </summary>
    public static CharClass ClassifyChar(char a)
    {
        if (IsWordChar(a))
            return CharClass.Identifier;
        if (char.IsWhiteSpace(a))
            return CharClass.Whitespace;
        return CharClass.Other;
    }

    /// <summary>
    /// Unlike the other skip methods, this one is not limited to the current line and stops at the
    /// end of the buffer.
    /// </summary>
    public static int SkipWhitespace(TextBuffer source, int position)
    {
        while (position < source.GetLength() && char.IsWhiteSpace(source.CharAt(position)))
        {
            position++;
        }

        return position;
    }

    public static int SkipWordForward(TextBuffer source, int position)
    {
        // Movement is limited to the line that contains position.
        var portion = source.GetLineAtOffset(position);
        var end = portion.GetOffset() + portion.GetTextLength();
        while (position < end && IsWordChar(source.CharAt(position)))
        {
            position++;
        }

        return position;
    }

    public static int SkipWordBackward(TextBuffer source, int position)
    {
        var portion = source.GetLineAtOffset(position);
        var start = portion.GetOffset();
        while (position > start && IsWordChar(source.CharAt(position - 1)))
        {
            position--;
        }

        return position;
    }

    /// <summary>
    /// Skips the run of the class of the character at position, then any whitespace after it,
    /// without leaving the line. From the start of "foo  bar" it lands on 'b'.
    /// </summary>
    public static int SkipRunForward(TextBuffer source, int position)
    {
        var portion = source.GetLineAtOffset(position);
        var end = portion.GetOffset() + portion.GetTextLength();
        var sourceType = ClassifyChar(source.CharAt(position));
        while (position < end && ClassifyChar(source.CharAt(position)) == sourceType)
        {
            position++;
        }

        while (position < end && ClassifyChar(source.CharAt(position)) == CharClass.Whitespace)
        {
            position++;
        }

        return position;
    }

    /// <summary>
    /// Steps back over the run before position. If that run was whitespace, it also skips the run
    /// before it, so from the end of "foo  " it lands at the start of "foo". Position 0 is returned
    /// unchanged.
    /// </summary>
    public static int SkipRunBackward(TextBuffer source, int position)
    {
        if (position > 0)
        {
            var portion = source.GetLineAtOffset(position);
            var sourceType = ClassifyChar(source.CharAt(position - 1));
            var start = portion.GetOffset();
            while (position > start && ClassifyChar(source.CharAt(position - 1)) == sourceType)
            {
                position--;
            }

            if (sourceType == CharClass.Whitespace && position > start)
            {
                sourceType = ClassifyChar(source.CharAt(position - 1));
                while (position > start && ClassifyChar(source.CharAt(position - 1)) == sourceType)
                {
                    position--;
                }
            }
        }

        return position;
    }

    /// <summary>
    /// Returns the text over the block's text length, starting at its offset.
    /// </summary>
    public static string GetLineText(TextBuffer p, int a)
    {
        var portion = p.GetLine(a);
        return p.GetText(portion.GetOffset(), portion.GetTextLength());
    }

    /// <summary>
    /// Both bracket searches delegate to the buffer's target.
    /// </summary>
    public static int FindMatchingBracket(TextBuffer source, int position, char open, char close)
    {
        return source.GetTarget().FindMatch(source, position, open, close);
    }

    public static int FindMatchingBracketReverse(TextBuffer source, int position, char open, char close)
    {
        return source.GetTarget().FindPreviousMatch(source, position, open, close);
    }

    public static bool IsLineBlank(TextBuffer source, int position)
    {
        return IsSpanBlank(source, source.GetLine(position));
    }

    /// <summary>
    /// Returns true for a zero-length block, since the loop has nothing to check.
    /// </summary>
    public static bool IsSpanBlank(TextBuffer source, TextBlock p)
    {
        for (var idx = p.GetOffset();
             idx < p.GetOffset() + p.GetTextLength();
             idx++)
        {
            if (!char.IsWhiteSpace(source.CharAt(idx)))
            {
                return false;
            }
        }

        return true;
    }

    private static bool IsDottedNameChar(char c)
    {
        return IsWordChar(c) || c == '.';
    }

    /// <summary>
    /// Expands from position in both directions over word characters and dots, such as
    /// "System.Text". It returns empty when position is negative, at or past the buffer's last
    /// character, or on a character that is neither.
    /// </summary>
    public static string GetDottedName(TextBuffer source, int position)
    {
        if (position < 0 || position >= source.GetLength() - 1 || !IsDottedNameChar(source.CharAt(position)))
            return string.Empty;

        var begin = position;
        var end = position;
        // Rightward expansion stops before the buffer's last character because of the GetLength()
        // - 1 bound.
        while (begin > 0 && IsDottedNameChar(source.CharAt(begin - 1)))
            begin--;
        while (end < source.GetLength() - 1 && IsDottedNameChar(source.CharAt(end + 1)))
            end++;
        return source.GetText(begin, end - begin + 1);
    }
}

internal static class IntArrayComparer
{
    /// <summary>
    /// Equal references, including both null, are equal; a single null or a length difference is
    /// not; otherwise elements are compared in order.
    /// </summary>
    public static bool ArraysEqual(int[] x, int[] y)
    {
        if (object.ReferenceEquals(x, y)) return true;
        if (x == null || y == null) return false;
        if (x.Length != y.Length) return false;
        for (var i = 0; i < x.Length; i++) { if (x[i] != y[i]) return false; }
        return true;
    }
}

internal static class ByteXorHelper
{
    /// <summary>
    /// XORs the four little-endian bytes of value into buffer: value 0x01020304 at offset 0 XORs
    /// 04, 03, 02 and 01 into bytes 0..3. Bytes beyond the end raise IndexOutOfRangeException.
    /// </summary>
    public static void XorInt32(byte[] buffer, int offset, int value)
    {
        for (var index = 0; index < 4; index++)
            buffer[offset++] ^= (byte)(value >> index * 8);
    }

    /// <summary>
    /// Stops at the end of the array, so near the end only the low bytes that fit are applied.
    /// </summary>
    public static void XorInt32Bounded(byte[] buffer, int offset, int value)
    {
        for (var index = 0; index < 4; index++)
        {
            if (offset >= buffer.Length) return;
            buffer[offset++] ^= (byte)(value >> index * 8);
        }
    }

    /// <summary>
    /// Same as XorInt32 but with eight little-endian bytes.
    /// </summary>
    public static void XorInt64(byte[] buffer, int offset, long value)
    {
        for (var index = 0; index < 8; index++)
            buffer[offset++] ^= (byte)(value >> index * 8);
    }
}

/// <summary>
/// Wraps the raw bytes of a device-independent bitmap laid out as in icon images: an info header, a
/// palette, the color plane, then a 1-bit mask. Because biHeight covers both planes, it is halved
/// everywhere. Three rendered bitmaps are created on first use and cached.
/// </summary>
public sealed class DibImage
{
    private GdiNative.BITMAPINFOHEADER header;
    private byte[] rawBytes;
    private Bitmap colorBitmap;
    private Bitmap maskedBitmap;
    private Bitmap bitmap;
    private bool hasAlpha;

    public DibImage()
    {
    }

    public DibImage(byte[] a)
    {
        SetRawBytes(a);
    }

    /// <summary>
    /// Copies the bytes, the parsed header and the alpha flag but none of the cached bitmaps, which
    /// are rebuilt on demand.
    /// </summary>
    public DibImage(DibImage p)
    {
        rawBytes = new byte[p.rawBytes.Length];
        Buffer.BlockCopy(p.rawBytes, 0, rawBytes, 0, p.rawBytes.Length);
        header = p.header;
        SetHasAlpha(p.GetHasAlpha());
    }

    public byte[] GetRawBytes()
    {
        return rawBytes;
    }

    /// <summary>
    /// Setting new bytes forgets all three cached bitmaps, so they are rendered again from the new
    /// data.
    /// </summary>
    public void SetRawBytes(byte[] x)
    {
        rawBytes = x;
        colorBitmap = null;
        maskedBitmap = null;
        bitmap = null;

        // Data shorter than the header struct leaves an all-zero header.
        header = default(GdiNative.BITMAPINFOHEADER);
        if (rawBytes == null || rawBytes.Length < System.Runtime.InteropServices.Marshal.SizeOf(header))
        {
            return;
        }

        // The header is read by copying its bytes to unmanaged memory and marshalling them back as
        // the struct; the buffer is freed in finally.
        var y = System.Runtime.InteropServices.Marshal.AllocHGlobal(System.Runtime.InteropServices.Marshal.SizeOf<GdiNative.BITMAPINFOHEADER>(header));
        try
        {
            System.Runtime.InteropServices.Marshal.Copy(rawBytes, 0, y,
                System.Runtime.InteropServices.Marshal.SizeOf(header));
            header = (GdiNative.BITMAPINFOHEADER)System.Runtime.InteropServices.Marshal.PtrToStructure(y,
                typeof(GdiNative.BITMAPINFOHEADER));
        }
        finally
        {
            System.Runtime.InteropServices.Marshal.FreeHGlobal(y);
        }
    }

    public bool GetHasAlpha()
    {
        return hasAlpha;
    }

    public void SetHasAlpha(bool x)
    {
        hasAlpha = x;
    }

    public GdiNative.BITMAPINFOHEADER GetInfoHeader()
    {
        return header;
    }

    public int GetRawLength()
    {
        return rawBytes.Length;
    }

    internal void SetRawBytesFromPointer(nint pointer, uint length)
    {
        var buffer = new byte[length];
        System.Runtime.InteropServices.Marshal.Copy(pointer, buffer, 0, buffer.Length);
        SetRawBytes(buffer);
    }

    /// <summary>
    /// One row of the 1-bit mask per image row: width 32 and biHeight 64 give 32 rows * 4 bytes =
    /// 128.
    /// </summary>
    private int GetMaskSize()
    {
        return header.biHeight / 2 * GetStride(header.biWidth);
    }

    /// <summary>
    /// Stride is computed from width * bits * planes in bits: 32 pixels at 32 bits give 1024 bits,
    /// which is 128 bytes per row, and 32 rows make 4096 bytes.
    /// </summary>
    private int GetColorSize()
    {
        return header.biHeight / 2 * GetStride(header.biWidth * header.biBitCount * header.biPlanes);
    }

    /// <summary>
    /// Header struct size plus one RgbQuad per palette entry. A 4-bit image with a 40-byte header
    /// and 4-byte entries gives 40 + 16 * 4 = 104.
    /// </summary>
    private int GetHeaderSize()
    {
        var headerSize = System.Runtime.InteropServices.Marshal.SizeOf(header);
        var palleteEntries = GetPaletteEntryCount();
        var palleteSize = (ulong)palleteEntries * (ulong)System.Runtime.InteropServices.Marshal.SizeOf<GdiNative.RgbQuad>(default(GdiNative.RgbQuad));
        return (int)(headerSize + (long)palleteSize);
    }

    /// <summary>
    /// A nonzero used-color count wins; otherwise bit counts of 8 or less get 2^bitCount entries
    /// and deeper images get none.
    /// </summary>
    private uint GetPaletteEntryCount()
    {
        if (header.biClrUsed != 0)
        {
            return header.biClrUsed;
        }

        if (header.biBitCount <= 8)
        {
            return (uint)(1 << header.biBitCount);
        }

        return 0;
    }

    private int GetMaskOffset()
    {
        return GetHeaderSize() + GetColorSize();
    }

    /// <summary>
    /// Takes a width in bits and rounds it up to whole 32-bit units, in bytes: 20 bits give 4.
    /// </summary>
    private int GetStride(int width)
    {
        return (width + 31) / 32 * 4;
    }

    /// <summary>
    /// Renders the 1-bit plane found at the mask offset. A synthesized 1-bit header with a
    /// black-and-white palette is used to draw it into a memory device context. The result is
    /// cached, so later calls return the same bitmap.
    /// </summary>
    public Bitmap ToColorBitmap()
    {
        if (colorBitmap == null)
        {
            nint desktopContext = IntPtr.Zero;
            nint info = IntPtr.Zero, image, bits = IntPtr.Zero;
            nint result = IntPtr.Zero;
            image = IntPtr.Zero;
            try
            {
                desktopContext = GdiNative.CreateCompatibleDC(IntPtr.Zero);
                bits = GdiNative.CreateCompatibleBitmap(desktopContext, header.biWidth, header.biHeight / 2);
                image = GdiNative.SelectObject(desktopContext, bits);

                // Room for the header and two palette entries.
                info = System.Runtime.InteropServices.Marshal.AllocCoTaskMem((int)header.biSize +
                    System.Runtime.InteropServices.Marshal.SizeOf<GdiNative.RgbQuad>(new GdiNative.RgbQuad()) * 2);
                // The synthesized header describes the mask plane: half height, 1 plane, 1 bit and
                // no compression.
                System.Runtime.InteropServices.Marshal.WriteInt32(info,
                    System.Runtime.InteropServices.Marshal.SizeOf(header));
                System.Runtime.InteropServices.Marshal.WriteInt32(info, 4, header.biWidth);
                System.Runtime.InteropServices.Marshal.WriteInt32(info, 8, header.biHeight / 2);
                System.Runtime.InteropServices.Marshal.WriteInt16(info, 12, 1);
                System.Runtime.InteropServices.Marshal.WriteInt16(info, 14, 1);
                System.Runtime.InteropServices.Marshal.WriteInt32(info, 16, 0);
                System.Runtime.InteropServices.Marshal.WriteInt32(info, 20, 0);
                System.Runtime.InteropServices.Marshal.WriteInt32(info, 24, 0);
                System.Runtime.InteropServices.Marshal.WriteInt32(info, 28, 0);
                System.Runtime.InteropServices.Marshal.WriteInt32(info, 32, 0);
                System.Runtime.InteropServices.Marshal.WriteInt32(info, 36, 0);
                System.Runtime.InteropServices.Marshal.WriteInt32(info, 40, 0);

                // Palette entry 0 is the zero written at offset 40, which is black; entry 1 here
                // is white.
                System.Runtime.InteropServices.Marshal.WriteByte(info, 44, 255);
                System.Runtime.InteropServices.Marshal.WriteByte(info, 45, 255);
                System.Runtime.InteropServices.Marshal.WriteByte(info, 46, 255);
                System.Runtime.InteropServices.Marshal.WriteByte(info, 47, 0);

                result = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(GetMaskSize());
                System.Runtime.InteropServices.Marshal.Copy(rawBytes, GetMaskOffset(), result, GetMaskSize());

                // A zero return means failure, reported with the last Win32 error.
                if (GdiNative.SetDIBitsToDevice(desktopContext,
                    0, 0, (uint)header.biWidth, (uint)header.biHeight / 2,
                    0, 0, 0,
                    (uint)header.biHeight / 2,
                    result,
                    info,
                    0) == 0)
                {
                    throw new System.ComponentModel.Win32Exception(
                        System.Runtime.InteropServices.Marshal.GetLastWin32Error());
                }

                colorBitmap = System.Drawing.Image.FromHbitmap(bits);
            }
            finally
            {
                if (result != IntPtr.Zero)
                {
                    System.Runtime.InteropServices.Marshal.FreeCoTaskMem(result);
                }

                if (info != IntPtr.Zero)
                {
                    System.Runtime.InteropServices.Marshal.FreeCoTaskMem(info);
                }

                // The original object is selected back before the context is deleted, and the
                // bitmap is deleted only after that.
                if (desktopContext != IntPtr.Zero)
                {
                    GdiNative.SelectObject(desktopContext, image);
                }

                if (desktopContext != IntPtr.Zero)
                {
                    GdiNative.DeleteDC(desktopContext);
                }

                if (bits != IntPtr.Zero)
                {
                    GdiNative.DeleteObject(bits);
                }
            }
        }

        return colorBitmap;
    }

    /// <summary>
    /// Renders the color plane by reusing the stored header and palette with the height halved. It
    /// draws the bits found right after them into a screen-compatible memory context, and caches
    /// the result.
    /// </summary>
    public Bitmap ToMaskedBitmap()
    {
        if (maskedBitmap == null)
        {
            nint screenDC = IntPtr.Zero,
                info = IntPtr.Zero,
                xorBits = IntPtr.Zero,
                andBits = IntPtr.Zero;
            nint screenBitmap = IntPtr.Zero, accBits = IntPtr.Zero;
            try
            {
                screenDC = NativeStructs.GetDC(IntPtr.Zero);
                screenBitmap = GdiNative.CreateCompatibleDC(screenDC);
                xorBits = GdiNative.CreateCompatibleBitmap(screenDC, header.biWidth, header.biHeight / 2);
                accBits = GdiNative.SelectObject(screenBitmap, xorBits);

                // Header and palette are copied together so that indexed images keep their colors.
                info = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(GetHeaderSize());
                System.Runtime.InteropServices.Marshal.Copy(rawBytes, 0, info, GetHeaderSize());
                // Offset 8 is the height field; halving it leaves out the mask rows.
                System.Runtime.InteropServices.Marshal.WriteInt32(info, 8, header.biHeight / 2);

                andBits = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(GetColorSize());
                System.Runtime.InteropServices.Marshal.Copy(rawBytes, GetHeaderSize(), andBits, GetColorSize());

                // Failure raises Win32Exception with the last error, as in ToColorBitmap.
                if (GdiNative.SetDIBitsToDevice(screenBitmap,
                    0, 0, (uint)header.biWidth, (uint)header.biHeight / 2,
                    0, 0, 0,
                    (uint)(header.biHeight / 2),
                    andBits,
                    info,
                    0) == 0)
                {
                    throw new System.ComponentModel.Win32Exception(
                        System.Runtime.InteropServices.Marshal.GetLastWin32Error());
                }

                maskedBitmap = System.Drawing.Image.FromHbitmap(xorBits);
            }
            finally
            {
                if (screenDC != IntPtr.Zero)
                {
                    GdiNative.DeleteObject(screenDC);
                }

                if (andBits != IntPtr.Zero)
                {
                    System.Runtime.InteropServices.Marshal.FreeCoTaskMem(andBits);
                }

                if (info != IntPtr.Zero)
                {
                    System.Runtime.InteropServices.Marshal.FreeCoTaskMem(info);
                }

                // The original object is restored before the memory context and the bitmap are
                // deleted.
                if (screenBitmap != IntPtr.Zero)
                {
                    GdiNative.SelectObject(screenBitmap, accBits);
                }

                if (screenBitmap != IntPtr.Zero)
                {
                    GdiNative.DeleteDC(screenBitmap);
                }

                if (xorBits != IntPtr.Zero)
                {
                    GdiNative.DeleteObject(xorBits);
                }
            }
        }

        return maskedBitmap;
    }

    /// <summary>
    /// The loader is chosen by the alpha flag, and its result is cached until SetRawBytes replaces
    /// the data.
    /// </summary>
    public Bitmap GetBitmap()
    {
        if (bitmap == null)
        {
            bitmap = GetHasAlpha() ? IconCodec.LoadIconAsBitmap(rawBytes) : IconCodec.LoadDibImage(rawBytes);
        }

        return bitmap;
    }
}

public sealed class ValueDescriptor
{
    public ValueTag Kind;
    public byte[] Data;
    /// <summary>
    /// Entries are enabled unless set otherwise.
    /// </summary>
    public bool IsEnabled = true;
    public long Offset;
    public double Ratio;
    public string Label;
    public byte[] Payload;
    public List<string> Names;
    public List<ValueDescriptor> Children;
    public List<GroupEntry> Attributes;

    /// <summary>
    /// Exactly four kinds count as strings.
    /// </summary>
    public bool IsStringKind()
    {
        return Kind == ValueTag.String ||
               Kind == ValueTag.LString ||
               Kind == ValueTag.WString ||
               Kind == ValueTag.Utf8String;
    }
}

public sealed class CommandDescriptor
{
    private string label;
    private string tooltip;
    private System.Action<ResourceEntry5, string> handler;
    private bool visible;

    /// <summary>
    /// The fourth argument, false by default, is the value that GetVisible returns.
    /// </summary>
    public CommandDescriptor(string name, string description, System.Action<ResourceEntry5, string> toDo, bool reversible = false)
    {
        SetLabel(name);
        SetTooltip(description);
        SetHandler(toDo);
        SetVisible(reversible);
    }

    public string GetLabel()
    {
        return label;
    }

    private void SetLabel(string name)
    {
        label = name;
    }

    public string GetTooltip()
    {
        return tooltip;
    }

    private void SetTooltip(string v)
    {
        tooltip = v;
    }

    public Action<ResourceEntry5, string> GetHandler()
    {
        return handler;
    }

    private void SetHandler(Action<ResourceEntry5, string> action)
    {
        handler = action;
    }

    public bool GetVisible()
    {
        return visible;
    }

    private void SetVisible(bool rev)
    {
        visible = rev;
    }

    /// <summary>
    /// FormatSummary and ToString pass the label and tooltip as arguments 0 and 1 to two different
    /// stored format strings.
    /// </summary>
    public string FormatSummary()
    {
        return string.Format(StringTable.epw(2071025795), GetLabel(), GetTooltip());
    }

    public override string ToString()
    {
        return string.Format(StringTable.epw(2071025849), GetLabel(), GetTooltip());
    }
}
