using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

/// <summary>
/// The text editor's document: holds the text and owns its line model, folding, bookmarks, highlight
/// markers, undo history, highlighter and indenter.
/// </summary>
public sealed class TextBuffer
{
	#region Fields

	private readonly StringBuilder content = new StringBuilder();
	private readonly TextBuffer2 lineModel;
	private readonly FoldingManager foldingManager;
	private readonly MarkerCollection bookmarks;
	private readonly SpanIndex markers;
	private readonly UndoRedoStack undoStack = new UndoRedoStack();
	private readonly List<EditRequest> updateQueue = new List<EditRequest>();
	private readonly ITextScanner indenter = new AutoIndentStrategy();
	private bool readOnly;

	/// <summary> Handlers called after every change of the text. </summary>
	private EventHandler<SelectionEventArgs> textChanged;

	/// <summary> Handlers called when queued repaint requests are committed. </summary>
	private EventHandler<SelectionEventArgs> updateCommitted;
	#endregion

	#region Constructor
	public TextBuffer()
	{
		lineModel = new TextBuffer2(this, null);
		foldingManager = new FoldingManager(this);
		bookmarks = new MarkerCollection(this, lineModel);
		markers = new SpanIndex(this);
	}
	#endregion

	#region Parts
	public FoldingManager GetFoldingManager() { return foldingManager; }
	public FoldingManager GetFoldings() { return foldingManager; }
	public FoldingManager GetRangeManager() { return foldingManager; }
	public FoldingManager GetOutline() { return foldingManager; }
	public FoldingManager GetRanges() { return foldingManager; }

	public MarkerCollection GetBookmarks() { return bookmarks; }

	public SpanIndex GetMarkers() { return markers; }

	public UndoRedoStack GetUndoStack() { return undoStack; }
	public UndoRedoStack GetHistory() { return undoStack; }
	public UndoRedoStack GetUndoGroup() { return undoStack; }
	public UndoRedoStack GetUndoManager() { return undoStack; }

	public HighlightEngine GetHighlighter() { return lineModel.GetListener(); }

	/// <summary> Sets the highlighter; a new one highlights every line at once. </summary>
	public void SetHighlighter(HighlightEngine value) { lineModel.SetListener(value); }
	public void SetSyntax(HighlightEngine value) { SetHighlighter(value); }

	public ITextScanner GetTarget() { return indenter; }
	public ITextScanner GetIndenter() { return indenter; }

	public bool IsReadOnly() { return readOnly; }
	public void SetReadOnly(bool value) { readOnly = value; }
	#endregion

	#region Text
	public string GetTextContent() { return content.ToString(); }
	public string GetText() { return GetTextContent(); }

	/// <summary>
	/// Replaces the whole text. This is a load, not an edit: it is not recorded in the history, which
	/// is emptied, and a read-only document takes it too.
	/// </summary>
	public void SetTextContent(string value)
	{
		int oldLength = content.Length;
		content.Length = 0;
		content.Append(value ?? string.Empty);
		lineModel.SetText(content.ToString());
		undoStack.Reset();
		OnTextChanged(0, oldLength, content.ToString());
		RequestUpdate(new EditRequest(RangeKind.WholeTextArea));
		CommitUpdate();
	}
	public void SetText(string value) { SetTextContent(value); }

	public int GetLength() { return content.Length; }
	public int Length() { return GetLength(); }
	public int GetTextLength() { return GetLength(); }

	public string GetText(int offset, int length) { return content.ToString(offset, length); }
	public string GetData(int offset, int length) { return GetText(offset, length); }

	public char CharAt(int offset) { return content[offset]; }
	public char GetChar(int offset) { return CharAt(offset); }
	public char GetCharAt(int offset) { return CharAt(offset); }

	public void Insert(int offset, string text)
	{
		if (readOnly || string.IsNullOrEmpty(text))
			return;
		Change(offset, 0, text);
		undoStack.Record(new InsertTextAction(this, offset, text));
	}
	public void InsertText(int offset, string text) { Insert(offset, text); }

	public void Remove(int offset, int length)
	{
		if (readOnly || length <= 0)
			return;
		string removed = GetText(offset, length);
		Change(offset, length, string.Empty);
		// The history entry puts the removed text back on undo and removes it again on redo.
		undoStack.Record(new InsertTextCommand(this, offset, removed));
	}
	public void SetData(int offset, int length) { Remove(offset, length); }
	public void DeleteText(int offset, int length) { Remove(offset, length); }

	public void ReplaceText(int offset, int length, string text)
	{
		if (readOnly)
			return;
		text = text ?? string.Empty;
		string removed = GetText(offset, length);
		Change(offset, length, text);
		undoStack.Record(new ReplaceTextUndoable(this, offset, removed, text));
	}
	public void ReplaceTextByLength(int offset, int length, string text) { ReplaceText(offset, length, text); }
	public void SetData(int offset, int length, string text) { ReplaceText(offset, length, text); }
	public void SetCharacter(int offset, int length, string text) { ReplaceText(offset, length, text); }

	/// <summary>
	/// Changes the text first, so the line model and its highlighter read the new text, then tells
	/// the change handlers.
	/// </summary>
	private void Change(int offset, int length, string text)
	{
		content.Remove(offset, length);
		content.Insert(offset, text);
		lineModel.ReplaceText(offset, length, text);
		OnTextChanged(offset, length, text);
	}

	/// <summary>
	/// Moves each span for a change of the text: spans after the removed range move by the change in
	/// length; a span over it keeps its parts outside the range and grows by the inserted text when it
	/// goes on past the range (at least one character is left).
	/// </summary>
	public void UpdateSpans<T>(List<T> spans, SelectionEventArgs e) where T : IPagedSource
	{
		int removedEnd = e.Offset + e.TotalLines;
		int delta = (e.Content ?? string.Empty).Length - e.TotalLines;
		foreach (T span in spans)
		{
			int start = span.GetOffset();
			int end = start + span.GetLength();
			if (start >= removedEnd)
			{
				span.SetOffset(start + delta);
			}
			else if (end > e.Offset)
			{
				int newStart = Math.Min(start, e.Offset);
				int newEnd = end >= removedEnd ? end + delta : e.Offset;
				span.SetOffset(newStart);
				span.SetLength(Math.Max(1, newEnd - newStart));
			}
		}
	}
	#endregion

	#region Lines
	public int GetLineCount() { return lineModel.LineCount(); }
	public int LineCount() { return GetLineCount(); }
	public int DocumentLines() { return GetLineCount(); }
	public int GetLastLineIndex() { return GetLineCount() - 1; }

	public TextBlock GetLine(int lineNumber) { return lineModel.GetLineAt(lineNumber); }
	public TextBlock GetLineByNumber(int lineNumber) { return GetLine(lineNumber); }
	public TextBlock GetLineClass(int lineNumber) { return GetLine(lineNumber); }
	public TextBlock GetBlock(int lineNumber) { return GetLine(lineNumber); }
	public TextBlock StoredLines(int lineNumber) { return GetLine(lineNumber); }
	public TextBlock GetLineSegment(int lineNumber) { return GetLine(lineNumber); }

	/// <summary> Returns the line that holds the offset. </summary>
	public TextBlock GetLineAtOffset(int offset) { return lineModel.GetLine(offset); }

	/// <summary> Returns the number of the line that holds the offset. </summary>
	public int GetLineIndex(int offset) { return lineModel.GetLineIndex(offset); }

	public IList<TextBlock> GetBlocks() { return lineModel.GetLines(); }
	public IList<TextBlock> GetLineSegments() { return GetBlocks(); }

	/// <summary> Returns a line's text without its line break. </summary>
	public string GetLineTextByExtent(TextBlock line) { return GetText(line.GetOffset(), line.GetTextLength()); }

	public int GetOffset(CellPosition position)
	{
		if (position.Row >= GetLineCount())
			return GetLength();
		TextBlock line = GetLine(position.Row);
		return line.GetOffset() + Math.Min(line.GetTextLength(), position.Column);
	}

	public CellPosition OffsetToPosition(int offset)
	{
		TextBlock line = GetLineAtOffset(offset);
		return new CellPosition(offset - line.GetOffset(), line.GetLineNumber());
	}
	#endregion

	#region Folding
	/// <summary> Returns the display row that shows the line. </summary>
	public int GetVisibleLine(int lineNumber) { return lineModel.ToUnfoldedOffset(lineNumber); }

	/// <summary> Returns the first line shown on the display row. </summary>
	public int GetLogicalLine(int visibleLine) { return lineModel.ToFoldedOffset(visibleLine); }
	public int GetLineStart(int visibleLine) { return GetLogicalLine(visibleLine); }

	public int GetNextVisibleLine(int lineNumber, int count) { return lineModel.AdvanceVisibleLines(lineNumber, count); }
	public int GetPreviousVisibleLine(int lineNumber, int count) { return lineModel.RetreatVisibleLines(lineNumber, count); }
	#endregion

	#region Repaint requests
	public List<EditRequest> GetUpdateQueue() { return updateQueue; }
	public List<EditRequest> GetMeasureCache() { return updateQueue; }

	public void RequestUpdate(EditRequest request) { updateQueue.Add(request); }
	public void Invalidate(EditRequest request) { RequestUpdate(request); }
	public void AddRequest(EditRequest request) { RequestUpdate(request); }
	public void PostRequest(EditRequest request) { RequestUpdate(request); }
	public void ProcessRequest(EditRequest request) { RequestUpdate(request); }

	/// <summary>
	/// Tells the views to apply the queued requests; the view that drains the queue clears it.
	/// </summary>
	public void CommitUpdate()
	{
		EventHandler<SelectionEventArgs> handler = updateCommitted;
		if (handler != null)
			handler(this, new SelectionEventArgs { Node2 = this });
	}
	public void Update() { CommitUpdate(); }
	public void Refresh() { CommitUpdate(); }
	public void FlushRequests() { CommitUpdate(); }

	public void AddUpdateCommitted(EventHandler<SelectionEventArgs> value)
	{
		EventHandler<SelectionEventArgs> handler = updateCommitted;
		EventHandler<SelectionEventArgs> snapshot;
		do
		{
			snapshot = handler;
			handler = Interlocked.CompareExchange(ref updateCommitted, (EventHandler<SelectionEventArgs>)Delegate.Combine(snapshot, value), snapshot);
		} while (handler != snapshot);
	}

	public void RemoveUpdateCommitted(EventHandler<SelectionEventArgs> value)
	{
		EventHandler<SelectionEventArgs> handler = updateCommitted;
		EventHandler<SelectionEventArgs> snapshot;
		do
		{
			snapshot = handler;
			handler = Interlocked.CompareExchange(ref updateCommitted, (EventHandler<SelectionEventArgs>)Delegate.Remove(snapshot, value), snapshot);
		} while (handler != snapshot);
	}
	#endregion

	#region Change event
	public void AddTextChanged(EventHandler<SelectionEventArgs> value)
	{
		EventHandler<SelectionEventArgs> handler = textChanged;
		EventHandler<SelectionEventArgs> snapshot;
		do
		{
			snapshot = handler;
			handler = Interlocked.CompareExchange(ref textChanged, (EventHandler<SelectionEventArgs>)Delegate.Combine(snapshot, value), snapshot);
		} while (handler != snapshot);
	}
	public void AddTextChangedHandler(EventHandler<SelectionEventArgs> value) { AddTextChanged(value); }
	public void AddSelectionHandler(EventHandler<SelectionEventArgs> value) { AddTextChanged(value); }
	public void OnTextChange(EventHandler<SelectionEventArgs> value) { AddTextChanged(value); }

	public void RemoveTextChanged(EventHandler<SelectionEventArgs> value)
	{
		EventHandler<SelectionEventArgs> handler = textChanged;
		EventHandler<SelectionEventArgs> snapshot;
		do
		{
			snapshot = handler;
			handler = Interlocked.CompareExchange(ref textChanged, (EventHandler<SelectionEventArgs>)Delegate.Remove(snapshot, value), snapshot);
		} while (handler != snapshot);
	}
	public void RemoveSelectionHandler(EventHandler<SelectionEventArgs> value) { RemoveTextChanged(value); }

	/// <summary>
	/// Offset is where the change starts, TotalLines the number of characters removed there and
	/// Content the text inserted in their place.
	/// </summary>
	private void OnTextChanged(int offset, int removedLength, string inserted)
	{
		EventHandler<SelectionEventArgs> handler = textChanged;
		if (handler != null)
			handler(this, new SelectionEventArgs { Node2 = this, Offset = offset, TotalLines = removedLength, Content = inserted });
	}
	#endregion
}
