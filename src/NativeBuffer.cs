using System;
using System.Runtime.InteropServices;

/// <summary>
/// Byte source kept in unmanaged memory, outside the garbage-collected heap, so no copies of it
/// are left behind by compaction; Clear and Dispose zero the bytes.
/// </summary>
internal sealed class NativeBuffer : IByteSource
{
    private IntPtr memory;
    private int capacity;
    private int count;

    ~NativeBuffer()
    {
        this.Free();
    }

    public int Count
    {
        get { return count; }
    }

    public void TryRead(int index, out byte value)
    {
        if (index < 0 || index >= count)
        {
            throw new ArgumentOutOfRangeException();
        }
        value = Marshal.ReadByte(memory, index);
    }

    /// <summary>
    /// Writing past the end fills the gap with zeros.
    /// </summary>
    public void Write(int index, ref byte value)
    {
        if (index < 0)
        {
            throw new ArgumentOutOfRangeException();
        }
        if (index >= capacity)
        {
            this.Grow(Math.Max(index + 1, Math.Max(16, capacity * 2)));
        }
        for (; count < index; count++)
        {
            Marshal.WriteByte(memory, count, 0);
        }
        Marshal.WriteByte(memory, index, value);
        count = Math.Max(count, index + 1);
    }

    public void Clear()
    {
        for (int i = 0; i < count; i++)
        {
            Marshal.WriteByte(memory, i, 0);
        }
        count = 0;
    }

    public void Dispose()
    {
        this.Free();
        GC.SuppressFinalize(this);
    }

    private void Grow(int newCapacity)
    {
        IntPtr newMemory = Marshal.AllocHGlobal(newCapacity);
        int kept = count;
        for (int i = 0; i < kept; i++)
        {
            Marshal.WriteByte(newMemory, i, Marshal.ReadByte(memory, i));
        }
        this.Free();
        memory = newMemory;
        capacity = newCapacity;
        count = kept;
    }

    private void Free()
    {
        if (memory != IntPtr.Zero)
        {
            this.Clear();
            Marshal.FreeHGlobal(memory);
            memory = IntPtr.Zero;
            capacity = 0;
        }
    }
}
