/*
 * Plain holder with public fields for two resource ids, a ushort flags value and a raw byte
 * payload.
 */
using System;

public sealed class ResourceRecord
{
	public ResourceRecord()
	{
	}

	public ResourceId SourceRef;

	public ResourceId TargetRef;

	public ushort Flags;

	public byte[] Payload;
}
