/*
 * Shows one text area between a right vertical and a bottom horizontal scroll bar and keeps both
 * bars in step with the text area's scroll position. UpdateScrollBars pushes ranges and values
 * from the document and text area into the bars, while the two ValueChanged handlers push bar
 * values back into the text area. The updatingScrollBars flag stops that loop: while the bars are
 * being set, their events leave the text area alone. The longest-line length is cached and counted
 * again only when the document's length or line count changes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// One view of a DocumentHost's document: the text area with its vertical and horizontal scroll
/// bars.
/// </summary>
public sealed class EditorSession : Panel
{
	private readonly DocumentHost host;
	private readonly EditorContext editor;
	private readonly VScrollBar verticalScrollBar = new VScrollBar();
	private readonly HScrollBar horizontalScrollBar = new HScrollBar();
	/// <summary>
	/// Set only while UpdateScrollBars runs; the scroll handlers and a nested UpdateScrollBars call
	/// check it.
	/// </summary>
	private bool updatingScrollBars;
	private int longestLine;
	/// <summary>
	/// Starts at -1 so the first update never matches a real length or line count and always
	/// measures.
	/// </summary>
	private int measuredLength = -1;
	private int measuredLines = -1;

	public EditorSession(DocumentHost host)
	{
		this.host = host;
		editor = new EditorContext(host, this);
		verticalScrollBar.Dock = DockStyle.Right;
		horizontalScrollBar.Dock = DockStyle.Bottom;
		editor.Dock = DockStyle.Fill;
		verticalScrollBar.ValueChanged += new EventHandler(OnVerticalScroll);
		horizontalScrollBar.ValueChanged += new EventHandler(OnHorizontalScroll);
		// Later-added controls dock first, so the vertical bar takes the full right edge, the
		// horizontal bar stops beside it, and the editor fills the rest.
		Controls.Add(editor);
		Controls.Add(horizontalScrollBar);
		Controls.Add(verticalScrollBar);
	}

	public EditorContext Editor() => editor;

	public EditorContext GetControl() => editor;

	public EditorContext GetScroller() => editor;

	public EditorContext Document() => editor;

	public CaretController GetCaret() => editor.GetCaret();

	public Selection GetSelection() => editor.GetSelection();

	public VScrollBar GetVerticalScrollBar() => verticalScrollBar;

	public HScrollBar GetHorizontalScrollBar() => horizontalScrollBar;

	public void ScrollToCaret() => editor.ScrollToCaret();

	/// <summary>
	/// Recomputes the scroll ranges for the current text and font and repaints.
	/// </summary>
	public void RefreshRuler()
	{
		UpdateScrollBars();
		editor.Invalidate();
	}

	/// <summary>
	/// Sets the scroll bars' ranges from the document's visible lines and longest line, and their
	/// values from the text area's scroll position.
	/// </summary>
	public void UpdateScrollBars()
	{
		// Setting a bar's Value raises ValueChanged, so a nested call returns at once instead of
		// recursing.
		if (updatingScrollBars)
		{
			return;
		}
		updatingScrollBars = true;
		try
		{
			TextBuffer document = host.GetDocument();
			int lineHeight = editor.GetLineHeight();
			// The last line's visible index plus one counts the shown lines.
			int visibleLines = document.GetVisibleLine(document.GetLineCount() - 1) + 1;
			Rectangle area = editor.GetTextArea();
			verticalScrollBar.Minimum = 0;
			verticalScrollBar.SmallChange = lineHeight;
			verticalScrollBar.LargeChange = Math.Max(lineHeight, area.Height);
			// A bar's highest reachable Value is Maximum - LargeChange + 1. With 100 lines, 16 px
			// lines and a 400 px area: LargeChange 400, Maximum 1584 + 399 = 1983, top value 1584,
			// the last line at the top.
			verticalScrollBar.Maximum = Math.Max(0, (visibleLines - 1) * lineHeight + verticalScrollBar.LargeChange - 1);
			// Clamped to the reachable top, because a Value above Maximum makes the setter throw.
			verticalScrollBar.Value = Math.Min(editor.GetScrollPosition().Y, Math.Max(0, verticalScrollBar.Maximum - verticalScrollBar.LargeChange + 1));
			if (measuredLength != document.GetLength() || measuredLines != document.GetLineCount())
			{
				// Measured again only after an edit; characters are counted, tabs as one cell.
				longestLine = 0;
				for (int line = 0; line < document.GetLineCount(); line++)
				{
					longestLine = Math.Max(longestLine, document.GetLine(line).GetTextLength());
				}
				measuredLength = document.GetLength();
				measuredLines = document.GetLineCount();
			}
			// Also covers the caret's visual column when it lies past the longest counted line.
			int longest = Math.Max(longestLine, editor.GetVisualColumn(editor.GetCaret().GetLine(), editor.GetCaret().GetColumn()));
			int cell = editor.GetCharWidth();
			horizontalScrollBar.Minimum = 0;
			horizontalScrollBar.SmallChange = cell;
			horizontalScrollBar.LargeChange = Math.Max(cell, area.Width);
			// One extra cell past the longest line. With 80 columns, 8 px cells and a 400 px area:
			// Maximum 648 + 399 = 1047, top value 648.
			horizontalScrollBar.Maximum = Math.Max(0, (longest + 1) * cell + horizontalScrollBar.LargeChange - 1);
			horizontalScrollBar.Value = Math.Min(editor.GetScrollPosition().X, Math.Max(0, horizontalScrollBar.Maximum - horizontalScrollBar.LargeChange + 1));
		}
		finally
		{
			// Cleared even when a setter throws; otherwise every later update and scroll event
			// would be ignored.
			updatingScrollBars = false;
		}
	}

	private void OnVerticalScroll(object sender, EventArgs e)
	{
		if (!updatingScrollBars)
		{
			editor.SetScrollPosition(new Point(editor.GetScrollPosition().X, verticalScrollBar.Value));
		}
	}

	private void OnHorizontalScroll(object sender, EventArgs e)
	{
		if (!updatingScrollBars)
		{
			editor.SetScrollPosition(new Point(horizontalScrollBar.Value, editor.GetScrollPosition().Y));
		}
	}

	protected override void OnResize(EventArgs e)
	{
		base.OnResize(e);
		// Guards against a resize raised before the constructor has assigned editor.
		if (editor != null)
		{
			UpdateScrollBars();
		}
	}
}
