/*
 * Reads fields in order from a byte array through one cursor that every read advances, so calls
 * must follow the data's layout. Each read checks bounds first and throws SearchException on
 * overrun.
 */
using System;
using System.Text;

internal sealed class TemplateReader
{
    private readonly byte[] data;

    private int position;

    internal TemplateReader(byte[] x)
    {
        // A null array becomes empty, so any later read throws SearchException.
        data = x ?? new byte[0];
    }

    internal byte ReadByte()
    {
        EnsureAvailable(1);
        return data[position++];
    }

    internal ushort ReadUInt16()
    {
        EnsureAvailable(2);
        ushort x = BitConverter.ToUInt16(data, position);
        position += 2;
        return x;
    }

    internal uint ReadUInt32()
    {
        EnsureAvailable(4);
        uint x = BitConverter.ToUInt32(data, position);
        position += 4;
        return x;
    }

    internal byte[] ReadBytes(int x)
    {
        EnsureAvailable(x);
        byte[] y = new byte[x];
        Buffer.BlockCopy(data, position, y, 0, x);
        position += x;
        return y;
    }

    internal ResourceId ReadNameOrId()
    {
        EnsureAvailable(1);
        if (data[position] == 0)
        {
            position++;
            return null;
        }
        // Marker 255 means the next two bytes hold a numeric id.
        if (data[position] == 255)
        {
            position++;
            return new ResourceId((uint)ReadUInt16());
        }
        // Any other first byte starts a string, so that byte is kept as text.
        return new ResourceId(ReadNullTerminatedString());
    }

    internal ResourceId ReadClassId()
    {
        EnsureAvailable(1);
        // A byte of 128 or more is itself the class id and takes one byte.
        if (data[position] >= 128)
        {
            return new ResourceId((uint)data[position++]);
        }
        return ReadNameOrId();
    }

    private string ReadNullTerminatedString()
    {
        int num = position;
        while (position < data.Length && data[position] != 0)
        {
            position++;
        }
        // With no terminator, the cursor is left at the end before throwing.
        if (position >= data.Length)
        {
            throw new SearchException(StringTable.Get(2071048962));
        }
        string @string = Encoding.GetEncoding(1252).GetString(data, num, position - num);
        position++;
        return @string;
    }

    private void EnsureAvailable(int length)
    {
        // Comparing against data.Length - length avoids overflowing position + length.
        if (length < 0 || position < 0 || position > data.Length - length)
        {
            throw new SearchException(StringTable.Get(2071049045));
        }
    }
}
