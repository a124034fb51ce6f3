/*
 * Toggles a pair of delimiter texts, taken from two attributes of the document's highlighter,
 * around the selection or caret. If FindMatch locates a start and end pair around the range, both
 * are removed; otherwise a non-empty selection is wrapped. The edit runs as one undo batch.
 */
using System;
using TextEditorPlus.Actions;

public sealed class ReplaceTextAction : EditAction
{
	public override void Execute(EditorContext context)
	{
		bool flag = context.IsReadOnly();
		if (flag)
		{
			return;
		}
		string startText = null;
		if (context.GetDocument().GetHighlighter().GetAttributes().ContainsKey(StringTable.epw(2070970589)))
		{
			startText = context.GetDocument().GetHighlighter().GetAttributes()[StringTable.epw(2070970589)].ToString();
		}
		string endText = null;
		if (context.GetDocument().GetHighlighter().GetAttributes().ContainsKey(StringTable.epw(2070970613)))
		{
			endText = context.GetDocument().GetHighlighter().GetAttributes()[StringTable.epw(2070970613)].ToString();
		}
		// Both delimiters must be present and non-empty; otherwise nothing happens.
		if (startText == null || startText.Length == 0 || endText == null || endText.Length == 0)
		{
			return;
		}
		int num;
		int num2;
		if (context.GetSelection().HasSelection())
		{
			num = Math.Min(context.GetSelection().GetStartIndex(), context.GetSelection().GetEndIndex());
			num2 = Math.Max(context.GetSelection().GetStartIndex(), context.GetSelection().GetEndIndex());
		}
		else
		{
			num = context.GetCaret().GetOffset();
			num2 = num;
		}
		VersionKey match = ReplaceTextAction.FindMatch(context.GetDocument(), startText, endText, num, num2);
		// Grouping the edits makes one undo step; with no match and no selection the batch stays
		// empty.
		context.GetDocument().GetUndoStack().BeginBatch();
		if (match != null)
		{
			this.RemoveMatch(context.GetDocument(), match);
		}
		else if (context.GetSelection().HasSelection())
		{
			this.WrapRange(context.GetDocument(), num, num2, startText, endText);
		}
		context.GetDocument().GetUndoStack().EndBatch();
		context.GetDocument().CommitUpdate();
		context.SetExtending(false);
	}

	/// <summary>
	/// Searches inside start..end first. It then searches backwards for the start text in the text
	/// up to end+startText.Length-1, and forwards for the end text from start+1-endText.Length, so
	/// delimiters that straddle the range edges are found. For "x&lt;b&gt;yz&lt;/b&gt;" with
	/// "&lt;b&gt;", "&lt;/b&gt;" and the caret at 5, the backward search finds 1 and the forward
	/// search from 2 finds 6.
	/// </summary>
	public static VersionKey FindMatch(TextBuffer buffer, string startText, string endText, int start, int end)
	{
		if (buffer.GetLength() == 0)
		{
			return null;
		}
		int num = -1;
		int num2 = -1;
		string text = buffer.GetText(start, end - start);
		if ((num = text.IndexOf(startText)) >= 0)
		{
			num += start;
		}
		if (num >= 0)
		{
			num2 = text.IndexOf(endText, num + startText.Length - start);
		}
		else
		{
			num2 = text.IndexOf(endText);
		}
		if (num2 >= 0)
		{
			num2 += start;
		}
		if (num == -1)
		{
			int num3 = end + startText.Length - 1;
			if (num3 > buffer.GetLength())
			{
				num3 = buffer.GetLength();
			}
			string text2 = buffer.GetText(0, num3);
			num = text2.LastIndexOf(startText);
			// A start text found backwards is dropped when an end text begins after it and before
			// start, since that pair is already closed.
			if (num >= 0 && text2.IndexOf(endText, num, Math.Max(0, start - num)) > num)
			{
				num = -1;
			}
		}
		if (num2 == -1)
		{
			int num4 = start + 1 - endText.Length;
			if (num4 < 0)
			{
				num4 = start;
			}
			num2 = buffer.GetText(num4, buffer.GetLength() - num4).IndexOf(endText);
			if (num2 >= 0)
			{
				num2 += num4;
			}
		}
		if (num != -1 && num2 != -1)
		{
			return new VersionKey(startText, endText, num, num2);
		}
		return null;
	}

	private void WrapRange(TextBuffer buffer, int start, int end, string startText, string endText)
	{
		// The end text goes in first, so the start offset is still correct afterwards.
		buffer.Insert(end, endText);
		buffer.Insert(start, startText);
	}

	private void RemoveMatch(TextBuffer buffer, VersionKey match)
	{
		// The first removal has to be the later of the two spans, so the second offset is not
		// shifted.
		buffer.Remove(match.GetMinor(), match.GetCategory().Length);
		buffer.Remove(match.GetMajor(), match.GetTitle().Length);
	}
}
