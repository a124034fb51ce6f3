/*
 * Abstract stream contract: subclasses supply reading, writing, seeking, position and length,
 * while the base adds disposal through Close and single-byte helpers built on Read and Write.
 */
using System;

internal abstract partial class BinaryStreamBase : IDisposable
{
  public abstract bool CanRead();

  public abstract void SetLength(long value);

  public abstract long Seek(long offset, int origin);

  public abstract void SetPosition(long value);

  public abstract bool CanSeek();

  public abstract long GetPosition();

  public abstract int Read(byte[] buffer, int offset, int count);

  public abstract void Write(byte[] buffer, int offset, int count);

  public virtual void Close()
  {
    this.DisposeResources(true);
    GC.SuppressFinalize((object) this);
  }

  public void Dispose() => this.Close();

  protected virtual void DisposeResources(bool disposing)
  {
  }

  public virtual int ReadByte()
  {
    byte[] buffer = new byte[1];
    // Returns -1 when Read yields no bytes, otherwise the byte as 0 to 255.
    return this.Read(buffer, 0, 1) != 0 ? (int) buffer[0] : -1;
  }

  public virtual void WriteByte(byte value)
  {
    byte[] buffer = new byte[1]{ value };
    this.Write(buffer, 0, 1);
  }
}
