/*
 * Holds one float as a ValueBase of Kind 10. AssignFrom picks a conversion by the other value's
 * Kind and stores the payload as a float, and Clone copies both the value and DataType.
 */
using System;

internal sealed class FloatValue : ValueBase
{
	private float _value;

	public FloatValue()
	{
	}

	public float GetValue()
	{
		return _value;
	}

	public void SetValue(float value)
	{
		_value = value;
	}

	public override object BoxedValue
	{
		get { return GetValue(); }
	}

	public override void SetValue(object x)
	{
		SetValue(Convert.ToSingle(x));
	}

	public override ValueBase Clone()
	{
		FloatValue obj = new FloatValue();
		obj.SetValue(_value);
		obj.DataType = DataType;
		return obj;
	}

	public override int Kind
	{
		get { return 10; }
	}

	public override ValueBase AssignFrom(ValueBase otherModification)
	{
		// DataType is copied before the switch, so an unsupported Kind has already overwritten it
		// when the exception is thrown.
		DataType = otherModification.DataType;
		switch (otherModification.Kind)
		{
		case 10:
			SetValue(((FloatValue)otherModification).GetValue());
			break;
		case 22:
			SetValue((float)((CharValue)otherModification).Value);
			break;
		case 15:
			SetValue((float)((Int16Value)otherModification).ShortValue);
			break;
		case 7:
			// Large integers round to the nearest float; for example, 16777217 becomes 16777216.
			SetValue((float)((IntegerValue)otherModification).GetValue());
			break;
		case 11:
			SetValue((float)((Int64Variant)otherModification).GetValue());
			break;
		case 9:
			SetValue((float)((ByteValue)otherModification).GetValue());
			break;
		case 0:
			SetValue((float)((UInt16Variant)otherModification).GetValue());
			break;
		case 21:
			SetValue((float)((UIntValue)otherModification).GetValue());
			break;
		case 19:
			SetValue((float)((UnsignedLongValue)otherModification).GetValue());
			break;
		case 17:
			SetValue((float)((DoubleValue)otherModification).Value());
			break;
		case 24:
			// This kind goes through Convert.ToSingle on the boxed result rather than through a
			// direct cast.
			SetValue(Convert.ToSingle((object)((DoubleValue2)otherModification).GetValue()));
			break;
		case 4:
			SetValue((float)((ObjectValue)otherModification).GetValue());
			break;
		default:
			// Any Kind not listed above, such as 2, is rejected.
			throw new ArgumentOutOfRangeException();
		}
		return this;
	}
}
