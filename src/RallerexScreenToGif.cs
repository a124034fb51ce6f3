/*
 * Provides a fixed one-cell text style, a list-backed byte store that masks each byte with a value
 * derived from its index, a wrapper that yields an 8-byte-aligned native pointer by copying
 * misaligned memory into its own allocation, and a bounds record tied to a config node.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;

public sealed class DefaultTextStyle : StyledSpan
{
    public DefaultTextStyle()
    {
        // Length is fixed at 1 in both constructors; the second one also applies the given style.
        this.SetLength(1);
    }

    public DefaultTextStyle(CellStyle style)
    {
        this.SetLength(1);
        this.SetStyle(style);
    }

    public override Font CreateFont()
    {
        // Returns null, since Font is a reference type.
        return default(Font);
    }

    public override Alignment GetAlignment()
    {
        return Alignment.Left;
    }

    public override bool ShouldKeepUnchanged()
    {
        return true;
    }
}

internal sealed partial class ByteBuffer : IByteSource, IDisposable
{
    private List<byte> _bytes = new List<byte>();

    public ByteBuffer() { }

    public int Count => this._bytes.Count;

    public void Clear()
    {
        this._bytes.Clear();
    }

    public IByteSource Clone() { return new ByteBuffer(); }

    public void Dispose()
    {
        this.Clear();
        this._bytes = null;
    }

    public void TryRead(int blockIndex, out byte result)
    {
        result = Decode(this._bytes[blockIndex], blockIndex);
    }

    /// <summary>
    /// Writing past the end pads the gap with encoded zeros, so later reads of those indices return
    /// 0. For example, with Count 1 and blockIndex 3, masked zeros are added at indices 1 and 2,
    /// then the value at 3, leaving Count 4.
    /// </summary>
    public void Write(int blockIndex, ref byte bytes)
    {
        if (this._bytes.Count > blockIndex) this._bytes[blockIndex] = Encode(bytes, blockIndex);
        else if (this._bytes.Count == blockIndex) this._bytes.Add(Encode(bytes, this._bytes.Count));
        else
        {
            for (var i = this._bytes.Count; i < blockIndex; i++)
            {
                this._bytes.Add(Encode(0, this._bytes.Count));
            }
            this._bytes.Add(Encode(bytes, blockIndex));
        }
    }

    /// <summary>
    /// Bytes are kept XORed with a mask made from their index, so the plain values never sit in
    /// the managed heap; Decode is the same operation.
    /// </summary>
    private static byte Encode(byte value, int index)
    {
        // The mask is truncated to a byte: index 1 gives 0x9D + 0x5B = 0xF8, and index 2 gives
        // 0x195, which becomes 0x95.
        return (byte)(value ^ (byte)(index * 0x9D + 0x5B));
    }

    private static byte Decode(byte value, int index)
    {
        return Encode(value, index);
    }
}

internal sealed class AlignedNativeBuffer : IDisposable
{
    private IntPtr _memoryPtr;
    private bool _isPinned;

    public AlignedNativeBuffer(IntPtr memoryPtr, int length)
    {
        if (memoryPtr == IntPtr.Zero) { throw new ArgumentException("null address", nameof(memoryPtr)); }
        if (length < 0 || length > 0x10000000) { throw new ArgumentOutOfRangeException("length"); }

        // An aligned address is kept as is without copying; 0x1004 % 8 = 4, so that address would
        // be copied instead.
        if (memoryPtr.ToInt64() % 8L == 0L)
        {
            this._memoryPtr = memoryPtr;
            this._isPinned = false;
        }
        else
        {
            this._memoryPtr = Marshal.AllocHGlobal(length);
            this._isPinned = true;
            Win32Resources.CopyMemory(this._memoryPtr, memoryPtr, (uint)length);
        }
    }

    private bool IsDisposed()
    {
        return this._memoryPtr == IntPtr.Zero;
    }

    public IntPtr GetHandle()
    {
        if (this.IsDisposed()) { throw new ObjectDisposedException("bitmap data"); }

        return this._memoryPtr;
    }

    public void Dispose()
    {
        // Only the copy made in the constructor is freed; a caller's address that was wrapped
        // directly is left alone, and GetHandle keeps returning it.
        if (!this._isPinned || this.IsDisposed()) { return; }

        Marshal.FreeHGlobal(this._memoryPtr);
        this._memoryPtr = IntPtr.Zero;
    }
}

public sealed class Placement
{
    public ConfigNode Source;
    public Rectangle Bounds;

    public Placement() { }
}
