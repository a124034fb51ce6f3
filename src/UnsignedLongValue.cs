/*
 * Holds a ulong for a family of ValueBase types told apart by an integer Kind, this one reporting
 * 19. Values arrive through the typed SetValue, through the object overload that converts boxed
 * numerics, or through AssignFrom. AssignFrom switches on the source's Kind and casts the source
 * to the matching class before converting. Clone copies both the value and DataType into a fresh
 * instance.
 */
using System;

internal sealed class UnsignedLongValue : ValueBase
{
    public UnsignedLongValue()
    {
    }

    public ulong GetValue()
    {
        return this._value;
    }

    public void SetValue(ulong value)
    {
        this._value = value;
    }

    public override object BoxedValue
    {
        get
        {
            return this.GetValue();
        }
    }

    public override void SetValue(object value)
    {
            // These casts run in an unchecked context by default, so negatives wrap rather than
            // throw: an int -1 becomes 18446744073709551615. Floating-point inputs are truncated
            // toward zero.
            if (value is short)
            {
                this.SetValue((ulong)((short)value));
            }
            else if (value is int)
            {
                this.SetValue((ulong)((int)value));
            }
            else if (value is long)
            {
                this.SetValue((ulong)((long)value));
            }
            else if (value is float)
            {
                this.SetValue((ulong)((float)value));
            }
            else if (value is double)
            {
                this.SetValue((ulong)((double)value));
            }
            else
            {
                // Other types go through Convert.ToUInt64, which is checked. Negative or too-large
                // values throw OverflowException, and null gives 0.
                this.SetValue(Convert.ToUInt64(value));
            }
    }

    public override ValueBase Clone()
    {
        UnsignedLongValue copy = new UnsignedLongValue();
        // DataType is copied alongside the value, so the clone carries the same type description.
        copy.SetValue(this._value);
        copy.DataType = this.DataType;
        return copy;
    }

    public override int Kind
    {
        get
        {
            return 19;
        }
    }

    /// <summary>
    /// DataType is copied before the switch, so it is already replaced even when an unknown kind
    /// throws.
    /// </summary>
    public override ValueBase AssignFrom(ValueBase source)
    {
        this.DataType = source.DataType;
        // Each case casts the source to the class expected for that Kind. A source whose Kind does
        // not match its actual class throws InvalidCastException.
        switch (source.Kind)
        {
            case 2:
                // A bool becomes 1 for true and 0 for false.
                this.SetValue((ulong)Convert.ToByte(((BoolValue)source).Value));
                break;
            case 22:
                this.SetValue((ulong)((CharValue)source).Value);
                break;
            case 15:
                this.SetValue((ulong)((Int16Value)source).ShortValue);
                break;
            case 7:
                this.SetValue((ulong)((IntegerValue)source).GetValue());
                break;
            case 9:
                this.SetValue((ulong)((ByteValue)source).GetValue());
                break;
            case 0:
                this.SetValue((ulong)((UInt16Variant)source).GetValue());
                break;
            case 21:
                this.SetValue((ulong)((UIntValue)source).GetValue());
                break;
            case 11:
                this.SetValue((ulong)((Int64Variant)source).GetValue());
                break;
            case 19:
                this.SetValue(((UnsignedLongValue)source).GetValue());
                break;
            case 24:
                // This case and Kind 4 use Convert.ToUInt64, so out-of-range values throw
                // OverflowException instead of wrapping as the plain casts do.
                this.SetValue(Convert.ToUInt64((object)((DoubleValue2)source).GetValue()));
                break;
            case 4:
                this.SetValue(Convert.ToUInt64(((ObjectValue)source).GetValue()));
                break;
            case 14:
                // Casting through long first keeps the bit pattern of a negative value instead of
                // failing.
                this.SetValue((ulong)(long)((PointerValue)source).GetValue());
                break;
            case 8:
                this.SetValue((ulong)((UIntPtrValue)source).GetPointerValue());
                break;
            case 10:
                // Float and double sources are truncated toward zero, so 7.9 becomes 7.
                this.SetValue((ulong)((FloatValue)source).GetValue());
                break;
            case 17:
                this.SetValue((ulong)((DoubleValue)source).Value());
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
        // Returns this instance, so a call can be chained or used as an expression.
        return this;
    }

    private ulong _value;
}
