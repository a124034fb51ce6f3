using System.Collections.Generic;

/// <summary>
/// One line of a <see cref="TextBuffer"/>: a node of the line tree that knows its length, the
/// length of its line break, its highlighting and the markers (caret, bookmarks) anchored in it.
/// </summary>
public sealed class TextBlock
{
	#region Fields

	/// <summary> Position of this line in the line tree. </summary>
	internal OrderedItemList.OrderedItemListEnumerator Cursor;

	/// <summary> Length of the line including its line break. </summary>
	private int totalLength;

	/// <summary> Length of the line break: 0 (last line), 1 or 2. </summary>
	private int breakLength;

	private bool deleted;
	private List<StyledSpan> runs;
	private ItemStack formatting;
	private List<TextSegment> markers;
	#endregion

	#region Position and length

	/// <summary> Offset of the line's first character in the document. </summary>
	public int GetOffset() { return OrderedItemList.GetPosition(Cursor.Inner.node); }

	/// <summary> Length of the line without its line break. </summary>
	public int GetTextLength() { return totalLength - breakLength; }

	public int GetTotalLength() { return totalLength; }

	public void SetTotalLength(int value) { totalLength = value; }

	public int GetBreakLength() { return breakLength; }

	public void SetBreakLength(int value) { breakLength = value; }

	/// <summary> Number of the line in the document, -1 once the line was removed. </summary>
	public int GetLineNumber()
	{
		if (deleted)
			return -1;
		return OrderedItemList.GetIndex(Cursor.Inner.node);
	}
	#endregion

	#region Highlighting
	public List<StyledSpan> GetRuns() { return runs; }

	public void SetRuns(List<StyledSpan> value) { runs = value; }

	/// <summary> Rules still open at the end of the line, carried into the next line. </summary>
	public ItemStack GetFormatting() { return formatting; }

	public void SetFormatting(ItemStack value) { formatting = value; }
	#endregion

	#region Markers

	/// <summary> Anchors a new marker at a column of this line. </summary>
	public TextSegment CreateMarker(int column)
	{
		if (markers == null)
			markers = new List<TextSegment>();
		TextSegment marker = new TextSegment(this, column);
		markers.Add(marker);
		return marker;
	}

	/// <summary>
	/// Text of <paramref name="length"/> characters was inserted at <paramref name="column"/>:
	/// markers at or after it move with the text.
	/// </summary>
	internal void ShiftMarkers(int column, int length)
	{
		if (markers == null)
			return;
		foreach (TextSegment marker in markers)
		{
			if (marker.GetOffset() >= column)
				marker.SetOffset(marker.GetOffset() + length);
		}
	}

	/// <summary>
	/// Characters were removed from the line: markers after the range move back, markers inside it
	/// are detached and recorded in <paramref name="state"/>.
	/// </summary>
	internal void RemoveRange(ref DrawState state, int column, int length)
	{
		if (markers == null || length == 0)
			return;
		for (int i = 0; i < markers.Count; i++)
		{
			TextSegment marker = markers[i];
			if (marker.GetOffset() <= column)
				continue;
			if (marker.GetOffset() >= column + length)
			{
				marker.SetOffset(marker.GetOffset() - length);
			}
			else
			{
				markers.RemoveAt(i--);
				marker.Detach(ref state);
			}
		}
	}

	/// <summary>
	/// The line was removed from the document: its markers are detached and the line is recorded in
	/// <paramref name="state"/>.
	/// </summary>
	internal void ClearMarkers(ref DrawState state)
	{
		deleted = true;
		if (markers != null)
		{
			foreach (TextSegment marker in markers)
				marker.Detach(ref state);
			markers = null;
		}
		if (state.Entries == null)
			state.Entries = new List<TextBlock>();
		state.Entries.Add(this);
	}

	/// <summary>
	/// The rest of <paramref name="removedLine"/> was joined to this line at <paramref name="column"/>:
	/// its markers come over.
	/// </summary>
	internal void AppendFrom(TextBlock removedLine, int column)
	{
		if (removedLine.markers == null)
			return;
		foreach (TextSegment marker in removedLine.markers)
		{
			marker.SetLine(this);
			marker.SetOffset(marker.GetOffset() + column);
			if (markers == null)
				markers = new List<TextSegment>();
			markers.Add(marker);
		}
		removedLine.markers = null;
	}

	/// <summary>
	/// This line was split: markers past its new end move to <paramref name="followingLine"/>, which
	/// holds the rest of the original line.
	/// </summary>
	internal void SplitTo(TextBlock followingLine)
	{
		if (markers == null)
			return;
		int length = GetTextLength();
		for (int i = 0; i < markers.Count; i++)
		{
			TextSegment marker = markers[i];
			if (marker.GetOffset() < length)
				continue;
			markers.RemoveAt(i--);
			marker.SetLine(followingLine);
			marker.SetOffset(marker.GetOffset() - length);
			if (followingLine.markers == null)
				followingLine.markers = new List<TextSegment>();
			followingLine.markers.Add(marker);
		}
	}
	#endregion
}
