/*
 * Holds one uint as a ValueBase of Kind 21. The object overload of SetValue unboxes common numeric
 * types, and AssignFrom picks a conversion by the other value's Kind. Clone copies both the value
 * and DataType.
 */
using System;

internal sealed class UIntValue : ValueBase
{
	private uint _value;

	public UIntValue()
	{
	}

	public uint GetValue()
	{
		return _value;
	}

	public void SetValue(uint value)
	{
		_value = value;
	}

	public override object BoxedValue
	{
		get { return GetValue(); }
	}

	public override void SetValue(object x)
	{
		// Numeric types are unboxed and cast, so in the default unchecked context an int of -1
		// becomes 4294967295. Any other type goes through Convert.ToUInt32, which throws on values
		// out of range.
		if (x is short)
		{
			SetValue((uint)(short)x);
			return;
		}
		if (x is int)
		{
			SetValue((uint)(int)x);
			return;
		}
		if (x is long)
		{
			SetValue((uint)(long)x);
			return;
		}
		if (x is ulong)
		{
			SetValue((uint)(ulong)x);
			return;
		}
		if (x is float)
		{
			SetValue((uint)(float)x);
			return;
		}
		if (x is double)
		{
			SetValue((uint)(double)x);
			return;
		}
		SetValue(Convert.ToUInt32(x));
	}

	public override ValueBase Clone()
	{
		UIntValue obj = new UIntValue();
		obj.SetValue(_value);
		obj.DataType = DataType;
		return obj;
	}

	public override int Kind
	{
		get { return 21; }
	}

	public override ValueBase AssignFrom(ValueBase otherModification)
	{
		DataType = otherModification.DataType;
		switch (otherModification.Kind)
		{
		case 2:
			// A bool becomes 0 or 1.
			SetValue((uint)Convert.ToByte(((BoolValue)otherModification).Value));
			break;
		case 22:
			SetValue((uint)((CharValue)otherModification).Value);
			break;
		case 15:
			SetValue((uint)((Int16Value)otherModification).ShortValue);
			break;
		case 7:
			SetValue((uint)((IntegerValue)otherModification).GetValue());
			break;
		case 9:
			SetValue((uint)((ByteValue)otherModification).GetValue());
			break;
		case 0:
			SetValue((uint)((UInt16Variant)otherModification).GetValue());
			break;
		case 21:
			SetValue(((UIntValue)otherModification).GetValue());
			break;
		case 11:
			SetValue((uint)((Int64Variant)otherModification).GetValue());
			break;
		case 19:
			SetValue((uint)((UnsignedLongValue)otherModification).GetValue());
			break;
		case 24:
			// These two kinds go through Convert.ToUInt32 on the result instead of a cast.
			SetValue(Convert.ToUInt32((object)((DoubleValue2)otherModification).GetValue()));
			break;
		case 4:
			SetValue(Convert.ToUInt32(((ObjectValue)otherModification).GetValue()));
			break;
		case 14:
			SetValue((uint)(int)((PointerValue)otherModification).GetValue());
			break;
		case 8:
			SetValue((uint)((UIntPtrValue)otherModification).GetPointerValue());
			break;
		case 10:
			// Float and double payloads are truncated toward zero, so 3.9 gives 3.
			SetValue((uint)((FloatValue)otherModification).GetValue());
			break;
		case 17:
			SetValue((uint)((DoubleValue)otherModification).Value());
			break;
		default:
			// Unlisted kinds throw after DataType has already been copied.
			throw new ArgumentOutOfRangeException();
		}
		return this;
	}
}
