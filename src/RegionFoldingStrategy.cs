/*
 * Builds fold ranges in two ways. GetOutlineItems treats each block whose first run starts with
 * "#" as a header and folds the text between one header and the next, plus a last range from after
 * the final header to the buffer end. CreateRegionFolds scans lines for text that starts, after
 * leading spaces and tabs, with an opening or a closing marker string. It pairs each closing
 * marker with the most recent unmatched opening one through a stack.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Builds outline ranges for header lines and for region markers.
/// </summary>
public sealed class RegionFoldingStrategy : IOutlineSource
{
	public RegionFoldingStrategy()
	{
	}

	public List<TextRange> GetOutlineItems(TextBuffer buffer)
	{
		List<TextRange> ranges = new List<TextRange>();
		// -1 means no header has been seen yet, so nothing before the first header is folded.
		int lastHeader = -1;
		int start = -1;
		for (int i = 0; i < buffer.GetBlocks().Count; i++)
		{
			TextBlock block = buffer.GetBlocks()[i];
			if (block.GetRuns().Count > 0 && block.GetRuns()[0].GetText().Length > 0 && block.GetRuns()[0].GetText().StartsWith("#"))
			{
				if (lastHeader != -1)
				{
					start = buffer.GetBlocks()[lastHeader + 1].GetOffset();
					// The range runs from the block after the previous header to one character
					// before the current header. With start 10 and the header at 30, the length is
					// 19.
					ranges.Add(new TextRange(buffer, start, block.GetOffset() - start - 1, StringTable.Get(2071065979), false));
				}
				lastHeader = i;
			}
		}
		// A final range is added only when at least one block follows the last header.
		if (lastHeader != -1 && lastHeader + 1 < buffer.GetBlocks().Count)
		{
			start = buffer.GetBlocks()[lastHeader + 1].GetOffset();
			ranges.Add(new TextRange(buffer, start, buffer.GetLength() - start - 1, StringTable.Get(2071065979), false));
		}
		return ranges;
	}

	public List<TextRange> CreateRegionFolds(TextBuffer buffer, string name, object tag)
	{
		List<TextRange> ranges = new List<TextRange>();
		Stack<int> openLines = new Stack<int>();
		for (int line = 0; line < buffer.GetLineCount(); line++)
		{
			TextBlock block = buffer.GetLine(line);
			int end = buffer.GetLength();
			int offset = block.GetOffset();
			while (offset < end)
			{
				char c = buffer.GetChar(offset);
				if (c != ' ' && c != '\t')
					break;
				offset++;
			}
			// Reaching the buffer end while skipping blanks means the remaining text is only
			// whitespace, so scanning stops.
			if (offset == end)
				break;

			int column = offset - block.GetOffset();
			if (buffer.GetChar(offset) == '#')
			{
				string text = buffer.GetText(offset, block.GetTextLength() - column);
				if (text.StartsWith(StringTable.Get(2070971132)))
					openLines.Push(line);
				if (text.StartsWith(StringTable.Get(2070971106)) && openLines.Count > 0)
				{
					// Closing markers with no open marker are ignored, and opening markers never
					// closed produce no range.
					int startLine = openLines.Pop();
					ranges.Add(new TextRange(buffer, startLine, buffer.GetLine(startLine).GetTextLength(), line, column + 10));
				}
			}
		}
		return ranges;
	}
}
