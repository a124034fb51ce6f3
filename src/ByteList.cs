using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Collection of <see cref="byte"/> values.
/// </summary>
public sealed class ByteList : CollectionBase
{
	/// <summary>
	/// Constructor. By default, collection is empty.
	/// </summary>
	public ByteList() { }
	/// <summary>
	/// Constructor. Initializes the Collection with the given array.
	/// </summary>
	/// <param name="Bytes">Array byte values to initially add to collection.</param>
	public ByteList(byte[] Bytes) { AddRange(Bytes); }

	/// <summary>
	/// Indexer property.
	/// </summary>
	public byte this[int index]
	{
		get { return (byte)List[index]; }
		set { List[index] = value; }
	}

	/// <summary>
	/// Add a byte value.
	/// </summary>
	/// <param name="value">Byte to add.</param>
	public void Add(byte value)
	{ // Add to the collection.
		List.Add(value);
	}

	/// <summary>
	/// Add a byte array.
	/// </summary>
	/// <param name="array">Array of types byte to add.</param>
	public void AddRange(byte[] array)
	{ // Add to the collection.
		// AddRange, RemoveRange, InsertRange, Insert and the others below use InnerList directly,
		// so CollectionBase's OnInsert/OnRemove hooks do not run for them.
		InnerList.AddRange(array);
	}
	/// <summary>
	/// Remove byte.
	/// </summary>
	/// <param name="value">Byte to remove.</param>
	public void Remove(byte value)
	{ // Remove from the collection.
		List.Remove(value);
	}
	/// <summary>
	/// Remove range of bytes.
	/// </summary>
	/// <param name="index">Start position.</param>
	/// <param name="count">number of bytes to be removed.</param>
	public void RemoveRange(int index, int count)
	{ // Remove from the collection.
		InnerList.RemoveRange(index, count);
	}
	/// <summary>
	/// Insert array of bytes at position.
	/// </summary>
	/// <param name="index">Position to insert.</param>
	/// <param name="array">Array of bytes to insert.</param>
	public void InsertRange(int index, byte[] array)
	{ // Add to the collection.
		InnerList.InsertRange(index, array);
	}
	/// <summary>
	/// Get array of bytes from collection.
	/// </summary>
	public byte[] ToArray()
	{
		byte[] bytes = new byte[Count];
		InnerList.CopyTo(0, bytes, 0, bytes.Length);
		return bytes;
	}

	/// <summary>
	/// Insert byte at position.
	/// </summary>
	/// <param name="index">Position to insert.</param>
	/// <param name="value">byte to insert.</param>
	public void Insert(int index, byte value)
	{ // Insert a byte into the collection at the specified position.
		InnerList.Insert(index, value);
	}
	/// <summary>
	/// Return the index of a byte.
	/// </summary>
	/// <param name="value">byte to locate.</param>
	public int IndexOf(byte value)
	{ // Return the index of an item.
		return InnerList.IndexOf(value);
	}
	/// <summary>
	/// Determine if collection contains byte.
	/// </summary>
	/// <param name="value">byte to locate.</param>
	public bool Contains(byte value)
	{ // Check to see if item is in the collection.
		return InnerList.Contains(value);
	}
	/// <summary>
	/// Copy collection to array.
	/// </summary>
	/// <param name="array">Array to copy bytes to.</param>
	/// <param name="index">Position to copy to.</param>
	public void CopyTo(byte[] array, int index)
	{ // Copy to the array.
		InnerList.CopyTo(array, index);
	}
	/// <summary>
	/// Get array of bytes from collection.
	/// </summary>
	public byte[] ToArray2()
	{
		byte[] array = new byte[Count];
		CopyTo(array, 0);
		return array;
	}
}

internal static class SizeLimiter
{
	/// <summary>
	/// Counts one more stream and adds its size, throwing once 100000 streams exist, a single
	/// amount is negative or over 256 MiB, or the total would pass 1 GiB.
	/// </summary>
	public static void Accumulate(ref int numMemoryStreams, ref long cumulativeLength, int amount)
	{
		if (numMemoryStreams >= 100000)
		{
			throw new SearchException("too many memory streams");
		}
		// The total is checked as cumulativeLength > limit - amount, so the check can never
		// overflow.
		if (amount < 0 || amount > 268435456 || cumulativeLength > 1073741824L - (long)amount)
		{
			throw new SearchException("size way too big");
		}
		numMemoryStreams++;
		cumulativeLength += (long)amount;
	}

	internal sealed class LimiterState
	{
		private int numberOfMemoryStreams;
		private long cumulativeSize;

		public void Consume(int amount)
		{
			Accumulate(ref this.numberOfMemoryStreams, ref this.cumulativeSize, amount);
		}
	}
}
