/*
 * Wraps one double that can be set directly, from a boxed object, or from another ValueBase.
 * AssignFrom reads the other value's Kind code, casts it to the matching concrete class and
 * converts its value to double. Clone and AssignFrom both carry DataType along with the number, so
 * a copy keeps the same type tag. BoxedValue returns the double boxed as an object.
 */
using System;

internal sealed class DoubleValue : ValueBase
{
    private double value;

    public double Value()
    {
        return this.value;
    }

    public void Value(double newValue)
    {
        this.value = newValue;
    }

    public override object BoxedValue
    {
        get
        {
            return this.Value();
        }
    }

    public override void SetValue(object value)
    {
            this.Value(Convert.ToDouble(value));
    }

    public override ValueBase Clone()
    {
        DoubleValue copy = new DoubleValue();
        copy.Value(this.value);
        // DataType is copied as well, so the clone reports the same type tag as the source.
        copy.DataType = this.DataType;
        return copy;
    }

    /// <summary>
    /// 17 is this type's code in the same numbering that AssignFrom switches on.
    /// </summary>
    public override int Kind
    {
        get
        {
            return 17;
        }
    }

    /// <summary>
    /// DataType is copied before the value, so an unsupported kind throws after DataType has
    /// already been changed.
    /// </summary>
    public override ValueBase AssignFrom(ValueBase other)
    {
        this.DataType = other.DataType;
        // Each case casts to the class tied to that code, so an object whose Kind does not match
        // its real class fails with InvalidCastException.
        switch (other.Kind)
        {
            case 0:
                this.Value(((UInt16Variant)other).GetValue());
                break;
            case 4:
                this.Value((double)((ObjectValue)other).GetValue());
                break;
            case 7:
                this.Value(((IntegerValue)other).GetValue());
                break;
            case 9:
                this.Value(((ByteValue)other).GetValue());
                break;
            case 10:
                this.Value((double)((FloatValue)other).GetValue());
                break;
            case 11:
                this.Value(((Int64Variant)other).GetValue());
                break;
            case 15:
                this.Value(((Int16Value)other).ShortValue);
                break;
            case 17:
                this.Value(((DoubleValue)other).Value());
                break;
            case 19:
                this.Value(((UnsignedLongValue)other).GetValue());
                break;
            case 21:
                this.Value(((UIntValue)other).GetValue());
                break;
            case 22:
                this.Value(((CharValue)other).Value);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        // Returning this lets callers chain the assignment.
        return this;
    }
}
