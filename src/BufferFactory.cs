using System;
using System.Threading;

/// <summary>
/// Creates a byte source, preferring the native buffer when it works correctly.
/// </summary>
internal static class BufferFactory
{
	public static IByteSource Create()
	{
		// The managed buffer is used whenever the native one fails to construct or fails
		// verification.
		return TryCreateNative() ?? new ByteBuffer();
	}

	private static IByteSource TryCreateNative()
	{
		try
		{
			NativeBuffer result = new NativeBuffer();
			if (!Verify(result))
			{
				result.Dispose();
				return null;
			}
			return result;
		}
		catch (Exception x) when (!IsThreadException(x))
		{
			// whatever exception was thrown we'll move on to the managed buffer
			return null;
		}
	}

	private static bool IsThreadException(Exception exception)
	{
		return exception is ThreadAbortException || exception is ThreadInterruptedException;
	}

	private static bool Verify(IByteSource source)
	{
		// Values cover zero, a mid value and 0xFF to test the round trip across the byte range.
		byte[] world = new byte[] { 0x00, 0x82, 0xff };
		// check that written values can be read back
		for (int i = 0; i < world.Length; i++)
		{
			byte value = world[i];
			source.Write(i, ref value);
		}
		// The count of stored bytes must equal the three written before reading back.
		if (source.Count != world.Length)
			return false;
		for (int i = 0; i < world.Length; i++)
		{
			byte wv; // world value
			source.TryRead(i, out wv);
			if (wv != world[i])
				return false;
		}
		// reset for use
		source.Clear();
		// The count must be zero, proving Clear emptied the buffer before use.
		if (source.Count != 0)
			return false;

		return true;
	}
}
