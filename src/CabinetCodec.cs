/*
 * Packs byte arrays into a small container and unpacks it again, using the Windows compression API
 * in cabinet.dll through P/Invoke. CompressData compresses the whole input as one block and puts a
 * 12-byte container header and an 8-byte block header in front of it. DecompressCabinetBlocks
 * walks the blocks of such a container, checks every length against the input and output bounds,
 * and decompresses each block into one preallocated array. Both sides open a handle with the same
 * algorithm value and close it in a finally block, and the private helpers pin managed arrays so
 * native code can read and write them in place.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Windows Cabinet codec P/Invokes.
/// </summary>
public static class CabinetCodec
{
    #region P/Invokes
    /// <summary>
    /// Each import returns false on failure and records the thread's last Win32 error, which
    /// CompressBuffer reads with Marshal.GetLastWin32Error; a handle from a Create call must be
    /// passed to the matching Close call.
    /// </summary>
    [DllImport("cabinet.dll", EntryPoint = "CreateDecompressor", SetLastError = true)]
    private static extern bool CreateDecompressor(uint Algorithm, IntPtr Reserved, out IntPtr DecompressorHandle);

    [DllImport("cabinet.dll", EntryPoint = "Decompress", SetLastError = true)]
    private static extern bool Decompress(IntPtr DecompressorHandle, IntPtr CompressedData, UIntPtr CompressedDataSize, IntPtr UncompressedBuffer, UIntPtr UncompressedBufferSize, out UIntPtr UncompressedDataSize);

    [DllImport("cabinet.dll", EntryPoint = "CloseDecompressor", SetLastError = true)]
    private static extern bool CloseDecompressor(IntPtr DecompressorHandle);

    [DllImport("cabinet.dll", EntryPoint = "CreateCompressor", SetLastError = true)]
    private static extern bool CreateCompressor(uint Algorithm, IntPtr Reserved, out IntPtr CompressorHandle);

    /// <summary>
    /// CompressBuffer calls this twice: first with no output buffer to learn the needed size, then
    /// with a buffer of that size.
    /// </summary>
    [DllImport("cabinet.dll", EntryPoint = "Compress", SetLastError = true)]
    private static extern bool Compress(IntPtr CompressorHandle, IntPtr UncompressedData, UIntPtr UncompressedDataSize, IntPtr CompressedBuffer, UIntPtr CompressedBufferSize, out UIntPtr CompressedDataSize);

    [DllImport("cabinet.dll", EntryPoint = "CloseCompressor", SetLastError = true)]
    private static extern bool CloseCompressor(IntPtr CompressorHandle);
    #endregion

    /// <summary>
    /// Verinin DCS biçiminde olup olmadığını belirler.
    /// </summary>
    /// <param name="data">Denetlenecek byte dizisi.</param>
    /// <returns>Veri DCS biçimindeyse true.</returns>
    public static bool IsCabinet(byte[] data)
    {
        // The input must hold at least the 12-byte header, and its first four bytes, read as a
        // 32-bit integer, must equal the signature that CompressData writes byte by byte.
        return data != null && data.Length >= 12 && BitConverter.ToUInt32(data, 0) == 0x01534344;
    }

    /// <summary>
    /// DCS formatında bir sıkıştırılmış byte dizisini Compressed/Resource biçimine sıkıştırma açar.
    /// </summary>
    /// <param name="data">DCS biçimiyle sıkıştırılacak byte dizisinin girdisi.</param>
    /// <returns>Compressed/Resource formatında sıkıştırılmış byte dizisi.</returns>
    public static byte[] DecompressCabinetBlocks(byte[] data)
    {
        if (IsCabinet(data) == false)
        {
            throw new SearchException(StringTable.epw(2071041325));
        }

        int dataOffset = 12;
        // The field at offset 4 sets how many blocks the loop reads, and the field at offset 8 is
        // the total decompressed size, which fixes the length of the returned array.
        int resultSize = BitConverter.ToInt32(data, 4);
        int compressedBufferLength = BitConverter.ToInt32(data, 8);

        // These limits allow 1 to 100000 blocks and 1 to 0x10000000 output bytes, so the
        // allocation below is bounded before any block is read.
        if (resultSize <= 0 || resultSize > 100000 || compressedBufferLength <= 0 || compressedBufferLength > 0x10000000)
        {
            throw new SearchException(StringTable.epw(2071041403));
        }

        int blockCount;
        long nextBlockOffset;
        byte[] buffer = new byte[compressedBufferLength];
        int write = 0;
        // This must be the same algorithm value that CompressData uses, or the two sides would not
        // match.
        if (CreateDecompressor(0x20000005, IntPtr.Zero, out IntPtr decompressorHandle) == false)
        {
            throw new SearchException(StringTable.epw(2071041679));
        }

        try
        {
            for (blockCount = 0; blockCount < resultSize; blockCount++)
            {
                // Each block starts with two 32-bit fields, so at least 8 bytes must remain at
                // dataOffset.
                if (dataOffset > data.Length - 8)
                {
                    throw new SearchException(StringTable.epw(2071041755));
                }

                // blockSize counts the 4-byte blockResultSize field plus the compressed payload,
                // so the payload is blockSize - 4 bytes long and starts at dataOffset + 8.
                int blockSize = BitConverter.ToInt32(data, dataOffset);
                int blockResultSize = BitConverter.ToInt32(data, dataOffset + 4);
                // Rejects a block whose decompressed bytes would run past the output array; the
                // sum is done in long so two large ints cannot overflow into a passing value.
                if (blockSize < 4 || blockResultSize < 0 || (long)write + (long)blockResultSize > compressedBufferLength)
                {
                    throw new SearchException(StringTable.epw(2071041775));
                }

                // Example: a block at dataOffset 12 with 300 payload bytes has blockSize 304, so
                // its payload ends at 12 + 8 + 304 - 4 = 320, which must not exceed data.Length.
                long compressedBlockEnd = dataOffset + 8L + (long)blockSize - 4L;
                if (compressedBlockEnd > data.Length)
                {
                    throw new SearchException(StringTable.epw(2071041755));
                }

                // The native call must produce exactly blockResultSize bytes; any other count
                // means the block header and the payload disagree.
                if (DecompressBlock(decompressorHandle, data, dataOffset + 8, blockSize - 4, buffer, write, blockResultSize) != blockResultSize)
                {
                    throw new SearchException(StringTable.epw(2071041584));
                }

                write += blockResultSize;
                // The next block follows the 4-byte blockSize field and the blockSize bytes it
                // counts; in the example above that is 12 + 304 + 4 = 320.
                nextBlockOffset = dataOffset + (long)blockSize + 4L;
                if (nextBlockOffset < dataOffset || nextBlockOffset > data.Length)
                {
                    throw new SearchException(StringTable.epw(2071041755));
                }
                dataOffset = (int)nextBlockOffset;
            }
        }
        finally
        {
            // This runs on success and on every throw inside the loop, so the native handle does
            // not stay open.
            CloseDecompressor(decompressorHandle);
        }

        // The decompressed lengths of all blocks must add up to exactly the declared total, so
        // blocks that each decompress correctly but fall short of it are still rejected.
        if (write != compressedBufferLength)
        {
            throw new SearchException(StringTable.epw(2071041648));
        }

        return buffer;
    }

    /// <summary>
    /// Byte dizisini DCS biçiminde sıkıştırır.
    /// </summary>
    /// <param name="data">Sıkıştırılacak byte dizisinin girdisi.</param>
    /// <returns>DCS formatında sıkıştırılmış byte dizisi.</returns>
    public static byte[] CompressData(byte[] data)
    {
        if (data == null) throw new ArgumentNullException(StringTable.epw(2071041969));
        // Empty input is refused, so every container this writes has one block with a non-zero
        // decompressed length.
        if (data.Length == 0) throw new InvalidOperationException(StringTable.epw(2071041956));
        if (CreateCompressor(0x20000005, IntPtr.Zero, out IntPtr compressorHandle) == false)
        {
            throw new InvalidOperationException(StringTable.epw(2071042045));
        }
        try
        {
            byte[] outData = CompressBuffer(compressorHandle, data);
            // Layout is the 12-byte container header, one 8-byte block header and the payload; for
            // example, 1000 bytes that compress to 300 give a 320-byte result.
            byte[] buffer = new byte[20 + outData.Length];
            // These four bytes are the little-endian form of the value that IsCabinet compares.
            buffer[0] = 0x44;
            buffer[1] = 0x43;
            buffer[2] = 0x53;
            buffer[3] = 0x01;
            WriteInt32(buffer, 4, 1); // Result Count
            WriteInt32(buffer, 8, data.Length); // Source Length
            WriteInt32(buffer, 12, outData.Length + 4); // First Block Length
            WriteInt32(buffer, 16, data.Length); // First Block Result Length
            Buffer.BlockCopy(outData, 0, buffer, 20, outData.Length);
            return buffer;
        }
        finally
        {
            CloseCompressor(compressorHandle);
        }
    }

    #region Private Methods
    /// <summary>
    /// Offsets are added to the pinned base addresses without checks, so the caller must already
    /// have confirmed that both ranges lie inside their arrays, as DecompressCabinetBlocks does.
    /// </summary>
    private static int DecompressBlock(IntPtr handle, byte[] cSource, int cSourceIndex, int cSourceLength, byte[] ucDestination, int ucDestinationIndex, int ucLength)
    {
        // Pinning stops the garbage collector from moving the arrays while native code holds their
        // addresses; both pins are freed in the finally block.
        GCHandle cPin = GCHandle.Alloc(cSource, GCHandleType.Pinned);
        GCHandle rPin = GCHandle.Alloc(ucDestination, GCHandleType.Pinned);
        try
        {
            if (Decompress(handle, cPin.AddrOfPinnedObject() + cSourceIndex, (UIntPtr)cSourceLength, rPin.AddrOfPinnedObject() + ucDestinationIndex, (UIntPtr)ucLength, out UIntPtr rBytesWritten) == false)
            {
                throw new SearchException(StringTable.epw(2071041802));
            }

            // The native byte count is a pointer-sized unsigned value; the caller compares this
            // int with the expected block length.
            return (int)(uint)rBytesWritten;
        }
        finally
        {
            cPin.Free();
            rPin.Free();
        }
    }

    private static byte[] CompressBuffer(IntPtr handle, byte[] unCompressedData)
    {
        GCHandle ucPin = GCHandle.Alloc(unCompressedData, GCHandleType.Pinned);
        try
        {
            // This is the size query; if it fails, only error 122 is let through, and
            // requiredCompressedBufferSize then gives the size to allocate.
            if (Compress(handle, ucPin.AddrOfPinnedObject(), (UIntPtr)unCompressedData.Length, IntPtr.Zero, (UIntPtr)0, out UIntPtr requiredCompressedBufferSize) == false)
            {
                int errorCode = Marshal.GetLastWin32Error();
                if (errorCode != 122)
                {
                    throw new InvalidOperationException(StringTable.epw(2071042045));
                }
            }

            byte[] compressedData = new byte[(uint)requiredCompressedBufferSize];

            GCHandle cPin = GCHandle.Alloc(compressedData, GCHandleType.Pinned);
            try
            {
                if (Compress(handle, ucPin.AddrOfPinnedObject(), (UIntPtr)unCompressedData.Length, cPin.AddrOfPinnedObject(), (UIntPtr)compressedData.Length, out UIntPtr cbActualCompressedSize) == false)
                {
                    throw new InvalidOperationException(StringTable.epw(2071042045));
                }

                int actualCompressedSize = (int)(uint)cbActualCompressedSize;
                // The actual output cannot be larger than the buffer it was given; when it is
                // shorter, it is copied into an exact-size array so callers can use Length as the
                // payload size.
                if (actualCompressedSize == compressedData.Length) return compressedData;

                byte[] actualCompressedData = new byte[actualCompressedSize];
                Buffer.BlockCopy(compressedData, 0, actualCompressedData, 0, actualCompressedSize);
                return actualCompressedData;
            }
            finally
            {
                cPin.Free();
            }
        }
        finally
        {
            ucPin.Free();
        }
    }
    /// <summary>
    /// Stores value least significant byte first, the order in which BitConverter.ToInt32 reads it
    /// back on a little-endian machine.
    /// </summary>
    private static void WriteInt32(byte[] destinationArray, int startIndex, int value)
    {
        destinationArray[startIndex] = (byte)value;
        destinationArray[startIndex + 1] = (byte)(value >> 8);
        destinationArray[startIndex + 2] = (byte)(value >> 16);
        destinationArray[startIndex + 3] = (byte)(value >> 24);
    }
    #endregion
}
