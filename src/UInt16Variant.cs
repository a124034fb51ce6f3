using System;

/// <summary>
/// Holds one unsigned 16-bit value plus the DataType inherited from ValueBase; conversions into it
/// narrow by casting rather than failing.
/// </summary>
internal sealed class UInt16Variant : ValueBase
{
    private ushort value;

    public UInt16Variant()
    {
    }

    public override object BoxedValue
    {
        get { return GetValue(); }
    }

    public override void SetValue(object x)
    {
        // Each boxed numeric type is unboxed to its exact type before casting, because unboxing a
        // boxed short directly as ushort would throw. Other inputs fall through to
        // Convert.ToUInt16, which throws on values outside 0 to 65535.
        if ((x is short))
        {
            // Casts keep only the low 16 bits, so -1 becomes 65535 and 70000 becomes 4464.
            SetValue((ushort)((short)x));
            return;
        }
        if ((x is int))
        {
            SetValue((ushort)((int)x));
            return;
        }
        if ((x is long))
        {
            SetValue((ushort)((long)x));
            return;
        }
        if ((x is uint))
        {
            SetValue((ushort)((uint)x));
            return;
        }
        if ((x is ulong))
        {
            SetValue((ushort)((ulong)x));
            return;
        }
        if ((x is float))
        {
            SetValue((ushort)((float)x));
            return;
        }
        if ((x is double))
        {
            SetValue((ushort)((double)x));
            return;
        }
        SetValue(System.Convert.ToUInt16(x));
    }

    public ushort GetValue()
    {
        return value;
    }

    public void SetValue(ushort x)
    {
        value = x;
    }

    public override ValueBase Clone()
    {
        UInt16Variant x = new UInt16Variant();
        x.SetValue(value);
        x.DataType = DataType;
        return x;
    }

    public override int Kind
    {
        get { return 0; }
    }

    public override ValueBase AssignFrom(ValueBase x)
    {
        DataType = x.DataType;
        // The kind decides which concrete type x is cast to; a kind that does not match the runtime
        // type throws InvalidCastException, and an unlisted kind throws
        // ArgumentOutOfRangeException.
        switch (x.Kind)
        {
            case 2:
                // true becomes 1 and false becomes 0.
                SetValue((ushort)System.Convert.ToByte(((BoolValue)x).Value));
                break;
            case 22:
                SetValue((ushort)((CharValue)x).Value);
                break;
            case 15:
                SetValue((ushort)((Int16Value)x).ShortValue);
                break;
            case 7:
                SetValue((ushort)((IntegerValue)x).GetValue());
                break;
            case 9:
                SetValue((ushort)((ByteValue)x).GetValue());
                break;
            case 0:
                SetValue(((UInt16Variant)x).GetValue());
                break;
            case 21:
                SetValue((ushort)((UIntValue)x).GetValue());
                break;
            case 11:
                SetValue((ushort)((Int64Variant)x).GetValue());
                break;
            case 19:
                SetValue((ushort)((UnsignedLongValue)x).GetValue());
                break;
            case 24:
                // Convert rounds to the nearest integer and throws OverflowException outside the
                // ushort range, unlike the plain cast used for FloatValue and DoubleValue below,
                // which truncates.
                SetValue(System.Convert.ToUInt16(((DoubleValue2)x).GetValue()));
                break;
            case 4:
                SetValue(System.Convert.ToUInt16(((ObjectValue)x).GetValue()));
                break;
            case 14:
                SetValue((ushort)(int)((PointerValue)x).GetValue());
                break;
            case 8:
                SetValue((ushort)(uint)((UIntPtrValue)x).GetPointerValue());
                break;
            case 10:
                SetValue((ushort)((FloatValue)x).GetValue());
                break;
            case 17:
                SetValue((ushort)((DoubleValue)x).Value());
                break;
            default:
                throw new System.ArgumentOutOfRangeException();
        }
        // Returns this so the copy can be chained; DataType is copied before the value, so it is
        // already overwritten if the conversion throws.
        return this;
    }
}
