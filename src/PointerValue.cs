/*
 * Holds one IntPtr behind the ValueBase boxing interface; the object setter converts into it, and
 * Clone copies both the pointer and DataType.
 */
using System;

/// <summary>
/// Value holding a native-sized signed integer; Kind 14 identifies it.
/// </summary>
internal sealed class PointerValue : ValueBase
{
    private IntPtr value;

    public IntPtr GetValue()
    {
        return value;
    }

    public void SetValue(IntPtr newValue)
    {
        value = newValue;
    }

    public override object BoxedValue
    {
        get { return GetValue(); }
    }

    public override void SetValue(object boxed)
    {
        // A non-IntPtr goes through Convert.ToInt64 and the IntPtr constructor, so a boxed 5
        // becomes IntPtr 5; in a 32-bit process a value outside int range throws
        // OverflowException.
        SetValue(boxed is IntPtr ? (IntPtr)boxed : new IntPtr(Convert.ToInt64(boxed)));
    }

    public override int Kind
    {
        get { return 14; }
    }

    public override ValueBase AssignFrom(ValueBase source)
    {
        DataType = source.DataType;
        SetValue(source.BoxedValue);
        return this;
    }

    public override ValueBase Clone()
    {
        PointerValue copy = new PointerValue();
        copy.SetValue(value);
        copy.DataType = DataType;
        return copy;
    }
}
