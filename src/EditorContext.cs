using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using TextEditorPlus.Actions;
using TextEditorPlus.Document;

/// <summary>
/// The text area of an editor view: paints the visible lines with their highlighting, selection
/// and caret beside the line number and folding margins, turns keys into the actions of the key
/// map and typed characters into insertions, handles the mouse and keeps the scroll position.
/// </summary>
public sealed class EditorContext : Control
{
	private readonly DocumentHost host;
	private readonly EditorSession session;
	private readonly CaretController caret;
	private readonly Selection selection;
	private readonly List<IEditorCanvas> margins = new List<IEditorCanvas>();
	private readonly LineNumberMargin lineNumberMargin;
	private readonly FoldingMargin foldingMargin;
	private readonly StringFormat textFormat = (StringFormat)StringFormat.GenericTypographic.Clone();
	private Point scrollPosition = new Point(0, 0);
	private Point mousePosition = new Point(-1, -1);
	private IEditorCanvas pressedMargin;
	private bool autoClearSelection = true;
	private bool autoScroll = true;
	private bool selecting;
	private int desiredColumn = -1;
	private int charWidth;
	private Font measuredFont;

	public EditorContext(DocumentHost host, EditorSession session)
	{
		this.host = host;
		this.session = session;
		SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
		textFormat.FormatFlags = StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoWrap | StringFormatFlags.NoClip;
		Cursor = Cursors.IBeam;
		caret = new CaretController(this);
		selection = new Selection(host.GetDocument(), this);
		lineNumberMargin = new LineNumberMargin(this);
		foldingMargin = new FoldingMargin(this);
		margins.Add(lineNumberMargin);
		margins.Add(foldingMargin);
		host.GetDocument().GetFoldingManager().AddFoldingsChanged(new EventHandler(OnFoldingsChanged));
	}

	#region Parts

	public DocumentHost GetHost() => host;

	public DocumentHost GetTarget() => host;

	public EditorSession GetEditor() => session;

	public TextBuffer GetDocument() => host.GetDocument();

	public TextBuffer GetBuffer() => GetDocument();

	public CaretController GetCaret() => caret;

	public Selection GetSelection() => selection;

	public bool IsReadOnly() => GetDocument().IsReadOnly();

	#endregion

	#region Metrics

	public Font GetTextFont() => FontCache.GetFont(false, false) ?? EditorSettings.GetProperties().Font;

	public int GetLineHeight() => Math.Max(1, GetTextFont().Height);

	public int GetFontHeight() => GetLineHeight();

	public int GetCharWidth()
	{
		Font font = GetTextFont();
		if (measuredFont != font)
		{
			// Ten wide letters measured together give the advance of one cell of the fixed-width
			// font without the padding a single measurement adds.
			using (Graphics g = CreateGraphics())
			{
				charWidth = Math.Max(1, (int)Math.Round(g.MeasureString(new string('W', 10), font, int.MaxValue, textFormat).Width / 10f));
			}
			measuredFont = font;
		}
		return charWidth;
	}

	public int GetCharacterHeight() => GetLineHeight();

	/// <summary>
	/// The rectangle the text is drawn in: the client area right of the visible margins.
	/// </summary>
	public Rectangle GetTextArea()
	{
		int left = 0;
		foreach (IEditorCanvas margin in margins)
		{
			if (IsMarginVisible(margin))
			{
				left += GetMarginWidth(margin);
			}
		}
		return new Rectangle(left, 0, Math.Max(0, ClientSize.Width - left), ClientSize.Height);
	}

	public Point GetTextOrigin() => GetTextArea().Location;

	/// <summary>
	/// Scroll position in pixels: X across the text, Y down the visible lines.
	/// </summary>
	public Point GetScrollPosition() => scrollPosition;

	public Point GetAutoScrollPosition() => GetScrollPosition();

	public void SetScrollPosition(Point value)
	{
		int maxY = Math.Max(0, (GetDocument().GetVisibleLine(GetDocument().GetLineCount() - 1) + 1) * GetLineHeight() - GetLineHeight());
		Point clamped = new Point(Math.Max(0, value.X), Math.Max(0, Math.Min(maxY, value.Y)));
		if (clamped != scrollPosition)
		{
			scrollPosition = clamped;
			Invalidate();
			caret.UpdateCaret();
		}
	}

	/// <summary>
	/// Pixels of the first visible line scrolled out at the top.
	/// </summary>
	public int GetScrollOffset() => scrollPosition.Y % GetLineHeight();

	/// <summary>
	/// Index of the first visible line counted over visible (unfolded) lines.
	/// </summary>
	public int GetFirstVisibleLine() => scrollPosition.Y / GetLineHeight();

	/// <summary>
	/// The document line shown at the top.
	/// </summary>
	public int GetFirstVisibleLogicalLine() => GetDocument().GetLogicalLine(GetFirstVisibleLine());

	public int GetVisibleLines() => Math.Max(1, GetTextArea().Height / GetLineHeight());

	/// <summary>
	/// The x of a column of a document line, relative to the text area, tabs expanded.
	/// </summary>
	public int GetColumnX(int line, int column)
	{
		return GetVisualColumn(line, column) * GetCharWidth() - scrollPosition.X;
	}

	public int GetCharacterX(int line, int column) => GetColumnX(line, column);

	public int ColumnFromVirtualColumn(int line, int column) => GetVisualColumn(line, column);

	public int GetVisualColumn(int line, int column)
	{
		if (line < 0 || line >= GetDocument().GetLineCount())
		{
			return column;
		}
		TextBlock block = GetDocument().GetLine(line);
		int tab = Math.Max(1, EditorSettings.GetProperties().TabIndent);
		int visual = 0;
		for (int i = 0; i < column; i++)
		{
			if (i < block.GetTextLength() && GetDocument().GetCharAt(block.GetOffset() + i) == '\t')
			{
				visual = (visual / tab + 1) * tab;
			}
			else
			{
				visual++;
			}
		}
		return visual;
	}

	/// <summary>
	/// The document line at a y relative to the text area; rows below the text give the line count.
	/// </summary>
	public int GetLineAtY(int y)
	{
		int visible = Math.Max(0, (y + scrollPosition.Y) / GetLineHeight());
		if (visible > GetDocument().GetVisibleLine(GetDocument().GetLineCount() - 1))
		{
			return GetDocument().GetLineCount();
		}
		return GetDocument().GetLogicalLine(visible);
	}

	public int GetLineAtClientY(int y) => GetLineAtY(y - GetTextArea().Y);

	/// <summary>
	/// The text position nearest to a point given relative to the text area.
	/// </summary>
	public CellPosition GetLocationAtPoint(int x, int y)
	{
		int line = GetLineAtY(y);
		if (line >= GetDocument().GetLineCount())
		{
			return new CellPosition(GetDocument().GetLine(GetDocument().GetLineCount() - 1).GetTextLength(), GetDocument().GetLineCount() - 1);
		}
		TextBlock block = GetDocument().GetLine(line);
		int target = x + scrollPosition.X;
		int cell = GetCharWidth();
		int tab = Math.Max(1, EditorSettings.GetProperties().TabIndent);
		int column = 0;
		int visual = 0;
		while (column < block.GetTextLength())
		{
			int next = GetDocument().GetCharAt(block.GetOffset() + column) == '\t' ? (visual / tab + 1) * tab : visual + 1;
			// A click past the middle of a character puts the caret after it.
			if (target < (visual + next) * cell / 2)
			{
				break;
			}
			visual = next;
			column++;
		}
		if (column == block.GetTextLength() && EditorSettings.GetProperties().AllowCaretBeyondEOL)
		{
			int beyond = (target - visual * cell + cell / 2) / cell;
			column += Math.Max(0, beyond);
		}
		return new CellPosition(column, line);
	}

	/// <summary>
	/// The position at a point in control coordinates, x taken relative to the text area as
	/// GetColumnX gives it.
	/// </summary>
	public CellPosition GetLocationAtClientPoint(Point location) => GetLocationAtPoint(location.X, location.Y - GetTextArea().Y);

	public Point GetMousePositionQuietly() => mousePosition;

	public void SetMousePosition(Point location)
	{
		mousePosition = location;
	}

	/// <summary>
	/// A margin's click handled as a click in the text, without the margin check that would hand
	/// it back to the margin.
	/// </summary>
	public void RaiseMouseDown(MouseEventArgs e)
	{
		ProcessTextMouseDown(e);
	}

	/// <summary>
	/// Whether the next caret move clears the selection.
	/// </summary>
	public void SetExtending(bool value)
	{
		autoClearSelection = value;
	}

	/// <summary>
	/// False skips the next scroll to the caret, for actions that scroll the view themselves.
	/// </summary>
	public void SetAutoScroll(bool value)
	{
		autoScroll = value;
	}

	public bool IsWordWrap() => host.GetWordWrap();

	#endregion

	#region Caret and editing

	/// <summary>
	/// Remembers the caret's x so vertical moves keep it over lines of other lengths.
	/// </summary>
	public void SetDesiredColumn()
	{
		desiredColumn = GetVisualColumn(caret.GetLine(), caret.GetColumn());
	}

	public void ResetPhysicalColumn() => SetDesiredColumn();

	/// <summary>
	/// Puts the caret on its line at the x remembered by SetDesiredColumn.
	/// </summary>
	public void SetCaretToDesiredColumn()
	{
		if (desiredColumn < 0)
		{
			SetDesiredColumn();
		}
		int line = caret.GetLine();
		int column = 0;
		TextBlock block = GetDocument().GetLine(line);
		while (column < block.GetTextLength() && GetVisualColumn(line, column + 1) <= desiredColumn)
		{
			column++;
		}
		caret.SetPosition(new CellPosition(column, line));
	}

	public void ValidateCaret()
	{
		caret.ClampCaret();
		caret.UpdateCaret();
	}

	public void BeginUpdate() => host.BeginUpdate();

	public void EndUpdate() => host.EndUpdate();

	/// <summary>
	/// Inserts text at the caret, replacing the selection, and moves the caret past it; in
	/// overwrite mode the same number of characters after the caret on its line is replaced.
	/// </summary>
	public void InsertText(string text)
	{
		if (IsReadOnly() || text == null)
		{
			return;
		}
		BeginUpdate();
		GetDocument().GetUndoStack().BeginBatch();
		try
		{
			if (selection.HasSelection())
			{
				DeleteSelection();
			}
			int offset = caret.GetOffset();
			int line = caret.GetLine();
			if (caret.GetCaretStyle() == IndentMode.Overwrite)
			{
				TextBlock block = GetDocument().GetLine(line);
				int replaced = Math.Min(text.Length, block.GetOffset() + block.GetTextLength() - offset);
				GetDocument().ReplaceText(offset, Math.Max(0, replaced), text);
			}
			else
			{
				GetDocument().Insert(offset, text);
			}
			caret.SetPosition(GetDocument().OffsetToPosition(offset + text.Length));
			SetDesiredColumn();
			if (text.IndexOf('\n') >= 0 || text.IndexOf('\r') >= 0)
			{
				GetDocument().RequestUpdate(new EditRequest(RangeKind.PositionToEnd, new CellPosition(0, line)));
			}
			else
			{
				GetDocument().RequestUpdate(new EditRequest(RangeKind.SingleLine, new CellPosition(0, line)));
			}
		}
		finally
		{
			GetDocument().GetUndoStack().EndBatch();
			EndUpdate();
		}
	}

	public void InsertChar(char ch) => InsertText(ch.ToString());

	public void OverwriteText(char ch)
	{
		IndentMode mode = caret.GetCaretStyle();
		caret.SetCaretStyleQuietly(IndentMode.Overwrite);
		InsertText(ch.ToString());
		caret.SetCaretStyleQuietly(mode);
	}

	/// <summary>
	/// Removes the selected text and leaves the caret where it began.
	/// </summary>
	public void DeleteSelection()
	{
		if (!selection.HasSelection() || IsReadOnly())
		{
			return;
		}
		CellPosition start = selection.GetStart() < selection.GetEnd() ? selection.GetStart() : selection.GetEnd();
		BeginUpdate();
		selection.DeleteSelection();
		caret.SetPosition(start);
		SetDesiredColumn();
		GetDocument().RequestUpdate(new EditRequest(RangeKind.WholeTextArea));
		EndUpdate();
	}

	public void SetSelectionActive(bool value)
	{
		if (!value)
		{
			ResetSelection(true);
		}
	}

	/// <summary>
	/// The bracket before or at the caret and the one matching it, or null where there is none or
	/// it is unmatched.
	/// </summary>
	public BracketPair GetMatchingBracket()
	{
		TextBuffer document = GetDocument();
		int offset = caret.GetOffset();
		for (int at = offset - 1; at <= offset; at++)
		{
			if (at < 0 || at >= document.GetLength())
			{
				continue;
			}
			char ch = document.GetCharAt(at);
			int kind = OpenBrackets.IndexOf(ch);
			if (kind >= 0)
			{
				int match = FindBracket(at, 1, ch, CloseBrackets[kind]);
				if (match >= 0)
				{
					return new BracketPair(document.OffsetToPosition(at), document.OffsetToPosition(match));
				}
			}
			kind = CloseBrackets.IndexOf(ch);
			if (kind >= 0)
			{
				int match = FindBracket(at, -1, ch, OpenBrackets[kind]);
				if (match >= 0)
				{
					return new BracketPair(document.OffsetToPosition(match), document.OffsetToPosition(at));
				}
			}
		}
		return null;
	}

	private const string OpenBrackets = "([{";
	private const string CloseBrackets = ")]}";

	private int FindBracket(int from, int step, char self, char other)
	{
		TextBuffer document = GetDocument();
		int depth = 0;
		for (int i = from; i >= 0 && i < document.GetLength(); i += step)
		{
			char ch = document.GetCharAt(i);
			if (ch == self)
			{
				depth++;
			}
			else if (ch == other && --depth == 0)
			{
				return i;
			}
		}
		return -1;
	}

	public void ResetSelection(bool update)
	{
		if (selection.HasSelection())
		{
			selection.ClearSelection();
			GetDocument().RequestUpdate(new EditRequest(RangeKind.WholeTextArea));
			if (update)
			{
				GetDocument().CommitUpdate();
			}
		}
	}

	/// <summary>
	/// Moves the caret to a position, extending the selection from the old caret when extend is
	/// set and clearing it otherwise.
	/// </summary>
	public void MoveCaret(CellPosition position, bool extend)
	{
		CellPosition old = caret.GetPosition();
		caret.SetPosition(position);
		if (extend)
		{
			selection.SetRange(old, caret.GetPosition(), false);
		}
		else
		{
			ResetSelection(true);
		}
	}

	#endregion

	#region Scrolling and repaint

	public void ScrollToCaret()
	{
		caret.FlushPendingRedraw();
		if (!autoScroll)
		{
			autoScroll = true;
			return;
		}
		int lineHeight = GetLineHeight();
		int visibleLine = GetDocument().GetVisibleLine(caret.GetLine());
		int caretTop = visibleLine * lineHeight;
		int height = GetTextArea().Height;
		Point position = scrollPosition;
		if (caretTop < position.Y)
		{
			position.Y = caretTop;
		}
		else if (height > lineHeight && caretTop + lineHeight > position.Y + height)
		{
			position.Y = caretTop + lineHeight - height;
		}
		int caretX = GetVisualColumn(caret.GetLine(), caret.GetColumn()) * GetCharWidth();
		int width = GetTextArea().Width;
		if (caretX < position.X)
		{
			position.X = Math.Max(0, caretX - width / 3);
		}
		else if (width > 0 && caretX + GetCharWidth() > position.X + width)
		{
			position.X = caretX + GetCharWidth() - width + width / 3;
		}
		SetScrollPosition(position);
		session.UpdateScrollBars();
	}

	/// <summary>
	/// Scrolls so a document line is the first one shown.
	/// </summary>
	public void ScrollTo(int line)
	{
		line = Math.Max(0, Math.Min(GetDocument().GetLineCount() - 1, line));
		SetScrollPosition(new Point(scrollPosition.X, GetDocument().GetVisibleLine(line) * GetLineHeight()));
		session.UpdateScrollBars();
	}

	/// <summary>
	/// Moves the caret to the start of a document line and shows it.
	/// </summary>
	public void GoToLine(int line)
	{
		line = Math.Max(0, Math.Min(GetDocument().GetLineCount() - 1, line));
		ResetSelection(true);
		caret.SetPosition(new CellPosition(0, line));
		ScrollToCaret();
	}

	public void InvalidateLine(int line)
	{
		if (line < 0 || line >= GetDocument().GetLineCount())
		{
			return;
		}
		int y = GetTextArea().Y + GetDocument().GetVisibleLine(line) * GetLineHeight() - scrollPosition.Y;
		Invalidate(new Rectangle(0, y, ClientSize.Width, GetLineHeight()));
	}

	public void UpdateLine(int line) => InvalidateLine(line);

	public void UpdateLine(int line, int begin, int end) => InvalidateLine(line);

	public void UpdateLines(int firstLine, int lastLine)
	{
		for (int line = Math.Min(firstLine, lastLine); line <= Math.Max(firstLine, lastLine); line++)
		{
			InvalidateLine(line);
		}
	}

	public void UpdateToEnd(int line)
	{
		if (line < 0)
		{
			line = 0;
		}
		int y = GetTextArea().Y + GetDocument().GetVisibleLine(Math.Min(line, Math.Max(0, GetDocument().GetLineCount() - 1))) * GetLineHeight() - scrollPosition.Y;
		Invalidate(new Rectangle(0, Math.Max(0, y), ClientSize.Width, Math.Max(0, ClientSize.Height - y)));
	}

	public void UpdateCanvas(IEditorCanvas margin)
	{
		Invalidate(GetMarginBounds(margin));
	}

	public void UpdateCaret() => caret.UpdateCaret();

	private void OnFoldingsChanged(object sender, EventArgs e)
	{
		caret.UpdateCaret();
		session.UpdateScrollBars();
		Invalidate();
	}

	#endregion

	#region Margins

	private static bool IsMarginVisible(IEditorCanvas margin)
	{
		LineNumberMargin numbers = margin as LineNumberMargin;
		if (numbers != null)
		{
			return numbers.IsVisible();
		}
		return ((FoldingMargin)margin).IsVisible();
	}

	private static int GetMarginWidth(IEditorCanvas margin)
	{
		LineNumberMargin numbers = margin as LineNumberMargin;
		if (numbers != null)
		{
			return numbers.GetSize().Width;
		}
		return ((FoldingMargin)margin).GetSize().Width;
	}

	private Rectangle GetMarginBounds(IEditorCanvas margin)
	{
		int left = 0;
		foreach (IEditorCanvas item in margins)
		{
			if (!IsMarginVisible(item))
			{
				continue;
			}
			int width = GetMarginWidth(item);
			if (item == margin)
			{
				return new Rectangle(left, 0, width, ClientSize.Height);
			}
			left += width;
		}
		return Rectangle.Empty;
	}

	private IEditorCanvas GetMarginAt(Point location)
	{
		foreach (IEditorCanvas margin in margins)
		{
			if (IsMarginVisible(margin) && GetMarginBounds(margin).Contains(location))
			{
				return margin;
			}
		}
		return null;
	}

	#endregion

	#region Painting

	protected override void OnPaintBackground(PaintEventArgs e)
	{
	}

	protected override void OnPaint(PaintEventArgs e)
	{
		Graphics g = e.Graphics;
		foreach (IEditorCanvas margin in margins)
		{
			if (IsMarginVisible(margin))
			{
				Rectangle bounds = GetMarginBounds(margin);
				margin.Invalidate(bounds);
				Rectangle clip = Rectangle.Intersect(bounds, e.ClipRectangle);
				margin.DrawArea(g, clip);
			}
		}
		Rectangle area = GetTextArea();
		TextEditorProperties properties = EditorSettings.GetProperties();
		Color background = Enabled ? properties.DefaultColor.BackgroundColor : SystemColors.InactiveBorder;
		g.FillRectangle(GraphicsCache.GetBrush(background), Rectangle.Intersect(area, e.ClipRectangle));
		g.SetClip(area);
		int lineHeight = GetLineHeight();
		int first = GetFirstVisibleLine();
		int lastVisible = GetDocument().GetVisibleLine(GetDocument().GetLineCount() - 1);
		for (int row = 0; row <= area.Height / lineHeight + 1 && first + row <= lastVisible; row++)
		{
			Rectangle lineRect = new Rectangle(area.X, area.Y + row * lineHeight - GetScrollOffset(), area.Width, lineHeight);
			if (!e.ClipRectangle.IntersectsWith(lineRect))
			{
				continue;
			}
			int line = GetDocument().GetLogicalLine(first + row);
			if (line >= 0 && line < GetDocument().GetLineCount())
			{
				PaintLine(g, line, lineRect);
			}
		}
		if (properties.ShowVerticalRuler)
		{
			int x = area.X + properties.VerticalRulerColumn * GetCharWidth() - scrollPosition.X;
			g.DrawLine(GraphicsCache.GetPen(properties.VRulerColor.Color), x, area.Top, x, area.Bottom);
		}
		caret.Draw(g);
		g.ResetClip();
	}

	/// <summary>
	/// Draws one document line: the caret-line or selection background, then the characters in the
	/// colours of the highlighter's runs (the default colour where the line has none), tabs expanded.
	/// </summary>
	private void PaintLine(Graphics g, int line, Rectangle lineRect)
	{
		TextEditorProperties properties = EditorSettings.GetProperties();
		TextBuffer document = GetDocument();
		TextBlock block = document.GetLine(line);
		string text = document.GetText(block.GetOffset(), block.GetTextLength());
		if (properties.LineViewerStyle == LineViewerStyle.FullRow && line == caret.GetLine())
		{
			g.FillRectangle(GraphicsCache.GetBrush(properties.CaretLineColor.Color), lineRect);
		}
		foreach (HighlightSpan span in document.GetMarkers().GetSpansInRange(block.GetOffset(), Math.Max(1, block.GetTextLength())))
		{
			// Marker spans shade the columns they cover, at least one cell on an empty line.
			int from = Math.Max(0, span.GetOffset() - block.GetOffset());
			int to = Math.Max(from + 1, Math.Min(block.GetTextLength(), span.GetOffset() + span.GetLength() - block.GetOffset()));
			int left = GetVisualColumn(line, from) * GetCharWidth() - scrollPosition.X;
			int right = GetVisualColumn(line, to) * GetCharWidth() - scrollPosition.X;
			if (to > block.GetTextLength())
			{
				right = left + GetCharWidth();
			}
			g.FillRectangle(GraphicsCache.GetBrush(span.GetColor()), new Rectangle(lineRect.X + left, lineRect.Y, right - left, lineRect.Height));
		}
		int selectionStart = -1;
		int selectionEnd = -1;
		if (selection.HasSelection())
		{
			selectionStart = Math.Min(selection.GetStartIndex(), selection.GetEndIndex()) - block.GetOffset();
			selectionEnd = Math.Max(selection.GetStartIndex(), selection.GetEndIndex()) - block.GetOffset();
		}
		Color[] colors = new Color[text.Length];
		bool[] bold = new bool[text.Length];
		Color defaultColor = properties.DefaultColor.Color;
		for (int i = 0; i < colors.Length; i++)
		{
			colors[i] = defaultColor;
		}
		List<StyledSpan> runs = block.GetRuns();
		if (runs != null)
		{
			int column = 0;
			foreach (StyledSpan run in runs)
			{
				for (int i = 0; i < run.GetLength() && column < colors.Length; i++, column++)
				{
					if (run.GetStyle() != null)
					{
						colors[column] = run.GetColor();
						bold[column] = run.IsBold();
					}
				}
			}
		}
		int cell = GetCharWidth();
		int tab = Math.Max(1, properties.TabIndent);
		int visual = 0;
		for (int i = 0; i < text.Length; )
		{
			bool selected = i >= selectionStart && i < selectionEnd;
			if (text[i] == '\t')
			{
				int next = (visual / tab + 1) * tab;
				Rectangle tabRect = new Rectangle(lineRect.X + visual * cell - scrollPosition.X, lineRect.Y, (next - visual) * cell, lineRect.Height);
				if (selected)
				{
					g.FillRectangle(GraphicsCache.GetBrush(properties.SelectionColor.BackgroundColor), tabRect);
				}
				if (properties.ShowTabs)
				{
					g.DrawString("\u00bb", GetTextFont(), GraphicsCache.GetBrush(properties.TabMarkersColor.Color), tabRect.X, tabRect.Y, textFormat);
				}
				visual = next;
				i++;
				continue;
			}
			int end = i + 1;
			while (end < text.Length && text[end] != '\t' && colors[end] == colors[i] && bold[end] == bold[i] && (end >= selectionStart && end < selectionEnd) == selected)
			{
				end++;
			}
			string chunk = text.Substring(i, end - i);
			Rectangle chunkRect = new Rectangle(lineRect.X + visual * cell - scrollPosition.X, lineRect.Y, chunk.Length * cell, lineRect.Height);
			if (chunkRect.Right >= lineRect.X && chunkRect.X <= lineRect.Right)
			{
				Color color = colors[i];
				if (selected)
				{
					g.FillRectangle(GraphicsCache.GetBrush(properties.SelectionColor.BackgroundColor), chunkRect);
					color = properties.SelectionColor.Color;
				}
				if (properties.ShowSpaces)
				{
					chunk = chunk.Replace(' ', '\u00b7');
				}
				// Each character goes in its own cell, so the caret and the selection line up with
				// the text whatever the font's own advances are.
				Font font = FontCache.GetFont(bold[i], false) ?? GetTextFont();
				for (int k = 0; k < chunk.Length; k++)
				{
					if (chunk[k] != ' ')
					{
						g.DrawString(chunk[k].ToString(), font, GraphicsCache.GetBrush(color), chunkRect.X + k * cell, chunkRect.Y, textFormat);
					}
				}
			}
			visual += chunk.Length;
			i = end;
		}
		if (selectionStart <= text.Length && selectionEnd > text.Length)
		{
			// The line break of a selection that continues on the next line is shown as one cell.
			g.FillRectangle(GraphicsCache.GetBrush(properties.SelectionColor.BackgroundColor), new Rectangle(lineRect.X + visual * cell - scrollPosition.X, lineRect.Y, cell, lineRect.Height));
		}
		if (properties.ShowEOLMarker && line < document.GetLineCount() - 1)
		{
			g.DrawString("\u00b6", GetTextFont(), GraphicsCache.GetBrush(properties.EOLMarkersColor.Color), lineRect.X + visual * cell - scrollPosition.X, lineRect.Y, textFormat);
		}
	}

	#endregion

	#region Input

	protected override bool IsInputKey(Keys keyData)
	{
		switch (keyData & Keys.KeyCode)
		{
			case Keys.Left:
			case Keys.Right:
			case Keys.Up:
			case Keys.Down:
			case Keys.Tab:
			case Keys.Enter:
			case Keys.Escape:
			case Keys.Home:
			case Keys.End:
			case Keys.PageUp:
			case Keys.PageDown:
				return true;
		}
		return base.IsInputKey(keyData);
	}

	/// <summary>
	/// Runs the action the key map binds to the key; returns false for an unbound key.
	/// </summary>
	public bool ExecuteKey(Keys keyData)
	{
		EditAction action = EditorSettings.GetStore().FindAction(keyData, Keys.None);
		if (action == null)
		{
			return false;
		}
		BeginUpdate();
		try
		{
			// An action that keeps the selection (a selecting move, copy) switches this off.
			autoClearSelection = true;
			action.Execute(this);
			if (autoClearSelection && selection.HasSelection())
			{
				ResetSelection(false);
			}
		}
		finally
		{
			EndUpdate();
		}
		return true;
	}

	protected override void OnKeyDown(KeyEventArgs e)
	{
		base.OnKeyDown(e);
		if (!e.Handled && ExecuteKey(e.KeyData))
		{
			e.Handled = true;
			e.SuppressKeyPress = true;
		}
	}

	protected override void OnKeyPress(KeyPressEventArgs e)
	{
		base.OnKeyPress(e);
		if (!e.Handled && !char.IsControl(e.KeyChar) && (ModifierKeys & (Keys.Control | Keys.Alt)) != Keys.Control)
		{
			InsertChar(e.KeyChar);
			e.Handled = true;
		}
	}

	protected override void OnMouseDown(MouseEventArgs e)
	{
		base.OnMouseDown(e);
		Focus();
		mousePosition = e.Location;
		IEditorCanvas margin = GetMarginAt(e.Location);
		if (margin != null)
		{
			pressedMargin = margin;
			margin.ProcessMouse(e.Location, e.Button);
			return;
		}
		ProcessTextMouseDown(e);
	}

	private void ProcessTextMouseDown(MouseEventArgs e)
	{
		if (e.Button != MouseButtons.Left)
		{
			return;
		}
		Point origin = GetTextOrigin();
		CellPosition position = GetLocationAtPoint(e.X - origin.X, e.Y - origin.Y);
		selection.SetMode(EditorCommand.Normal);
		bool extend = (ModifierKeys & Keys.Shift) != 0;
		if (e.Clicks == 2 && !extend)
		{
			SelectWordAt(position);
			return;
		}
		MoveCaret(position, extend);
		SetDesiredColumn();
		selecting = true;
	}

	protected override void OnMouseMove(MouseEventArgs e)
	{
		base.OnMouseMove(e);
		mousePosition = e.Location;
		if (selecting && e.Button == MouseButtons.Left)
		{
			Point origin = GetTextOrigin();
			CellPosition old = caret.GetPosition();
			CellPosition position = GetLocationAtPoint(e.X - origin.X, e.Y - origin.Y);
			if (position != old)
			{
				caret.SetPosition(position);
				selection.SetRange(old, caret.GetPosition(), false);
			}
		}
		Cursor = GetMarginAt(e.Location) != null ? Cursors.Default : Cursors.IBeam;
	}

	protected override void OnMouseUp(MouseEventArgs e)
	{
		base.OnMouseUp(e);
		selecting = false;
		if (pressedMargin != null)
		{
			pressedMargin.ProcessMouseRelease(e.Location, e.Button);
			pressedMargin = null;
		}
	}

	protected override void OnMouseWheel(MouseEventArgs e)
	{
		base.OnMouseWheel(e);
		SetScrollPosition(new Point(scrollPosition.X, scrollPosition.Y - e.Delta / 120 * 3 * GetLineHeight()));
		session.UpdateScrollBars();
	}

	private void SelectWordAt(CellPosition position)
	{
		TextBlock block = GetDocument().GetLine(position.Row);
		int start = Math.Min(position.Column, block.GetTextLength());
		int end = start;
		while (start > 0 && IsWordChar(GetDocument().GetCharAt(block.GetOffset() + start - 1)))
		{
			start--;
		}
		while (end < block.GetTextLength() && IsWordChar(GetDocument().GetCharAt(block.GetOffset() + end)))
		{
			end++;
		}
		caret.SetPosition(new CellPosition(end, position.Row));
		selection.SelectRange(new CellPosition(start, position.Row), new CellPosition(end, position.Row), false);
	}

	private static bool IsWordChar(char ch) => char.IsLetterOrDigit(ch) || ch == '_';

	protected override void OnGotFocus(EventArgs e)
	{
		base.OnGotFocus(e);
		Invalidate();
	}

	protected override void OnResize(EventArgs e)
	{
		base.OnResize(e);
		foreach (IEditorCanvas margin in margins)
		{
			margin.HandleEvent(e);
		}
		if (session != null)
		{
			session.UpdateScrollBars();
		}
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			host.GetDocument().GetFoldingManager().RemoveFoldingsChanged(new EventHandler(OnFoldingsChanged));
			caret.Dispose();
			selection.Dispose();
			lineNumberMargin.Dispose();
			textFormat.Dispose();
		}
		base.Dispose(disposing);
	}

	#endregion
}
