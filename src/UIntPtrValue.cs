using System;


internal sealed class UIntPtrValue : ValueBase
{
	private UIntPtr uintPtr;

	public UIntPtr GetPointerValue()
	{
		return this.uintPtr;
	}

	public void SetPointerValue(UIntPtr value)
	{
		this.uintPtr = value;
	}

	public override ValueBase Clone()
	{
		UIntPtrValue copy = new UIntPtrValue();
		copy.SetPointerValue(this.uintPtr);
		copy.DataType = this.DataType;
		return copy;
	}

	public override object BoxedValue
	{
		get { return this.GetPointerValue(); }
	}

	public override void SetValue(object value)
	{
		this.SetPointerValue((UIntPtr)value);
	}

	public override int Kind
	{
		// 8 is this type's kind, whatever the process pointer size.
		get { return 8; }
	}

	public override ValueBase AssignFrom(ValueBase pe)
	{
		// DataType is copied before conversion, so it has already changed if a cast below throws.
		this.DataType = pe.DataType;
		// Each case casts to one class, so a different class with that kind throws
		// InvalidCastException. In a 32-bit process, (UIntPtr) of a
		// ulong above uint.MaxValue throws OverflowException.
		switch (pe.Kind)
		{
		case 8:
			this.SetPointerValue(((UIntPtrValue)pe).GetPointerValue());
			break;
		case 22:
			this.SetPointerValue((UIntPtr)(uint)((CharValue)pe).Value);
			break;
		case 7:
			this.SetPointerValue((UIntPtr)(ulong)((IntegerValue)pe).GetValue());
			break;
		case 0:
			this.SetPointerValue((UIntPtr)(uint)((UInt16Variant)pe).GetValue());
			break;
		case 21:
			this.SetPointerValue((UIntPtr)((UIntValue)pe).GetValue());
			break;
		case 11:
			this.SetPointerValue((UIntPtr)(ulong)((Int64Variant)pe).GetValue());
			break;
		case 19:
			this.SetPointerValue((UIntPtr)((UnsignedLongValue)pe).GetValue());
			break;
		case 4:
			this.SetPointerValue((UIntPtr)((ObjectValue)pe).GetValue());
			break;
		case 10:
			this.SetPointerValue((UIntPtr)(ulong)((FloatValue)pe).GetValue());
			break;
		case 24:
			this.SetPointerValue(new UIntPtr(Convert.ToUInt64(((DoubleValue2)pe).GetValue())));
			break;
		case 17:
			this.SetPointerValue((UIntPtr)(ulong)((DoubleValue)pe).Value());
			break;
		default:
			throw new ArgumentOutOfRangeException();
		}
		return this;
	}
}
