/*
 * Draws a folding gutter beside an editor and toggles folds when it is clicked. DrawArea walks the
 * visible rows and maps each one to a logical document line. DrawFoldingLine then chooses a marker
 * box, a connecting line or an end tick from the foldings that start on, contain or end on that
 * line. ProcessMouse flips the pinned state of the foldings that start at the clicked line.
 * ProcessMouseRelease and HandleEvent set and clear hoverLine, which drawing reads to pick the
 * highlight colour. Three handler lists are kept with lock-free add and remove, so subscribers can
 * change from any thread.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

public sealed class FoldingMargin : IEditorCanvas
{
  private EditorPaintHandler paintHandler;

  private EditorMouseHandler mouseDownHandler;

  private EditorMouseHandler mouseReleaseHandler;

  private EventHandler leaveHandler;

  /// <summary>
  /// Document line whose foldings are drawn highlighted, with -1 meaning none. ProcessMouseRelease
  /// sets it and HandleEvent clears it.
  /// </summary>
  private int hoverLine;

  private Rectangle bounds;

  private readonly EditorContext context;

  private Cursor cursor;

  public FoldingMargin(EditorContext editorContext)
  {
    context = editorContext;
    hoverLine = -1;
    cursor = Cursors.Default;
  }

  /// <summary>
  /// Reads the list, builds a combined copy and swaps it in only if the field still holds what was
  /// read. Otherwise it retries with the newer list, so concurrent adds are not lost. The other add
  /// and remove methods follow the same loop.
  /// </summary>
  public void AddPaint(EditorPaintHandler handler)
  {
    EditorPaintHandler current = paintHandler;
    EditorPaintHandler previous;
    do
    {
      previous = current;
      EditorPaintHandler value = (EditorPaintHandler)Delegate.Combine(previous, handler);
      current = Interlocked.CompareExchange(ref paintHandler, value, previous);
    }
    while ((object)current != previous);
  }

  public void RemovePaint(EditorPaintHandler handler)
  {
    EditorPaintHandler current = paintHandler;
    EditorPaintHandler previous;
    do
    {
      previous = current;
      EditorPaintHandler value = (EditorPaintHandler)Delegate.Remove(previous, handler);
      current = Interlocked.CompareExchange(ref paintHandler, value, previous);
    }
    while ((object)current != previous);
  }

  public void AddMouse(EditorMouseHandler handler)
  {
    EditorMouseHandler current = mouseDownHandler;
    EditorMouseHandler previous;
    do
    {
      previous = current;
      EditorMouseHandler value = (EditorMouseHandler)Delegate.Combine(previous, handler);
      current = Interlocked.CompareExchange(ref mouseDownHandler, value, previous);
    }
    while ((object)current != previous);
  }

  public void RemoveMouse(EditorMouseHandler handler)
  {
    EditorMouseHandler current = mouseDownHandler;
    EditorMouseHandler previous;
    do
    {
      previous = current;
      EditorMouseHandler value = (EditorMouseHandler)Delegate.Remove(previous, handler);
      current = Interlocked.CompareExchange(ref mouseDownHandler, value, previous);
    }
    while ((object)current != previous);
  }

  /// <summary>
  /// Adds to the list that ProcessMouseRelease invokes, not the one ProcessMouse invokes.
  /// </summary>
  public void FireMouseDown(EditorMouseHandler handler)
  {
    EditorMouseHandler current = mouseReleaseHandler;
    EditorMouseHandler previous;
    do
    {
      previous = current;
      EditorMouseHandler value = (EditorMouseHandler)Delegate.Combine(previous, handler);
      current = Interlocked.CompareExchange(ref mouseReleaseHandler, value, previous);
    }
    while ((object)current != previous);
  }

  /// <summary>
  /// Removes from the same list that FireMouseDown adds to.
  /// </summary>
  public void FireMouseUp(EditorMouseHandler handler)
  {
    EditorMouseHandler current = mouseReleaseHandler;
    EditorMouseHandler previous;
    do
    {
      previous = current;
      EditorMouseHandler value = (EditorMouseHandler)Delegate.Remove(previous, handler);
      current = Interlocked.CompareExchange(ref mouseReleaseHandler, value, previous);
    }
    while ((object)current != previous);
  }

  /// <summary>
  /// Manages the list that HandleEvent invokes.
  /// </summary>
  public void AddResize(EventHandler handler)
  {
    EventHandler current = leaveHandler;
    EventHandler previous;
    do
    {
      previous = current;
      EventHandler value = (EventHandler)Delegate.Combine(previous, handler);
      current = Interlocked.CompareExchange(ref leaveHandler, value, previous);
    }
    while ((object)current != previous);
  }

  public void RemoveResize(EventHandler handler)
  {
    EventHandler current = leaveHandler;
    EventHandler previous;
    do
    {
      previous = current;
      EventHandler value = (EventHandler)Delegate.Remove(previous, handler);
      current = Interlocked.CompareExchange(ref leaveHandler, value, previous);
    }
    while ((object)current != previous);
  }

  public Rectangle GetBounds()
  {
    return bounds;
  }

  /// <summary>
  /// Only stores the new bounds; no repaint is requested here.
  /// </summary>
  public void Invalidate(Rectangle newBounds)
  {
    bounds = newBounds;
  }

  public EditorContext GetContext()
  {
    return context;
  }

  public Cursor GetCursor()
  {
    return cursor;
  }

  public void SetCursor(Cursor newCursor)
  {
    cursor = newCursor;
  }

  public Size GetSize()
  {
    return new Size(GetContext().GetLineHeight(), -1);
  }

  public bool IsVisible()
  {
    return EditorSettings.GetProperties().EnableFolding;
  }

  public void DrawArea(Graphics graphics, Rectangle rect)
  {
    // Subscribers paint first, so the gutter background drawn below covers them wherever rows
    // intersect rect.
    paintHandler?.Invoke(this, graphics, rect);
    if (rect.Width > 0 && rect.Height > 0)
    {
      CellStyle lineNumberStyle = EditorSettings.GetProperties().LineNumbersColor;
      // The row count covers the bounds plus the scrolled-off part of the first row. Height 100,
      // offset 5 and line height 16 give 105 / 16 + 1 = 7 rows, with row i starting at Top + 16 i
      // - 5.
      for (int i = 0; i < (GetBounds().Height + GetContext().GetScrollOffset()) / GetContext().GetLineHeight() + 1; i++)
      {
        Rectangle lineRect = new Rectangle(GetBounds().X, GetBounds().Top + i * GetContext().GetLineHeight() - GetContext().GetScrollOffset(), GetBounds().Width, GetContext().GetLineHeight());
        if (!rect.IntersectsWith(lineRect))
        {
          continue;
        }
        // Both branches fill the same background, grey when the editor is disabled; line numbers
        // add only a dashed separator on the left edge.
        if (EditorSettings.GetProperties().ShowLineNumbers)
        {
          graphics.FillRectangle(GraphicsCache.GetBrush(GetContext().Enabled ? lineNumberStyle.BackgroundColor : SystemColors.InactiveBorder), lineRect);
          graphics.DrawLine(GraphicsCache.GetDashedPen(lineNumberStyle.Color), GetBounds().X, lineRect.Y, GetBounds().X, lineRect.Bottom);
        }
        else
        {
          graphics.FillRectangle(GraphicsCache.GetBrush(GetContext().Enabled ? lineNumberStyle.BackgroundColor : SystemColors.InactiveBorder), lineRect);
        }
        // The visual row is mapped to a logical line, so rows past the end of the document are
        // left blank.
        int line = GetContext().GetDocument().GetLogicalLine(GetContext().GetFirstVisibleLine() + i);
        if (line < GetContext().GetDocument().GetLineCount())
        {
          DrawFoldingLine(graphics, line, lineRect);
        }
      }
    }
  }

  /// <summary>
  /// True when any folding in the list starts at hoverLine; a null or empty list gives false.
  /// </summary>
  private bool IsHighlighted(List<TextRange> foldings)
  {
    if (foldings != null)
    {
      for (int i = 0; i < foldings.Count; i++)
      {
        if (hoverLine == foldings[i].GetStartLine())
        {
          return true;
        }
      }
    }
    return false;
  }

  private void DrawFoldingLine(Graphics graphics, int line, Rectangle lineRect)
  {
    // The marker side is 57% of the line height, rounded, then made even so that it centres.
    // Height 16 gives 9.12, rounded to 9 and reduced to 8, with markerTop 4 pixels below the row
    // top.
    int markerSize = (int)Math.Round(GetContext().GetLineHeight() * 0.57f);
    markerSize -= markerSize % 2;
    int markerTop = lineRect.Y + (lineRect.Height - markerSize) / 2;
    int centerX = lineRect.X + (lineRect.Width - markerSize) / 2 + markerSize / 2;
    CellStyle foldLineStyle = EditorSettings.GetProperties().FoldLineColor;
    CellStyle selectedStyle = EditorSettings.GetProperties().SelectedFoldLineColor;
    List<TextRange> startFoldings = GetContext().GetDocument().GetFoldings().GetFoldingsStartingAt(line);
    List<TextRange> containingFoldings = GetContext().GetDocument().GetFoldings().GetFoldingsContaining(line);
    List<TextRange> endFoldings = GetContext().GetDocument().GetFoldings().GetFoldingsEndingAt(line);
    bool isStart = startFoldings.Count > 0;
    bool isInside = containingFoldings.Count > 0;
    bool isEnd = endFoldings.Count > 0;
    bool isStartSelected = IsHighlighted(startFoldings);
    bool isInsideSelected = IsHighlighted(containingFoldings);
    bool isEndSelected = IsHighlighted(endFoldings);
    if (isStart)
    {
      // Any pinned folding closes the marker. continuesBelow is overwritten by each unpinned
      // folding, so the last one listed decides.
      bool isOpen = true;
      bool continuesBelow = false;
      foreach (TextRange folding in startFoldings)
      {
        if (folding.IsPinned())
        {
          isOpen = false;
        }
        else
        {
          continuesBelow = folding.GetEndLine() > folding.GetStartLine();
        }
      }
      // An unpinned multi-line folding that ends here also needs the line from the row top down to
      // the marker.
      bool openEndsHere = false;
      foreach (TextRange folding in endFoldings)
      {
        if (folding.GetEndLine() > folding.GetStartLine() && !folding.IsPinned())
        {
          openEndsHere = true;
        }
      }
      DrawFoldMarker(graphics, new RectangleF(lineRect.X + (lineRect.Width - markerSize) / 2, markerTop, markerSize, markerSize), isOpen, isStartSelected);
      if (isInside || openEndsHere)
      {
        graphics.DrawLine(GraphicsCache.GetPen(isInsideSelected ? selectedStyle.Color : foldLineStyle.Color), centerX, lineRect.Top, centerX, markerTop - 1);
      }
      // The line below the marker stays highlighted when the hovered folding starts here and is
      // open, or when an ending or enclosing folding is hovered.
      if (isInside || continuesBelow)
      {
        graphics.DrawLine(GraphicsCache.GetPen((isEndSelected || (isStartSelected && isOpen) || isInsideSelected) ? selectedStyle.Color : foldLineStyle.Color), centerX, markerTop + markerSize + 1, centerX, lineRect.Bottom);
      }
    }
    else if (isEnd)
    {
      // An end-only row draws an L: a vertical stroke from the top to the middle and a tick out to
      // where the right edge of a marker would sit. The stroke continues down if an outer folding
      // still encloses the line.
      int middleY = lineRect.Top + lineRect.Height / 2;
      graphics.DrawLine(GraphicsCache.GetPen(isEndSelected ? selectedStyle.Color : foldLineStyle.Color), centerX, middleY, centerX + markerSize / 2, middleY);
      graphics.DrawLine(GraphicsCache.GetPen((isInsideSelected || isEndSelected) ? selectedStyle.Color : foldLineStyle.Color), centerX, lineRect.Top, centerX, middleY);
      if (isInside)
      {
        graphics.DrawLine(GraphicsCache.GetPen(isInsideSelected ? selectedStyle.Color : foldLineStyle.Color), centerX, middleY + 1, centerX, lineRect.Bottom);
      }
    }
    else if (isInside)
    {
      // Rows inside a folding that neither start nor end one get a full-height vertical line.
      graphics.DrawLine(GraphicsCache.GetPen(isInsideSelected ? selectedStyle.Color : foldLineStyle.Color), centerX, lineRect.Top, centerX, lineRect.Bottom);
    }
  }

  /// <summary>
  /// Updates the hover line under the pointer. Y 40 with scroll 8 and line height 16 gives visual
  /// row 3, which is then mapped to a logical line. It repaints only when hoverLine changes.
  /// </summary>
  public void ProcessMouseRelease(Point location, MouseButtons buttons)
  {
    mouseReleaseHandler?.Invoke(this, location, buttons);
    bool enableFolding = EditorSettings.GetProperties().EnableFolding;
    int visibleLine = (location.Y + GetContext().GetScrollPosition().Y) / GetContext().GetLineHeight();
    int line = GetContext().GetDocument().GetLogicalLine(visibleLine);
    // The last line and negative lines are ignored, as is everything when folding is disabled;
    // hoverLine then keeps its old value.
    if (!enableFolding || line < 0 || line + 1 >= GetContext().GetDocument().GetLineCount())
    {
      return;
    }
    List<TextRange> foldings = GetContext().GetDocument().GetFoldings().GetFoldingsStartingAt(line);
    int previousHoverLine = hoverLine;
    if (foldings.Count > 0)
    {
      hoverLine = line;
    }
    else
    {
      hoverLine = -1;
    }
    if (previousHoverLine != hoverLine)
    {
      GetContext().UpdateCanvas(this);
    }
  }

  public void ProcessMouse(Point location, MouseButtons buttons)
  {
    mouseDownHandler?.Invoke(this, location, buttons);
    bool enableFolding = EditorSettings.GetProperties().EnableFolding;
    int visibleLine = (location.Y + GetContext().GetScrollPosition().Y) / GetContext().GetLineHeight();
    int line = GetContext().GetDocument().GetLogicalLine(visibleLine);
    // Focus is taken before the guard, so any click on the margin focuses the editor even when
    // nothing toggles.
    GetContext().Focus();
    if (!enableFolding || line < 0 || line + 1 >= GetContext().GetDocument().GetLineCount())
    {
      return;
    }
    // Each folding starting at the line flips independently, and the change event is raised even
    // when the list is empty.
    foreach (TextRange item in GetContext().GetDocument().GetFoldings().GetFoldingsStartingAt(line))
    {
      item.SetPinned(!item.IsPinned());
    }
    GetContext().GetDocument().GetFoldings().RaiseFoldingsChanged(EventArgs.Empty);
  }

  /// <summary>
  /// Runs subscribers, then clears the hover and repaints only if a line was highlighted.
  /// </summary>
  public void HandleEvent(EventArgs e)
  {
    leaveHandler?.Invoke(this, e);
    if (hoverLine != -1)
    {
      hoverLine = -1;
      GetContext().UpdateCanvas(this);
    }
  }

  private void DrawFoldMarker(Graphics graphics, RectangleF rect, bool isOpen, bool isSelected)
  {
    CellStyle markerStyle = EditorSettings.GetProperties().FoldMarkerColor;
    CellStyle foldLineStyle = EditorSettings.GetProperties().FoldLineColor;
    CellStyle selectedStyle = EditorSettings.GetProperties().SelectedFoldLineColor;
    Rectangle box = new Rectangle((int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height);
    graphics.FillRectangle(GraphicsCache.GetBrush(markerStyle.BackgroundColor), box);
    graphics.DrawRectangle(GraphicsCache.GetPen(isSelected ? selectedStyle.Color : foldLineStyle.Color), box);
    // For an 8-pixel marker, padding is round(1) + 1 = 2 and middle is 4, so the minus runs from
    // x+2 to x+6 at y+4. A closed marker adds the vertical stroke at x+4 to form a plus.
    int padding = (int)Math.Round(rect.Height / 8d) + 1;
    int middle = box.Height / 2 + box.Height % 2;
    graphics.DrawLine(GraphicsCache.GetPen(markerStyle.Color), rect.X + padding, rect.Y + middle, rect.X + rect.Width - padding, rect.Y + middle);
    if (!isOpen)
    {
      graphics.DrawLine(GraphicsCache.GetPen(markerStyle.Color), rect.X + middle, rect.Y + padding, rect.X + middle, rect.Y + rect.Height - padding);
    }
  }
}
