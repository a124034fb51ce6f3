using System.Collections.Generic;
using System;
using System.Threading;

/// <summary>
/// Represents a text model.
/// </summary>
public sealed partial class TextBuffer2
{
	#region Structures

	/// <summary>
	/// Represents line ending information.
	/// </summary>
	private sealed class LineBreakMatch
	{
		#region Constructor
		public LineBreakMatch() { }
		#endregion

		#region Public fields
		/// <value>
		/// Index of the first line break character.
		/// </value>
		internal int Start;

		/// <value>
		/// Line breaks length: 1 - "\n" or "\r": 2 - "\r\n".
		/// </value>
		internal int Length;
		#endregion
	}
	#endregion

	#region Events

	/// <summary> Handlers called after the length of a line changes. </summary>
	private EventHandler<IndexedPositionItem> lineLengthChanged;

	/// <summary> Handlers called after the lines count changes. </summary>
	private EventHandler<SelectionChangedEventArgs> linesCountChanged;

	/// <summary> Handlers called for every removed line. </summary>
	private EventHandler<TextChangeEventArgs> lineRemoved;
	#endregion

	#region Fields

	private readonly TextBuffer editor;
	private HighlightEngine displayHighlighter;
	private readonly OrderedItemList lines;
	/// <summary>
	/// Single instance reused by FindLineEnding, so a returned match is only valid until the next
	/// FindLineEnding call.
	/// </summary>
	private LineBreakMatch tempLineEnding;
	#endregion

	#region Constructor
	/// <summary>
	/// Instantiates a new instance of this class.
	/// </summary>
	/// <param name="editor">
	/// A reference to the editor that uses this model.
	/// </param>
	/// <param name="highlighter">
	/// A reference to the highlighter that uses this model.
	/// </param>
	public TextBuffer2(TextBuffer editor, HighlightEngine highlighter)
	{
		tempLineEnding = new LineBreakMatch();
		lines = new OrderedItemList();
		this.editor = editor;
		this.displayHighlighter = highlighter;
	}
	#endregion

	#region Interface
	public IList<TextBlock> GetLines() { return lines; }

	public int LineCount() { return lines.Count; }

	public HighlightEngine GetListener() { return displayHighlighter; }

	public void SetListener(HighlightEngine value)
	{
		if (displayHighlighter != value)
		{
			displayHighlighter = value;
			if (displayHighlighter != null)
				displayHighlighter.HighlightLines(editor);
		}
	}

	/// <summary> Adds a handler called when the length of a line changes. </summary>
	public void AddLineAddedHandler(EventHandler<IndexedPositionItem> value)
	{
		// Lock-free add: retries Delegate.Combine until no other thread replaced the handler list
		// between the read and the CompareExchange.
		EventHandler<IndexedPositionItem> handler = lineLengthChanged;
		EventHandler<IndexedPositionItem> snapshot;
		do
		{
			snapshot = handler;
			EventHandler<IndexedPositionItem> combined = (EventHandler<IndexedPositionItem>)Delegate.Combine(snapshot, value);
			handler = Interlocked.CompareExchange(ref lineLengthChanged, combined, snapshot);
		} while (handler != snapshot);
	}

	/// <summary> Removes a handler called when the length of a line changes. </summary>
	public void RemoveLineAddedHandler(EventHandler<IndexedPositionItem> value)
	{
		// Lock-free remove; retries if another thread changed the handler list between the read
		// and the swap.
		EventHandler<IndexedPositionItem> handler = lineLengthChanged;
		EventHandler<IndexedPositionItem> snapshot;
		do
		{
			snapshot = handler;
			EventHandler<IndexedPositionItem> combined = (EventHandler<IndexedPositionItem>)Delegate.Remove(snapshot, value);
			handler = Interlocked.CompareExchange(ref lineLengthChanged, combined, snapshot);
		} while (handler != snapshot);
	}

	/// <summary> Adds a handler called when the lines count changes. </summary>
	public void AddLineAddedHandler(EventHandler<SelectionChangedEventArgs> value)
	{
		EventHandler<SelectionChangedEventArgs> handler = linesCountChanged;
		EventHandler<SelectionChangedEventArgs> snapshot;
		do
		{
			snapshot = handler;
			EventHandler<SelectionChangedEventArgs> combined = (EventHandler<SelectionChangedEventArgs>)Delegate.Combine(snapshot, value);
			handler = Interlocked.CompareExchange(ref linesCountChanged, combined, snapshot);
		} while (handler != snapshot);
	}

	/// <summary> Removes a handler called when the lines count changes. </summary>
	public void RemoveLineAddedHandler(EventHandler<SelectionChangedEventArgs> value)
	{
		EventHandler<SelectionChangedEventArgs> handler = linesCountChanged;
		EventHandler<SelectionChangedEventArgs> snapshot;
		do
		{
			snapshot = handler;
			EventHandler<SelectionChangedEventArgs> combined = (EventHandler<SelectionChangedEventArgs>)Delegate.Remove(snapshot, value);
			handler = Interlocked.CompareExchange(ref linesCountChanged, combined, snapshot);
		} while (handler != snapshot);
	}

	/// <summary> Adds a handler called for every removed line. </summary>
	public void AddLineAddedHandler(EventHandler<TextChangeEventArgs> value)
	{
		EventHandler<TextChangeEventArgs> handler = lineRemoved;
		EventHandler<TextChangeEventArgs> snapshot;
		do
		{
			snapshot = handler;
			EventHandler<TextChangeEventArgs> combined = (EventHandler<TextChangeEventArgs>)Delegate.Combine(snapshot, value);
			handler = Interlocked.CompareExchange(ref lineRemoved, combined, snapshot);
		} while (handler != snapshot);
	}

	/// <summary> Removes a handler called for every removed line. </summary>
	public void RemoveLineAddedHandler(EventHandler<TextChangeEventArgs> value)
	{
		EventHandler<TextChangeEventArgs> handler = lineRemoved;
		EventHandler<TextChangeEventArgs> snapshot;
		do
		{
			snapshot = handler;
			EventHandler<TextChangeEventArgs> combined = (EventHandler<TextChangeEventArgs>)Delegate.Remove(snapshot, value);
			handler = Interlocked.CompareExchange(ref lineRemoved, combined, snapshot);
		} while (handler != snapshot);
	}

	/// <summary>
	/// Returns the length value of the line at the specified position.
	/// </summary>
	public int GetLineIndex(int index) { return GetLine(index).GetLineNumber(); }

	/// <summary>
	/// Returns the line that holds the specified position.
	/// </summary>
	/// <param name="index">
	/// A position within the text.
	/// </param>
	public TextBlock GetLine(int index) { return lines.ItemAt(index); }

	/// <summary>
	/// Returns the line information.
	/// </summary>
	/// <param name="index">
	/// Index of the line to return.
	/// </param>
	public TextBlock GetLineAt(int index) { return lines[index]; }

	/// <summary>
	/// Inserts text into the text model.
	/// </summary>
	/// <param name="index">
	/// A 0-based offset at which text is to be inserted.
	/// </param>
	/// <param name="content">
	/// A content that is to be inserted.
	/// </param>
	public void InsertText(int index, string content) { ReplaceText(index, 0, content); }

	/// <summary>
	/// Removes text from the text model.
	/// </summary>
	/// <param name="index">
	/// A 0-based offset of the first character to remove.
	/// </param>
	/// <param name="count">
	/// Number of characters to remove.
	/// </param>
	public void RemoveText(int index, int count) { ReplaceText(index, count, string.Empty); }

	/// <summary>
	/// Replaces text in the text model.
	/// </summary>
	/// <param name="index">
	/// A 0-based offset of the text to replace.
	/// </param>
	/// <param name="count">
	/// Number of characters to remove.
	/// </param>
	/// <param name="content">
	/// A content that is to be inserted.
	/// </param>
	public void ReplaceText(int index, int count, string content)
	{
		// The line at the edit offset, passed on as the first line to rehighlight.
		int firstLine = GetLineIndex(index);
		int firstLinesCount = LineCount();
		DrawState removedLines;
		removedLines = default(DrawState);
		// Deletion runs before insertion so both use the same offset; lines merged by the delete
		// are collected in removedLines and reported only after the insert and rehighlight.
		DeleteText(ref removedLines, index, count);
		int lastLinesCount = LineCount();
		InsertCore(index, content ?? string.Empty);
		// Rehighlights at least one line plus every line added by the insert; a net loss of lines
		// still counts as one.
		NotifyHighlighter(firstLine, 1 + Math.Max(0, LineCount() - lastLinesCount));

		if (removedLines.Entries != null)
		{
			foreach (TextBlock item in removedLines.Entries)
				OnLineRemoved(new TextChangeEventArgs(editor, item));
		}
		// Flush runs after the removed-line handlers have seen the collected entries.
		removedLines.Flush();

		// Count change is measured against the count before the delete, so a delete and insert of
		// equal line counts raise no event.
		if (LineCount() != firstLinesCount)
			OnLinesCountChanged(new SelectionChangedEventArgs(editor, firstLine, LineCount() - firstLinesCount));
	}

	/// <summary>
	/// Loads content to the editor display.
	/// </summary>
	public void SetText(string content)
	{
		// Lines are cleared first, so ReplaceText at offset 0 builds the whole model from empty;
		// null content leaves it empty.
		lines.Clear();
		if (content != null)
			ReplaceText(0, 0, content);
	}

	/// <summary>
	/// Returns offset of a displayed line with the specified index.
	/// </summary>
	public int ToUnfoldedOffset(int lineIndex)
	{
		// Without folding, model and display line indices are the same.
		if (!EditorSettings.GetInstance().EnableFolding)
			return lineIndex;

		int displayLineStart = 0;
		int lastLineStart = 0;

		foreach (TextRange foldingBlock in editor.GetFoldingManager().GetFoldings())
		{
			// Foldings are walked in order; blocks starting at or after the target line cannot
			// hide it.
			if (foldingBlock.GetStartLine() >= lineIndex)
				break;
			// Blocks starting inside an already-skipped range are nested and are ignored.
			if (foldingBlock.GetStartLine() >= lastLineStart)
			{
				displayLineStart += foldingBlock.GetStartLine() - lastLineStart;
				// A line inside a folded block maps to the display row of the block's start line.
				if (foldingBlock.GetEndLine() > lineIndex)
					return displayLineStart;
				lastLineStart = foldingBlock.GetEndLine();
			}
		}

		// Adds the visible lines between the last folded block and the target. Example: one block
		// over lines 2..5, lineIndex 8 gives 2 + (8 - 5) = 5.
		displayLineStart += lineIndex - lastLineStart;
		return displayLineStart;
	}

	/// <summary>
	/// Returns index of a model line that can be displayed on the specified
	/// row offset.
	/// </summary>
	public int ToFoldedOffset(int lineStart)
	{
		// Without folding, rows and model lines coincide.
		if (!EditorSettings.GetInstance().EnableFolding)
			return lineStart;

		int modelLineIndex;
		int currentRowOffset = 0;

		modelLineIndex = 0;
		List<TextRange> foldings = editor.GetFoldingManager().GetFoldings();
		foreach (TextRange foldingBlock in foldings)
		{
			// Current block lies after specified line
			if (foldingBlock.GetStartLine() >= modelLineIndex)
			{
				// Stops once the visible lines before this block would reach the requested row.
				if (currentRowOffset + foldingBlock.GetStartLine() - modelLineIndex >= lineStart)
					break;	// The line lies before current block, stop and return
				currentRowOffset += foldingBlock.GetStartLine() - modelLineIndex;
				modelLineIndex = foldingBlock.GetEndLine();
			}
		}
		// Clears the list returned by the folding manager in place.
		foldings.Clear();
		foldings = null;
		// Example: one block over lines 2..5 and row 4: offset becomes 2, modelLineIndex 5, result
		// 5 + 4 - 2 = 7.
		return modelLineIndex + lineStart - currentRowOffset;
	}

	/// <summary>
	/// Returns index of the last model line shown on the specified row offset.
	/// </summary>
	public int ToFoldedEndOffset(int displayLineIndex)
	{
		if (!EditorSettings.GetInstance().EnableFolding)
			return displayLineIndex;
		// Last model line of a row is the line before the first model line of the next row.
		return ToFoldedOffset(displayLineIndex + 1) - 1;
	}

	/// <summary>
	/// Finds a display line that is <paramref name="displayedLines"/> lines after
	/// specified line.
	/// </summary>
	public int AdvanceVisibleLines(int lineIndex, int displayedLines)
	{
		int displayLineIndex = lineIndex;

		if (EditorSettings.GetInstance().EnableFolding)
		{
			// Each step moves one visible line: past the next line, then past lines that are not
			// folding starts.
			for (int j = 0; j < displayedLines && displayLineIndex < LineCount(); j++)
			{
				displayLineIndex++;
				while (displayLineIndex < LineCount() && (displayLineIndex >= lines.Count
					|| !editor.GetFoldingManager().IsFoldingStart(displayLineIndex)))
				{
					displayLineIndex++;
				}
			}
		}
		else
		{
			displayLineIndex += displayedLines;
		}
		// Result is clamped to the last line; with zero lines it becomes -1.
		return Math.Min(LineCount() - 1, displayLineIndex);
	}

	/// <summary>
	/// Finds a display line that is <paramref name="displayedLines"/> lines before
	/// specified line.
	/// </summary>
	public int RetreatVisibleLines(int lineIndex, int displayedLines)
	{
		int displayLineIndex = lineIndex;

		if (EditorSettings.GetInstance().EnableFolding)
		{
			// Each step moves back to the previous line that is a folding start.
			for (int j = 0; j < displayedLines; j++)
			{
				displayLineIndex--;
				while (displayLineIndex >= 0 && !editor.GetFoldingManager().IsFoldingStart(displayLineIndex))
					displayLineIndex--;
			}
		}
		else
		{
			displayLineIndex -= displayedLines;
		}
		// Never returns below the first line.
		return Math.Max(0, displayLineIndex);
	}
	#endregion

	#region Implementation
	/// <summary>
	/// Deletes the specified text from the text model.
	/// </summary>
	private void DeleteText(ref DrawState section, int index, int count)
	{
		// Zero-length deletes leave the model and handlers untouched.
		if (count == 0)
			return;
		TextBlock node;
		int lineStart;
		TextBlock lineNode;
		TextBlock lineNodeToRemove;
		int charactersInFirstLine, charactersInLastLine;

		OrderedItemList.OrderedItemListEnumerator linesEnumerator = lines.GetEnumeratorFromPosition(index);
		node = linesEnumerator.Current;
		lineStart = node.GetOffset();
		// Range ends inside the first line, so only that line's length changes.
		if (index + count < lineStart + node.GetTotalLength())
		{
			// simple case: the lines do not change number, just lengths
			node.RemoveRange(ref section, index - lineStart, count);
			OnLineChanged(node, node.GetTotalLength() - count);
			return;
		}
		// Characters from index to the end of the first line.
		charactersInFirstLine = lineStart + node.GetTotalLength() - index;
		node.RemoveRange(ref section, index - lineStart, charactersInFirstLine);

		// Line holding the end of the deleted range.
		lineNode = lines.ItemAt(index + count);
		if (lineNode == node)
		{
			// another easy case: we delete a part of a line
			OnLineChanged(node, node.GetTotalLength() - count);
			return;
		}
		// Characters of the last line that follow the deleted range; they are kept and appended to
		// the first line.
		charactersInLastLine = lineNode.GetOffset() + lineNode.GetTotalLength() - (index + count);
		lineNode.RemoveRange(ref section, 0, lineNode.GetTotalLength() - charactersInLastLine);
		node.AppendFrom(lineNode, index - lineStart);
		OnLineChanged(node, node.GetTotalLength() - charactersInFirstLine + charactersInLastLine);
		// Merged line takes the line ending of the last line.
		node.SetBreakLength(lineNode.GetBreakLength());
		linesEnumerator.MoveNext();
		// Removes every line after the first up to and including the last; markers of each are
		// cleared into section before it is dropped.
		do
		{
			lineNodeToRemove = linesEnumerator.Current;
			linesEnumerator.MoveNext();
			lines.RemoveItem(lineNodeToRemove);
			lineNodeToRemove.ClearMarkers(ref section);
		} while (lineNode != lineNodeToRemove);
	}

	/// <summary>
	/// Inserts the specified text into the text model.
	/// </summary>
	private void InsertCore(int index, string text)
	{
		// Line that holds the insertion offset.
		TextBlock node = lines.ItemAt(index);
		// The returned object is shared, so it is read inside the loop before the next
		// FindLineEnding call overwrites it.
		LineBreakMatch lineEnding = FindLineEnding(text, 0);

		// simple case: no line breaks -> just insert all text into the line
		if (lineEnding == null)
		{
			node.ShiftMarkers(index - node.GetOffset(), text.Length);
			OnLineChanged(node, node.GetTotalLength() + text.Length);
			return;
		}

		// first fix up the line itself
		TextBlock firstLine = node;
		// First line only grows by the text before the first line break.
		firstLine.ShiftMarkers(index - firstLine.GetOffset(), lineEnding.Start);
		int start = 0;

		while (lineEnding != null)
		{
			// Offset just past this line break.
			int lineEnd = index + lineEnding.Start + lineEnding.Length;
			int lineStart = node.GetOffset();
			// Characters of the original line after the insertion point, moved to the new line.
			int remainingLength = lineStart + node.GetTotalLength() - (index + start);
			lines.MoveItem(node, lineEnd - lineStart);
			TextBlock remainingLine = lines.CloneItemAt(node, remainingLength);
			node.SetBreakLength(lineEnding.Length);
			node = remainingLine;
			start = lineEnding.Start + lineEnding.Length;
			lineEnding = FindLineEnding(text, start);
		}
		firstLine.SplitTo(node);
		// Text after the last line break goes into the last new line; a trailing break leaves it
		// empty.
		if (start != text.Length)
		{
			node.ShiftMarkers(0, text.Length - start);
			OnLineChanged(node, node.GetTotalLength() + text.Length - start);
		}
	}

	/// <summary>
	/// Notifies lines collection that length of the specified line has changed.
	/// </summary>
	private void OnLineChanged(TextBlock line, int newLength)
	{
		// No length change means no reposition and no event.
		int delta = newLength - line.GetTotalLength();
		if (delta == 0)
			return;

		lines.MoveItem(line, newLength);
		OnLineLengthChanged(new IndexedPositionItem(editor, line, delta));
	}

	/// <summary>
	/// Passes the changed lines to the highlighter.
	/// </summary>
	/// <param name="lineIndex">
	/// Index of the first changed line.
	/// </param>
	/// <param name="changedLinesCount">
	/// Number of changed lines.
	/// </param>
	private void NotifyHighlighter(int lineIndex, int changedLinesCount)
	{
		if (displayHighlighter != null)
		{
			List<TextBlock> changedLines = new List<TextBlock>();
			OrderedItemList.OrderedItemListEnumerator enumerator = lines.GetEnumeratorAt(lineIndex);
			// Stops early if the model has fewer lines than requested.
			for (int j = 0; j < changedLinesCount && enumerator.HasCurrent(); j++)
			{
				changedLines.Add(enumerator.Current);
				enumerator.MoveNext();
			}
			displayHighlighter.HighlightChanged(editor, changedLines);
		}
	}

	/// <summary>
	/// Finds the first line ending in the specified text starting from
	/// the specified index.
	/// </summary>
	private LineBreakMatch FindLineEnding(string text, int from)
	{
		for (int index = from; index < text.Length; index++)
		{
			// "\n" is a 1-character break.
			if (text[index] == '\n')
			{
				tempLineEnding.Start = index;
				tempLineEnding.Length = 1;
				return tempLineEnding;
			}
			if (text[index] == '\r')
			{
				// "\r\n" counts as one 2-character break; a lone "\r" is a 1-character break.
				if (index + 1 < text.Length && text[index + 1] == '\n')
				{
					tempLineEnding.Start = index;
					tempLineEnding.Length = 2;
					return tempLineEnding;
				}
				tempLineEnding.Start = index;
				tempLineEnding.Length = 1;
				return tempLineEnding;
			}
		}
		return null;
	}

	/// <summary>
	/// Calls the handlers for a changed lines count.
	/// </summary>
	private void OnLinesCountChanged(SelectionChangedEventArgs e)
	{
		linesCountChanged?.Invoke(this, e);
	}

	/// <summary>
	/// Calls the handlers for a changed line length.
	/// </summary>
	private void OnLineLengthChanged(IndexedPositionItem e)
	{
		lineLengthChanged?.Invoke(this, e);
	}

	/// <summary>
	/// Calls the handlers for a removed line.
	/// </summary>
	private void OnLineRemoved(TextChangeEventArgs e)
	{
		lineRemoved?.Invoke(this, e);
	}
	#endregion
}
