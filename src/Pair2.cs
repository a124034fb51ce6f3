/*
 * Immutable two-value pair with value equality: Equals and GetHashCode both use the default
 * equality comparers of the component types, so pairs with equal components match as dictionary
 * keys.
 */
using System.Collections.Generic;
using System.Diagnostics;

internal sealed class Pair2<T0, T1>
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T0 first;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T1 second;

    [DebuggerHidden]
    public Pair2(T0 first, T1 second)
    {
        this.first = first;
        this.second = second;
    }

    public T0 First
    {
        get { return first; }
    }

    public T1 Second
    {
        get { return second; }
    }

    [DebuggerHidden]
    public override bool Equals(object x)
    {
        Pair2<T0, T1> y = x as Pair2<T0, T1>;
        // The same reference is equal at once; otherwise x must be a Pair2 with exactly these type
        // arguments, and null or any other type gives false.
        if ((object)this == x)
        {
            return true;
        }

        if (y != null && EqualityComparer<T0>.Default.Equals(first, y.first))
        {
            return EqualityComparer<T1>.Default.Equals(second, y.second);
        }

        return false;
    }

    [DebuggerHidden]
    public override int GetHashCode()
    {
        // The first hash is offset and multiplied before the second is added, so swapping
        // components of equal type usually changes the result.
        return (1773958562 + EqualityComparer<T0>.Default.GetHashCode(first)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(second);
    }

    [DebuggerHidden]
    public override string ToString()
    {
        string format = StringTable.Get(2071037106);
        object[] args = new object[2];
        // Null components stay null, which string.Format renders as empty text.
        args[0] = first != null ? first.ToString() : null;
        args[1] = second != null ? second.ToString() : null;
        return string.Format(null, format, args);
    }
}
