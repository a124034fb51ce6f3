/// <summary>
/// Plain data holder with public mutable fields for a ushort code, an IconImage2 and a
/// ResourceEntry5, and no logic.
/// </summary>
public sealed class ItemEntry
{
	public ItemEntry()
	{
	}

	public ushort Code;

	public IconImage2 Definition;

	public ResourceEntry5 Owner;
}
