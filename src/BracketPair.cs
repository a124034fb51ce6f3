/// <summary> The positions of an opening bracket and the bracket that closes it. </summary>
public sealed class BracketPair
{
	private readonly CellPosition openPosition;
	private readonly CellPosition closePosition;

	public BracketPair(CellPosition openPosition, CellPosition closePosition)
	{
		this.openPosition = openPosition;
		this.closePosition = closePosition;
	}

	public CellPosition GetOpenPosition() { return openPosition; }

	public CellPosition GetClosePosition() { return closePosition; }
}
