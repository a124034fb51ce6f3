using System;
using System.Collections.Generic;
using System.Threading;

/// <summary>
/// The foldable ranges of a <see cref="TextBuffer"/>, built by its outline source. A pinned range
/// is folded: the lines after its start line, up to its end line, are hidden.
/// </summary>
public sealed class FoldingManager
{
	private readonly TextBuffer document;
	private IOutlineSource strategy;
	private List<TextRange> foldings = new List<TextRange>();
	private EventHandler foldingsChanged;

	public FoldingManager(TextBuffer document)
	{
		this.document = document;
		document.AddTextChanged(new EventHandler<SelectionEventArgs>(OnDocumentChanged));
	}

	/// <summary> Sets the outline source and builds the ranges from it; null removes all ranges. </summary>
	public void SetFoldingStrategy(IOutlineSource value)
	{
		strategy = value;
		UpdateFoldings();
	}

	/// <summary>
	/// Rebuilds the ranges from the outline source. A new range with the offset and length of an
	/// old one keeps its folded state.
	/// </summary>
	public void UpdateFoldings()
	{
		List<TextRange> newFoldings = strategy != null ? strategy.GetOutlineItems(document) : null;
		if (newFoldings == null)
			newFoldings = new List<TextRange>();
		newFoldings.Sort();
		bool changed = newFoldings.Count != foldings.Count;
		foreach (TextRange folding in newFoldings)
		{
			int index = foldings.BinarySearch(folding);
			if (index >= 0)
				folding.SetPinned(foldings[index].IsPinned());
			else
				changed = true;
		}
		foldings = newFoldings;
		// Views repaint only when ranges came or went; an edit that leaves them as they were
		// repaints through its own requests.
		if (changed)
			NotifyRangesChanged(EventArgs.Empty);
	}

	/// <summary> Returns every range, ordered by offset. </summary>
	public List<TextRange> GetRanges() { return new List<TextRange>(foldings); }

	/// <summary> Returns the folded ranges, ordered by offset; the list is the caller's. </summary>
	public List<TextRange> GetFoldings()
	{
		List<TextRange> result = new List<TextRange>();
		foreach (TextRange folding in foldings)
		{
			if (folding.IsPinned())
				result.Add(folding);
		}
		return result;
	}

	/// <summary>
	/// Returns true when the line is shown: no folded range hides it. The start line of a folded
	/// range stays shown.
	/// </summary>
	public bool IsFoldingStart(int line)
	{
		foreach (TextRange folding in foldings)
		{
			if (folding.IsPinned() && folding.GetStartLine() < line && line <= folding.GetEndLine())
				return false;
		}
		return true;
	}

	public List<TextRange> GetFoldingsStartingAt(int line)
	{
		List<TextRange> result = new List<TextRange>();
		foreach (TextRange folding in foldings)
		{
			if (folding.GetStartLine() == line)
				result.Add(folding);
		}
		return result;
	}

	/// <summary> Returns the folded ranges that start on the line. </summary>
	public List<TextRange> GetFoldedFoldingsStartingAt(int line)
	{
		List<TextRange> result = new List<TextRange>();
		foreach (TextRange folding in GetFoldingsStartingAt(line))
		{
			if (folding.IsPinned())
				result.Add(folding);
		}
		return result;
	}

	/// <summary> Returns the ranges that start before the line and end after it. </summary>
	public List<TextRange> GetFoldingsContaining(int line)
	{
		List<TextRange> result = new List<TextRange>();
		foreach (TextRange folding in foldings)
		{
			if (folding.GetStartLine() < line && line < folding.GetEndLine())
				result.Add(folding);
		}
		return result;
	}

	public List<TextRange> GetFoldingsEndingAt(int line)
	{
		List<TextRange> result = new List<TextRange>();
		foreach (TextRange folding in foldings)
		{
			if (folding.GetEndLine() == line)
				result.Add(folding);
		}
		return result;
	}

	/// <summary> Returns the ranges that hold the position strictly between their ends. </summary>
	public List<TextRange> GetFoldingsAt(int line, int column)
	{
		List<TextRange> result = new List<TextRange>();
		foreach (TextRange folding in foldings)
		{
			bool afterStart = folding.GetStartLine() < line || (folding.GetStartLine() == line && column > folding.GetStartColumn());
			bool beforeEnd = folding.GetEndLine() > line || (folding.GetEndLine() == line && column < folding.GetEndColumn());
			if (afterStart && beforeEnd)
				result.Add(folding);
		}
		return result;
	}
	public List<TextRange> GetRangesAt(int line, int column) { return GetFoldingsAt(line, column); }

	public void AddFoldingsChanged(EventHandler value)
	{
		EventHandler handler = foldingsChanged;
		EventHandler snapshot;
		do
		{
			snapshot = handler;
			handler = Interlocked.CompareExchange(ref foldingsChanged, (EventHandler)Delegate.Combine(snapshot, value), snapshot);
		} while (handler != snapshot);
	}

	public void RemoveFoldingsChanged(EventHandler value)
	{
		EventHandler handler = foldingsChanged;
		EventHandler snapshot;
		do
		{
			snapshot = handler;
			handler = Interlocked.CompareExchange(ref foldingsChanged, (EventHandler)Delegate.Remove(snapshot, value), snapshot);
		} while (handler != snapshot);
	}

	/// <summary>
	/// Tells the handlers that ranges were folded, unfolded or rebuilt, and has the views repaint,
	/// since the shown lines changed.
	/// </summary>
	public void NotifyRangesChanged(EventArgs e)
	{
		foldingsChanged?.Invoke(this, e);
		document.RequestUpdate(new EditRequest(RangeKind.WholeTextArea));
		document.CommitUpdate();
	}
	public void RaiseFoldingsChanged(EventArgs e) { NotifyRangesChanged(e); }

	/// <summary>
	/// Moves the ranges with the edit, so a rebuilt range still finds its old self and keeps its
	/// folded state, then rebuilds them.
	/// </summary>
	private void OnDocumentChanged(object sender, SelectionEventArgs e)
	{
		document.UpdateSpans<TextRange>(foldings, e);
		if (strategy != null)
			UpdateFoldings();
	}
}
