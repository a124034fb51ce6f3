public sealed partial class RegionOutlineProvider : IOutlineSource
{
    public RegionOutlineProvider()
    {
    }

    /// <summary>
    /// Returns the brace ranges from BraceOutlineProvider plus region marker ranges, sorted by
    /// TextRange.CompareTo; the comparison delegate is created on first use and cached in a static
    /// field.
    /// </summary>
    public System.Collections.Generic.List<TextRange> GetOutlineItems(TextBuffer buffer)
    {
        BraceOutlineProvider braces = new BraceOutlineProvider();
        System.Collections.Generic.List<TextRange> items = braces.GetOutlineItems(buffer);
        items.AddRange(FindRegionMarkers(buffer));
        items.Sort(ComparisonHolder.SortComparison ?? (ComparisonHolder.SortComparison = new System.Comparison<TextRange>(ComparisonHolder.Instance.Compare)));
        return items;
    }

    /// <summary>
    /// Scans each line's first non-blank character; a '#' line starting with the opening marker
    /// pushes its line number and one starting with the closing marker pops the most recent, so
    /// nested pairs match innermost first. A close with no open is ignored, and opens never closed
    /// produce no range.
    /// </summary>
    public System.Collections.Generic.List<TextRange> FindRegionMarkers(TextBuffer buffer)
    {
        System.Collections.Generic.List<TextRange> regions = new System.Collections.Generic.List<TextRange>();
        System.Collections.Generic.Stack<int> openLines = new System.Collections.Generic.Stack<int>();
        for (int line = 0; line < buffer.GetLineCount(); line++)
        {
            TextBlock block = buffer.GetLine(line);
            // This is the whole buffer length, so the blank skip stops only at a non-blank
            // character or the buffer end.
            int length = buffer.GetLength();
            int position = block.GetOffset();
            while (position < length)
            {
                char c = buffer.CharAt(position);
                if (c == ' ' || c == '\t') position++;
                else break;
            }
            // Leading blanks that reach the buffer end mean no later line has text, so the scan
            // stops.
            if (position == length) break;

            int indent = position - block.GetOffset();
            if (buffer.CharAt(position) == '#')
            {
                // The text taken runs from the '#' to the end of the line.
                string text = buffer.GetText(position, block.GetTextLength() - indent);
                if (text.StartsWith(StringTable.epw(2070971132))) openLines.Push(line);
                if (text.StartsWith(StringTable.epw(2070971106)) && openLines.Count > 0)
                {
                    int startLine = openLines.Pop();
                    regions.Add(new TextRange(buffer, startLine, buffer.GetLine(startLine).GetTextLength(), line, indent + 10));
                }
            }
        }
        return regions;
    }

    [System.Serializable]
    private sealed partial class ComparisonHolder
    {
        public static System.Comparison<TextRange> SortComparison;
        public static readonly ComparisonHolder Instance = new ComparisonHolder();

        public int Compare(TextRange x, TextRange y)
        {
            return x.CompareTo(y);
        }
    }
}
