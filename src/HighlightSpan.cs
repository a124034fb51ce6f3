using System.Drawing;

/// <summary>
/// A highlighted range of a document (search hits, changed lines): offset, length, style and
/// colour.
/// </summary>
public sealed class HighlightSpan : IPagedSource
{
	private int offset;
	private int length;
	private readonly HighlightStyle style;
	private readonly Color color;

	public HighlightSpan(int offset, int length, HighlightStyle style, Color color)
	{
		this.offset = offset;
		this.length = length;
		this.style = style;
		this.color = color;
	}

	public int GetOffset() { return offset; }

	public void SetOffset(int value) { offset = value; }

	public int GetLength() { return length; }

	public void SetLength(int value) { length = value; }

	/// <summary> Offset of the last character of the span. </summary>
	public int GetEnd() { return offset + length - 1; }

	public HighlightStyle GetStyle() { return style; }

	public Color GetColor() { return color; }
}
