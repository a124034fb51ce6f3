/*
 * Wraps a 32-bit signed integer as a ValueBase of Kind 7, converting into it from boxed objects
 * and from other ValueBase kinds. SetValue(object) handles unsigned, wide and floating types with
 * explicit casts before falling back to Convert.ToInt32. AssignFrom dispatches on the source's
 * Kind to read each wrapper's value.
 */
using System;

internal sealed class IntegerValue : ValueBase
{
    private int _value;

    public IntegerValue()
    {
    }

    public int GetValue()
    {
        return _value;
    }

    public void SetValue(int value)
    {
        _value = value;
    }

    public override object BoxedValue
    {
        get
        {
            return GetValue();
        }
    }

    public override void SetValue(object value)
    {
            if (value is long)
            {
                // In an unchecked context the explicit cast keeps only the low 32 bits: long
                // 4294967297 becomes 1.
                SetValue((int)(long)value);
                return;
            }

            if (value is ushort)
            {
                // A ushort always fits, so it widens to int without loss.
                SetValue((ushort)value);
                return;
            }

            if (value is uint)
            {
                SetValue((int)(uint)value);
                return;
            }

            if (value is ulong)
            {
                SetValue((int)(ulong)value);
                return;
            }

            if (value is float)
            {
                // Float and double casts truncate toward zero: 3.9 gives 3 and -3.9 gives -3.
                SetValue((int)(float)value);
                return;
            }

            if (value is double)
            {
                SetValue((int)(double)value);
                return;
            }

            // Other types, strings included, go through Convert.ToInt32, which rounds halves to
            // even (decimal 2.5 gives 2) and throws OverflowException or FormatException on bad
            // input.
            SetValue(Convert.ToInt32(value));
    }

    public override int Kind
    {
        get
        {
            return 7;
        }
    }

    public override ValueBase Clone()
    {
        IntegerValue copy = new IntegerValue();
        copy.SetValue(_value);
        // DataType is copied so the clone reports the same data type as the original.
        copy.DataType = DataType;
        return copy;
    }

    public override ValueBase AssignFrom(ValueBase source)
    {
        // DataType is taken from the source before the switch, so it is already replaced when an
        // unknown Kind throws ArgumentOutOfRangeException.
        DataType = source.DataType;

        switch (source.Kind)
        {
            case 2:
                // Convert.ToByte maps true to 1 and false to 0.
                SetValue(Convert.ToByte(((BoolValue)source).Value));
                break;
            case 22:
                SetValue((int)((CharValue)source).Value);
                break;
            case 15:
                SetValue(((Int16Value)source).ShortValue);
                break;
            case 7:
                SetValue(((IntegerValue)source).GetValue());
                break;
            case 9:
                SetValue((int)((ByteValue)source).GetValue());
                break;
            case 0:
                SetValue(((UInt16Variant)source).GetValue());
                break;
            case 11:
                SetValue(Convert.ToInt32(((Int64Variant)source).GetValue()));
                break;
            case 24:
                SetValue(Convert.ToInt32(((DoubleValue2)source).GetValue()));
                break;
            case 4:
                SetValue(Convert.ToInt32(((ObjectValue)source).GetValue()));
                break;
            case 14:
                SetValue((int)((PointerValue)source).GetValue());
                break;
            case 8:
                // Going through uint means a value above int.MaxValue turns negative in an
                // unchecked context, for example 0xFFFFFFFF gives -1.
                SetValue((int)(uint)((UIntPtrValue)source).GetPointerValue());
                break;
            case 10:
                SetValue((int)((FloatValue)source).GetValue());
                break;
            case 17:
                SetValue((int)((DoubleValue)source).Value());
                break;
            case 19:
                SetValue((int)((UnsignedLongValue)source).GetValue());
                break;
            case 21:
                SetValue((int)((UIntValue)source).GetValue());
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        return this;
    }
}
