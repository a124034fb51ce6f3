/*
 * Gives random-access little-endian reads over bytes held in an array or in a read-only
 * memory-mapped view of a file, alongside the small holder type ResourceEntry3. Each slice taken
 * with Slice holds a reference on its MappedBuffer. The mapping closes only once the buffer has
 * been disposed and every slice has handed its reference back, through ToArray or its finalizer.
 */
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Text;
using System.Threading;

internal sealed class ResourceEntry3 : ByteStatusBase
{
	private ByteStatusBase state;

	private string name;

	private bool flag;

	public ByteStatusBase GetData()
	{
		return this.state;
	}

	public void SetData(ByteStatusBase value)
	{
		this.state = value;
	}

	public string GetName()
	{
		return this.name;
	}

	public void SetName(string value)
	{
		this.name = value;
	}

	public bool GetFlag()
	{
		return this.flag;
	}

	public void SetFlag(bool value)
	{
		this.flag = value;
	}

	public override byte ReadFlagByte()
	{
		return 0;
	}
}

internal sealed partial class MappedBuffer : IDisposable
{
	private byte[] data;

	private MemoryMappedFile mappedFile;

	private MemoryMappedViewAccessor accessor;

	/// <summary>
	/// referenceCount counts live slices. released and disposed are 0/1 flags changed through
	/// Interlocked, so concurrent Dispose and ReleaseReference calls close the mapping once.
	/// </summary>
	private int referenceCount;

	private int released;

	private int disposed;

	private readonly int length;

	private readonly object syncRoot = new object();

	private MappedBuffer(byte[] bytes)
	{
		// A null array becomes empty, so the length is 0.
		this.data = bytes ?? new byte[0];
		this.length = this.data.Length;
	}

	private MappedBuffer(MemoryMappedFile file, MemoryMappedViewAccessor view, int size)
	{
		this.mappedFile = file;
		this.accessor = view;
		this.length = size;
	}

	public int GetLength()
	{
		return this.length;
	}

	public static MappedBuffer FromBytes(byte[] bytes)
	{
		return new MappedBuffer(bytes);
	}

	public static MappedBuffer FromFile(string path)
	{
		long length = new FileInfo(path).Length;
		// Rejects empty files, which cannot be mapped, and files over int.MaxValue bytes, since
		// lengths and offsets are ints.
		if (length <= 0L || length > 2147483647L)
		{
			throw new ArgumentException(StringTable.epw(2071040898));
		}
		// The sharing flags let other handles open the file for writing or deletion while it stays
		// mapped.
		FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete);
		MemoryMappedFile memoryMappedFile = null;
		MappedBuffer result;
		try
		{
			// With leaveOpen false, the mapping takes over the stream, so fileStream is cleared
			// and the catch will not dispose it a second time; memoryMappedFile is cleared the
			// same way once the new buffer owns it.
			memoryMappedFile = MemoryMappedFile.CreateFromFile(fileStream, null, 0L, MemoryMappedFileAccess.Read, HandleInheritability.None, false);
			fileStream = null;
			MemoryMappedViewAccessor accessor = memoryMappedFile.CreateViewAccessor(0L, 0L, MemoryMappedFileAccess.Read);
			MappedBuffer result2 = new MappedBuffer(memoryMappedFile, accessor, (int)length);
			memoryMappedFile = null;
			result = result2;
		}
		catch
		{
			if (memoryMappedFile != null)
			{
				memoryMappedFile.Dispose();
			}
			if (fileStream != null)
			{
				fileStream.Dispose();
			}
			throw;
		}
		return result;
	}

	public byte this[int index]
	{
		get
		{
			if (this.data != null)
			{
				return this.data[index];
			}
			// Reads of the view are serialized on syncRoot, the same lock Release takes before
			// disposing the accessor.
			lock (this.syncRoot)
			{
				return this.accessor.ReadByte((long)index);
			}
		}
	}

	public int ReadInt32(int offset)
	{
		return (int)this.ReadUInt32(offset);
	}

	public ushort ReadUInt16(int offset)
	{
		// Little-endian: the bytes 0x34 then 0x12 give 0x1234.
		return (ushort)((int)this[offset] | (int)this[offset + 1] << 8);
	}

	public uint ReadUInt32(int offset)
	{
		return (uint)((int)this[offset] | (int)this[offset + 1] << 8 | (int)this[offset + 2] << 16 | (int)this[offset + 3] << 24);
	}

	public string ReadUnicodeString(int offset, int count)
	{
		return Encoding.Unicode.GetString(this.ReadBytes(offset, count));
	}

	public string ReadAnsiString(int offset, int count)
	{
		return Encoding.GetEncoding(1252).GetString(this.ReadBytes(offset, count));
	}

	public byte[] ReadBytes(int offset, int count)
	{
		if (count == 0)
		{
			return new byte[0];
		}
		// Caps a single read at 2^28 bytes (256 MiB).
		if (count > 268435456)
		{
			throw new ArgumentOutOfRangeException(StringTable.epw(2071040931));
		}
		// The sum is taken as a long, so a large offset plus count cannot wrap around and pass the
		// check.
		if (offset < 0 || count < 0 || (long)offset + (long)count > (long)this.GetLength())
		{
			throw new ArgumentOutOfRangeException(StringTable.epw(2071040982));
		}
		byte[] array = new byte[count];
		if (this.data != null)
		{
			Buffer.BlockCopy(this.data, offset, array, 0, count);
			return array;
		}
		lock (this.syncRoot)
		{
			if (this.accessor.ReadArray<byte>((long)offset, array, 0, count) != count)
			{
				throw new ArgumentOutOfRangeException(StringTable.epw(2071040985));
			}
		}
		return array;
	}

	public BufferSlice Slice(int offset, int count)
	{
		// The reference is added before the slice exists, so a Dispose that happens in between
		// cannot close the mapping under it.
		this.AddReference();
		return new BufferSlice(this, offset, count);
	}

	public void AddReference()
	{
		Interlocked.Increment(ref this.referenceCount);
	}

	/// <summary>
	/// Whichever comes last, the final ReleaseReference or Dispose, triggers Release; both may call
	/// it, and Release acts only once.
	/// </summary>
	public void ReleaseReference()
	{
		if (Interlocked.Decrement(ref this.referenceCount) == 0 && Volatile.Read(ref this.disposed) != 0)
		{
			this.Release();
		}
	}

	public void Dispose()
	{
		Interlocked.Exchange(ref this.disposed, 1);
		if (Volatile.Read(ref this.referenceCount) == 0)
		{
			this.Release();
		}
	}

	private void Release()
	{
		if (Interlocked.Exchange(ref this.released, 1) != 0)
		{
			return;
		}
		lock (this.syncRoot)
		{
			if (this.accessor != null)
			{
				this.accessor.Dispose();
				this.accessor = null;
			}
			if (this.mappedFile != null)
			{
				this.mappedFile.Dispose();
				this.mappedFile = null;
			}
			this.data = null;
		}
	}

	internal sealed partial class BufferSlice
	{
		private MappedBuffer owner;

		private readonly int offset;

		private readonly int length;

		public BufferSlice(MappedBuffer owner, int offset, int length)
		{
			this.owner = owner;
			this.offset = offset;
			this.length = length;
		}

		/// <summary>
		/// If ToArray is never called, the reference returns only when the garbage collector
		/// finalizes the slice, which keeps the mapping open until then.
		/// </summary>
		~BufferSlice()
		{
			this.ReleaseOwner();
		}

		/// <summary>
		/// Copies the bytes out and gives the slice's reference back, so the mapping can close.
		/// </summary>
		public byte[] ToArray()
		{
			byte[] result = this.owner.ReadBytes(this.offset, this.length);
			this.ReleaseOwner();
			return result;
		}

		/// <summary>
		/// Releases the reference at most once, whether from ToArray or from the finalizer.
		/// </summary>
		private void ReleaseOwner()
		{
			MappedBuffer buffer = Interlocked.Exchange(ref this.owner, null);
			if (buffer != null)
			{
				buffer.ReleaseReference();
				GC.SuppressFinalize(this);
			}
		}
	}
}
