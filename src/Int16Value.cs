/*
 * Holds a short under kind code 15. SetValue converts boxed values, and AssignFrom converts other
 * value kinds by code. Most paths use explicit casts, while Convert.ToInt16 handles the remaining
 * boxed types and the object and kind 24 sources.
 */
using System;

internal sealed class Int16Value : ValueBase {
	public override ValueBase Clone() {
		Int16Value c = new Int16Value();
		c.ShortValue = number;
		c.DataType = DataType;
		return c;
	}
	public override int Kind {
		get {
			return 15;
		}
	}
	public override object BoxedValue {
		get {
			return ShortValue;
		}
	}
	public override void SetValue(object value) {
			// Listed types are cast explicitly; in an unchecked context an int 70000 keeps its low
			// 16 bits and becomes 4464. Other types go to Convert.ToInt16, which throws
			// OverflowException when out of range.
			if (value is int)
				ShortValue = (short)(int) value;
			else if (value is Int64)
				ShortValue = (short)(Int64) value;
			else if (value is UInt16)
				ShortValue = (short)(UInt16) value;
			else if (value is UInt32)
				ShortValue = (short)(UInt32) value;
			else if (value is UInt64)
				ShortValue = (short)(UInt64) value;
			else if (value is Single)
				ShortValue = (short)(Single) value;
			else if (value is Double)
				ShortValue = (short)(Double) value;
			else
				ShortValue = Convert.ToInt16(value);
	}
	public override ValueBase AssignFrom(ValueBase source) {
		DataType = source.DataType;
		switch (source.Kind) {
			case 2:
				// True becomes 1 and false becomes 0.
				ShortValue = Convert.ToByte(((BoolValue)source).Value);
				break;
			case 22:
				ShortValue = (short)((CharValue)source).Value;
				break;
			case 9:
				ShortValue = (short)((ByteValue)source).GetValue();
				break;
			case 15:
				ShortValue = ((Int16Value)source).ShortValue;
				break;
			case 7:
				ShortValue = (short)((IntegerValue)source).GetValue();
				break;
			case 11:
				ShortValue = (short)((Int64Variant)source).GetValue();
				break;
			case 24:
				// The value is boxed and passed to Convert.ToInt16, which throws on out-of-range
				// input rather than wrapping.
				ShortValue = Convert.ToInt16((object)((DoubleValue2)source).GetValue());
				break;
			case 0:
				ShortValue = (short)((UInt16Variant)source).GetValue();
				break;
			case 21:
				ShortValue = (short)((UIntValue)source).GetValue();
				break;
			case 19:
				ShortValue = (short)((UnsignedLongValue)source).GetValue();
				break;
			case 17:
				ShortValue = (short)((DoubleValue)source).Value();
				break;
			case 10:
				ShortValue = (short)((FloatValue)source).GetValue();
				break;
			case 14:
				// The pointer value is narrowed to int first, then to short.
				ShortValue = (short)(int)((PointerValue)source).GetValue();
				break;
			case 4:
				ShortValue = Convert.ToInt16(((ObjectValue)source).GetValue());
				break;
			default:
				// Kinds not listed above are rejected.
				throw new ArgumentOutOfRangeException();
		}
		return this;
	}
	private short number;
	public short ShortValue
	{
		get { return number; }
		set { number = value; }
	}
}
