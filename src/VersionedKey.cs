/// <summary>
/// A key value together with the version it belongs to.
/// </summary>
internal sealed class VersionedKey
{
	private readonly int key;
	private readonly int version;

	public VersionedKey(int key, int version)
	{
		this.key = key;
		this.version = version;
	}

	public int GetKey()
	{
		return this.key;
	}

	public int GetVersion()
	{
		return this.version;
	}
}
