/*
 * Keeps a text editor's caret as a line and column, clamps it to the document and shows it on
 * screen through one of two renderers: the User32 system caret, or on Unix a timer-blinked
 * rectangle that the editor paints itself. Every position setter runs a clamp, then UpdateCaret,
 * then OnPositionChanged, which holds its notification back until the host's update commits. Focus
 * events decide whether the caret exists: gaining focus creates it and losing focus destroys it.
 * Redraws asked for while hidden or mid-update are recorded for FlushPendingRedraw. Changing the
 * style rebuilds the caret at the new size.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using TextEditorPlus.Document;

/// <summary>
/// Represents a caret within a text editor
/// </summary>
public sealed partial class CaretController : IDisposable
{
    private int line;
    private int column;
    private IndentMode caretStyle;
    /// <summary>
    /// Static, so one created-or-not flag is shared by every CaretController instance rather than
    /// kept per editor.
    /// </summary>
    private static bool caretCreated;
    private EditorContext editor;
    private CaretRenderer renderer;
    /// <summary>
    /// Set when UpdateCaret was skipped because the caret was hidden or the host was updating;
    /// FlushPendingRedraw replays that update.
    /// </summary>
    private bool pendingRedraw;
    /// <summary>
    /// True while this controller is subscribed to the document's update-committed event, so a
    /// burst of moves during one update subscribes only once.
    /// </summary>
    private bool firePositionChangedAfterUpdate;
    private EventHandler positionChanged;
    private EventHandler caretReset;
    private int caretWidth;
    /// <summary>
    /// Starts hidden until the editor gets focus; OnGotFocus and OnLostFocus flip it.
    /// </summary>
    private bool hidden = true;
    /// <summary>
    /// Last screen point of the caret; the negative X of the initial value tells EnsureCaretCreated
    /// to compute a point before showing.
    /// </summary>
    private Point currentPos = new Point(-1, -1);
    /// <summary>
    /// Line seen by the previous UpdateCaret, used to repaint both the old and the new line when
    /// the caret moves between lines; -1 at first.
    /// </summary>
    private int oldLine = -1;

    public CaretController(EditorContext editor)
    {
        this.editor = editor;
        editor.GotFocus += OnGotFocus;
        editor.LostFocus += OnLostFocus;
        // Unix gets the emulated renderer, which the editor paints during its own drawing; other
        // platforms use the User32 caret calls.
        if (Environment.OSVersion.Platform == PlatformID.Unix)
        {
            renderer = new TimerCaretRenderer(this);
        }
        else
        {
            renderer = new NativeCaretRenderer(this);
        }
    }

    public void AddPositionChanged(EventHandler handler) => positionChanged += handler;
    public void RemovePositionChanged(EventHandler handler) => positionChanged -= handler;
    public void AddCaretReset(EventHandler handler) => caretReset += handler;
    public void RemoveCaretReset(EventHandler handler) => caretReset -= handler;

    public int GetCaretWidth() => caretWidth;
    public void SetCaretWidth(int value) => caretWidth = value;

    public IndentMode GetCaretStyle() => caretStyle;
    /// <summary>
    /// Raises the reset event, which destroys and recreates the caret so its width follows the new
    /// style.
    /// </summary>
    public void SetCaretStyle(IndentMode style)
    {
        caretStyle = style;
        OnCaretReset(EventArgs.Empty);
    }

    public int GetLine() => line;
    /// <summary>
    /// Each setter stores the raw value first and lets ClampCaret pull it back into the document
    /// before the caret is moved and listeners are told.
    /// </summary>
    public void SetLine(int value)
    {
        line = value;
        ClampCaret();
        UpdateCaret();
        OnPositionChanged(EventArgs.Empty);
    }

    public int GetColumn() => column;
    public void SetColumn(int value)
    {
        column = value;
        ClampCaret();
        UpdateCaret();
        OnPositionChanged(EventArgs.Empty);
    }

    public CellPosition GetCaretPosition() => new CellPosition(column, line);
    /// <summary>
    /// Both coordinates are stored before clamping, so the column is checked against the new row's
    /// length, not the old row's.
    /// </summary>
    public void SetCaretPosition(CellPosition position)
    {
        line = position.Row;
        column = position.Column;
        ClampCaret();
        UpdateCaret();
        OnPositionChanged(EventArgs.Empty);
    }

    public CellPosition GetPosition() => GetCaretPosition();
    public void SetPosition(CellPosition position) => SetCaretPosition(position);
    public void MoveTo(CellPosition position) => SetCaretPosition(position);
    public void SetLocation(CellPosition position) => SetCaretPosition(position);
    public IndentMode GetMode() => GetCaretStyle();

    /// <summary>
    /// Changes the style without rebuilding the caret, for a style held only during one edit.
    /// </summary>
    public void SetCaretStyleQuietly(IndentMode style) => caretStyle = style;

    /// <summary>
    /// Brings the caret back inside the text after an edit and moves it there.
    /// </summary>
    public void ValidateCaret()
    {
        ClampCaret();
        UpdateCaret();
    }

    public int GetOffset() => editor.GetDocument().GetOffset(GetCaretPosition());

    public void Dispose()
    {
        editor.GotFocus -= OnGotFocus;
        editor.LostFocus -= OnLostFocus;
        // The editor reference is dropped after the focus events are unhooked, so no method that
        // reaches the editor may be called on a disposed controller.
        editor = null;
        renderer.Dispose();
    }

    public CellPosition ClampPosition(CellPosition position)
    {
        // Rows are clamped to the range 0 to last line, and a document with no lines still gives
        // row 0. int.MaxValue columns are always capped at the line's GetTextLength(). Other columns
        // are capped only when the caret may not go past the end of line.
        int row = Math.Max(0, Math.Min(editor.GetDocument().GetLineCount() - 1, position.Row));
        int col = Math.Max(0, position.Column);
        if (col == int.MaxValue || !EditorSettings.GetProperties().AllowCaretBeyondEOL)
        {
            TextBlock block = editor.GetDocument().GetLine(row);
            col = Math.Min(col, block.GetTextLength());
        }
        return new CellPosition(col, row);
    }

    public void ClampCaret()
    {
        line = Math.Max(0, Math.Min(editor.GetDocument().GetLineCount() - 1, line));
        column = Math.Max(0, column);
        if (column == int.MaxValue || !EditorSettings.GetProperties().AllowCaretBeyondEOL)
        {
            TextBlock block = editor.GetDocument().GetLine(line);
            column = Math.Min(column, block.GetTextLength());
        }
    }

    private void EnsureCaretCreated()
    {
        // Keeps asking the renderer to create a caret until it reports success: Insert style is 2
        // pixels wide, Overwrite is one character wide, and both are one font height tall.
        while (!caretCreated)
        {
            switch (caretStyle)
            {
                case IndentMode.Insert:
                    caretCreated = renderer.Create(2, editor.GetFontHeight());
                    break;
                case IndentMode.Overwrite:
                    caretCreated = renderer.Create(editor.GetCharWidth(), editor.GetFontHeight());
                    break;
            }
        }
        // On first display after construction, clamp and compute the screen point so the caret is
        // not placed at (-1, -1).
        if (currentPos.X < 0)
        {
            ClampCaret();
            currentPos = GetCaretScreenPoint();
        }
        renderer.SetPosition(currentPos.X, currentPos.Y);
        renderer.Show();
    }

    /// <summary>
    /// Drops the current caret and builds a new one, but only while the editor has focus.
    /// </summary>
    public void Restart()
    {
        ReleaseCaret();
        if (!hidden)
        {
            EnsureCaretCreated();
        }
    }

    private void ReleaseCaret()
    {
        // Only acts when a caret exists, so a second call in a row does nothing.
        if (caretCreated)
        {
            caretCreated = false;
            renderer.Hide();
            renderer.Destroy();
        }
    }

    private void OnGotFocus(object sender, EventArgs e)
    {
        hidden = false;
        // During a host update nothing is created here; the caret stays uncreated until a later
        // UpdateCaret runs outside the update.
        if (!editor.GetHost().IsUpdating())
        {
            EnsureCaretCreated();
            UpdateCaret();
        }
    }

    private void OnLostFocus(object sender, EventArgs e)
    {
        hidden = true;
        ReleaseCaret();
    }

    /// <summary>
    /// X is the text origin plus the column's pixel offset; Y is the origin plus the line's visible
    /// index times the font height, minus the vertical scroll. Example: origin Y 2, visible index
    /// 5, font height 16 and scroll 32 give 2 + 80 - 32 = 50.
    /// </summary>
    public Point GetCaretScreenPoint()
    {
        int x = editor.GetColumnX(line, column);
        return new Point(editor.GetTextOrigin().X + x,
            editor.GetTextOrigin().Y + editor.GetDocument().GetVisibleLine(line) * editor.GetFontHeight() - editor.GetScrollPosition().Y);
    }

    internal void FlushPendingRedraw()
    {
        if (pendingRedraw)
        {
            UpdateCaret();
        }
    }

    /// <summary>
    /// Draws a dashed vertical guide through the caret's last X, spanning the whole display height,
    /// when the CaretLine setting is on.
    /// </summary>
    private void DrawCaretLine(Graphics g)
    {
        if (EditorSettings.GetProperties().CaretLine)
        {
            CellStyle style = EditorSettings.GetProperties().CaretLineColor;
            g.DrawLine(GraphicsCache.GetDashedPen(style.Color), currentPos.X, 0, currentPos.X, editor.DisplayRectangle.Height);
        }
    }

    public void UpdateCaret()
    {
        // With the guide line on, the whole editor is invalidated because the line crosses every
        // row.
        if (EditorSettings.GetProperties().CaretLine)
        {
            editor.Invalidate();
        }
        else if (renderer.IsEmulated)
        {
            // An emulated caret is drawn by the editor's paint, so its old line, and the new one
            // if it differs, must be repainted.
            editor.InvalidateLine(oldLine);
            if (line != oldLine)
            {
                editor.InvalidateLine(line);
            }
        }
        else if (EditorSettings.GetProperties().LineViewerStyle == LineViewerStyle.FullRow && oldLine != line)
        {
            // With full-row line highlighting, both lines are repainted only when the caret has
            // moved between lines.
            editor.InvalidateLine(oldLine);
            editor.InvalidateLine(line);
        }
        // Recorded before the early return, so the next call compares against this line even when
        // drawing was deferred.
        oldLine = line;

        // While hidden or during a host update, only remember that a redraw is due.
        if (hidden || editor.GetHost().IsUpdating())
        {
            pendingRedraw = true;
            return;
        }
        pendingRedraw = false;
        ClampCaret();
        int lineNumber = line;
        int xPos = editor.GetColumnX(lineNumber, column);
        Point pos = GetCaretScreenPoint();
        // For a negative X from GetColumnX the caret is destroyed instead of positioned.
        if (xPos >= 0)
        {
            EnsureCaretCreated();
            // If the renderer rejects the new position, the caret is torn down, marked uncreated,
            // and the whole update runs again to recreate it.
            if (!renderer.SetPosition(pos.X, pos.Y))
            {
                renderer.Destroy();
                caretCreated = false;
                UpdateCaret();
            }
        }
        else
        {
            renderer.Destroy();
        }
        // Stored even when the caret was destroyed; DrawCaretLine and EnsureCaretCreated read it.
        currentPos = pos;
    }

    /// <summary>
    /// The renderer draws first, which is nothing for the native caret, then the guide line on top.
    /// </summary>
    internal void Draw(Graphics g)
    {
        renderer.Paint(g);
        DrawCaretLine(g);
    }

    /// <summary>
    /// Runs once the document commits an update, replaying the position notification that was held
    /// back.
    /// </summary>
    private void OnUpdateCommitted(object sender, EventArgs e)
    {
        OnPositionChanged(EventArgs.Empty);
    }

    protected void OnPositionChanged(EventArgs e)
    {
        // Inside a host update, subscribe to the commit event once and return; listeners, range
        // unpinning and scrolling all wait for the commit.
        if (editor.GetHost().IsUpdating())
        {
            if (!firePositionChangedAfterUpdate)
            {
                firePositionChangedAfterUpdate = true;
                editor.GetDocument().AddUpdateCommitted(new EventHandler<SelectionEventArgs>(OnUpdateCommitted));
            }
            return;
        }
        if (firePositionChangedAfterUpdate)
        {
            // A fresh delegate for the same method and target compares equal, so this removes the
            // one added during the update.
            editor.GetDocument().RemoveUpdateCommitted(new EventHandler<SelectionEventArgs>(OnUpdateCommitted));
            firePositionChangedAfterUpdate = false;
        }

        // Unpins every range at the caret cell; the range manager is notified once, and only if at
        // least one range had been pinned.
        List<TextRange> ranges = editor.GetDocument().GetRangeManager().GetRangesAt(line, column);
        bool shouldUpdate = false;
        foreach (TextRange range in ranges)
        {
            shouldUpdate |= range.IsPinned();
            range.SetPinned(false);
        }
        if (shouldUpdate)
        {
            editor.GetDocument().GetRangeManager().NotifyRangesChanged(EventArgs.Empty);
        }

        positionChanged?.Invoke(this, e);
        editor.ScrollToCaret();
    }

    protected void OnCaretReset(EventArgs e)
    {
        // Listeners hear of the reset before the old caret is torn down and rebuilt at the size of
        // the current style, even when the editor lacks focus.
        caretReset?.Invoke(this, e);
        renderer.Hide();
        renderer.Destroy();
        caretCreated = false;
        EnsureCaretCreated();
        renderer.Show();
    }

    /// <summary>
    /// IsEmulated true means the caret only appears through Paint inside the editor's own drawing;
    /// SetPosition returning false makes UpdateCaret rebuild the caret.
    /// </summary>
    private abstract class CaretRenderer : IDisposable
    {
        public bool IsEmulated;
        public abstract bool Create(int width, int height);
        public abstract void Hide();
        public abstract void Show();
        public abstract bool SetPosition(int x, int y);
        public abstract void Paint(Graphics g);
        public abstract void Destroy();

        public virtual void Dispose()
        {
            Destroy();
        }
    }

    private sealed partial class TimerCaretRenderer : CaretRenderer
    {
        private bool visible;
        private int x;
        private int y;
        private int width;
        private int height;
        private EditorContext editor;
        private CaretController owner;
        /// <summary>
        /// Each 300 ms tick flips blink, so the caret is on for 300 ms and then off for 300 ms.
        /// </summary>
        private System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 300 };
        private bool blink = true;

        public TimerCaretRenderer(CaretController owner)
        {
            IsEmulated = true;
            editor = owner.editor;
            this.owner = owner;
            timer.Tick += OnBlinkTick;
        }

        public override void Dispose()
        {
            base.Dispose();
            timer.Dispose();
        }

        /// <summary>
        /// Never fails; records the size and starts blinking with the caret on.
        /// </summary>
        public override bool Create(int width, int height)
        {
            this.width = width;
            this.height = height;
            blink = true;
            timer.Start();
            return true;
        }

        public override void Hide()
        {
            visible = false;
            Repaint();
        }

        public override void Show()
        {
            visible = true;
            blink = true;
            Repaint();
        }

        /// <summary>
        /// Invalidates the old rectangle before moving and the new one after, and restarts the on
        /// phase so a moved caret appears at once.
        /// </summary>
        public override bool SetPosition(int x, int y)
        {
            Repaint();
            this.x = x;
            this.y = y;
            blink = true;
            Repaint();
            return true;
        }

        /// <summary>
        /// Fills the caret rectangle in the default text color only while shown and in the on
        /// phase.
        /// </summary>
        public override void Paint(Graphics g)
        {
            if (visible && blink)
            {
                g.FillRectangle(GraphicsCache.GetBrush(EditorSettings.GetProperties().DefaultColor.Color), x, y, width, height);
            }
        }

        /// <summary>
        /// Stops the timer and invalidates the rectangle so the last drawn caret is erased.
        /// </summary>
        public override void Destroy()
        {
            timer.Stop();
            visible = false;
            Repaint();
        }

        private void OnBlinkTick(object sender, EventArgs e)
        {
            blink = !blink;
            Repaint();
        }

        /// <summary>
        /// Invalidates only the caret rectangle, at least 1 by 1 pixel, and skips a missing or
        /// disposed editor.
        /// </summary>
        private void Repaint()
        {
            if (editor != null && !editor.IsDisposed)
            {
                editor.Invalidate(new Rectangle(x, y, Math.Max(1, width), Math.Max(1, height)));
            }
        }
    }

    private sealed partial class NativeCaretRenderer : CaretRenderer
    {
        private EditorContext editor;

        [DllImport("User32.dll")]
        private static extern bool CreateCaret(IntPtr hWnd, int hBitmap, int width, int height);

        [DllImport("User32.dll")]
        private static extern bool SetCaretPos(int x, int y);

        [DllImport("User32.dll")]
        private static extern bool DestroyCaret();

        [DllImport("User32.dll")]
        private static extern bool ShowCaret(IntPtr hWnd);

        [DllImport("User32.dll")]
        private static extern bool HideCaret(IntPtr hWnd);

        public NativeCaretRenderer(CaretController owner)
        {
            editor = owner.editor;
        }

        /// <summary>
        /// A zero bitmap handle asks User32 for a solid caret of the given size, owned by the
        /// editor's window.
        /// </summary>
        public override bool Create(int width, int height) => CreateCaret(editor.Handle, 0, width, height);

        public override void Hide() => HideCaret(editor.Handle);

        public override void Show() => ShowCaret(editor.Handle);

        /// <summary>
        /// The result of SetCaretPos drives the rebuild-and-retry step in UpdateCaret.
        /// </summary>
        public override bool SetPosition(int x, int y) => SetCaretPos(x, y);

        /// <summary>
        /// The system draws this caret itself.
        /// </summary>
        public override void Paint(Graphics g)
        {
        }

        public override void Destroy() => DestroyCaret();
    }
}
