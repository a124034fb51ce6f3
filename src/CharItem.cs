/*
 * Stores one char: AssignFrom takes another value's data type and passes its boxed value through
 * SetValue, while Clone copies the char and data type into a new item.
 */
using System;

/// <summary>
/// Value holding a char; Kind 5 identifies it.
/// </summary>
internal sealed class CharItem : ValueBase
{
    private char value;

    public char GetValue()
    {
        return value;
    }

    public override object BoxedValue
    {
        get { return GetValue(); }
    }

    public override void SetValue(object boxed)
    {
        // Convert.ToChar throws on input such as a two-letter string or a number above 65535.
        value = Convert.ToChar(boxed);
    }

    public override int Kind
    {
        get { return 5; }
    }

    public override ValueBase AssignFrom(ValueBase source)
    {
        DataType = source.DataType;
        SetValue(source.BoxedValue);
        return this;
    }

    public override ValueBase Clone()
    {
        CharItem copy = new CharItem();
        copy.value = value;
        copy.DataType = DataType;
        return copy;
    }
}
