using System;

internal sealed class TypeTagRecord : UnsupportedValueBase
{
	private int level;

	public TypeTagRecord()
	{
	}

	public int GetLevel()
	{
		return level;
	}

	public void SetLevel(int value)
	{
		level = value;
	}

	public override int Kind
	{
		// Kind 13 identifies this record type; AssignFrom accepts only sources of the same kind.
		get { return 13; }
	}

	public override ValueBase AssignFrom(ValueBase source)
	{
		// DataType is copied before the kind check, so it changes even when the copy then throws.
		DataType = source.DataType;
		int kind = source.Kind;
		if (kind == 13)
		{
			SetLevel(((TypeTagRecord)source).GetLevel());
		}
		else
		{
			throw new ArgumentOutOfRangeException();
		}
		return this;
	}

	public override ValueBase Clone()
	{
		TypeTagRecord copy = new TypeTagRecord();
		copy.SetLevel(level);
		copy.DataType = DataType;
		return copy;
	}
}
