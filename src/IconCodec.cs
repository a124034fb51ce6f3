/*
 * Converts image bytes between headerless bitmap data, bitmap files with a 14-byte file header,
 * PNG streams, and icon or cursor container files, and loads them as GDI+ Bitmap objects.
 * ParseImageInfo is the shared entry point: it reads the leading header into a PageMargins record
 * whose FooterHeight gives the offset of the pixel bits. The loaders, header add/remove helpers
 * and size and depth queries all build on it. Icon and cursor files are assembled from IconImage2
 * entries, with the same size and depth queries filling their directory fields.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;

public static class IconCodec
{
    private static readonly byte[] PngSignature = new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };

    /// <summary>
    /// Reads the header at offset 0 into PageMargins: LeftMargin holds the header size, TopMargin
    /// the width, RightMargin the height (possibly negative), BottomMargin the bit count,
    /// HeaderHeight the value at offset 16, and FooterHeight the offset where pixel bits start. A
    /// 12-byte header uses 16-bit fields and 3-byte palette entries; any other size must be at
    /// least 40 and uses 4-byte entries. Example: a 40-byte header, 8 bits, colors-used 0 gives 256
    /// entries, so FooterHeight = 40 + 0 + 256*4 = 1064.
    /// </summary>
    public static PageMargins ParseImageInfo( byte[] data )
    {
        if ( data == null || data.Length < 12 ) {
            throw new ArgumentException( StringTable.epw( 2071040972 ) );
        }

        PageMargins info;
        info = new PageMargins();
        info.LeftMargin = BitConverter.ToInt32( data, 0 );
        int masksSize = 0;
        int entrySize;
        int colorCount;
        // With the 12-byte header, the bit count sits at offset 10 after a 16-bit value at 8. A
        // 4-bit image gives 16 entries, so FooterHeight = 12 + 16*3 = 60.
        if ( info.LeftMargin == 12 ) {
            info.TopMargin = BitConverter.ToUInt16( data, 4 );
            info.RightMargin = BitConverter.ToUInt16( data, 6 );
            info.BottomMargin = BitConverter.ToUInt16( data, 10 );
            info.HeaderHeight = 0;
            entrySize = 3;
            colorCount = info.BottomMargin <= 8 ? 1 << info.BottomMargin : 0;
        } else {
            // Checking against data.Length also guarantees the reads up to offset 36 below stay in
            // bounds, since LeftMargin is at least 40.
            if ( info.LeftMargin < 40 || info.LeftMargin > data.Length ) {
                throw new ArgumentException( StringTable.epw( 2071040992 ) );
            }
            info.TopMargin = BitConverter.ToInt32( data, 4 );
            info.RightMargin = BitConverter.ToInt32( data, 8 );
            info.BottomMargin = BitConverter.ToUInt16( data, 14 );
            info.HeaderHeight = BitConverter.ToInt32( data, 16 );
            uint colorsUsed = BitConverter.ToUInt32( data, 32 );
            // Only a header of exactly 40 bytes is followed by separate mask fields: 12 bytes when
            // the value at offset 16 is 3, 16 bytes when it is 6.
            if ( info.LeftMargin == 40 ) {
                if ( info.HeaderHeight == 3 ) {
                    masksSize = 12;
                } else if ( info.HeaderHeight == 6 ) {
                    masksSize = 16;
                }
            }
            if ( colorsUsed > 65536u ) {
                throw new ArgumentException( StringTable.epw( 2071040774 ) );
            }
            entrySize = 4;
            // A non-zero colors-used field wins; otherwise depths up to 8 bits imply 2^bits
            // entries, and deeper images have no palette.
            colorCount = colorsUsed != 0u ? (int)colorsUsed : info.BottomMargin <= 8 ? 1 << info.BottomMargin : 0;
        }
        // Width must be positive, but only a zero height is rejected, because a negative height
        // marks rows stored top-down.
        if ( info.TopMargin <= 0 || info.RightMargin == 0 ) {
            throw new ArgumentException( StringTable.epw( 2071040804 ) );
        }
        info.FooterHeight = info.LeftMargin + masksSize + colorCount * entrySize;
        // The header plus masks plus palette must fit in the buffer, or the pixel offset would
        // point past the end.
        if ( info.FooterHeight > data.Length ) {
            throw new ArgumentException( StringTable.epw( 2071040857 ) );
        }
        return info;
    }

    /// <summary>
    /// Compares the first eight bytes with PngSignature; null or shorter input is simply not PNG
    /// rather than an error.
    /// </summary>
    public static bool IsPngData( byte[] data )
    {
        if ( data == null || data.Length < PngSignature.Length ) {
            return false;
        }
        for ( int i = 0; i < PngSignature.Length; i++ ) {
            if ( data[ i ] != PngSignature[ i ] ) {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Prepends a 14-byte file header to headerless bitmap data so the GDI+ decoder can read it.
    /// The total length goes at offset 2 and the pixel offset at 10, while bytes 6 to 9 stay zero.
    /// Example: FooterHeight 1064 gives a pixel offset of 1078.
    /// </summary>
    public static byte[] AddBitmapFileHeader( byte[] data )
    {
        PageMargins info = ParseImageInfo( data );
        byte[] result = new byte[ 14 + data.Length ];
        result[ 0 ] = 0x42;
        result[ 1 ] = 0x4D;
        BitConverter.GetBytes( result.Length ).CopyTo( result, 2 );
        BitConverter.GetBytes( 14 + info.FooterHeight ).CopyTo( result, 10 );
        Buffer.BlockCopy( data, 0, result, 14, data.Length );
        return result;
    }

    /// <summary>
    /// Strips the 14-byte file header. If the stored pixel offset does not sit right after the
    /// header and palette, the gap between them is dropped. Example: FooterHeight 1064 and a stored
    /// offset of 1100 give 1064 bytes of header and palette followed by the data from byte 1100
    /// onward.
    /// </summary>
    public static byte[] RemoveBitmapFileHeader( byte[] data )
    {
        if ( !IsBitmapFile( data ) ) {
            throw new ArgumentException( StringTable.epw( 2071043217 ) );
        }
        byte[] dib = new byte[ data.Length - 14 ];
        Buffer.BlockCopy( data, 14, dib, 0, dib.Length );
        PageMargins info = ParseImageInfo( dib );
        int bitsOffset = BitConverter.ToInt32( data, 10 );
        if ( bitsOffset == 14 + info.FooterHeight ) {
            return dib;
        }
        // An offset that falls inside the palette or beyond the buffer cannot be resolved into a
        // gap to drop, so it is rejected.
        if ( bitsOffset < 14 + info.FooterHeight || bitsOffset > data.Length ) {
            throw new ArgumentException( StringTable.epw( 2071043253 ) );
        }
        byte[] result = new byte[ info.FooterHeight + data.Length - bitsOffset ];
        Buffer.BlockCopy( dib, 0, result, 0, info.FooterHeight );
        Buffer.BlockCopy( data, bitsOffset, result, info.FooterHeight, data.Length - bitsOffset );
        return result;
    }

    /// <summary>
    /// The 26-byte minimum is the 14-byte file header plus the smallest (12-byte) header that
    /// ParseImageInfo accepts.
    /// </summary>
    public static bool IsBitmapFile( byte[] data )
    {
        return data != null && data.Length >= 26 && data[ 0 ] == 0x42 && data[ 1 ] == 0x4D;
    }

    /// <summary>
    /// Only looks at leading signature bytes, so a true result does not mean the rest decodes; PNG
    /// is checked through IsPngData.
    /// </summary>
    public static bool IsImageData( byte[] data )
    {
        if ( data == null || data.Length < 8 ) {
            return false;
        }
        return IsPngData( data ) || data[ 0 ] == 0x47 && data[ 1 ] == 0x49 && data[ 2 ] == 0x46 && data[ 3 ] == 0x38 ||
               data[ 0 ] == 0xFF && data[ 1 ] == 0xD8 && data[ 2 ] == 0xFF || data[ 0 ] == 0x42 && data[ 1 ] == 0x4D;
    }

    /// <summary>
    /// Returns null instead of throwing, both for unrecognised leading bytes and for any decoder
    /// exception.
    /// </summary>
    public static Bitmap TryLoadImage( byte[] data )
    {
        if ( !IsImageData( data ) ) {
            return null;
        }
        try {
            return LoadBitmap( data, 0, data.Length );
        } catch ( Exception ) {
            return null;
        }
    }

    /// <summary>
    /// When the value at offset 16 is 4 or 5, the bytes after the header are handed straight to the
    /// decoder as a complete stream. Uncompressed 32-bit data first tries LoadArgbDib so its alpha
    /// channel is kept; anything else, or 32-bit data with all alpha zero, gets a file header and
    /// goes through the decoder.
    /// </summary>
    public static Bitmap LoadDibImage( byte[] data )
    {
        PageMargins info = ParseImageInfo( data );
        if ( info.HeaderHeight == 4 || info.HeaderHeight == 5 ) {
            return LoadBitmap( data, info.LeftMargin, data.Length - info.LeftMargin );
        }
        if ( info.BottomMargin == 32 && info.HeaderHeight == 0 ) {
            Bitmap bmp = LoadArgbDib( data, info );
            if ( bmp != null ) {
                return bmp;
            }
        }
        byte[] fileData = AddBitmapFileHeader( data );
        return LoadBitmap( fileData, 0, fileData.Length );
    }

    /// <summary>
    /// Icon bitmap data stores a height twice the image height, because the colour rows are
    /// followed by a 1-bit mask of equal height. The height is halved in a copy before decoding, so
    /// the caller's buffer is not changed. Example: a 32x64 header decodes as 32x32.
    /// </summary>
    public static Bitmap LoadIconAsBitmap( byte[] data )
    {
        if ( IsPngData( data ) ) {
            return LoadBitmap( data, 0, data.Length );
        }
        PageMargins info = ParseImageInfo( data );
        int height = Math.Abs( info.RightMargin ) / 2;
        if ( height == 0 ) {
            throw new ArgumentException( StringTable.epw( 2071043282 ) );
        }
        byte[] copy = (byte[])data.Clone();
        // The halved height is written back at the header's own field width: 16 bits at offset 6
        // for the 12-byte header, 32 bits at offset 8 otherwise. In the second case the image-size
        // field at offset 20 is cleared, since it still counts the mask bytes.
        if ( info.LeftMargin == 12 ) {
            BitConverter.GetBytes( (ushort)height ).CopyTo( copy, 6 );
        } else {
            BitConverter.GetBytes( height ).CopyTo( copy, 8 );
            BitConverter.GetBytes( 0 ).CopyTo( copy, 20 );
        }
        // LoadArgbDib takes its row count from RightMargin, so info must carry the halved height
        // too.
        info.RightMargin = height;
        if ( info.BottomMargin == 32 && info.HeaderHeight == 0 ) {
            Bitmap pm = LoadArgbDib( copy, info );
            if ( pm != null ) {
                return pm;
            }
        }
        byte[] fileData = AddBitmapFileHeader( copy );
        Bitmap bitmap = LoadBitmap( fileData, 0, fileData.Length );
        // Rows are padded to 4-byte multiples. Example: width 32 at 4 bits gives (128+31)/32*4 =
        // 16 bytes per colour row and (32+31)/32*4 = 4 bytes per mask row. The mask starts right
        // after height colour rows. It is only applied when it fits in the original data, so a
        // truncated mask leaves the decoded image unmasked.
        int colorStride = ( info.TopMargin * info.BottomMargin + 31 ) / 32 * 4;
        int maskOffset = info.FooterHeight + colorStride * height;
        int maskStride = ( info.TopMargin + 31 ) / 32 * 4;
        if ( maskOffset + maskStride * height <= data.Length ) {
            ApplyAndMask( bitmap, data, maskOffset, maskStride );
        }
        return bitmap;
    }

    /// <summary>
    /// Produces headerless bitmap data with a 40-byte header, 32 bits if any pixel is not fully
    /// opaque and 24 bits otherwise. Rows are written bottom-up to match the positive height, with
    /// channels in blue, green, red, alpha order.
    /// </summary>
    public static byte[] BitmapToDib( Bitmap bitmap )
    {
        int width = bitmap.Width;
        int height = bitmap.Height;
        int[] pixels = GetArgbPixels( bitmap );
        bool alpha = false;
        foreach ( int pixel in pixels ) {
            if ( ( (uint)pixel >> 24 & 255 ) != 255 ) {
                alpha = true;
                break;
            }
        }
        int bit = alpha ? 32 : 24;
        // Each row is padded to a multiple of 4 bytes. Example: width 3 at 24 bits is 9 bytes of
        // pixels, stored as (72+31)/32*4 = 12 bytes.
        int stride = ( width * bit + 31 ) / 32 * 4;
        byte[] result = new byte[ 40 + stride * height ];
        WriteInfoHeader( result, width, height, bit, stride * height );
        for ( int row = 0; row < height; row++ ) {
            int index = 40 + ( height - 1 - row ) * stride;
            for ( int col = 0; col < width; col++ ) {
                int argb = pixels[ row * width + col ];
                int offset = index + col * ( bit / 8 );
                result[ offset ] = (byte)argb;
                result[ offset + 1 ] = (byte)( argb >> 8 );
                result[ offset + 2 ] = (byte)( argb >> 16 );
                if ( alpha ) {
                    result[ offset + 3 ] = (byte)( (uint)argb >> 24 );
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Builds a 1-, 4- or 8-bit palette image when every pixel is opaque and the distinct colours
    /// fit in 2^bitCount entries. Any other depth, any translucent pixel, or too many colours falls
    /// back to the unpaletted BitmapToDib output.
    /// </summary>
    public static byte[] BitmapToIndexedDib( Bitmap bitmap, int bitCount )
    {
        switch ( bitCount ) {
            case 1:
            case 4:
            case 8: {
                    int width = bitmap.Width;
                    int height = bitmap.Height;
                    int[] pixels = GetArgbPixels( bitmap );
                    int maxColors = 1 << bitCount;
                    List<int> argbList = new List<int>();
                    Dictionary<int, int> index = new Dictionary<int, int>();
                    foreach ( int argb in pixels ) {
                        if ( ( (uint)argb >> 24 & 255 ) != 255 ) {
                            return BitmapToDib( bitmap );
                        }
                        if ( !index.ContainsKey( argb ) ) {
                            if ( argbList.Count == maxColors ) {
                                return BitmapToDib( bitmap );
                            }
                            // Palette indices follow first appearance in row-major order, so the
                            // first pixel's colour always gets index 0.
                            index[ argb ] = argbList.Count;
                            argbList.Add( argb );
                        }
                    }
                    int stride = ( width * bitCount + 31 ) / 32 * 4;
                    // The palette always has the full 2^bitCount entries, with unused ones left
                    // zero. The colors-used field at offset 32 is set to the same count, so
                    // ParseImageInfo computes a matching pixel offset.
                    int paletteSize = maxColors * 4;
                    byte[] array = new byte[ 40 + paletteSize + stride * height ];
                    WriteInfoHeader( array, width, height, bitCount, stride * height );
                    BitConverter.GetBytes( maxColors ).CopyTo( array, 32 );
                    for ( int i = 0; i < argbList.Count; i++ ) {
                        int entry = 40 + i * 4;
                        array[ entry ] = (byte)argbList[ i ];
                        array[ entry + 1 ] = (byte)( argbList[ i ] >> 8 );
                        array[ entry + 2 ] = (byte)( argbList[ i ] >> 16 );
                    }
                    // Packing is most significant bits first and relies on the fresh array being
                    // zero for the OR. Example: at 4 bits, column 0 shifts by 4 and column 1 by 0
                    // into the same byte; column 5 goes into byte 2 at shift 0.
                    int pixelsPerByte = 8 / bitCount;
                    for ( int row = 0; row < height; row++ ) {
                        int rowOffset = 40 + paletteSize + ( height - 1 - row ) * stride;
                        for ( int col = 0; col < width; col++ ) {
                            int key = index[ pixels[ row * width + col ] ];
                            int shift = ( pixelsPerByte - 1 - col % pixelsPerByte ) * bitCount;
                            array[ rowOffset + col / pixelsPerByte ] |= (byte)( key << shift );
                        }
                    }
                    return array;
                }
        }
        return BitmapToDib( bitmap );
    }

    /// <summary>
    /// Produces an icon image entry. Sizes above 256 are rejected, and a width or height of exactly
    /// 256, or asPng, yields a PNG stream. Otherwise it writes 32-bit data whose header height is
    /// doubled to cover the colour rows plus the 1-bit mask that follows them.
    /// </summary>
    public static byte[] BitmapToImageBytes( Bitmap bitmap, bool asPng )
    {
        int width = bitmap.Width;
        int height = bitmap.Height;
        if ( width > 256 || height > 256 ) {
            throw new ArgumentException( StringTable.epw( 2071043316 ) );
        }
        if ( asPng || width >= 256 || height >= 256 ) {
            using ( MemoryStream ms = new MemoryStream() ) {
                bitmap.Save( ms, System.Drawing.Imaging.ImageFormat.Png );
                return ms.ToArray();
            }
        }
        int[] pixels = GetArgbPixels( bitmap );
        int colorStride = width * 4;
        // Mask rows are padded to 4 bytes. Example: width 16 gives (16+31)/32*4 = 4 bytes per row.
        int maskStride = ( width + 31 ) / 32 * 4;
        int colorSize = colorStride * height;
        int maskSize = maskStride * height;
        byte[] result = new byte[ 40 + colorSize + maskSize ];
        WriteInfoHeader( result, width, height * 2, 32, colorSize + maskSize );
        for ( int row = 0; row < height; row++ ) {
            int colorRow = 40 + ( height - 1 - row ) * colorStride;
            int maskRow = 40 + colorSize + ( height - 1 - row ) * maskStride;
            for ( int col = 0; col < width; col++ ) {
                int value = pixels[ row * width + col ];
                int offset = colorRow + col * 4;
                result[ offset ] = (byte)value;
                result[ offset + 1 ] = (byte)( value >> 8 );
                result[ offset + 2 ] = (byte)( value >> 16 );
                result[ offset + 3 ] = (byte)( (uint)value >> 24 );
                // A mask bit is set only for fully transparent pixels, most significant bit first.
                // Example: column 9 sets 0x40 in byte 1 of the row.
                if ( ( (uint)value >> 24 & 255 ) == 0 ) {
                    result[ maskRow + ( col >> 3 ) ] |= (byte)( 0x80 >> ( col & 7 ) );
                }
            }
        }
        return result;
    }

    /// <summary>
    /// For PNG the width and height are big-endian values at offsets 16 and 20, and too-short data
    /// yields Size.Empty. For other data the height is halved, because icon bitmap data stores a
    /// doubled height.
    /// </summary>
    public static Size GetImageSize( byte[] data )
    {
        if ( IsPngData( data ) ) {
            if ( data.Length < 24 ) {
                return Size.Empty;
            }
            return new Size( ReadInt32BigEndian( data, 16 ), ReadInt32BigEndian( data, 20 ) );
        }
        PageMargins info = ParseImageInfo( data );
        return new Size( info.TopMargin, Math.Abs( info.RightMargin ) / 2 );
    }

    /// <summary>
    /// For PNG the depth byte is multiplied by the number of channels implied by the byte after it.
    /// Example: depth 8 with a value of 6 gives 32. Short PNG data reports 32.
    /// </summary>
    public static int GetBitsPerPixel( byte[] data )
    {
        if ( IsPngData( data ) ) {
            if ( data.Length < 26 ) {
                return 32;
            }
            int depth = data[ 24 ];
            switch ( data[ 25 ] ) {
                case 2:
                    return depth * 3;
                case 4:
                    return depth * 2;
                case 6:
                    return depth * 4;
                default:
                    return depth;
            }
        }
        return ParseImageInfo( data ).BottomMargin;
    }

    /// <summary>
    /// Writes a complete icon or cursor file: a 6-byte header, one 16-byte directory entry per
    /// image, then every image's bytes in list order. Offsets accumulate from the end of the
    /// directory. Example: two images of 1000 and 2000 bytes with a 38-byte header and directory
    /// sit at offsets 38 and 1038.
    /// </summary>
    public static byte[] WriteIconFile( IList<IconImage2> images, bool isCursor )
    {
        using ( MemoryStream memoryStream = new MemoryStream() ) {
            using ( BinaryWriter binaryWriter = new BinaryWriter( memoryStream ) ) {
                binaryWriter.Write( (ushort)0 );
                binaryWriter.Write( (ushort)( isCursor ? 2 : 1 ) );
                binaryWriter.Write( (ushort)images.Count );
                int offset = 6 + 16 * images.Count;
                foreach ( IconImage2 curIcon in images ) {
                    Size size = GetImageSize( curIcon.Data );
                    int bits = GetBitsPerPixel( curIcon.Data );
                    // A dimension of 256 or more is stored as 0, since the field is one byte.
                    binaryWriter.Write( (byte)( size.Width >= 256 ? 0 : size.Width ) );
                    binaryWriter.Write( (byte)( size.Height >= 256 ? 0 : size.Height ) );
                    binaryWriter.Write( (byte)( bits < 8 ? 1 << bits : 0 ) );
                    binaryWriter.Write( (byte)0 );
                    // Cursor entries carry the image's Planes and Flags values in these two
                    // fields, while icons store 1 and the bit depth.
                    binaryWriter.Write( (ushort)( isCursor ? curIcon.Planes : 1 ) );
                    binaryWriter.Write( (ushort)( isCursor ? curIcon.Flags : bits ) );
                    binaryWriter.Write( (uint)curIcon.Data.Length );
                    binaryWriter.Write( (uint)offset );
                    offset += curIcon.Data.Length;
                }
                foreach ( IconImage2 curIcon2 in images ) {
                    binaryWriter.Write( curIcon2.Data );
                }
                binaryWriter.Flush();
                return memoryStream.ToArray();
            }
        }
    }

    /// <summary>
    /// Accepts only data of at least 22 bytes (the 6-byte header plus one 16-byte entry) with zero
    /// reserved bytes, a type of 1 or 2, and at least one directory entry that fits in the buffer.
    /// isCursor is false whenever the check fails.
    /// </summary>
    public static bool IsValidIconFile( byte[] data, out bool isCursor )
    {
        isCursor = false;
        if ( data == null || data.Length < 22 || data[ 0 ] != 0 || data[ 1 ] != 0 || data[ 3 ] != 0 ) {
            return false;
        }
        if ( data[ 2 ] != 1 && data[ 2 ] != 2 ) {
            return false;
        }
        isCursor = ( data[ 2 ] == 2 );
        int num = BitConverter.ToUInt16( data, 4 );
        return num > 0 && 6 + 16 * num <= data.Length;
    }

    /// <summary>
    /// Runs the same check as IsValidIconFile and discards the cursor flag.
    /// </summary>
    public static bool kal( byte[] data )
    {
        bool isCursor;
        return IsValidIconFile( data, out isCursor );
    }

    /// <summary>
    /// Copies each image's bytes out of a file produced by WriteIconFile or a compatible writer.
    /// The long cast keeps offset + size from overflowing when both are large. A bad entry throws
    /// with its index, so a partially read list is never returned.
    /// </summary>
    public static List<IconImage2> ReadIconFile( byte[] data, out bool isCursor )
    {
        if ( !IsValidIconFile( data, out isCursor ) ) {
            throw new ArgumentException( StringTable.epw( 2071043074 ) );
        }
        int count = BitConverter.ToUInt16( data, 4 );
        List<IconImage2> list = new List<IconImage2>( count );
        for ( int num = 0; num < count; num++ ) {
            int num2 = 6 + 16 * num;
            int size = BitConverter.ToInt32( data, num2 + 8 );
            int offset = BitConverter.ToInt32( data, num2 + 12 );
            if ( size <= 0 || offset < 0 || offset + (long)size > data.Length ) {
                throw new ArgumentException( string.Format( StringTable.epw( 2071043118 ), num ) );
            }
            IconImage2 image = new IconImage2();
            image.Data = new byte[ size ];
            Buffer.BlockCopy( data, offset, image.Data, 0, size );
            // Planes and Flags are only filled for cursors; icon entries keep their defaults,
            // matching how WriteIconFile ignores them for icons.
            if ( isCursor ) {
                image.Planes = BitConverter.ToUInt16( data, num2 + 4 );
                image.Flags = BitConverter.ToUInt16( data, num2 + 6 );
            }
            list.Add( image );
        }
        return list;
    }

    /// <summary>
    /// Writes a group directory that holds 14-byte entries with no image bytes: each entry ends
    /// with the key as a 16-bit id in place of a file offset. Cursor entries use 16-bit width and
    /// doubled height, and count 4 extra bytes per image to match the prefix FormatCursorEntry
    /// adds.
    /// </summary>
    public static byte[] WriteIconFile( IList<KeyValuePair<ushort, IconImage2>> entries, bool isCursor )
    {
        using ( MemoryStream memoryStream = new MemoryStream() ) {
            using ( BinaryWriter binaryWriter = new BinaryWriter( memoryStream ) ) {
                binaryWriter.Write( (ushort)0 );
                binaryWriter.Write( (ushort)( isCursor ? 2 : 1 ) );
                binaryWriter.Write( (ushort)entries.Count );
                foreach ( KeyValuePair<ushort, IconImage2> keyValuePair in entries ) {
                    IconImage2 value = keyValuePair.Value;
                    Size size = GetImageSize( value.Data );
                    int num = GetBitsPerPixel( value.Data );
                    if ( isCursor ) {
                        binaryWriter.Write( (ushort)size.Width );
                        binaryWriter.Write( (ushort)( size.Height * 2 ) );
                        binaryWriter.Write( (ushort)1 );
                        binaryWriter.Write( (ushort)num );
                        binaryWriter.Write( (uint)( value.Data.Length + 4 ) );
                    } else {
                        binaryWriter.Write( (byte)( size.Width >= 256 ? 0 : size.Width ) );
                        binaryWriter.Write( (byte)( size.Height >= 256 ? 0 : size.Height ) );
                        binaryWriter.Write( (byte)( num < 8 ? 1 << num : 0 ) );
                        binaryWriter.Write( (byte)0 );
                        binaryWriter.Write( (ushort)1 );
                        binaryWriter.Write( (ushort)num );
                        binaryWriter.Write( (uint)value.Data.Length );
                    }
                    binaryWriter.Write( keyValuePair.Key );
                }
                binaryWriter.Flush();
                return memoryStream.ToArray();
            }
        }
    }

    /// <summary>
    /// Reads the 16-bit id at offset 12 of each 14-byte entry written by the group writer above.
    /// Short input yields an empty list, and a truncated last entry is skipped rather than causing
    /// an error.
    /// </summary>
    public static List<ushort> ReadGroupIconIds( byte[] data )
    {
        List<ushort> list = new List<ushort>();
        if ( data == null || data.Length < 6 ) {
            return list;
        }
        int count = BitConverter.ToUInt16( data, 4 );
        for ( int num = 0; num < count; num++ ) {
            int num2 = 6 + 14 * num;
            if ( num2 + 14 > data.Length ) {
                break;
            }
            list.Add( BitConverter.ToUInt16( data, num2 + 12 ) );
        }
        return list;
    }

    /// <summary>
    /// Splits the 4-byte prefix written by FormatCursorEntry, Planes then Flags, from the image
    /// bytes that follow.
    /// </summary>
    public static IconImage2 ParseCursorEntry( byte[] data )
    {
        if ( data == null || data.Length < 4 ) {
            throw new ArgumentException( StringTable.epw( 2071043186 ) );
        }
        IconImage2 result = new IconImage2();
        result.Planes = BitConverter.ToUInt16( data, 0 );
        result.Flags = BitConverter.ToUInt16( data, 2 );
        result.Data = new byte[ data.Length - 4 ];
        Buffer.BlockCopy( data, 4, result.Data, 0, result.Data.Length );
        return result;
    }

    /// <summary>
    /// Inverse of ParseCursorEntry: Planes at offset 0, Flags at 2, then the image data.
    /// </summary>
    public static byte[] FormatCursorEntry( IconImage2 image )
    {
        byte[] dst = new byte[ image.Data.Length + 4 ];
        BitConverter.GetBytes( image.Planes ).CopyTo( dst, 0 );
        BitConverter.GetBytes( image.Flags ).CopyTo( dst, 2 );
        Buffer.BlockCopy( image.Data, 0, dst, 4, image.Data.Length );
        return dst;
    }

    /// <summary>
    /// Fills only the first 24 bytes of a 40-byte header with a compression value of 0. The
    /// remaining fields rely on the caller's freshly allocated zeroed array.
    /// </summary>
    private static void WriteInfoHeader( byte[] data, int width, int height, int bitCount, int imageSize )
    {
        BitConverter.GetBytes( 40 ).CopyTo( data, 0 );
        BitConverter.GetBytes( width ).CopyTo( data, 4 );
        BitConverter.GetBytes( height ).CopyTo( data, 8 );
        BitConverter.GetBytes( (ushort)1 ).CopyTo( data, 12 );
        BitConverter.GetBytes( (ushort)bitCount ).CopyTo( data, 14 );
        BitConverter.GetBytes( 0 ).CopyTo( data, 16 );
        BitConverter.GetBytes( imageSize ).CopyTo( data, 20 );
    }

    /// <summary>
    /// Example: bytes 00 00 01 00 give 256.
    /// </summary>
    private static int ReadInt32BigEndian( byte[] data, int offset )
    {
        return data[ offset ] << 24 | data[ offset + 1 ] << 16 | data[ offset + 2 ] << 8 | data[ offset + 3 ];
    }

    /// <summary>
    /// Redraws the source onto a transparent 32-bit ARGB canvas with SourceCopy, so its alpha is
    /// copied rather than blended. It then copies rows out one at a time using the locked Stride,
    /// giving a row-major array with each int laid out as alpha, red, green, blue from high byte to
    /// low.
    /// </summary>
    private static int[] GetArgbPixels( Bitmap source )
    {
        int width = source.Width;
        int height = source.Height;
        int[] result = new int[ width * height ];
        using ( Bitmap bitmap = new Bitmap( width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb ) ) {
            using ( Graphics graphics = Graphics.FromImage( bitmap ) ) {
                graphics.Clear( Color.Transparent );
                graphics.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
                graphics.DrawImage( source, new Rectangle( 0, 0, width, height ), 0, 0, width, height, GraphicsUnit.Pixel );
            }
            System.Drawing.Imaging.BitmapData bitmapData = bitmap.LockBits( new Rectangle( 0, 0, width, height ),
                System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb );
            try {
                for ( int i = 0; i < height; i++ ) {
                    Marshal.Copy( new IntPtr( bitmapData.Scan0.ToInt64() + (long)i * (long)bitmapData.Stride ),
                        result, i * width, width );
                }
            } finally {
                bitmap.UnlockBits( bitmapData );
            }
        }
        return result;
    }

    /// <summary>
    /// GDI+ needs a stream-backed Bitmap's stream to stay open, so the decoded image is copied into
    /// a new Bitmap before the stream and the temporary are disposed.
    /// </summary>
    private static Bitmap LoadBitmap( byte[] data, int offset, int count )
    {
        using ( MemoryStream memoryStream = new MemoryStream( data, offset, count, false ) ) {
            using ( Bitmap bitmap = new Bitmap( memoryStream ) ) {
                return new Bitmap( bitmap );
            }
        }
    }

    /// <summary>
    /// Builds a 32-bit bitmap directly from the pixel bytes so that alpha survives. It returns null
    /// when the bits do not fit or every alpha byte is zero, letting the caller fall back to the
    /// decoder. If no colour channel ever exceeds its alpha, the data is treated as premultiplied.
    /// </summary>
    private static Bitmap LoadArgbDib( byte[] data, PageMargins info )
    {
        int width = info.TopMargin;
        int height = Math.Abs( info.RightMargin );
        int stride = width * 4;
        if ( info.FooterHeight + (long)stride * (long)height > data.Length ) {
            return null;
        }
        bool alpha = false;
        bool premul = true;
        for ( int pos = info.FooterHeight; pos < info.FooterHeight + stride * height; pos += 4 ) {
            byte value = data[ pos + 3 ];
            if ( value != 0 ) {
                alpha = true;
            }
            // Example: B=10, G=20, R=30, A=40 keeps premul true, while a pixel with A=0 and any
            // non-zero colour clears it.
            if ( data[ pos ] > value || data[ pos + 1 ] > value || data[ pos + 2 ] > value ) {
                premul = false;
            }
        }
        if ( !alpha ) {
            return null;
        }
        Bitmap bitmap = new Bitmap( width, height,
            premul ? System.Drawing.Imaging.PixelFormat.Format32bppPArgb : System.Drawing.Imaging.PixelFormat.Format32bppArgb );
        System.Drawing.Imaging.BitmapData bitmapData = bitmap.LockBits( new Rectangle( 0, 0, width, height ),
            System.Drawing.Imaging.ImageLockMode.WriteOnly, bitmap.PixelFormat );
        try {
            for ( int row = 0; row < height; row++ ) {
                // A positive height means rows are stored bottom-up, so they are flipped; a
                // negative height means top-down, and rows are copied in order.
                int sourceRow = ( info.RightMargin < 0 ) ? row : height - 1 - row;
                IntPtr destination = new IntPtr( bitmapData.Scan0.ToInt64() + (long)row * (long)bitmapData.Stride );
                Marshal.Copy( data, info.FooterHeight + sourceRow * stride, destination, stride );
            }
        } finally {
            bitmap.UnlockBits( bitmapData );
        }
        return bitmap;
    }

    /// <summary>
    /// Clears to zero (transparent black) every pixel whose mask bit is set, reading mask rows
    /// bottom-up and bits most significant first. Example: column 9 tests 0x40 in byte 1 of its
    /// mask row.
    /// </summary>
    private static void ApplyAndMask( Bitmap bitmap, byte[] data, int maskOffset, int maskStride )
    {
        int width = bitmap.Width;
        int height = bitmap.Height;
        System.Drawing.Imaging.BitmapData bitmapData = bitmap.LockBits( new Rectangle( 0, 0, width, height ),
            System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format32bppArgb );
        try {
            int[] rowPixels = new int[ width ];
            for ( int row = 0; row < height; row++ ) {
                IntPtr intPtr = new IntPtr( bitmapData.Scan0.ToInt64() + (long)row * (long)bitmapData.Stride );
                Marshal.Copy( intPtr, rowPixels, 0, width );
                int maskRow = maskOffset + ( height - 1 - row ) * maskStride;
                for ( int col = 0; col < width; col++ ) {
                    if ( ( data[ maskRow + ( col >> 3 ) ] & 128 >> ( col & 7 ) ) != 0 ) {
                        rowPixels[ col ] = 0;
                    }
                }
                Marshal.Copy( rowPixels, 0, intPtr, width );
            }
        } finally {
            bitmap.UnlockBits( bitmapData );
        }
    }
}
