using System;

/// <summary>
/// Value holding an enum member; Kind 24 identifies it. Numbers set into it become members of the
/// enum type it already holds.
/// </summary>
internal sealed class DoubleValue2 : ValueBase
{
    private Enum value;

    public DoubleValue2(Enum initialValue)
    {
        value = initialValue;
    }

    public Enum GetValue()
    {
        return value;
    }

    public override object BoxedValue
    {
        get { return GetValue(); }
    }

    public override void SetValue(object boxed)
    {
        value = boxed is Enum || value == null ? (Enum)boxed : (Enum)Enum.ToObject(value.GetType(), boxed);
    }

    public override int Kind
    {
        get { return 24; }
    }

    public override ValueBase AssignFrom(ValueBase source)
    {
        DataType = source.DataType;
        SetValue(source.BoxedValue);
        return this;
    }

    public override ValueBase Clone()
    {
        DoubleValue2 copy = new DoubleValue2(value);
        copy.DataType = DataType;
        return copy;
    }
}
