/*
 * Describes a run of text within one line by a start and length relative to that line, with an
 * optional style that supplies color, weight and slant. The text is read from the shared buffer on
 * demand, and SplitAt cuts a span into two spans over the same line and style.
 */
using System.Drawing;

using Resource_Cracker.Services;

/// <summary>A styled span of one text line.</summary>
public class StyledSpan
{
    private readonly TextBlock line;
    private readonly TextBuffer buffer;
    private int start;
    private int length;
    private readonly bool marked;
    private CellStyle style;

    /// <summary>
    /// Spans built here have no buffer or line, so GetText returns an empty string and the other
    /// values keep their defaults.
    /// </summary>
    protected StyledSpan()
    {
    }

    public StyledSpan(TextBuffer buffer, TextBlock line, int start, int length, CellStyle style, bool marked)
    {
        this.buffer = buffer;
        this.line = line;
        SetStyle(style);
        SetStart(start);
        SetLength(length);
        this.marked = marked;
    }

    /// <summary>
    /// Shared single instances of the two subclasses, returned by GetEmptySpan and
    /// GetPlaceholderSpan instead of allocating new spans.
    /// </summary>
    private static readonly StyledSpan EmptySpan = new DefaultTextStyle();
    private static readonly StyledSpan PlaceholderSpan = new HeaderItem();

    public static StyledSpan GetEmptySpan()
    {
        return EmptySpan;
    }

    public static StyledSpan GetPlaceholderSpan()
    {
        return PlaceholderSpan;
    }

    public int GetStart()
    {
        return start;
    }

    protected void SetStart(int offset)
    {
        start = offset;
    }

    public int GetLength()
    {
        return length;
    }

    protected void SetLength(int length)
    {
        this.length = length;
    }

    public bool IsMarked()
    {
        return marked;
    }

    public virtual Alignment GetAlignment()
    {
        return default(Alignment);
    }

    public string GetText()
    {
        // Start is relative to the line, so the buffer offset is the line's offset plus start.
        if (buffer != null)
        {
            return buffer.GetData(line.GetOffset() + GetStart(), GetLength());
        }
        return string.Empty;
    }

    public Color GetColor()
    {
        // Without a style, color falls back to black, and bold and italic report false.
        if (GetStyle() != null)
        {
            return GetStyle().Color;
        }
        return Color.Black;
    }

    public bool IsBold()
    {
        return GetStyle() != null && GetStyle().Bold;
    }

    public bool IsItalic()
    {
        return GetStyle() != null && GetStyle().Italic;
    }

    public CellStyle GetStyle()
    {
        return style;
    }

    public void SetStyle(CellStyle value)
    {
        style = value;
    }

    public virtual bool ShouldKeepUnchanged()
    {
        return false;
    }

    /// <summary>Splits a span at an offset: the reference receives the first part, the rest is returned.</summary>
    public static StyledSpan SplitAt(ref StyledSpan span, int offset)
    {
        // With start 10, length 8 and offset 3, the returned span covers start 13 with length 5
        // and the reference becomes start 10 with length 3; both keep the buffer, line, style and
        // mark.
        StyledSpan second = new StyledSpan(span.buffer, span.line, span.GetStart() + offset, span.GetLength() - offset, span.GetStyle(), span.IsMarked());
        span = new StyledSpan(span.buffer, span.line, span.GetStart(), offset, span.GetStyle(), span.IsMarked());
        return second;
    }

    public virtual Font CreateFont()
    {
        // Unlike the other style accessors, this reads the style without a null check, so it
        // expects a style to be set.
        return FontCache.GetFont(GetStyle().Bold, GetStyle().Italic);
    }
}
