using System;

/// <summary>
/// Event data for a change of the number of lines: the first changed line and the number of lines
/// added (negative when lines were removed).
/// </summary>
public sealed class SelectionChangedEventArgs : EventArgs
{
	private readonly TextBuffer document;
	private readonly int lineStart;
	private readonly int linesMoved;

	public SelectionChangedEventArgs(TextBuffer document, int lineStart, int linesMoved)
	{
		this.document = document;
		this.lineStart = lineStart;
		this.linesMoved = linesMoved;
	}

	public TextBuffer GetDocument() { return document; }

	public int GetLineStart() { return lineStart; }

	public int GetLinesMoved() { return linesMoved; }
}
