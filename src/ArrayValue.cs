/*
 * Holds an Array under kind code 1. Clone and AssignFrom copy the array reference rather than its
 * elements, so both values share one array.
 */
using System;

internal sealed class ArrayValue : ValueBase {
	public override ValueBase Clone() {
		ArrayValue c = new ArrayValue();
		c.Data = data;
		c.DataType = DataType;
		return c;
	}
	public override int Kind {
		get {
			return 1;
		}
	}
	public override object BoxedValue {
		get {
			return Data;
		}
	}
	public override void SetValue(object value) {
			Data = (Array)value;
	}
	public override ValueBase AssignFrom(ValueBase source) {
		DataType = source.DataType;
		switch (source.Kind) {
			case 1:
				Data = ((ArrayValue)source).Data;
				break;
			case 4:
				// The object's content is cast to Array, so any non-array content throws
				// InvalidCastException.
				Data = (Array)((ObjectValue)source).GetValue();
				break;
			default:
				// Any source kind other than 1 or 4 is rejected.
				throw new ArgumentOutOfRangeException();
		}
		return this;
	}
	private Array data;
	public Array Data
	{
		get { return data; }
		set { data = value; }
	}
}
