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

	public override int KindId
	{
		// Kind 13 identifies this record type; CopyFrom accepts only sources of the same kind.
		get { return 13; }
	}

	public override ValueBase CopyFrom(ValueBase source)
	{
		// The label is copied before the kind check, so it changes even when the copy then throws.
		SetLabel(source.GetLabel());
		int kind = source.KindId;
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
		copy.SetLabel(GetLabel());
		return copy;
	}
}
