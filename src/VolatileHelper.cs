/*
 * Each Transfer overload does a volatile read of a static int into the caller's variable,
 * narrowing it to that type. It then does a volatile write of the result to a second static int,
 * and the long overload keeps only the low 32 bits. ClearArray zeroes every element along
 * dimension 0, from index 0.
 */
using System;
using System.Threading;

internal static class VolatileHelper
{
    private static int _source;
    private static int _sink;

    public static void Transfer(ref byte value)
    {
        value = (byte)Volatile.Read(ref _source);
        Volatile.Write(ref _sink, value);
    }

    public static void Transfer(ref int value)
    {
        value = Volatile.Read(ref _source);
        Volatile.Write(ref _sink, value);
    }

    public static void Transfer(ref long value)
    {
        value = Volatile.Read(ref _source);
        Volatile.Write(ref _sink, (int)value);
    }

    public static void Transfer(ref char value)
    {
        value = (char)Volatile.Read(ref _source);
        Volatile.Write(ref _sink, value);
    }

    public static void ClearRange(Array array, int index, int length)
    {
        Array.Clear(array, index, length);
    }

    public static void ClearArray(Array array)
    {
        ClearRange(array, 0, array.GetLength(0));
    }
}
