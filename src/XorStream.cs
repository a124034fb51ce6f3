/*
 * Wraps another stream and XORs each byte read or written with a mask built from a fixed key and
 * the byte's position in the inner stream. Because XOR undoes itself, reading bytes back at the
 * positions where they were written restores them. Length, seeking and flushing pass straight
 * through, so the mask stays tied to the inner stream's position.
 */
using System;
using System.IO;

internal sealed class XorStream : Stream
{
    private readonly int key;
    private Stream innerStream;

    public XorStream(Stream stream, int key)
    {
        InnerStream = stream;
        this.key = key;
    }

    public Stream InnerStream
    {
        get
        {
            return innerStream;
        }
        private set
        {
            innerStream = value;
        }
    }

    public override bool CanRead
    {
        get
        {
            return InnerStream.CanRead;
        }
    }

    public override bool CanSeek
    {
        get
        {
            return InnerStream.CanSeek;
        }
    }

    public override bool CanWrite
    {
        get
        {
            return InnerStream.CanWrite;
        }
    }

    public override void Flush()
    {
        InnerStream.Flush();
    }

    public override long Length
    {
        get
        {
            return InnerStream.Length;
        }
    }

    public override long Position
    {
        get
        {
            return InnerStream.Position;
        }
        set
        {
            InnerStream.Position = value;
        }
    }

    private byte Transform(byte value, long position)
    {
        // Only the low 8 bits of key OR position count: key 0x10 at position 3 gives mask 0x13,
        // turning 0x41 into 0x52.
        byte mask = (byte)((uint)key | position);
        return (byte)(value ^ mask);
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
        // Masks a copy, so the caller's buffer is left unchanged.
        byte[] data = new byte[count];
        Buffer.BlockCopy(buffer, offset, data, 0, count);
        long position = Position;
        for (int i = 0; i < count; i++)
        {
            data[i] = Transform(data[i], position + i);
        }
        InnerStream.Write(data, 0, count);
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
        // Position is taken before the read advances it, so each byte's mask matches the place it
        // came from.
        long position = Position;
        byte[] data = new byte[count];
        int read = InnerStream.Read(data, 0, count);
        for (int i = 0; i < read; i++)
        {
            // Only the bytes actually read are written into the buffer.
            buffer[i + offset] = Transform(data[i], position + i);
        }
        return read;
    }

    public override long Seek(long offset, SeekOrigin origin)
    {
        return InnerStream.Seek(offset, origin);
    }

    public override void SetLength(long value)
    {
        InnerStream.SetLength(value);
    }
}
