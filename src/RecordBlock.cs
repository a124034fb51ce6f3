using System;

public sealed class RecordBlock
{
    private byte[] payload;

    private volatile MappedBuffer.BufferSlice payloadSlice;

    private readonly object payloadLock = new object();

    private readonly ResourceId source;

    private readonly ResourceId target;

    private readonly ushort kind;

    private readonly ushort sequence;

    private readonly uint timestamp;

    private readonly uint offset;

    private readonly uint identifier;

    private readonly ItemFlags category;

    private readonly ushort group;

    private readonly ushort flagsLow;

    private readonly ushort flagsHigh;

    private readonly int level;

    private readonly int version;

    public RecordBlock(ResourceId source, ResourceId target, ushort kind, byte[] payload)
        : this(source, target, kind, payload, 0, 0u, 0u, 0u, default(ItemFlags))
    {
    }

    public RecordBlock(ResourceId source, ResourceId target, ushort kind, byte[] payload, ItemFlags category)
        : this(source, target, kind, payload, 0, 0u, 0u, 0u, category)
    {
    }

    public RecordBlock(ResourceId source, ResourceId target, ushort kind, byte[] payload, ushort sequence, uint timestamp, uint offset, uint identifier)
        : this(source, target, kind, payload, sequence, timestamp, offset, identifier, default(ItemFlags))
    {
    }

    /// <summary>
    /// Group, both flag words and version default to 0, but level defaults to -1.
    /// </summary>
    public RecordBlock(ResourceId source, ResourceId target, ushort kind, byte[] payload, ushort sequence, uint timestamp, uint offset, uint identifier, ItemFlags category)
        : this(source, target, kind, payload, sequence, timestamp, offset, identifier, category, 0, 0, 0, -1, 0)
    {
    }

    public RecordBlock(ResourceId source, ResourceId target, ushort kind, byte[] payload, ushort group, ushort flagsLow, ushort flagsHigh, int level, int version)
        : this(source, target, kind, payload, 0, 0u, 0u, 0u, default(ItemFlags), group, flagsLow, flagsHigh, level, version)
    {
    }

    public RecordBlock(ResourceId source, ResourceId target, ushort kind, byte[] payload, ItemFlags category, ushort group, ushort flagsLow, ushort flagsHigh, int level, int version)
        : this(source, target, kind, payload, 0, 0u, 0u, 0u, category, group, flagsLow, flagsHigh, level, version)
    {
    }

    private RecordBlock(ResourceId source, ResourceId target, ushort kind, byte[] payload, ushort sequence, uint timestamp, uint offset, uint identifier, ItemFlags category, ushort group, ushort flagsLow, ushort flagsHigh, int level, int version)
    {
        this.source = source ?? throw new ArgumentNullException(StringTable.Get(2071042998));
        this.target = target ?? throw new ArgumentNullException(StringTable.Get(2071043001));
        this.kind = kind;
        // A null payload becomes an empty array, so a block made with a byte array never returns
        // null content.
        this.payload = payload ?? new byte[0];
        this.sequence = sequence;
        this.timestamp = timestamp;
        this.offset = offset;
        this.identifier = identifier;
        this.category = category;
        this.group = group;
        this.flagsLow = flagsLow;
        this.flagsHigh = flagsHigh;
        this.level = level;
        this.version = version;
    }

    internal static RecordBlock Create(ResourceId source, ResourceId target, ushort kind, MappedBuffer buffer, int start, int length, ItemFlags category, ushort sequence, uint timestamp, uint offset, uint identifier, ushort group, ushort flagsLow, ushort flagsHigh, int level, int version)
    {
        RecordBlock block = new RecordBlock(source, target, kind, new byte[0], sequence, timestamp, offset, identifier, category, group, flagsLow, flagsHigh, level, version);
        // A slice is kept only for a non-empty range when category is the default; otherwise the
        // block keeps the empty array set by the constructor, and buffer, start and length go
        // unused.
        if (buffer != null && length > 0 && category == default(ItemFlags))
        {
            block.payloadSlice = buffer.Slice(start, length);
            // Cleared so that GetPayload takes its contents from the slice rather than from the
            // placeholder empty array.
            block.payload = null;
        }

        return block;
    }

    public ResourceId GetSource()
    {
        return source;
    }

    public ResourceId GetTarget()
    {
        return target;
    }

    public ushort GetKind()
    {
        return kind;
    }

    /// <summary>
    /// Hands out the slice-backed payload when there is one, copying it out on the first call only;
    /// after that, every call returns the same array. Callers share that array, so writing into it
    /// changes what later readers see.
    /// </summary>
    public byte[] GetPayload()
    {
        // Fast path with no lock: payloadSlice is volatile, so once it reads null, payload has
        // already been set by the locked block below.
        if (payloadSlice == null)
        {
            return payload ?? (payload = new byte[0]);
        }

        lock (payloadLock)
        {
            // Checked again inside the lock because another thread may have copied the slice and
            // cleared it while this one waited; without the check the slice would be copied twice.
            if (payloadSlice != null)
            {
                // The array must be stored before the slice is cleared, or a reader on the fast
                // path could see a null slice while payload is still null.
                payload = payloadSlice.ToArray();
                payloadSlice = null;
            }

            return payload ?? (payload = new byte[0]);
        }
    }

    public ushort GetSequence()
    {
        return sequence;
    }

    public uint GetTimestamp()
    {
        return timestamp;
    }

    public uint GetOffset()
    {
        return offset;
    }

    public uint GetIdentifier()
    {
        return identifier;
    }

    public ItemFlags GetCategory()
    {
        return category;
    }

    public ushort GetGroup()
    {
        return group;
    }

    public ushort GetFlagsLow()
    {
        return flagsLow;
    }

    public ushort GetFlagsHigh()
    {
        return flagsHigh;
    }

    public int GetLevel()
    {
        return level;
    }

    public int GetVersion()
    {
        return version;
    }

    public override string ToString()
    {
        return string.Format(StringTable.Get(2071042988), (object)GetSource().GetDisplayName(), (object)GetTarget(), (object)GetKind());
    }
}
