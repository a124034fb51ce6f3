using System;

public sealed class RecordBlock
{
    private byte[] payload;

    private volatile MappedBuffer.BufferSlice payloadSlice;

    private readonly object payloadLock = new object();

    private readonly ResourceId typeId;

    private readonly ResourceId name;

    private readonly ushort language;

    private readonly ushort memoryFlags;

    private readonly uint dataVersion;

    private readonly uint version;

    private readonly uint characteristics;

    private readonly ItemFlags category;

    private readonly ushort neFlags;

    private readonly ushort neHandle;

    private readonly ushort neUsage;

    private readonly int fileOffset;

    private readonly int fileLength;

    /// <summary>
    /// Chains through the overload that takes a category, so it gets the same defaults, including a
    /// file offset of -1.
    /// </summary>
    public RecordBlock(ResourceId typeId, ResourceId name, ushort language, byte[] payload)
        : this(typeId, name, language, payload, 0, 0u, 0u, 0u, default(ItemFlags))
    {
    }

    public RecordBlock(ResourceId typeId, ResourceId name, ushort language, byte[] payload, ItemFlags category)
        : this(typeId, name, language, payload, 0, 0u, 0u, 0u, category)
    {
    }

    public RecordBlock(ResourceId typeId, ResourceId name, ushort language, byte[] payload, ushort memoryFlags, uint dataVersion, uint version, uint characteristics)
        : this(typeId, name, language, payload, memoryFlags, dataVersion, version, characteristics, default(ItemFlags))
    {
    }

    /// <summary>
    /// Every overload that routes through here gets a file offset of -1 and a file length of 0. The
    /// two overloads that take a file offset and length skip this one and keep the caller's values.
    /// </summary>
    public RecordBlock(ResourceId typeId, ResourceId name, ushort language, byte[] payload, ushort memoryFlags, uint dataVersion, uint version, uint characteristics, ItemFlags category)
        : this(typeId, name, language, payload, memoryFlags, dataVersion, version, characteristics, category, 0, 0, 0, -1, 0)
    {
    }

    public RecordBlock(ResourceId typeId, ResourceId name, ushort language, byte[] payload, ushort neFlags, ushort neHandle, ushort neUsage, int fileOffset, int fileLength)
        : this(typeId, name, language, payload, 0, 0u, 0u, 0u, default(ItemFlags), neFlags, neHandle, neUsage, fileOffset, fileLength)
    {
    }

    public RecordBlock(ResourceId typeId, ResourceId name, ushort language, byte[] payload, ItemFlags category, ushort neFlags, ushort neHandle, ushort neUsage, int fileOffset, int fileLength)
        : this(typeId, name, language, payload, 0, 0u, 0u, 0u, category, neFlags, neHandle, neUsage, fileOffset, fileLength)
    {
    }

    /// <summary>
    /// The type and name must not be null, or an ArgumentNullException is thrown. A null payload
    /// becomes an empty array, so the payload field is never null after construction.
    /// </summary>
    private RecordBlock(ResourceId typeId, ResourceId name, ushort language, byte[] payload, ushort memoryFlags, uint dataVersion, uint version, uint characteristics, ItemFlags category, ushort neFlags, ushort neHandle, ushort neUsage, int fileOffset, int fileLength)
    {
        this.typeId = typeId ?? throw new ArgumentNullException(StringTable.Get(2071042998));
        this.name = name ?? throw new ArgumentNullException(StringTable.Get(2071043001));
        this.language = language;
        this.payload = payload ?? new byte[0];
        this.memoryFlags = memoryFlags;
        this.dataVersion = dataVersion;
        this.version = version;
        this.characteristics = characteristics;
        this.category = category;
        this.neFlags = neFlags;
        this.neHandle = neHandle;
        this.neUsage = neUsage;
        this.fileOffset = fileOffset;
        this.fileLength = fileLength;
    }

    /// <summary>
    /// Builds a block whose bytes are read lazily from the buffer. The slice is kept only when the
    /// buffer is non-null, the length is positive and the category is the default. In every other
    /// case the block keeps an empty payload and nothing from the buffer is copied. For example, a
    /// length of 0 or a non-default category gives an empty payload.
    /// </summary>
    internal static RecordBlock Create(ResourceId typeId, ResourceId name, ushort language, MappedBuffer buffer, int start, int length, ItemFlags category, ushort memoryFlags, uint dataVersion, uint version, uint characteristics, ushort neFlags, ushort neHandle, ushort neUsage, int fileOffset, int fileLength)
    {
        RecordBlock block = new RecordBlock(typeId, name, language, new byte[0], memoryFlags, dataVersion, version, characteristics, category, neFlags, neHandle, neUsage, fileOffset, fileLength);
        if (buffer != null && length > 0 && category == default(ItemFlags))
        {
            block.payloadSlice = buffer.Slice(start, length);
            // Clearing the payload here is what sends GetPayload down its locked path on the first
            // call.
            block.payload = null;
        }

        return block;
    }

    public ResourceId GetTypeId()
    {
        return typeId;
    }

    public ResourceId GetName()
    {
        return name;
    }

    public ushort GetLanguage()
    {
        return language;
    }

    /// <summary>
    /// Returns the stored array itself, not a copy, so a caller's writes to it change this block.
    /// Repeat calls return the same instance.
    /// </summary>
    public byte[] GetPayload()
    {
        // This check runs without the lock. Once the slice has been turned into an array, later
        // calls never take the lock.
        if (payloadSlice == null)
        {
            return payload ?? (payload = new byte[0]);
        }

        lock (payloadLock)
        {
            // Checked again inside the lock because another thread may have converted the slice
            // between the first check and the lock. Without this check the slice could be read
            // twice, or read after it was set to null.
            if (payloadSlice != null)
            {
                // The payload is assigned before the slice is cleared. A thread that then sees a
                // null slice outside the lock therefore also sees the filled payload.
                payload = payloadSlice.ToArray();
                payloadSlice = null;
            }

            return payload ?? (payload = new byte[0]);
        }
    }

    public ushort GetMemoryFlags()
    {
        return memoryFlags;
    }

    public uint GetDataVersion()
    {
        return dataVersion;
    }

    public uint GetVersion()
    {
        return version;
    }

    public uint GetCharacteristics()
    {
        return characteristics;
    }

    public ItemFlags GetCategory()
    {
        return category;
    }

    public ushort GetNeFlags()
    {
        return neFlags;
    }

    public ushort GetNeHandle()
    {
        return neHandle;
    }

    public ushort GetNeUsage()
    {
        return neUsage;
    }

    public int GetFileOffset()
    {
        return fileOffset;
    }

    public int GetFileLength()
    {
        return fileLength;
    }

    public override string ToString()
    {
        // Formats the type's display name, the name and the language into the format string held
        // in the table.
        return string.Format(StringTable.Get(2071042988), (object)GetTypeId().GetDisplayName(), (object)GetName(), (object)GetLanguage());
    }
}
