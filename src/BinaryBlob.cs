/*
 * Keeps its own copy of a byte array or of a slice of one, so later writes by the caller never
 * reach it; GetBytes returns a fresh clone each time for the same reason.
 */
using System;

internal sealed class BinaryBlob : CipherOptions
{
    private readonly byte[] data;

    public BinaryBlob(byte[] data)
    {
        if (data == null)
        {
            throw new ArgumentNullException(StringTable.Get(2071039243));
        }

        this.data = (byte[])data.Clone();
    }

    public BinaryBlob(byte[] data, int offset, int count)
    {
        if (data == null)
        {
            throw new ArgumentNullException(StringTable.Get(2071039294));
        }

        if (offset < 0 || offset > data.Length)
        {
            throw new ArgumentOutOfRangeException(StringTable.Get(2071039265));
        }

        // Offset 2 and count 3 on a 5-byte array pass because 2 + 3 = 5; an offset equal to Length
        // with count 0 gives an empty blob.
        if (count < 0 || offset + count > data.Length)
        {
            throw new ArgumentOutOfRangeException(StringTable.Get(2071039316));
        }

        this.data = new byte[count];
        Array.Copy(data, offset, this.data, 0, count);
    }

    public byte[] GetBytes()
    {
        return (byte[])data.Clone();
    }
}
