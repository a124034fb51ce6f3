/*
 * Points at one element of a System.Array through an index vector. Reads and writes go through
 * Array.GetValue and Array.SetValue on the referenced array, so a write changes that array for
 * everyone who holds it. The kind number 16 identifies this type to AssignFrom.
 */
using System;

internal sealed class ArrayElementReference : TypedValue
{
	public ArrayElementReference()
	{
	}

	private Array array;

	private int[] indices;

	public Array GetArray()
	{
		return this.array;
	}

	public void SetArray(Array value)
	{
		this.array = value;
	}

	public int[] GetIndices()
	{
		return this.indices;
	}

	public void SetIndices(int[] value)
	{
		this.indices = value;
	}

	public override object GetValue2()
	{
		return this.GetArray().GetValue(this.GetIndices());
	}

	public override void SetValue2(object value)
	{
		this.GetArray().SetValue(value, this.GetIndices());
	}

	public override ValueBase Clone()
	{
		// The copy shares both the array and the same int[] of indices, so changing an entry of
		// that index array moves both references.
		ArrayElementReference copy = new ArrayElementReference();
		copy.SetArray(this.GetArray());
		copy.SetIndices(this.GetIndices());
		copy.SetValueType(this.GetValueType());
		copy.DataType = this.DataType;
		return copy;
	}

	public override int Kind
	{
		// AssignFrom compares against this value before it casts, so a source of any other kind is
		// rejected.
		get { return 16; }
	}

	/// <summary>
	/// DataType is taken before the kind check, so it is already copied when the exception is
	/// thrown.
	/// </summary>
	public override ValueBase AssignFrom(ValueBase source)
	{
		this.DataType = source.DataType;
		int kind = source.Kind;
		if (kind != 16)
		{
			throw new ArgumentOutOfRangeException();
		}
		ArrayElementReference other = (ArrayElementReference)source;
		this.SetArray(other.GetArray());
		this.SetIndices(other.GetIndices());
		this.SetValueType(other.GetValueType());
		return this;
	}

	public override bool IsEqualTo(TypedValue value)
	{
		// This cast does not check the kind, so a value of another type raises
		// InvalidCastException. Arrays match by reference and indices match through
		// IntArrayComparer.ArraysEqual.
		ArrayElementReference other = (ArrayElementReference)value;
		return this.GetArray() == other.GetArray() && IntArrayComparer.ArraysEqual(this.GetIndices(), other.GetIndices());
	}
}
