/*
 * Holds a string value. SetValue turns any boxed value into text, and AssignFrom relies on that to
 * copy a value of any kind. Clone copies both the string and the data type.
 */
using System;

/// <summary>
/// Value holding a string; Kind 3 identifies it.
/// </summary>
internal sealed class StringPropertyValue : ValueBase
{
    private string value;

    public string GetValue()
    {
        return value;
    }

    public override object BoxedValue
    {
        get { return GetValue(); }
    }

    public override void SetValue(object boxed)
    {
        // A boxed 5 is stored as "5".
        value = Convert.ToString(boxed);
    }

    public override int Kind
    {
        get { return 3; }
    }

    public override ValueBase AssignFrom(ValueBase source)
    {
        DataType = source.DataType;
        SetValue(source.BoxedValue);
        return this;
    }

    public override ValueBase Clone()
    {
        StringPropertyValue copy = new StringPropertyValue();
        copy.value = value;
        copy.DataType = DataType;
        return copy;
    }
}
