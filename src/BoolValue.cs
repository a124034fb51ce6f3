/*
 * Mutable boolean in the ValueBase family: the value is set directly, through SetValue from any
 * object, or through AssignFrom from another ValueBase chosen by its Kind, and Clone copies it
 * together with DataType.
 */
using System;

internal sealed class BoolValue : ValueBase
{
    private bool boolValue;

    public BoolValue()
    {
    }

    public bool Value
    {
        get { return boolValue; }
        set { boolValue = value; }
    }

    public override object BoxedValue
    {
        get { return Value; }
    }

    /// <summary>
    /// Convert.ToBoolean on an object gives false for null, parses strings such as "True" or
    /// "false", treats numbers as nonzero-is-true, and throws when the object can't be converted.
    /// </summary>
    public override void SetValue(object x)
    {
        Value = Convert.ToBoolean(x);
    }

    /// <summary>
    /// 2 is this type's kind; AssignFrom switches on the same kind values to pick the source type.
    /// </summary>
    public override int Kind
    {
        get { return 2; }
    }

    /// <summary>
    /// Copies DataType and converts the source value to bool. A numeric source converts as nonzero means
    /// true. An unlisted kind throws ArgumentOutOfRangeException after DataType has already been
    /// overwritten.
    /// </summary>
    public override ValueBase AssignFrom(ValueBase x)
    {
        DataType = x.DataType;
        switch (x.Kind)
        {
            case 2:
                // Same kind: the flag is copied directly, with no conversion.
                Value = ((BoolValue)x).Value;
                break;
            case 7:
                // An integer source holding 5 gives true; one holding 0 gives false.
                Value = Convert.ToBoolean(((IntegerValue)x).GetValue());
                break;
            case 11:
                Value = Convert.ToBoolean(((Int64Variant)x).GetValue());
                break;
            case 15:
                Value = Convert.ToBoolean(((Int16Value)x).ShortValue);
                break;
            case 21:
                Value = Convert.ToBoolean(((UIntValue)x).GetValue());
                break;
            case 19:
                Value = Convert.ToBoolean(((UnsignedLongValue)x).GetValue());
                break;
            case 0:
                Value = Convert.ToBoolean(((UInt16Variant)x).GetValue());
                break;
            case 14:
                // Goes through the object overload, so the runtime type of the returned value
                // decides how it converts.
                Value = Convert.ToBoolean((object)((PointerValue)x).GetValue());
                break;
            case 8:
                Value = Convert.ToBoolean((object)((UIntPtrValue)x).GetPointerValue());
                break;
            case 4:
                Value = Convert.ToBoolean(((ObjectValue)x).GetValue());
                break;
            case 9:
                Value = Convert.ToBoolean(((ByteValue)x).GetValue());
                break;
            case 22:
                Value = Convert.ToBoolean(((CharValue)x).Value);
                break;
            case 24:
                Value = Convert.ToBoolean((object)((DoubleValue2)x).GetValue());
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        return this;
    }

    public override ValueBase Clone()
    {
        // The copy is a separate BoolValue, so changing it later leaves this one unchanged.
        BoolValue copy = new BoolValue();
        copy.Value = boolValue;
        copy.DataType = DataType;
        return copy;
    }
}
