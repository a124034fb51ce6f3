/*
 * Describes a span of a TextBuffer, stored as an offset and a length. Line and column values are
 * worked out lazily from the offset and cached, with −1 meaning not yet computed. The setters
 * reset that cache. Ranges can be built from an offset or from line and column pairs, which are
 * clamped to the buffer. CompareTo sorts ranges by position.
 */
using System;

public sealed class TextRange : IPagedSource, IComparable
{
    private ItemStatus kind;
    /// <summary>
    /// A value of −1 means the start line and column must be resolved before use; endLine plays the
    /// same role for the end.
    /// </summary>
    private int startLine = -1;
    private int startColumn;
    private int endLine = -1;
    private int endColumn;
    private int offset = -1;
    private int length = -1;
    private bool pinned;
    private readonly string tag = StringTable.Get(2071065979);
    private readonly TextBuffer buffer;

    /// <summary>
    /// Values are stored as given, without clamping, and kind keeps its default.
    /// </summary>
    public TextRange(TextBuffer buffer, int offset, int length, string tag, bool pinned)
    {
        this.buffer = buffer;
        this.offset = offset;
        this.length = length;
        this.tag = tag;
        this.SetPinned(pinned);
    }

    public TextRange(TextBuffer buffer, int startLine, int startColumn, int endLine, int endColumn) : this(buffer, startLine, startColumn, endLine, endColumn, 0)
    {
    }

    public TextRange(TextBuffer buffer, int startLine, int startColumn, int endLine, int endColumn, ItemStatus kind) : this(buffer, startLine, startColumn, endLine, endColumn, kind, StringTable.Get(2071065979))
    {
    }

    public TextRange(TextBuffer buffer, int startLine, int startColumn, int endLine, int endColumn, ItemStatus kind, string tag) : this(buffer, startLine, startColumn, endLine, endColumn, kind, tag, false)
    {
    }

    public TextRange(TextBuffer buffer, int startLine, int startColumn, int endLine, int endColumn, ItemStatus kind, string tag, bool pinned)
    {
        this.buffer = buffer;
        // The line is clamped to 0..LineCount−1. In a 10-line buffer, 15 becomes 9 and −3 becomes
        // 0.
        startLine = Math.Min(buffer.LineCount() - 1, Math.Max(startLine, 0));
        TextBlock startBlock = buffer.GetLine(startLine);
        endLine = Math.Min(buffer.LineCount() - 1, Math.Max(endLine, 0));
        TextBlock endBlock = buffer.GetLine(endLine);
        // A null or empty tag falls back to the default tag.
        if (string.IsNullOrEmpty(tag))
        {
            tag = StringTable.Get(2071065979);
        }

        this.SetKind(kind);
        this.tag = tag;
        // The column is clamped to the line's text length. On a line starting at 50 with 20
        // characters, column 30 gives offset 70.
        this.offset = startBlock.GetOffset() + Math.Min(startColumn, startBlock.GetTextLength());
        // If the end comes before the start, the length is negative.
        this.length = endBlock.GetOffset() + Math.Min(endColumn, endBlock.GetTextLength()) - this.offset;
        this.SetPinned(pinned);
    }

    /// <summary>
    /// A position past the end gives line LineCount+1 and column 1. A negative position gives −1
    /// and −1, which leaves the cache unset, so it is resolved again on every call.
    /// </summary>
    private static void ResolvePosition(TextBuffer buffer, int position, out int line, out int column)
    {
        if (position > buffer.Length())
        {
            line = buffer.LineCount() + 1;
            column = 1;
            return;
        }

        if (position < 0)
        {
            line = -1;
            column = -1;
            return;
        }

        line = buffer.GetLineIndex(position);
        // At position 57 on a line starting at 50, the column is 7.
        column = position - buffer.GetLine(line).GetOffset();
    }

    public ItemStatus GetKind()
    {
        return this.kind;
    }

    public void SetKind(ItemStatus value)
    {
        this.kind = value;
    }

    public int GetStartLine()
    {
        if (this.startLine < 0)
        {
            ResolvePosition(this.buffer, this.offset, out this.startLine, out this.startColumn);
        }

        return this.startLine;
    }

    public int GetStartColumn()
    {
        // Both start getters test startLine, so a single resolve fills both cached fields.
        if (this.startLine < 0)
        {
            ResolvePosition(this.buffer, this.offset, out this.startLine, out this.startColumn);
        }

        return this.startColumn;
    }

    public int GetEndLine()
    {
        if (this.endLine < 0)
        {
            // The end position is offset plus length.
            ResolvePosition(this.buffer, this.offset + this.length, out this.endLine, out this.endColumn);
        }

        return this.endLine;
    }

    public int GetEndColumn()
    {
        if (this.endLine < 0)
        {
            ResolvePosition(this.buffer, this.offset + this.length, out this.endLine, out this.endColumn);
        }

        return this.endColumn;
    }

    public int GetOffset()
    {
        return this.offset;
    }

    public void SetOffset(int value)
    {
        this.offset = value;
        // Moving the offset shifts both ends, so both caches are cleared. SetLength clears only
        // the end.
        this.startLine = -1;
        this.endLine = -1;
    }

    public int GetLength()
    {
        return this.length;
    }

    public void SetLength(int value)
    {
        this.length = value;
        this.endLine = -1;
    }

    public bool IsPinned()
    {
        return this.pinned;
    }

    public void SetPinned(bool value)
    {
        this.pinned = value;
    }

    public string Tag()
    {
        return this.tag;
    }

    public string Text()
    {
        return this.buffer.GetText(this.offset, this.length);
    }

    public int CompareTo(object x)
    {
        if (!(x is TextRange))
        {
            // Null also lands here, because null is not a TextRange.
            throw new ArgumentException();
        }

        TextRange y = (TextRange)x;
        // Ranges are ordered by offset; at the same offset, the shorter range comes first.
        return this.offset != y.offset ? this.offset.CompareTo(y.offset) : this.length.CompareTo(y.length);
    }
}
