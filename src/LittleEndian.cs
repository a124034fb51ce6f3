/// <summary>
/// Writes and reads a uint as four bytes at an offset, least significant byte first; for example,
/// 0x12345678 is stored as 78 56 34 12.
/// </summary>
internal sealed class LittleEndian
{
	private LittleEndian()
	{
	}

	internal static void WriteUInt32LE(uint from, byte[] to, int offset)
	{
		to[offset] = (byte)from;
		to[++offset] = (byte)(from >> 8);
		to[++offset] = (byte)(from >> 16);
		to[++offset] = (byte)(from >> 24);
	}

	internal static uint ReadUInt32LE(byte[] from, int offset)
	{
		uint num = (uint)(from[offset] | (from[++offset] << 8));
		uint num2 = (uint)(int)num | (uint)(from[++offset] << 16);
		return (uint)(int)num2 | (uint)from[++offset] << 24;
	}
}
