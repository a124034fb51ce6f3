/// <summary>
/// Change event data that adds one integer position to the base's buffer and block, formatted with
/// source and target by ToString.
/// </summary>
public sealed class IndexedPositionItem : TextChangeEventArgs
{
	public IndexedPositionItem(TextBuffer buffer, TextBlock block, int position) : base(buffer, block)
	{
		this._position = position;
	}

	public int GetIndex()
	{
		return this._position;
	}

	public override string ToString()
	{
		return string.Format(StringTable.epw(2070973809), this.GetSource(), this.GetTarget(), this._position);
	}

	private int _position;
}
