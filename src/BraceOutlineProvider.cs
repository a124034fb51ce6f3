using System.Collections.Generic;

/// <summary>
/// Builds outline ranges for brace blocks that span more than one line. Braces inside string and
/// character literals and comments are skipped.
/// </summary>
public sealed class BraceOutlineProvider : IOutlineSource
{
	public BraceOutlineProvider()
	{
	}

	public List<TextRange> GetOutlineItems(TextBuffer buffer)
	{
		List<TextRange> ranges = new List<TextRange>();
		Stack<int> openOffsets = new Stack<int>();
		string text = buffer.GetText();
		for (int i = 0; i < text.Length; i++)
		{
			char c = text[i];
			if (c == '"' || c == '\'')
			{
				// A literal runs to the next unescaped quote of the same kind or the line end.
				for (i++; i < text.Length && text[i] != c && text[i] != '\n'; i++)
				{
					if (text[i] == '\\')
						i++;
				}
			}
			else if (c == '/' && i + 1 < text.Length && text[i + 1] == '/')
			{
				while (i < text.Length && text[i] != '\n')
					i++;
			}
			else if (c == '/' && i + 1 < text.Length && text[i + 1] == '*')
			{
				// The comment ends at the first "*/" after its opening "/*".
				i += 3;
				while (i < text.Length && !(text[i] == '/' && text[i - 1] == '*'))
					i++;
			}
			else if (c == '{')
			{
				openOffsets.Push(i);
			}
			else if (c == '}' && openOffsets.Count > 0)
			{
				int start = openOffsets.Pop();
				// The range runs from the opening brace to just after the closing one; a block on
				// one line gets none.
				if (buffer.GetLineIndex(start) != buffer.GetLineIndex(i))
					ranges.Add(new TextRange(buffer, start, i + 1 - start, StringTable.Get(2071065979), false));
			}
		}
		return ranges;
	}
}
