/*
 * Keeps a caret location for a text buffer, either as a bare CellPosition or, once a document is
 * present, as a marker created on a document line so the location moves with edits. SetPosition
 * and SetDocument both lead into Attach, which clamps the stored position into the document and
 * replaces the marker. After that, GetPosition reads the marker's bounds instead of the stored
 * field. Listeners subscribe through the Add/Remove pairs and are notified of document swaps and
 * single-line toggles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TextEditorPlus.Common;

using System.Windows.Forms;
using System.Drawing;

public sealed class CaretTracker
{
 private TextBuffer document;
 private CellPosition position;
 /// <summary>
 /// Null until Attach runs with a document; while it is set, it and not position is the
 /// authoritative location.
 /// </summary>
 private TextSegment attachedCursor;
 private EventHandler positionChanged;
 private EventHandler singleLineChanged;
 /// <summary>
 /// Chains to the three-argument constructor with singleLine set to true.
 /// </summary>
 public CaretTracker(TextBuffer document, CellPosition position) : this(document, position, true) { }
 private bool singleLine = true;
 public CaretTracker(TextBuffer document, CellPosition position, bool singleLine)
 {
 this.document = document;
 this.singleLine = singleLine;
 // Goes through SetPosition so that a non-null document gets its marker created immediately.
 SetPosition(position);
 }
 public TextBuffer GetDocument()
 {
 return (document);
 }
 public void SetDocument(TextBuffer value)
 {
 if (document != value)
 {
 // Before leaving the old document, the marker's current bounds are copied back into position, so
 // the caret keeps wherever edits had moved it; then the marker is dropped.
 if (GetAttachedCursor() != null)
 {
 position = GetAttachedCursor().GetBounds();
 SetAttachedCursor((TextSegment)null);
 }
 document = value;
 Attach();
 OnPositionChanged(EventArgs.Empty);
 }
 }
 private void Attach()
 {
 if (document != null)
 {
 // Clamps the row to the last line and the column to the line length: row 10 in a 4-line document
 // lands on row 3, and column 50 on a 12-character line lands on 12.
 TextBlock line = document.GetLine(Math.Max(0, Math.Min(position.RowIndex, document.GetLineCount() - 1)));
 SetAttachedCursor(line.CreateMarker(Math.Max(0, Math.Min(position.ColumnIndex, line.GetTextLength()))));
 GetAttachedCursor().SetAnnotation(EventKind.Caret);
 GetAttachedCursor().AddChanged(new EventHandler(OnAttachedCursorChanged));
 }
 }
 private void OnAttachedCursorChanged(object sender, System.EventArgs e)
 {
 // Any change to the marker removes this tracker from the document's bookmark collection.
 document.GetBookmarks().RemoveItem(this);
 }
 public TextSegment GetAttachedCursor()
 {
 return (attachedCursor);
 }
 private void SetAttachedCursor(TextSegment value)
 {
 attachedCursor = value;
 }
 public CellPosition GetPosition()
 {
 if (GetAttachedCursor() == null)
 {
 return (position);
 }
 return (GetAttachedCursor().GetBounds());
 }
 public void SetPosition(CellPosition value)
 {
 position = value;
 Attach();
 }
 public void AddPositionChanged(EventHandler value)
 {
 // Lock-free subscribe: it reads the delegate, builds the combined list and swaps it in only if no
 // other thread changed the field in the meantime; otherwise it retries with the newer value.
 EventHandler current = positionChanged;
 EventHandler previous;
 do
 {
 previous = current;
 EventHandler combined = (EventHandler)Delegate.Combine(previous, value);
 current = System.Threading.Interlocked.CompareExchange(ref this.positionChanged, combined, previous);
 }
 while (current != previous);
 }
 public void RemovePositionChanged(EventHandler value)
 {
 // Same retry loop as AddPositionChanged, removing the handler instead of adding it.
 EventHandler current = positionChanged;
 EventHandler previous;
 do
 {
 previous = current;
 EventHandler combined = (EventHandler)Delegate.Remove(previous, value);
 current = System.Threading.Interlocked.CompareExchange(ref this.positionChanged, combined, previous);
 }
 while (current != previous);
 }
 /// <param name="e"><see cref="EventArgs"/> that contains the event data.</param>
 protected void OnPositionChanged(EventArgs e)
 {
 positionChanged?.Invoke(this, e);
 }
 public bool GetSingleLine()
 {
 return singleLine;
 }
 public void SetSingleLine(bool value)
 {
 if (singleLine != value)
 {
 singleLine = value;
 // The redraw request and its commit happen before the event is raised, and only when a document
 // is attached.
 if (document != null)
 {
 document.RequestUpdate(new EditRequest(RangeKind.SingleLine, GetColumn()));
 document.CommitUpdate();
 }
 OnSingleLineChanged(EventArgs.Empty);
 }
 }
 public void AddSingleLineChanged(EventHandler value)
 {
 EventHandler current = singleLineChanged;
 EventHandler previous;
 do
 {
 previous = current;
 EventHandler combined = (EventHandler)Delegate.Combine(previous, value);
 current = System.Threading.Interlocked.CompareExchange(ref this.singleLineChanged, combined, previous);
 }
 while (current != previous);
 }
 public void RemoveSingleLineChanged(EventHandler value)
 {
 EventHandler current = singleLineChanged;
 EventHandler previous;
 do
 {
 previous = current;
 EventHandler combined = (EventHandler)Delegate.Remove(previous, value);
 current = System.Threading.Interlocked.CompareExchange(ref this.singleLineChanged, combined, previous);
 }
 while (current != previous);
 }
 /// <param name="e"><see cref="EventArgs"/> that contains the event data.</param>
 protected void OnSingleLineChanged(EventArgs e)
 {
 singleLineChanged?.Invoke(this, e);
 }
 public int GetColumn()
 {
 if (GetAttachedCursor() == null)
 {
 return (position.RowIndex);
 }
 return (GetAttachedCursor().Length());
 }
 public int GetRow()
 {
 if (GetAttachedCursor() == null)
 {
 return (position.ColumnIndex);
 }
 return (GetAttachedCursor().GetOffset());
 }
 public bool IsDraggable()
 {
 return (true);
 }
 public bool IsToggleable()
 {
 return (true);
 }
 public bool HandleMouseDown(Control control, MouseEventArgs e)
 {
 // IsDraggable always returns true, so any left click is handled: the tracker is removed from the
 // document's bookmarks, and true tells the caller the click was consumed.
 if (e.Button == MouseButtons.Left && IsDraggable())
 {
 document.GetBookmarks().RemoveItem(this);
 return (true);
 }
 return (false);
 }
 public void PaintCaret(PaintContext context, Graphics graphics, Point location)
 {
 // Only the vertical coordinate of the location is used; the horizontal one is ignored.
 context.DrawLineMark(graphics, location.Y, singleLine);
 }
}
