/*
 * Keeps a growable byte buffer as a Node whose Extent is its byte count. Every edit builds a new
 * array of the new size and swaps it in. An array already returned by GetBytes therefore keeps its
 * old contents after later edits.
 */
using System;


internal sealed class ByteBufferValue : Node
{
	private byte[] _data;

	public ByteBufferValue(byte value)
	{
		this._data = new byte[]
		{
			value
		};
	}

	public ByteBufferValue(byte[] source)
	{
		if (source == null)
		{
			throw new ArgumentNullException(StringTable.LookupString(2071041197));
		}
		// Cloned so that later changes to the caller's array don't reach this buffer.
		this._data = (byte[])source.Clone();
	}

	public override long Extent()
	{
		return (long)this._data.Length;
	}

	public byte[] GetBytes()
	{
		return this._data;
	}

	public void Append(byte value)
	{
		byte[] array = new byte[this._data.Length + 1L];
		this._data.CopyTo(array, 0);
		array[array.Length - 1] = value;
		this._data = array;
	}

	public void Prepend(byte value)
	{
		byte[] array = new byte[this._data.Length + 1L];
		array[0] = value;
		this._data.CopyTo(array, 1);
		this._data = array;
	}

	public void InsertBytes(long pos, byte[] value)
	{
		// With 4 bytes, pos 2 and 3 new bytes, the result has 7: old bytes 0-1, the new three,
		// then old bytes 2-3.
		byte[] array = new byte[(long)this._data.Length + (long)value.Length];
		if (pos > 0L)
		{
			Array.Copy(this._data, 0L, array, 0L, pos);
		}
		Array.Copy(value, 0L, array, pos, (long)value.Length);
		if (pos < (long)this._data.Length)
		{
			Array.Copy(this._data, pos, array, pos + (long)value.Length, (long)this._data.Length - pos);
		}
		this._data = array;
	}

	public override void Extent(long frompos, long bytesToCutOff)
	{
		// Removes bytesToCutOff bytes at frompos; with 10 bytes, frompos 3 and a cut of 2, 8
		// remain and old bytes 5-9 move to 3-7.
		byte[] array = new byte[(long)this._data.Length - bytesToCutOff];
		if (frompos > 0L)
		{
			Array.Copy(this._data, 0L, array, 0L, frompos);
		}
		if (frompos + bytesToCutOff < (long)this._data.Length)
		{
			Array.Copy(this._data, frompos + bytesToCutOff, array, frompos, (long)array.Length - frompos);
		}
		this._data = array;
	}
}
