using System;
using System.IO;

/// <summary>
/// A stream over a byte array in memory. Readers may decode straight from its array
/// (GetBuffer, GetOffset, Advance); numbers it reads itself are little-endian.
/// </summary>
internal sealed class BufferedByteSource : BinaryStreamBase
{
  private byte[] buffer;
  private int position;
  private int length;

  public BufferedByteSource(byte[] buffer)
  {
    this.buffer = buffer ?? throw new ArgumentNullException();
    this.length = buffer.Length;
  }

  public byte[] GetBuffer() => this.buffer;

  public int GetOffset() => this.position;

  /// <summary>
  /// Moves the position on by up to count bytes and returns how many it moved.
  /// </summary>
  public int Advance(int count)
  {
    int available = Math.Max(0, Math.Min(count, this.length - this.position));
    this.position += available;
    return available;
  }

  public int ReadInt32()
  {
    if (this.position + 4 > this.length)
    {
      throw new EndOfStreamException();
    }
    int value = this.buffer[this.position] | this.buffer[this.position + 1] << 8 | this.buffer[this.position + 2] << 16 | this.buffer[this.position + 3] << 24;
    this.position += 4;
    return value;
  }

  public override bool CanRead() => this.buffer != null;

  public override bool CanSeek() => this.buffer != null;

  public override long GetPosition() => this.position;

  public override void SetPosition(long value)
  {
    if (value < 0 || value > int.MaxValue)
    {
      throw new ArgumentOutOfRangeException();
    }
    this.position = (int)value;
  }

  /// <summary>
  /// origin is a SeekOrigin: 0 from the start, 1 from the position, 2 from the end.
  /// </summary>
  public override long Seek(long offset, int origin)
  {
    this.SetPosition((origin == 0 ? 0 : origin == 1 ? this.position : this.length) + offset);
    return this.position;
  }

  /// <summary>
  /// Growing zero-fills the new bytes; shrinking pulls the position back to the new end.
  /// </summary>
  public override void SetLength(long value)
  {
    if (value < 0 || value > int.MaxValue)
    {
      throw new ArgumentOutOfRangeException();
    }
    if (value > this.buffer.Length)
    {
      Array.Resize(ref this.buffer, (int)Math.Min(int.MaxValue, Math.Max(value, this.buffer.Length * 2L)));
    }
    if (value > this.length)
    {
      Array.Clear(this.buffer, this.length, (int)value - this.length);
    }
    this.length = (int)value;
    this.position = Math.Min(this.position, this.length);
  }

  public override int Read(byte[] target, int offset, int count)
  {
    int available = Math.Max(0, Math.Min(count, this.length - this.position));
    if (available > 0)
    {
      Array.Copy(this.buffer, this.position, target, offset, available);
      this.position += available;
    }
    return available;
  }

  public override void Write(byte[] source, int offset, int count)
  {
    int end = this.position + count;
    if (end > this.length)
    {
      int start = this.position;
      this.SetLength(end);
      this.position = start;
    }
    Array.Copy(source, offset, this.buffer, this.position, count);
    this.position = end;
  }

  protected override void DisposeResources(bool disposing)
  {
    this.buffer = null;
  }
}
