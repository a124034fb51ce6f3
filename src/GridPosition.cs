/// <summary>
/// The columns of one line covered by the selection; <see cref="Unknown"/> when the whole line
/// is selected, <see cref="Unset"/> when none of it is.
/// </summary>
public sealed class GridPosition
{
	public static readonly GridPosition Unknown = new GridPosition(-1, -1);
	public static readonly GridPosition Unset = new GridPosition(-2, -2);

	private readonly int start;
	private readonly int end;

	public GridPosition(int start, int end)
	{
		this.start = start;
		this.end = end;
	}

	public int GetStart() { return start; }

	public int GetEnd() { return end; }
}
