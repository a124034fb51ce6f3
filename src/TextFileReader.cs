using System;
using System.IO;
using System.Text;

/// <summary>Character encoding utility methods.</summary>
public static class TextFileReader
{
    /// <summary>
    /// Reused for every UTF-8 result so readers neither expect nor emit a byte order mark.
    /// </summary>
    private static readonly UTF8Encoding Utf8NoBom = new(encoderShouldEmitUTF8Identifier: false);

    /// <summary>Determines whether the specified encoding is an UTF charset.</summary>
    public static bool IsUnicodeEncoding(Encoding encoding)
    {
        if (encoding == null)
            throw new ArgumentNullException(StringTable.epw(2070975981));

        var codePage = encoding.CodePage;
        // UTF-16 little and big endian, UTF-32 little and big endian, UTF-7 and UTF-8.
        return codePage is 1200 or 1201 or 12000 or 12001 or 65000 or 65001;
    }

    /// <summary>Determines whether the specified encoding writes a test string as single ASCII bytes.</summary>
    private static bool IsAsciiCompatible(Encoding encoding)
    {
        var bytes = encoding.GetBytes(StringTable.epw(2070975760));
        // The test string must come out as exactly two bytes, 'A' (65) then 'z' (122); multi-byte
        // or shifted encodings fail this.
        return bytes.Length == 2 && bytes[0] == 65 && bytes[1] == 122;
    }

    /// <summary>Returns the encoding to use for a reader.</summary>
    private static Encoding NormalizeEncoding(Encoding encoding) =>
        // Return UTF-8 encoding instance without BOM.
        encoding.CodePage == 65001 ? Utf8NoBom : encoding;

    /// <summary>Principal read function. Reads a stream and determines its encoding. Stream must be seekable and at zero pos.</summary>
    public static string ReadAllText(Stream stream, Encoding fallback)
    {
        using var reader = CreateStreamReader(stream, fallback);
        return reader.ReadToEnd();
    }

    /// <summary>Principal read function.
    /// Read a file and determine file encoding.</summary>
    /// <param name="fallback">If the encoding cannot be determined, specify the default encoding here.</param>
    public static string ReadAllText(string path, Encoding fallback)
    {
        using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
        return ReadAllText(stream, fallback);
    }

    /// <summary>Opens a file and determines its encoding.</summary>
    /// <param name="fallback">If the encoding cannot be determined, specify the default encoding here.</param>
    public static StreamReader OpenStreamReader(string path, Encoding fallback)
    {
        if (path == null)
            throw new ArgumentNullException(StringTable.epw(2070975769));

        // The reader takes ownership of the stream on success, so the stream is disposed here only
        // when creating the reader throws.
        FileStream fs = new(path, FileMode.Open, FileAccess.Read, FileShare.Read);

        try
        {
            return CreateStreamReader(fs, fallback);
        }
        catch
        {
            fs.Dispose();
            throw;
        }
    }

    /// <summary>Reads a stream and determines its encoding. Stream must be seekable and at zero pos.</summary>
    /// <param name="fallback">If the encoding cannot be determined, specify the default encoding here.</param>
    public static StreamReader CreateStreamReader(Stream stream, Encoding fallback)
    {
        if (stream == null)
            throw new ArgumentNullException(StringTable.epw(2070975756));

        // Detection reads the first bytes and later rewinds to zero, so a stream starting
        // elsewhere would lose its leading data.
        if (stream.Position != 0)
            throw new ArgumentException(StringTable.epw(2070975799), StringTable.epw(2070975812));

        if (fallback == null)
            throw new ArgumentNullException(StringTable.epw(2070975823));

        // With fewer than two bytes there is no signature to inspect, so the fallback is used
        // directly.
        if (stream.Length < 2)
        {
            if (fallback != null)
                return new StreamReader(stream, fallback);
            return new StreamReader(stream);
        }

        var first = stream.ReadByte();
        var second = stream.ReadByte();

        // The first two bytes form a big-endian 16-bit value, for example EF BB gives 0xEFBB.
        var signature = first << 8 | second;

        switch (signature)
        {
            // Possible byte order marks: let StreamReader detect the encoding
            case 0x00:
            case 0xEF_BB:
            case 0xFF_FE:
            case 0xFE_FF:
                // Rewinds so StreamReader sees the full byte order mark and picks the encoding
                // from it.
                stream.Position = 0;
                return new StreamReader(stream);

            default: // Detects UTF-8 without BOM, otherwise uses the default encoding
                // The two bytes already consumed are passed along because the scan does not seek
                // back before reading on.
                return DetectEncoding(stream, (byte)first, (byte)second, fallback);
        }
    }

    /// <summary>Scans the stream for UTF-8 sequences and returns a reader with the detected encoding.</summary>
    /// <param name="firstByte">The 1st byte in the stream.</param>
    /// <param name="secondByte">The 2nd byte in the stream.</param>
    private static StreamReader DetectEncoding(Stream stream, byte firstByte, byte secondByte, Encoding fallback)
    {
        // State-machine algorithm to determine the encoding.
        const int countMax = 500_000; // bytes
        const int Start = 0, DflEncoding = 1, Utf8Found = 2, Utf8Body = 3;

        var length = stream.Length;
        // Only the first 500,000 bytes are examined, so a non-UTF-8 byte after that point goes
        // unnoticed.
        var count = Math.Min(length, countMax);
        var pending = 0;
        // 0 = only ASCII, 1 = not UTF-8, 2 = complete UTF-8 sequences, 3 = inside a UTF-8 sequence
        var state = Start;
        // The stream is already past the first two bytes, so the loop reads the rest in sequence;
        // a read of -1 past the end cannot occur because count never exceeds the length.
        for (var i = 0; i < count; i++)
        {
            byte current;

            if (i == 0)
                current = firstByte;
            else if (i == 1)
                current = secondByte;
            else
                current = (byte)stream.ReadByte();

            // An ASCII byte ends scanning only when it interrupts an open multi-byte sequence.
            if (current < 0x80)
            {
                // 1-byte character
                if (state == 3)
                {
                    // A lead byte is not followed by enough continuation bytes
                    state = DflEncoding;
                    break;
                }
            }
            else if (current < 0xC0)
            {
                // Continuation byte
                if (state == 3)
                {
                    --pending;
                    // Not reached while state is 3 with pending above zero; kept as a guard
                    // against counting below zero.
                    if (pending < 0)
                    {
                        state = DflEncoding;
                        break;
                    }

                    if (pending != 0)
                        continue;

                    state = Utf8Found;
                    continue;
                }

                // A continuation byte outside a sequence cannot be valid UTF-8.
                state = DflEncoding;
                break;
            }
            else if (current >= 0xC2 && current < 0xF5)
            {
                // UTF-8 lead byte, only allowed outside of a sequence
                if (state is Utf8Found or Start)
                {
                    state = Utf8Body;

                    if (current < 0xE0)
                    {
                        //110x xxxx: 2-byte sequence
                        pending = 1;
                        continue;
                    }

                    if (current < 0xF0)
                    {
                        //1110 xxxx: 3-byte sequence
                        pending = 2;
                        continue;
                    }

                    //1111 0xxx: 4-byte sequence
                    pending = 3;
                    continue;
                }

                state = DflEncoding;
                break;
            }
            else
            {
                // C0 C1 F5-FF - overlong or beyond-Unicode
                state = DflEncoding;
                break;
            }
        }

        // Every outcome rewinds so the returned reader starts at the beginning of the text.
        stream.Position = 0;

        // A file ending inside an open sequence (state 3) falls to the default branch and is still
        // read as UTF-8.
        switch (state)
        {
            case 0: // Only ASCII bytes
                // Pure ASCII keeps the fallback when it maps ASCII one-to-one, otherwise plain
                // ASCII is used.
                return new StreamReader(stream, IsAsciiCompatible(fallback) ? NormalizeEncoding(fallback) : Encoding.ASCII);

            case DflEncoding:
                // The data is not valid UTF-8, so a Unicode fallback would decode it wrongly; the
                // system ANSI code page is used instead.
                if (IsUnicodeEncoding(fallback))
                    fallback = Encoding.GetEncoding(1252);
                return new StreamReader(stream, NormalizeEncoding(fallback));

            default:
                return new StreamReader(stream, Utf8NoBom);
        }
    }
}
