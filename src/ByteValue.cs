/*
 * Holds one sbyte and fills it from boxed numbers or from other ValueBase kinds. SetValue branches
 * on the boxed CLR type and AssignFrom on the source's Kind number, which for this class is 9.
 */
using System;

internal sealed class ByteValue : ValueBase
{
    private sbyte _value;

    public ByteValue()
    {
    }

    public sbyte GetValue()
    {
        return _value;
    }

    public void SetSByte(sbyte value)
    {
        _value = value;
    }

    public override object BoxedValue
    {
        get { return GetValue(); }
    }

    public override void SetValue(object value)
    {
        // Each boxed value is unboxed as its exact type before narrowing, because unboxing an int
        // straight to sbyte would throw. Integer sources are narrowed by an explicit cast, which
        // in an unchecked context keeps the low 8 bits, so byte 200 becomes -56.
        if (value is byte)
        {
            SetSByte((sbyte)(byte)value);
            return;
        }

        if (value is short)
        {
            SetSByte((sbyte)(short)value);
            return;
        }

        if (value is int)
        {
            SetSByte((sbyte)(int)value);
            return;
        }

        if (value is long)
        {
            SetSByte((sbyte)(long)value);
            return;
        }

        if (value is ushort)
        {
            SetSByte((sbyte)(ushort)value);
            return;
        }

        if (value is uint)
        {
            SetSByte((sbyte)(uint)value);
            return;
        }

        if (value is ulong)
        {
            SetSByte((sbyte)(ulong)value);
            return;
        }

        if (value is float)
        {
            SetSByte((sbyte)(float)value);
            return;
        }

        if (value is double)
        {
            SetSByte((sbyte)(double)value);
            return;
        }

        // Any other type goes through Convert.ToSByte, which range-checks and throws
        // OverflowException instead of wrapping.
        SetSByte(Convert.ToSByte(value));
    }

    public override ValueBase Clone()
    {
        // The copy carries both the value and DataType.
        var result = new ByteValue();
        result.SetSByte(_value);
        result.DataType = DataType;
        return result;
    }

    public override int Kind
    {
        get { return 9; }
    }

    public override ValueBase AssignFrom(ValueBase other)
    {
        // DataType is taken over before the switch, so it changes even when an unknown kind
        // throws.
        DataType = other.DataType;

        // Bool, DoubleValue2 and ObjectValue sources go through Convert.ToSByte and are
        // range-checked. The other kinds are narrowed with explicit casts.
        switch (other.Kind)
        {
        case 2:
            SetSByte(Convert.ToSByte(((BoolValue)other).Value));
            break;

        case 9:
            SetSByte(((ByteValue)other).GetValue());
            break;

        case 24:
            SetSByte(Convert.ToSByte(((DoubleValue2)other).GetValue()));
            break;

        case 22:
            SetSByte((sbyte)((CharValue)other).Value);
            break;

        case 15:
            SetSByte((sbyte)((Int16Value)other).ShortValue);
            break;

        case 7:
            SetSByte((sbyte)((IntegerValue)other).GetValue());
            break;

        case 0:
            SetSByte((sbyte)((UInt16Variant)other).GetValue());
            break;

        case 21:
            SetSByte((sbyte)((UIntValue)other).GetValue());
            break;

        case 11:
            SetSByte((sbyte)((Int64Variant)other).GetValue());
            break;

        case 19:
            SetSByte((sbyte)((UnsignedLongValue)other).GetValue());
            break;

        case 4:
            SetSByte(Convert.ToSByte(((ObjectValue)other).GetValue()));
            break;

        case 14:
            // The pointer is narrowed to int first, then to sbyte.
            SetSByte((sbyte)(int)((PointerValue)other).GetValue());
            break;

        case 10:
            SetSByte((sbyte)((FloatValue)other).GetValue());
            break;

        case 17:
            SetSByte((sbyte)((DoubleValue)other).Value());
            break;

        default:
            // A Kind not listed here leaves the value unchanged and throws
            // ArgumentOutOfRangeException.
            throw new ArgumentOutOfRangeException();
        }

        return this;
    }
}
