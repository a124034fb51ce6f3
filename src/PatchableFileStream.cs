/*
 * Edits a file in place one byte at a time. Writes go into a position-to-byte dictionary, reads
 * check that dictionary before the file, and bytes reach the disk only on Flush. The file is
 * opened read-write when possible and read-only otherwise; in the read-only case Flush throws.
 * Inserting, deleting and multi-byte writes are not supported.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading;


public sealed partial class PatchableFileStream : IByteStream, IDisposable
{
	public PatchableFileStream(string stream)
	{
		this.image = stream;
		try
		{
			// Read-write access with FileShare.Read is tried first. On failure, read access with
			// ReadWrite sharing is tried, which lets other processes keep writing, and readOnly is
			// set. If that also fails, the exception propagates.
			this._stream = File.Open(stream, FileMode.Open, FileAccess.ReadWrite, FileShare.Read);
		}
		catch
		{
			try
			{
				this._stream = File.Open(stream, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
				this.readOnly = true;
			}
			catch
			{
				throw;
			}
		}
	}

	public void AddChangedHandler(EventHandler handler)
	{
		// Lock-free add: Delegate.Combine is retried until CompareExchange finds the field
		// unchanged, so concurrent subscribers are not lost.
		EventHandler eventHandler = this.changed;
		EventHandler eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler value = (EventHandler)Delegate.Combine(eventHandler2, handler);
			eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.changed, value, eventHandler2);
		}
		while (eventHandler != eventHandler2);
	}

	public void RemoveChangedHandler(EventHandler handler)
	{
		EventHandler eventHandler = this.changed;
		EventHandler eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler value = (EventHandler)Delegate.Remove(eventHandler2, handler);
			eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.changed, value, eventHandler2);
		}
		while (eventHandler != eventHandler2);
	}

	~PatchableFileStream()
	{
		// Only closes the stream; pending writes are not flushed, here or in Dispose.
		this.Dispose();
	}

	private void OnStreamChanged(EventArgs ea)
	{
		if (this.changed != null)
		{
			this.changed(this, ea);
		}
	}

	public string GetFilePath()
	{
		return this.image;
	}

	public bool HasChanges()
	{
		return this.pendingWrites.Count > 0;
	}

	public void Flush()
	{
		if (this.readOnly)
		{
			throw new Exception(StringTable.LookupString(2071038275));
		}
		if (!this.HasChanges())
		{
			return;
		}
		// One byte is written per entry, seeking only when the position differs from where the
		// last write left the stream; the order follows DictionaryBase's internal Hashtable, not
		// file position.
		IDictionaryEnumerator enumerator = this.pendingWrites.GetEnumerator();
		while (enumerator.MoveNext())
		{
			long num = (long)enumerator.Key;
			byte b = (byte)enumerator.Value;
			if (this._stream.Position != num)
			{
				this._stream.Position = num;
			}
			this._stream.Write(new byte[]
			{
				b
			}, 0, 1);
		}
		// Cleared only after the loop; if a write throws, every entry stays pending, including
		// those already written.
		this.pendingWrites.Clear();
	}

	public void DiscardPending()
	{
		this.pendingWrites.Clear();
	}

	public void Subscribe(EventHandler value)
	{
		// Same lock-free pattern as AddChangedHandler, applied to the lengthChanged list.
		EventHandler eventHandler = this.lengthChanged;
		EventHandler eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler value2 = (EventHandler)Delegate.Combine(eventHandler2, value);
			eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.lengthChanged, value2, eventHandler2);
		}
		while (eventHandler != eventHandler2);
	}

	public void Unsubscribe(EventHandler value)
	{
		EventHandler eventHandler = this.lengthChanged;
		EventHandler eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler value2 = (EventHandler)Delegate.Remove(eventHandler2, value);
			eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.lengthChanged, value2, eventHandler2);
		}
		while (eventHandler != eventHandler2);
	}

	public byte ReadByte(long pos)
	{
		// A pending byte takes precedence over the file, so reads see unflushed edits.
		if (this.pendingWrites.Contains(pos))
		{
			return this.pendingWrites[pos];
		}
		if (this._stream.Position != pos)
		{
			this._stream.Position = pos;
		}
		return (byte)this._stream.ReadByte();
	}

	public long Length
	{
		get
		{
			return this._stream.Length;
		}
	}

	public void WriteByte(long pos, byte value)
	{
		// A repeated write to one position replaces the pending entry. readOnly is checked in
		// Flush rather than here; SupportsWriteByte reports it.
		if (this.pendingWrites.Contains(pos))
		{
			this.pendingWrites[pos] = value;
		}
		else
		{
			this.pendingWrites.Add(pos, value);
		}
		this.OnStreamChanged(EventArgs.Empty);
	}

	public void WriteInt64(long frompos, long bytesToCutOff)
	{
		throw new NotSupportedException(StringTable.LookupString(2071038316));
	}

	public void WriteBytes(long pos, byte[] buffer)
	{
		throw new NotSupportedException(StringTable.LookupString(2071038607));
	}

	public bool SupportsWriteByte()
	{
		return !this.readOnly;
	}

	public bool SupportsInsertBytes()
	{
		return false;
	}

	public bool SupportsDeleteBytes()
	{
		return false;
	}

	public void Dispose()
	{
		// The null check makes repeated calls harmless.
		if (this._stream != null)
		{
			this.image = null;
			this._stream.Close();
			this._stream = null;
		}
		GC.SuppressFinalize(this);
	}

	private EventHandler changed;

	private string image;

	private FileStream _stream;

	private bool readOnly;

	private EventHandler lengthChanged;

	/// <summary>
	/// Typed wrapper over DictionaryBase keyed by boxed long positions; its indexer getter unboxes
	/// null for an absent key, so callers check Contains first.
	/// </summary>
	private PendingWrites pendingWrites = new PendingWrites();

	private sealed partial class PendingWrites : DictionaryBase
	{
		public byte this[long pos]
		{
			get
			{
				return (byte)this.Dictionary[pos];
			}
			set
			{
				this.Dictionary[pos] = value;
			}
		}

		public void Add(long pos, byte value)
		{
			this.Dictionary.Add(pos, value);
		}

		public bool Contains(long pos)
		{
			return this.Dictionary.Contains(pos);
		}
	}
}
