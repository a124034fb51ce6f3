/*
 * Event data pairing the TextBuffer that changed with the affected TextBlock. Both are set once in
 * the constructor and exposed through getters.
 */
using System;

public class TextChangeEventArgs : EventArgs
{
	private TextBuffer _source;

	private TextBlock _target;

	public TextChangeEventArgs(TextBuffer source, TextBlock target)
	{
		_source = source;
		_target = target;
	}

	public TextBuffer GetSource()
	{
		return _source;
	}

	public TextBlock GetTarget()
	{
		return _target;
	}

	public override string ToString()
	{
		// Formats both objects with a table-supplied format string.
		return string.Format(StringTable.Get(2070973734), _source, _target);
	}
}
