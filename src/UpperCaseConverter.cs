/// <summary>
/// Replaces the given range of the buffer with the same text upper-cased by the current culture's
/// rules.
/// </summary>
public sealed class UpperCaseConverter : SelectionEditAction
{
	public UpperCaseConverter()
	{
	}

	protected override void ApplyToRange(TextBuffer buffer, int start, int length)
	{
		string text = buffer.GetText(start, length).ToUpper();
		buffer.ReplaceText(start, length, text);
	}
}
