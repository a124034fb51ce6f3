using System;
using System.Drawing;
using System.Drawing.Drawing2D;

/// <summary>
/// Draws the bookmark mark of a line at the left edge of an editor view.
/// </summary>
public sealed class PaintContext
{
	private readonly EditorContext editor;

	public PaintContext(EditorContext editor)
	{
		this.editor = editor;
	}

	/// <summary>
	/// Draws the mark of a line whose top is at y: filled when enabled, outlined otherwise.
	/// </summary>
	public void DrawLineMark(Graphics g, int y, bool enabled)
	{
		int size = Math.Max(4, editor.GetLineHeight() - 4);
		Rectangle rect = new Rectangle(2, y + (editor.GetLineHeight() - size) / 2, size, size);
		using (GraphicsPath path = new GraphicsPath())
		{
			int r = size / 4;
			path.AddArc(rect.X, rect.Y, r * 2, r * 2, 180, 90);
			path.AddArc(rect.Right - r * 2, rect.Y, r * 2, r * 2, 270, 90);
			path.AddArc(rect.Right - r * 2, rect.Bottom - r * 2, r * 2, r * 2, 0, 90);
			path.AddArc(rect.X, rect.Bottom - r * 2, r * 2, r * 2, 90, 90);
			path.CloseFigure();
			Color color = EditorSettings.GetProperties().LineNumbersColor.Color;
			if (enabled)
			{
				g.FillPath(GraphicsCache.GetBrush(color), path);
			}
			g.DrawPath(GraphicsCache.GetPen(color), path);
		}
	}
}
