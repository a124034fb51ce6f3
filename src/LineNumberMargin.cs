/*
 * Draws line numbers beside an editor and turns clicks on them into whole-line selections, reading
 * document, caret, selection and scroll state through the shared EditorContext. Four delegate
 * fields hold subscribers: paint handlers run at the start of DrawArea, mouse-down handlers at the
 * start of ProcessMouse, release handlers in ProcessMouseRelease and resize handlers in
 * HandleEvent. The rectangle stored by Invalidate is the area DrawArea paints. The margin owns its
 * cloned StringFormat and frees it in Dispose.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

public sealed class LineNumberMargin : IEditorCanvas, IDisposable
{
  private EditorPaintHandler paintHandler;
  /// <summary>
  /// Managed by AddMouse and RemoveMouse and invoked by ProcessMouse.
  /// </summary>
  private EditorMouseHandler mouseDownHandler;
  /// <summary>
  /// FireMouseDown adds to this list and FireMouseUp removes from it; ProcessMouseRelease invokes
  /// it.
  /// </summary>
  private EditorMouseHandler mouseUpHandler;
  private EventHandler resizeHandler;
  private Rectangle bounds;
  private readonly EditorContext context;
  /// <summary>
  /// Cloned so the alignment and flags set in the constructor apply only to this margin's own
  /// instance, which Dispose releases.
  /// </summary>
  private StringFormat stringFormat = (StringFormat) StringFormat.GenericTypographic.Clone();
  private Cursor cursor = Cursors.Default;

  public LineNumberMargin(EditorContext context)
  {
    this.context = context;
    // Far alignment puts each number at the bottom of its row; NoWrap and NoClip keep a wide
    // number on one line even past the margin edge.
    this.stringFormat.LineAlignment = StringAlignment.Far;
    this.stringFormat.FormatFlags = StringFormatFlags.FitBlackBox | StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoWrap | StringFormatFlags.NoClip;
  }

  public void AddPaint(EditorPaintHandler handler)
  {
    // Lock-free update: take a snapshot of the field, build the combined delegate, and store it
    // only if the field still holds the snapshot; otherwise CompareExchange returns the newer
    // value and the loop retries, so concurrent adds and removes are not lost. The other add and
    // remove methods repeat this loop.
    EditorPaintHandler current = this.paintHandler;
    EditorPaintHandler previous;
    do
    {
      previous = current;
      EditorPaintHandler combined = (EditorPaintHandler) Delegate.Combine(previous, handler);
      current = Interlocked.CompareExchange(ref this.paintHandler, combined, previous);
    }
    while ((object) current != (object) previous);
  }

  public void RemovePaint(EditorPaintHandler handler)
  {
    EditorPaintHandler current = this.paintHandler;
    EditorPaintHandler previous;
    do
    {
      previous = current;
      // Removing the only handler leaves null; removing one that is not subscribed leaves the list
      // unchanged.
      EditorPaintHandler remaining = (EditorPaintHandler) Delegate.Remove(previous, handler);
      current = Interlocked.CompareExchange(ref this.paintHandler, remaining, previous);
    }
    while ((object) current != (object) previous);
  }

  public void AddMouse(EditorMouseHandler handler)
  {
    EditorMouseHandler current = this.mouseDownHandler;
    EditorMouseHandler previous;
    do
    {
      previous = current;
      EditorMouseHandler combined = (EditorMouseHandler) Delegate.Combine(previous, handler);
      current = Interlocked.CompareExchange(ref this.mouseDownHandler, combined, previous);
    }
    while ((object) current != (object) previous);
  }

  public void RemoveMouse(EditorMouseHandler handler)
  {
    EditorMouseHandler current = this.mouseDownHandler;
    EditorMouseHandler previous;
    do
    {
      previous = current;
      EditorMouseHandler remaining = (EditorMouseHandler) Delegate.Remove(previous, handler);
      current = Interlocked.CompareExchange(ref this.mouseDownHandler, remaining, previous);
    }
    while ((object) current != (object) previous);
  }

  /// <summary>
  /// Adds the handler to the release list used by ProcessMouseRelease, not to the list ProcessMouse
  /// invokes.
  /// </summary>
  public void FireMouseDown(EditorMouseHandler handler)
  {
    EditorMouseHandler current = this.mouseUpHandler;
    EditorMouseHandler previous;
    do
    {
      previous = current;
      EditorMouseHandler combined = (EditorMouseHandler) Delegate.Combine(previous, handler);
      current = Interlocked.CompareExchange(ref this.mouseUpHandler, combined, previous);
    }
    while ((object) current != (object) previous);
  }

  /// <summary>
  /// Removes a handler from that same release list.
  /// </summary>
  public void FireMouseUp(EditorMouseHandler handler)
  {
    EditorMouseHandler current = this.mouseUpHandler;
    EditorMouseHandler previous;
    do
    {
      previous = current;
      EditorMouseHandler remaining = (EditorMouseHandler) Delegate.Remove(previous, handler);
      current = Interlocked.CompareExchange(ref this.mouseUpHandler, remaining, previous);
    }
    while ((object) current != (object) previous);
  }

  public void AddResize(EventHandler handler)
  {
    EventHandler current = this.resizeHandler;
    EventHandler previous;
    do
    {
      previous = current;
      EventHandler combined = (EventHandler) Delegate.Combine(previous, handler);
      current = Interlocked.CompareExchange(ref this.resizeHandler, combined, previous);
    }
    while ((object) current != (object) previous);
  }

  public void RemoveResize(EventHandler handler)
  {
    EventHandler current = this.resizeHandler;
    EventHandler previous;
    do
    {
      previous = current;
      EventHandler remaining = (EventHandler) Delegate.Remove(previous, handler);
      current = Interlocked.CompareExchange(ref this.resizeHandler, remaining, previous);
    }
    while ((object) current != (object) previous);
  }

  public Rectangle GetBounds() => this.bounds;

  /// <summary>
  /// Only records the rectangle; nothing is repainted here.
  /// </summary>
  public void Invalidate(Rectangle value) => this.bounds = value;

  public EditorContext GetContext()
  {
    return this.context;
  }

  public Cursor GetCursor() => this.cursor;

  public void SetCursor(Cursor value) => this.cursor = value;

  /// <summary>
  /// Width is the character width times the digit count of the line count, minimum 3: 12,345 lines
  /// give Log10 ≈ 4.09, so 5 digits; 50 lines give 2, raised to 3.
  /// </summary>
  public Size GetSize() => new Size(this.GetContext().GetCharWidth() * Math.Max(3, (int) Math.Log10((double) this.GetContext().GetDocument().GetLineCount()) + 1), -1);

  public bool IsVisible() => EditorSettings.GetProperties().ShowLineNumbers;

  public void Dispose() => this.stringFormat.Dispose();

  public void DrawArea(Graphics graphics, Rectangle clip)
  {
    // A local copy means a concurrent RemovePaint between the null test and the call cannot leave
    // it null; handlers run even when the clip is empty.
    EditorPaintHandler handler = this.paintHandler;
    if (handler != null)
      handler(this, graphics, clip);
    if (clip.Width <= 0 || clip.Height <= 0)
      return;
    CellStyle style = EditorSettings.GetProperties().LineNumbersColor;
    int lineHeight = this.GetContext().GetLineHeight();
    // A disabled editor uses the system inactive-border brush instead of the configured
    // background.
    Brush backBrush = this.GetContext().Enabled ? (Brush) GraphicsCache.GetBrush(style.BackgroundColor) : SystemBrushes.InactiveBorder;
    Brush textBrush = (Brush) GraphicsCache.GetBrush(style.Color);
    // Rows drawn are (height + scroll) / lineHeight + 1: with height 100, scroll 15 and line
    // height 20 that is 6 rows, and row 0 starts 15 pixels above the top, so partly scrolled lines
    // still show.
    for (int row = 0; row < (this.GetBounds().Height + this.GetContext().GetScrollOffset()) / lineHeight + 1; ++row)
    {
      Rectangle area = this.GetBounds();
      int top = area.Y + lineHeight * row - this.GetContext().GetScrollOffset();
      Rectangle rect = new Rectangle(area.X, top, area.Width, lineHeight);
      // Rows outside the clip are skipped without filling.
      if (!clip.IntersectsWith(rect))
        continue;
      graphics.FillRectangle(backBrush, rect);
      // The row is added to the first visible line's visible index and mapped back to a logical
      // line, whose 1-based number is drawn.
      int line = this.GetContext().GetDocument().GetLogicalLine(this.GetContext().GetDocument().GetVisibleLine(this.GetContext().GetFirstVisibleLogicalLine()) + row);
      // Rows past the last line keep their background but get no number.
      if (line < this.GetContext().GetDocument().GetLineCount())
        graphics.DrawString((line + 1).ToString(), FontCache.GetFont(style.Bold, style.Italic), textBrush, (RectangleF) rect, this.stringFormat);
    }
  }

  public void ProcessMouse(Point location, MouseButtons buttons)
  {
    EditorMouseHandler handler = this.mouseDownHandler;
    if (handler != null)
      handler(this, location, buttons);
    // The mode switches to line selection before the range check, so even a click below the last
    // line changes it.
    this.GetContext().GetSelection().SetMode(EditorCommand.Lines);
    CellPosition anchor;
    int row = this.GetContext().GetLineAtClientY(location.Y);
    bool altPressed = (Control.ModifierKeys & Keys.Alt) != 0;
    if (row < 0 || row >= this.GetContext().GetDocument().GetLineCount())
      return;
    if ((Control.ModifierKeys & Keys.Shift) != 0)
    {
      // When HasSelection() is true or the click is on the caret's row, the click is passed on as an
      // ordinary mouse event instead.
      if (!this.GetContext().GetSelection().HasSelection() && row != this.GetContext().GetCaret().GetCaretPosition().Row)
      {
        // Extending downward ends at column 0 of the next line so the clicked line is wholly
        // included; the last line has no next line, so the end is one past its text length.
        if (row >= this.GetContext().GetCaret().GetCaretPosition().Row)
        {
          anchor = this.GetContext().GetCaret().GetCaretPosition();
          if (row < this.GetContext().GetDocument().GetLineCount() - 1)
          {
            this.GetContext().GetSelection().SelectRange(anchor, new CellPosition(0, row + 1), altPressed);
            this.GetContext().GetCaret().SetCaretPosition(new CellPosition(0, row + 1));
          }
          else
          {
            this.GetContext().GetSelection().SelectRange(anchor, new CellPosition(this.GetContext().GetDocument().GetLine(row).GetTextLength() + 1, row), altPressed);
            this.GetContext().GetCaret().SetCaretPosition(new CellPosition(this.GetContext().GetDocument().GetLine(row).GetTextLength() + 1, row));
          }
        }
        else
        {
          anchor = this.GetContext().GetCaret().GetCaretPosition();
          // Extending upward stops at the start of the clicked line, with the caret there.
          this.GetContext().GetSelection().SelectRange(anchor, new CellPosition(0, row), altPressed);
          this.GetContext().GetCaret().SetCaretPosition(new CellPosition(0, row));
        }
      }
      else
      {
        MouseEventArgs args = new MouseEventArgs(buttons, 1, location.X, location.Y, 0);
        this.GetContext().RaiseMouseDown(args);
        return;
      }
    }
    else
    {
      this.GetContext().SetMousePosition(location);
      anchor = new CellPosition(0, row);
      // A plain click selects the clicked line: on row 4 of 10 lines it selects column 0 row 4 to
      // column 0 row 5 and moves the caret there; on the last row it ends one column past the
      // text.
      if (row < this.GetContext().GetDocument().GetLineCount() - 1)
      {
        this.GetContext().GetSelection().SelectRange(anchor, new CellPosition(anchor.Column, anchor.Row + 1), altPressed);
        this.GetContext().GetCaret().SetCaretPosition(new CellPosition(anchor.Column, anchor.Row + 1));
      }
      else
      {
        this.GetContext().GetSelection().SelectRange(new CellPosition(0, row), new CellPosition(this.GetContext().GetDocument().GetLine(row).GetTextLength() + 1, anchor.Row), altPressed);
        this.GetContext().GetCaret().SetCaretPosition(new CellPosition(this.GetContext().GetDocument().GetLine(row).GetTextLength() + 1, anchor.Row));
      }
    }
  }

  public void ProcessMouseRelease(Point location, MouseButtons buttons)
  {
    // Release only notifies subscribers; the selection is left unchanged.
    EditorMouseHandler handler = this.mouseUpHandler;
    if (handler == null)
      return;
    handler(this, location, buttons);
  }

  public void HandleEvent(EventArgs args)
  {
    // Subscribers receive this margin as sender and the arguments unchanged.
    EventHandler handler = this.resizeHandler;
    if (handler == null)
      return;
    handler((object) this, args);
  }
}
