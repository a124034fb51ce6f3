using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;

/// <summary>
/// Represents a text selection.
/// </summary>
public sealed class Selection : IDisposable
{
	#region Events
	/// <summary>
	/// Handlers called after the selection range has changed.
	/// </summary>
	private EventHandler selectionChanged;
	#endregion

	#region Fields
	private TextBuffer document;
	private EditorContext control;
	private bool rectangle;
	private EditorCommand mode;
	private CellPosition start;
	private CellPosition end;
	#endregion

	#region Constructor
	/// <summary>
	/// Instantiates a new instance of this class.
	/// </summary>
	public Selection(TextBuffer document, EditorContext control)
	{
		this.document = document;
		this.control = control;
		rectangle = false;
		SetStart(new CellPosition());
		SetEnd(new CellPosition());
		document.AddSelectionHandler(new EventHandler<SelectionEventArgs>(OnDocumentSelectionChanged));
	}
	#endregion

	#region Interface
	/// <summary> Adds a handler called when the selection has changed. </summary>
	public void AddChangedHandler(EventHandler value)
	{
		// Lock-free add with a CompareExchange retry loop, like the handlers of TextBuffer2.
		EventHandler handler = selectionChanged;
		EventHandler snapshot;
		do
		{
			snapshot = handler;
			EventHandler combined = (EventHandler)Delegate.Combine(snapshot, value);
			handler = System.Threading.Interlocked.CompareExchange(ref selectionChanged, combined, snapshot);
		} while (handler != snapshot);
	}

	/// <summary> Removes a handler called when the selection has changed. </summary>
	public void RemoveChangedHandler(EventHandler value)
	{
		EventHandler handler = selectionChanged;
		EventHandler snapshot;
		do
		{
			snapshot = handler;
			EventHandler combined = (EventHandler)Delegate.Remove(snapshot, value);
			handler = System.Threading.Interlocked.CompareExchange(ref selectionChanged, combined, snapshot);
		} while (handler != snapshot);
	}

	/// <summary>
	/// Returns the editing mode.
	/// </summary>
	public EditorCommand GetMode() { return mode; }

	/// <summary>
	/// Sets the editing mode.
	/// </summary>
	/// <param name="value">
	/// An editing mode.
	/// </param>
	public void SetMode(EditorCommand value) { mode = value; }

	/// <summary>
	/// Returns the start position of the selection.
	/// </summary>
	public CellPosition GetStart() { return start; }

	/// <summary>
	/// Sets start position of the selection.
	/// </summary>
	/// <param name="value">
	/// A new start of the selection.
	/// </param>
	public void SetStart(CellPosition value) { start = value; }

	/// <summary>
	/// Returns the end position of the selection.
	/// </summary>
	public CellPosition GetEnd() { return end; }

	/// <summary>
	/// Sets the end position of the selection.
	/// </summary>
	/// <param name="value">
	/// A new end of the selection.
	/// </param>
	public void SetEnd(CellPosition value) { end = value; }

	/// <summary>
	/// Returns offset of the selection start.
	/// </summary>
	public int GetStartIndex()
	{
		return document.GetOffset(GetStart());
	}

	/// <summary>
	/// Returns offset of the selection end.
	/// </summary>
	public int GetEndIndex() { return document.GetOffset(GetEnd()); }

	/// <summary>
	/// Returns the length of the selection.
	/// </summary>
	public int GetLength()
	{
		return GetEndIndex() - GetStartIndex();
	}

	/// <summary>
	/// Returns true if start and end of selection point to the one position.
	/// </summary>
	public bool IsEmpty()
	{
		// Compares the two positions with the == operator of CellPosition.
		return GetStart() == GetEnd();
	}

	/// <summary>
	/// Returns true if start and end of selection point to the valid model line.
	/// </summary>
	public bool IsValid()
	{
		return GetStart().IsValid() && GetEnd().IsValid();
	}

	/// <summary>
	/// Returns the selected text.
	/// </summary>
	public string GetSelectedText()
	{
		if (document == null || !IsValid() || IsEmpty()) return null;
		int row;
		if (rectangle)
		{
			StringBuilder stringBuilder = new StringBuilder();
			int firstRow = Math.Min(GetStart().Row, GetEnd().Row);
			int lastRow = Math.Max(GetStart().Row, GetEnd().Row);
			int firstColumn = Math.Min(GetStart().Column, GetEnd().Column);
			int lastColumn = Math.Max(GetStart().Column, GetEnd().Column);
			// Rows past the end of the document are skipped.
			for (row = firstRow; row <= lastRow && row < document.GetLineCount(); row++)
			{
				TextBlock line = document.GetLine(row);
				// Columns are clamped to the line length, so short lines contribute a shorter or
				// empty piece.
				int from = Math.Min(firstColumn, line.GetTextLength());
				int to = Math.Min(lastColumn, line.GetTextLength());
				if (to > from)
				{
					stringBuilder.Append(document.GetText(line.GetOffset() + from, to - from));
				}
				// Rows are joined with "\n"; no break follows the last row.
				if (row != lastRow)
				{
					stringBuilder.Append('\n');
				}
			}
			string result = stringBuilder.ToString();
			return result;
		}
		// Start may come after end, so the lower offset and the absolute length are used.
		int offset = Math.Min(GetStartIndex(), GetEndIndex());
		int selectionLength = Math.Abs(GetLength());
		return document.GetText(offset, selectionLength);
	}

	/// <summary>
	/// Returns true if selection is not empty.
	/// </summary>
	public bool HasSelection()
	{
		return IsValid() && !IsEmpty();
	}

	/// <summary>
	/// Returns a string that represents the current object.
	/// </summary>
	public override string ToString()
	{
		return string.Format(StringTable.Get(2070972600), this.GetStart(), this.GetEnd(), rectangle);
	}

	/// <summary>
	/// Returns true if the selection contains the specified position.
	/// </summary>
	/// <param name="location">
	/// A text location to check.
	/// </param>
	public bool IsBeforeSelection(CellPosition location)
	{
		if (IsEmpty()) return false;
		// Location is contained if it lies on a row strictly between start and end; otherwise the
		// column checks on the start and end rows decide.
		if (GetStart().Row >= location.Row || location.Row >= GetEnd().Row)
		{
			if (GetStart().Row != location.Row || GetStart().Column > location.Column
				|| GetStart().Row == GetEnd().Row && location.Column > GetEnd().Column)
				return GetEnd().Row == location.Row && GetStart().Row != GetEnd().Row && !(location.Column > GetEnd().Column);
		}
		return true;
	}

	/// <summary>
	/// Returns true if the selection contains the specified offset.
	/// </summary>
	/// <param name="offset">
	/// A 0-based offset within the text.
	/// </param>
	public bool ContainsIndex(int offset)
	{
		// Both ends are inclusive.
		return GetStart().IsValid() && GetEnd().IsValid()
			&& GetStartIndex() <= offset && offset <= GetEndIndex();
	}

	/// <summary>
	/// Releases all resources used by this object.
	/// </summary>
	public void Dispose()
	{
		if (document != null)
		{
			// Removal passes a new delegate for the same method and instance, which delegate
			// equality matches to the one added in the constructor.
			document.RemoveSelectionHandler(new EventHandler<SelectionEventArgs>(OnDocumentSelectionChanged));
			document = null;
		}
	}

	private void OnDocumentSelectionChanged(object sender, SelectionEventArgs e)
	{
	}

	/// <summary>
	/// Selects the specified range.
	/// </summary>
	public void SelectRange(CellPosition a, CellPosition b, bool rectangle)
	{
		// Lines of the old selection are invalidated before it is reset.
		ClearSelection();
		// Row range spans the previous start row and the new start row.
		int firstRow = Math.Min(this.GetStart().Row, a.Row);
		int lastRow = Math.Max(this.GetStart().Row, a.Row);
		this.rectangle = rectangle;
		// Stored in document order, so ExtendTo can tell which end to move.
		SetStart(a < b ? a : b);
		SetEnd(a < b ? b : a);
		this.document.Invalidate(new EditRequest(RangeKind.LinesBetween, firstRow, lastRow));
		this.document.Update();
		OnSelectionChanged(EventArgs.Empty);
	}

	public void SetSelection(CellPosition a, CellPosition b, bool rectangle) { SelectRange(a, b, rectangle); }
	public void Select(CellPosition a, CellPosition b, bool rectangle) { SelectRange(a, b, rectangle); }
	public int GetStartOffset() { return GetStartIndex(); }
	public int GetEndOffset() { return GetEndIndex(); }
	public void Reset() { ClearSelection(); }

	/// <summary>
	/// Sends the repaint requests queued for the selection to the views.
	/// </summary>
	public void Flush() { document.Update(); }

	/// <summary>
	/// Begins new selection if there is none, otherwise extends the current one.
	/// </summary>
	/// <param name="a">
	/// A new selection start.
	/// </param>
	/// <param name="b">
	/// A new selection end.
	/// </param>
	/// <param name="rectangle">
	/// True if the selection is a rectangle.
	/// </param>
	public void SetRange(CellPosition a, CellPosition b, bool rectangle)
	{
		// With no selection, a new one starts; otherwise only the end moves.
		if (!HasSelection())
		{
			this.SelectRange(a, b, rectangle);
			return;
		}
		this.ExtendTo(b, rectangle);
	}

	/// <summary>
	/// Extends the selection to the specified position.
	/// </summary>
	/// <param name="end">
	/// An end of the selection.
	/// </param>
	public void ExtendTo(CellPosition end, bool acceptIfFreeTextMode)
	{
		EditorCommand currentMode = GetMode();
		// In line mode the target snaps to column 0 of its row before the end that it passes moves.
		if (currentMode == EditorCommand.Lines)
		{
			end.Column = 0;
		}
		if (end > this.GetStart())
		{
			this.SetEnd(end);
		}
		else
		{
			SetStart(end);
		}
		this.document.Invalidate(new EditRequest(RangeKind.LinesBetween, this.GetStart().Row, GetEnd().Row));
		this.document.Update();
		OnSelectionChanged(EventArgs.Empty);
	}

	/// <summary>
	/// Returns the position that follows the specified line.
	/// </summary>
	public CellPosition CreateLineRange(int offset)
	{
		// Before the last line, the next line's start; on the last line, one column past its end
		// on the given row.
		if (offset < this.document.GetLineCount() - 1)
		{
			return new CellPosition(0, offset + 1);
		}
		return new CellPosition(this.document.GetLine(this.document.GetLineCount() - 1).GetTextLength() + 1, offset);
	}
	#endregion

	#region Implementation
	/// <summary>
	/// Releases the selection.
	/// </summary>
	public void ClearSelection()
	{
		this.document.Invalidate(new EditRequest(RangeKind.LinesBetween, this.GetStart().Row, GetEnd().Row));
		SetStart(new CellPosition());
		this.SetEnd(new CellPosition());
		rectangle = false;
		OnSelectionChanged(EventArgs.Empty);
	}

	/// <summary>
	/// Moves the selection start to the current mouse position and releases
	/// the selection.
	/// </summary>
	public void SelectAtMouse()
	{
		Point mouse = this.control.GetMousePositionQuietly();
		CellPosition location = this.control.GetLocationAtPoint(mouse.X - this.control.GetTextOrigin().X, mouse.Y - this.control.GetTextOrigin().Y);
		if (GetMode() == EditorCommand.Lines)
		{
			location.Column = 0;
		}
		// Points below the text snap to the end of the last line.
		if (location.RowIndex >= this.document.GetLineCount())
		{
			location.RowIndex = this.document.GetLineCount() - 1;
			location.ColumnIndex = this.document.GetLine(this.document.GetLineCount() - 1).GetTextLength();
		}
		// ClearSelection runs before SetStart, so the start keeps the location and the end stays
		// unset.
		ClearSelection();
		this.SetStart(location);
		rectangle = false;
		document.Update();
	}

	/// <summary>
	/// Deletes the selected text.
	/// </summary>
	public void DeleteSelection()
	{
		// In read-only documents nothing is deleted; the selection is only released.
		if (this.document.IsReadOnly())
		{
			this.SelectAtMouse();
			return;
		}
		bool singleLine = true;
		List<int> changedRows = new List<int>();
		int deletedOffset = -1;
		if (singleLine)
		{
			int row = this.GetStart().Row;
			if (row != this.GetEnd().Row)
			{
				singleLine = false;
			}
			else
			{
				changedRows.Add(row);
			}
		}
		int offset = this.GetStartIndex();
		int length = this.GetLength();
		// A backward selection has negative length; offset and length are turned around so Remove
		// gets a positive range.
		if (length < 0)
		{
			offset = this.GetEndIndex();
			length = -length;
		}
		deletedOffset = offset;
		if (rectangle)
		{
			int firstRow = Math.Min(this.GetStart().Row, this.GetEnd().Row);
			int lastRow = Math.Max(this.GetStart().Row, this.GetEnd().Row);
			int firstColumn = Math.Min(this.GetStart().Column, this.GetEnd().Column);
			int lastColumn = Math.Max(this.GetStart().Column, this.GetEnd().Column);
			// Rows are deleted from the bottom up so removals do not shift the offsets of rows
			// still to be processed.
			for (int i = lastRow; i >= firstRow && i < this.document.GetLineCount(); i--)
			{
				TextBlock line = this.document.GetLine(i);
				int from = Math.Min(firstColumn, line.GetTextLength());
				int to = Math.Min(lastColumn, line.GetTextLength());
				if (to > from)
				{
					this.document.Remove(line.GetOffset() + from, to - from);
				}
			}
		}
		else if (length > 0)
		{
			this.document.Remove(offset, length);
		}
		this.SelectAtMouse();
		if (deletedOffset != -1)
		{
			if (singleLine)
			{
				foreach (int current in changedRows)
				{
					this.document.Invalidate(new EditRequest(RangeKind.SingleLine, current));
				}
			}
			else
			{
				this.document.Invalidate(new EditRequest(RangeKind.WholeTextArea));
			}
			this.document.Update();
		}
	}

	/// <summary>
	/// Returns true if the specified offset lies in a valid selection.
	/// </summary>
	/// <param name="x">
	/// A 0-based offset within the text.
	/// </param>
	public bool IsIndexSelected(int x)
	{
		bool result = this.IsValid();
		if (result)
		{
			result = this.ContainsIndex(x);
		}
		return result;
	}

	/// <summary>
	/// Returns selected range within the specified line.
	/// </summary>
	/// <param name="x">
	/// A 0-based index of a line within text model.
	/// </param>
	public GridPosition GetSelectionRange(int x)
	{
		GridPosition result = null;
		if (this.IsValid() && !this.IsEmpty())
		{
			int firstRow = Math.Min(this.GetStart().Row, this.GetEnd().Row);
			int lastRow = Math.Max(this.GetStart().Row, this.GetEnd().Row);
			if (rectangle)
			{
				if (firstRow <= x && x <= lastRow)
				{
					result = new GridPosition(Math.Min(this.GetStart().Column, this.GetEnd().Column), Math.Max(this.GetStart().Column, this.GetEnd().Column));
				}
			}
			else
			{
				// Rows strictly inside a stream selection are fully selected.
				if (result == null && firstRow < x && x < lastRow)
				{
					result = GridPosition.Unknown;
				}
				if (result == null && firstRow == x)
				{
					TextBlock line = this.document.GetLine(firstRow);
					int from = this.GetStart().Column;
					// On the first row of a multi-line selection the range runs one past the line
					// length.
					int to = (lastRow == x) ? this.GetEnd().Column : line.GetTextLength() + 1;
					result = new GridPosition(from, to);
				}
				if (result == null && lastRow == x)
				{
					int to = this.GetEnd().Column;
					result = new GridPosition(0, to);
				}
			}
		}
		// Rows outside the selection get Unset instead of null.
		return result ?? GridPosition.Unset;
	}

	/// <summary>
	/// Calls the selection changed handlers.
	/// </summary>
	protected void OnSelectionChanged(EventArgs e)
	{
		if (selectionChanged != null)
			selectionChanged(this, e);
	}
	#endregion
}
