/// <summary>
/// Carries a private int token offset and a private active flag.
/// </summary>
internal sealed class ParseState
{
	private int _variableTokenOffset;

	private bool _isActive;

	public ParseState()
	{
	}
}
