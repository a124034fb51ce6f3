/// <summary>Block padding where every pad byte holds the pad length.</summary>
internal sealed class Pkcs7Padding : IChecksumCalculator
{
	public Pkcs7Padding()
	{
	}

	public void Init()
	{
	}

	/// <summary>Returns the name of the padding scheme.</summary>
	public string PaddingName
	{
		get { return "TBC"; }
	}

	/// <summary>
	/// Fills the block from the given offset to its end with the pad length.
	/// </summary>
	/// <param name="Block">Block to pad.</param>
	/// <param name="Offset">Offset of the first pad byte.</param>
	/// <returns>The number of pad bytes.</returns>
	public int Update(byte[] Block, int Offset)
	{
		// Pad byte equals the count of pad bytes, e.g. a 16-byte block from offset 13 gets three
		// bytes of 3; counts above 255 wrap in the byte.
		byte b = (byte)(Block.Length - Offset);
		for (; Offset < Block.Length; Offset++)
		{
			Block[Offset] = b;
		}
		return (int)b;
	}

	/// <summary>
	/// Checks the padding at the end of the block.
	/// </summary>
	/// <param name="Block">Padded block.</param>
	/// <returns>The number of pad bytes.</returns>
	public int Update(byte[] Block)
	{
		// The last byte gives the pad length, which must be 1..block length with every pad byte
		// equal to it; otherwise a PaddingException is thrown.
		int num = (int)Block[Block.Length - 1];
		if (num < 1 || num > Block.Length)
		{
			throw new PaddingException("TBC");
		}
		for (int i = 1; i <= num; i++)
		{
			if (Block[Block.Length - i] != (byte)num)
			{
				throw new PaddingException("TBC");
			}
		}
		return (int)num;
	}
}
