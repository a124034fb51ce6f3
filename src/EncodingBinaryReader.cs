/*
 * Reads primitive values, characters and length-prefixed strings from a BinaryStreamBase, decoding
 * text with a stateful Decoder built from UTF-8. Small buffers are allocated lazily and reused.
 * The buffer field holds fixed-size reads, charBytes and charBuffer stage character decoding, and
 * a scratch array with an in-memory BinaryReader turns reordered bytes into floating-point values.
 * Multi-byte integers and floating values are assembled in the byte order written in each method.
 * After Close or Dispose the stream is null, and reads that call CheckStream throw.
 */
using System;
using System.IO;
using System.Text;

internal sealed class EncodingBinaryReader : IDisposable
{
	private BinaryStreamBase stream;
	private byte[] buffer;
	private Decoder decoder;
	private byte[] charBytes;
	private char[] singleChar;
	private char[] charBuffer;
	/// <summary>
	/// Upper bound on the characters 128 bytes can decode to, so a full chunk in ReadString fits in
	/// charBuffer.
	/// </summary>
	private int maxCharSize;
	/// <summary>
	/// Set only for UTF-16, where each character read takes two bytes.
	/// </summary>
	private bool isUnicode;
	/// <summary>
	/// When the source is a BufferedByteSource, character reads decode from its own array and
	/// ReadInt32 delegates to it.
	/// </summary>
	private bool isBufferedSource;
	/// <summary>
	/// Scratch state for the floating-point and decimal reads, created on first use and reused.
	/// </summary>
	private byte[] bidiByteBuffer;
	private MemoryStream tmpStream;
	private BinaryReader scratchReader;
	public EncodingBinaryReader(BinaryStreamBase input) : this(input, new UTF8Encoding())
	{
	}
	private EncodingBinaryReader(BinaryStreamBase input, Encoding encoding)
	{
		if (input == null)
		{
			throw new ArgumentNullException();
		}
		if (encoding == null)
		{
			throw new ArgumentNullException();
		}
		if (!input.CanRead())
		{
			throw new ArgumentException();
		}
		this.stream = input;
		this.decoder = encoding.GetDecoder();
		this.maxCharSize = encoding.GetMaxCharCount(128);
		// Raised to at least 16 bytes, so the 16-byte read in ReadDecimal fits in buffer whatever
		// one character needs.
		var num = encoding.GetMaxByteCount(1);
		if (num < 16)
		{
			num = 16;
		}
		this.buffer = new byte[num];
		this.charBuffer = null;
		this.charBytes = null;
		// The public constructor always passes UTF-8, so through it this is false.
		this.isUnicode = (encoding is UnicodeEncoding);
		this.isBufferedSource = (this.stream is BufferedByteSource);
	}
	public BinaryStreamBase GetBaseStream()
	{
		return this.stream;
	}
	public void Close()
	{
		this.Dispose(true);
	}
	private void Dispose(bool disposing)
	{
		if (disposing)
		{
			// The field is cleared before Close is called, so a second Dispose finds nothing to
			// close.
			var stream = this.stream;
			this.stream = null;
			if (stream != null)
			{
				stream.Close();
			}
		}
		this.stream = null;
		this.buffer = null;
		this.decoder = null;
		this.charBytes = null;
		this.singleChar = null;
		this.charBuffer = null;
	}
	void IDisposable.Dispose()
	{
		this.Dispose(true);
	}
	public int PeekChar()
	{
		this.CheckStream();
		// Without seeking the reader cannot rewind, so it reports -1 as if no character were
		// available.
		if (!this.stream.CanSeek())
		{
			return -1;
		}
		var position = this.stream.GetPosition();
		var result = this.ReadNextChar();
		// The offset passed is the byte distance the read advanced, taken as a negative number, so
		// the next read is meant to see the same character.
		this.stream.Seek(position - this.stream.GetPosition(), 1);
		return result;
	}
	public int ReadNextChar()
	{
		this.CheckStream();
		return this.InternalReadOneChar();
	}
	public bool ReadBoolean()
	{
		this.InternalReadBytes(1);
		// Any nonzero byte reads as true.
		return this.buffer[0] != 0;
	}
	public byte ReadByte()
	{
		this.CheckStream();
		var num = this.stream.ReadByte();
		if (num == -1)
		{
			throw new Exception();
		}
		return (byte)num;
	}
	public sbyte ReadSByte()
	{
		this.InternalReadBytes(1);
		return (sbyte)this.buffer[0];
	}
	public char ReadChar()
	{
		var num = this.ReadNextChar();
		if (num == -1)
		{
			throw new Exception();
		}
		return (char)num;
	}
	private static decimal CreateDecimal(int lo, int mid, int hi, int flags)
	{
		// Bit 31 of flags is the sign and bits 16 to 23 hold the scale. Example: flags 0x80020000
		// with lo 12345 gives -123.45.
		var isNegative = (flags & int.MinValue) != 0;
		var scale = (byte)(flags >> 16);
		return new decimal(lo, mid, hi, isNegative, scale);
	}
	internal static decimal ToDecimal(byte[] bytes)
	{
		// Each of the four ints is assembled low byte first from a consecutive group of four
		// bytes.
		var lo = bytes[0] | bytes[1] << 8 | bytes[2] << 16 | bytes[3] << 24;
		var mid = bytes[4] | bytes[5] << 8 | bytes[6] << 16 | bytes[7] << 24;
		var hi = bytes[8] | bytes[9] << 8 | bytes[10] << 16 | bytes[11] << 24;
		var flags = bytes[12] | bytes[13] << 8 | bytes[14] << 16 | bytes[15] << 24;
		return CreateDecimal(lo, mid, hi, flags);
	}
	public string ReadString()
	{
		var num = 0;
		this.CheckStream();
		// The prefix counts bytes, not characters. A negative value from an overflowed prefix is
		// rejected.
		var length = this.Read7BitEncodedInt();
		if (length < 0)
		{
			throw new IOException();
		}
		if (length == 0)
		{
			return string.Empty;
		}
		if (this.charBytes == null)
		{
			this.charBytes = new byte[128];
		}
		if (this.charBuffer == null)
		{
			this.charBuffer = new char[this.maxCharSize];
		}
		StringBuilder builder = null;
		do
		{
			// Bytes are read in chunks of at most 128. The decoder keeps an incomplete multi-byte
			// sequence at a chunk edge and finishes it with the next chunk.
			var count = length - num > 128 ? 128 : length - num;
			var num2 = this.stream.Read(this.charBytes, 0, count);
			if (num2 == 0)
			{
				throw new Exception();
			}
			var num3 = this.decoder.GetChars(this.charBytes, 0, num2, this.charBuffer, 0);
			// Fast path: when all the bytes arrive in the first read, the string is built without
			// a StringBuilder. Example: a length of 20 read in one go returns here.
			if (num == 0 && num2 == length)
			{
				return new string(this.charBuffer, 0, num3);
			}
			if (builder == null)
			{
				builder = new StringBuilder(length);
			}
			builder.Append(this.charBuffer, 0, num3);
			num += num2;
		}
		while (num < length);
		return builder.ToString();
	}
	public int ReadChars(char[] chars, int index, int count)
	{
		if (chars == null)
		{
			throw new ArgumentNullException(StringTable.LookupString(2071037332), StringTable.LookupString(2071037343));
		}
		if (index < 0)
		{
			throw new ArgumentOutOfRangeException();
		}
		if (count < 0)
		{
			throw new ArgumentOutOfRangeException();
		}
		// Rejects a range that runs past the end of chars.
		if (chars.Length - index < count)
		{
			throw new ArgumentException();
		}
		this.CheckStream();
		return this.InternalReadChars(chars, index, count);
	}
	private int InternalReadChars(char[] chars, int index, int count)
	{
		var num = 0;
		var num2 = 0;
		var num3 = count;
		if (this.charBytes == null)
		{
			this.charBytes = new byte[128];
		}
		while (num3 > 0)
		{
			num2 = num3;
			if (this.isUnicode)
			{
				// UTF-16 needs two bytes per character, so the byte request is doubled before the
				// 128-byte cap.
				num2 <<= 1;
			}
			if (num2 > 128)
			{
				num2 = 128;
			}
			if (this.isBufferedSource)
			{
				var source = (BufferedByteSource)this.stream;
				var arrayOffset = source.GetOffset();
				// Advance returns how many bytes it actually moved past. The decoder reads them
				// straight from the source's array, starting at the offset taken before advancing.
				num2 = source.Advance(num2);
				if (num2 == 0)
				{
					// At end of input this returns the characters stored so far, which may be
					// fewer than count.
					return count - num3;
				}
				num = this.decoder.GetChars(source.GetBuffer(), arrayOffset, num2, chars, index);
			}
			else
			{
				num2 = this.stream.Read(this.charBytes, 0, num2);
				if (num2 == 0)
				{
					return count - num3;
				}
				num = this.decoder.GetChars(this.charBytes, 0, num2, chars, index);
			}
			// The decoder may return fewer characters than bytes, or none while it waits for the
			// rest of a sequence, so the loop continues until count characters are stored.
			num3 -= num;
			index += num;
		}
		return count;
	}
	private int InternalReadOneChar()
	{
		var result = 0;
		var num = 0;
		var position = 0L;
		if (this.stream.CanSeek())
		{
			position = this.stream.GetPosition();
		}
		if (this.charBytes == null)
		{
			this.charBytes = new byte[128];
		}
		if (this.singleChar == null)
		{
			this.singleChar = new char[1];
		}
		// One byte (two for UTF-16) is fed per pass until the decoder yields a character, so a
		// multi-byte UTF-8 character takes one pass per byte.
		while (result == 0)
		{
			num = (this.isUnicode ? 2 : 1);
			var b = this.stream.ReadByte();
			this.charBytes[0] = (byte)b;
			if (b == -1)
			{
				num = 0;
			}
			if (num == 2)
			{
				b = this.stream.ReadByte();
				this.charBytes[1] = (byte)b;
				if (b == -1)
				{
					// A lone trailing byte of a UTF-16 pair is still handed to the decoder by
					// itself.
					num = 1;
				}
			}
			if (num == 0)
			{
				return -1;
			}
			try
			{
				result = this.decoder.GetChars(this.charBytes, 0, num, this.singleChar, 0);
			}
			catch
			{
				// On a decoding error, a seekable stream is moved back to where this call began
				// before the error propagates.
				if (this.stream.CanSeek())
				{
					this.stream.Seek(position - this.stream.GetPosition(), 1);
				}
				throw;
			}
		}
		return this.singleChar[0];
	}
	public char[] ReadCharArray(int count)
	{
		this.CheckStream();
		if (count < 0)
		{
			throw new ArgumentOutOfRangeException();
		}
		var array = new char[count];
		var num = this.InternalReadChars(array, 0, count);
		if (num != count)
		{
			var array2 = new char[num];
			// BlockCopy counts bytes and each char is two, hence 2 * num.
			Buffer.BlockCopy(array, 0, array2, 0, 2 * num);
			array = array2;
		}
		return array;
	}
	public int Read(byte[] buffer, int index, int count)
	{
		if (buffer == null)
		{
			throw new ArgumentNullException();
		}
		if (index < 0)
		{
			throw new ArgumentOutOfRangeException();
		}
		if (count < 0)
		{
			throw new ArgumentOutOfRangeException();
		}
		if (buffer.Length - index < count)
		{
			throw new ArgumentException();
		}
		this.CheckStream();
		return this.stream.Read(buffer, index, count);
	}
	private void CheckStream()
	{
		if (this.stream == null)
		{
			throw new Exception();
		}
	}
	public byte[] ReadBytes(int count)
	{
		if (count < 0)
		{
			throw new ArgumentOutOfRangeException();
		}
		this.CheckStream();
		var array = new byte[count];
		var num = 0;
		do
		{
			// A read may return fewer bytes than asked, so the loop continues until count is
			// reached or a read returns zero.
			var num2 = this.stream.Read(array, num, count);
			if (num2 == 0)
			{
				break;
			}
			num += num2;
			count -= num2;
		}
		while (count > 0);
		// At end of input the result is cut to the bytes actually read. Example: asking for 10
		// with 6 left returns a 6-byte array.
		if (num != array.Length)
		{
			var array2 = new byte[num];
			Buffer.BlockCopy(array, 0, array2, 0, num);
			array = array2;
		}
		return array;
	}
	private void InternalReadBytes(int count)
	{
		this.CheckStream();
		var num = 0;
		var num2 = 0;
		// A single byte goes through ReadByte. Longer reads loop into buffer and throw if the
		// input ends first.
		if (count == 1)
		{
			num2 = this.stream.ReadByte();
			if (num2 == -1)
			{
				throw new Exception();
			}
			this.buffer[0] = (byte)num2;
			return;
		}
		do
		{
			num2 = this.stream.Read(this.buffer, num, count - num);
			if (num2 == 0)
			{
				throw new Exception();
			}
			num += num2;
		}
		while (num < count);
	}
	internal int Read7BitEncodedInt()
	{
		var result = 0;
		var shift = 0;
		byte b;
		do
		{
			// Each byte adds its low 7 bits, and a set high bit means another byte follows. Five
			// bytes cover 35 bits, so a sixth throws. Example: 0x96 then 0x01 give 22 + (1 << 7) =
			// 150.
			if (shift == 35)
			{
				throw new FormatException();
			}
			b = this.ReadByte();
			result |= (b & 127) << shift;
			shift += 7;
		}
		while ((b & 128) != 0);
		return result;
	}
	public int ReadInt32()
	{
		if (this.isBufferedSource)
		{
			return ((BufferedByteSource)this.stream).ReadInt32();
		}
		this.InternalReadBytes(4);
		// Byte 1 becomes the top 8 bits, then byte 2, then byte 0, with byte 3 lowest.
		return ((int)this.buffer[2] << 16 | (int)this.buffer[1] << 24) | (int)this.buffer[3] | (int)this.buffer[0] << 8;
	}
	public uint ReadUInt32()
	{
		this.InternalReadBytes(4);
		return (uint)((uint)this.buffer[0] << 24 | (uint)this.buffer[2] << 8 | (uint)this.buffer[1] << 16) | (uint)this.buffer[3];
	}
	public long ReadInt64()
	{
		this.InternalReadBytes(8);
		var array = this.buffer;
		return (uint)(array[3] | array[6] << 8 | array[7] << 24 | array[2] << 16) | (long)(array[1] << 16 | array[5] << 8 | array[0] | array[4] << 24) << 32;
	}
	public ulong ReadUInt64()
	{
		this.InternalReadBytes(8);
		var array = this.buffer;
		return (uint)(array[0] | array[2] << 16 | array[1] << 24 | array[6] << 8) | (ulong)(array[7] << 16 | array[5] << 8 | array[3] << 24 | array[4]) << 32;
	}
	public short ReadInt16()
	{
		this.InternalReadBytes(2);
		var array = this.buffer;
		// The first byte is the high byte. Example: bytes 0x01, 0x02 give 258.
		return (short)((int)array[0] << 8 | (int)array[1]);
	}
	public ushort ReadUInt16()
	{
		this.InternalReadBytes(2);
		var array = this.buffer;
		return (ushort)((uint)array[0] << 8 | (uint)array[1]);
	}
	private byte[] GetScratchBuffer()
	{
		var array = this.bidiByteBuffer;
		if (array == null)
		{
			// Sixteen bytes, enough for the decimal that ReadDecimal reorders.
			this.bidiByteBuffer = array = new byte[16];
		}
		return array;
	}
	public float ReadSingle2()
	{
		this.InternalReadBytes(4);
		var array = this.buffer;
		var array2 = this.GetScratchBuffer();
		array2[0] = array[3];
		array2[1] = array[0];
		array2[3] = array[1];
		array2[2] = array[2];
		// The bytes are placed in the scratch array in the order shown and read back with
		// BinaryReader.ReadSingle, which reads little-endian.
		return this.GetScratchReader(array2).ReadSingle();
	}
	public double ReadDouble2()
	{
		this.InternalReadBytes(8);
		var array = this.buffer;
		var array2 = this.GetScratchBuffer();
		array2[2] = array[2];
		array2[6] = array[3];
		array2[4] = array[0];
		array2[7] = array[6];
		array2[3] = array[1];
		array2[1] = array[4];
		array2[0] = array[5];
		array2[5] = array[7];
		return this.GetScratchReader(array2).ReadDouble();
	}
	public decimal ReadDecimal()
	{
		this.InternalReadBytes(16);
		var array = this.buffer;
		var array2 = this.GetScratchBuffer();
		array2[3] = array[0];
		array2[11] = array[1];
		array2[10] = array[4];
		array2[0] = array[3];
		array2[9] = array[5];
		array2[8] = array[7];
		array2[1] = array[15];
		array2[12] = array[10];
		array2[14] = array[6];
		array2[15] = array[9];
		array2[7] = array[11];
		array2[5] = array[8];
		array2[4] = array[2];
		array2[13] = array[12];
		array2[6] = array[13];
		array2[2] = array[14];
		// The 16 reordered bytes are assembled by ToDecimal rather than by the scratch reader.
		return ToDecimal(array2);
	}
	private BinaryReader GetScratchReader(byte[] bytes)
	{
		var memoryStream = this.tmpStream;
		var binaryReader = this.scratchReader;
		if (memoryStream == null)
		{
			this.tmpStream = (memoryStream = new MemoryStream(8));
			this.scratchReader = (binaryReader = new BinaryReader(memoryStream));
		}
		else
		{
			// On later calls the existing reader is rewound, and the write below overwrites the
			// same span.
			binaryReader.BaseStream.Position = 0L;
		}
		// All bytes of the scratch array are written, and the position is reset to zero so the
		// caller's read starts at the first byte.
		memoryStream.Write(bytes, 0, bytes.Length);
		memoryStream.Position = 0L;
		return binaryReader;
	}
}
