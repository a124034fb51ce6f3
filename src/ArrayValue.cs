using System;

internal sealed class ArrayValue : ValueBase {
	public override ValueBase Clone() {
		ArrayValue c = new ArrayValue();
		// The clone shares the same array instance as this value, not a copy of its elements.
		c.Data = data;
		c.SetName(GetName());
		return c;
	}
	public override int Kind {
		get {
			return 1;
		}
	}
	public override object Value {
		get {
			return Data;
		}
		set {
			Data = (Array)value;
		}
	}
	public override ValueBase CopyFrom(ValueBase source) {
		SetName(source.GetName());
		switch (source.Kind) {
			case 1:
				Data = ((ArrayValue)source).Data;
				break;
			// Any other kind throws; an object holder whose value is not an Array fails the cast
			// here.
			case 4:
				Data = (Array)((ObjectValue)source).GetValue();
				break;
			default:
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
