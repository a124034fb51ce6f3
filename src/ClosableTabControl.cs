/*
 * Tab control that draws its own tabs, each with an optional icon, bold highlighting and a close
 * button, and lets tabs be dragged to new positions. WndProc intercepts a left press on a close
 * button and records it in _pressedCloseIndex and _hotCloseIndex with the mouse captured; the
 * press becomes a close request only if it is released over the same button. A press anywhere else
 * starts drag tracking in OnMouseDown, which OnMouseMove turns into MoveTab calls. Redraw is
 * suspended from OnSelecting until the selection change completes.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

public sealed class ClosableTabControl : TabControl
{
    private const int WM_LBUTTONDOWN = 0x0201;

    /// <summary>
    /// Page under the last left press outside a close button. Drag moves happen only while it is
    /// set, and OnMouseUp clears it.
    /// </summary>
    private TabPage _dragPage;
    private Point _dragStart;
    private bool _isDragging;
    /// <summary>
    /// Non-null only between OnSelecting and the matching ResumeRedraw, so a second suspension is
    /// not started while one is held.
    /// </summary>
    private IDisposable _redrawSuspension;
    private EventHandler<TabPageEventArgs> _tabCloseRequested;
    private Predicate<TabPage> _highlighter;
    private Predicate<TabPage> _closeButtonFilter;
    /// <summary>
    /// Index of the close button under the pointer, or -1. While a button is pressed, this is
    /// either that button's index or -1.
    /// </summary>
    private int _hotCloseIndex = -1;
    /// <summary>
    /// Index of the close button that took the left press, or -1 when no button is held.
    /// </summary>
    private int _pressedCloseIndex = -1;

    public ClosableTabControl()
    {
        DrawMode = TabDrawMode.OwnerDrawFixed;
        // The wide horizontal padding leaves room for the icon and the close button drawn in
        // OnDrawItem.
        Padding = new Point(28, 4);
        ImageList = new ImageList
        {
            ColorDepth = ColorDepth.Depth32Bit,
            ImageSize = new Size(16, 16)
        };
    }

    public void AddTabCloseRequested(EventHandler<TabPageEventArgs> handler)
    {
        _tabCloseRequested += handler;
    }

    public void RemoveTabCloseRequested(EventHandler<TabPageEventArgs> handler)
    {
        _tabCloseRequested -= handler;
    }

    public Predicate<TabPage> GetHighlighter()
    {
        return _highlighter;
    }

    public void SetHighlighter(Predicate<TabPage> highlighter)
    {
        _highlighter = highlighter;
    }

    public void SetCloseButtonFilter(Predicate<TabPage> filter)
    {
        _closeButtonFilter = filter;
    }

    private bool HasCloseButton(int index)
    {
        // With no filter, every tab shows a close button.
        return _closeButtonFilter == null || _closeButtonFilter(TabPages[index]);
    }

    public void SetTabIcon(TabPage page, Image image)
    {
        ClearTabIcon(page);
        if (image != null)
        {
            // Each icon gets a fresh GUID key, so no two pages share an image list entry.
            var key = Guid.NewGuid().ToString(StringTable.LookupString(2071048722));
            ImageList.Images.Add(key, image);
            page.ImageKey = key;
        }

        // IndexOf gives -1 for a page that is not in this control, and InvalidateTab ignores -1.
        InvalidateTab(TabPages.IndexOf(page));
    }

    public void ClearTabIcon(TabPage page)
    {
        var key = page.ImageKey;
        if (!string.IsNullOrEmpty(key) && ImageList.Images.ContainsKey(key))
        {
            var image = ImageList.Images[key];
            ImageList.Images.RemoveByKey(key);
            // The image list holds the icon, so the icon is disposed once it is removed.
            image.Dispose();
        }

        page.ImageKey = null;
    }

    public void MoveTab(TabPage page, int newIndex)
    {
        var oldIndex = TabPages.IndexOf(page);
        // Pages not in the control, targets out of range and moves to the current index are
        // ignored.
        if (oldIndex < 0 || newIndex < 0 || newIndex >= TabCount || newIndex == oldIndex)
            return;

        var wasSelected = SelectedTab == page;
        using (WindowRedraw.SuspendRedraw(this))
        {
            TabPages.Remove(page);
            TabPages.Insert(newIndex, page);
            // Removing the selected page changes the selection, so the page is selected again
            // after it is reinserted.
            if (wasSelected)
                SelectedTab = page;
        }
    }

    public int TabIndexAt(Point point)
    {
        for (var i = 0; i < TabCount; i++)
        {
            if (GetTabRect(i).Contains(point))
                return i;
        }

        return -1;
    }

    public Rectangle CloseButtonBounds(int index)
    {
        var tabRect = GetTabRect(index);
        // A 14-pixel square, 5 pixels in from the tab's right edge and centred vertically one
        // pixel low. A tab with Right 200, Top 0 and Height 20 gives (181, 4).
        return new Rectangle(tabRect.Right - 5 - 14, tabRect.Top + (tabRect.Height - 14) / 2 + 1, 14, 14);
    }

    private int CloseButtonIndexAt(Point point)
    {
        var index = TabIndexAt(point);
        // Returns -1 unless the point is on a tab that has a close button and inside that button.
        if (index < 0 || !HasCloseButton(index) || !CloseButtonBounds(index).Contains(point))
            return -1;

        return index;
    }

    private void InvalidateTab(int index)
    {
        if (index >= 0 && index < TabCount)
            Invalidate(GetTabRect(index));
    }

    protected override void OnDrawItem(DrawItemEventArgs e)
    {
        if (e.Index < 0 || e.Index >= TabCount)
            return;

        var page = TabPages[e.Index];
        var background = GetTabRect(e.Index);
        // Inflated by 2 pixels so the fill also covers the default tab border.
        background.Inflate(2, 2);
        var selected = e.Index == SelectedIndex;

        using (var brush = new SolidBrush(selected ? ThemeManager.GetBackgroundColor() : ThemeManager.GetPanelColor()))
        {
            e.Graphics.FillRectangle(brush, background);
        }

        using (var pen = new Pen(ThemeManager.GetDarkBorderColor()))
        {
            e.Graphics.DrawLine(pen, background.Left, background.Top, background.Right - 1, background.Top);
            e.Graphics.DrawLine(pen, background.Left, background.Top, background.Left, background.Bottom - 1);
            e.Graphics.DrawLine(pen, background.Right - 1, background.Top, background.Right - 1, background.Bottom - 1);
            // The selected tab gets no bottom edge, so it joins the page below it.
            if (!selected)
                e.Graphics.DrawLine(pen, background.Left, background.Bottom - 1, background.Right - 1, background.Bottom - 1);
        }

        var tabRect = GetTabRect(e.Index);
        var textLeft = tabRect.Left + 6;
        var icon = !string.IsNullOrEmpty(page.ImageKey) && ImageList.Images.ContainsKey(page.ImageKey)
            ? ImageList.Images[page.ImageKey]
            : null;
        if (icon != null)
        {
            e.Graphics.DrawImage(icon, textLeft, tabRect.Top + (tabRect.Height - 16) / 2, 16, 16);
            textLeft += 20;
        }

        var closeRect = CloseButtonBounds(e.Index);
        // Text runs from the icon (or 6 pixels in) to 2 pixels before the close button, and is cut
        // with an ellipsis if it is longer.
        var textRect = new Rectangle(textLeft, tabRect.Top, closeRect.Left - 2 - textLeft, tabRect.Height);
        // A bold font is created only when the highlighter accepts the page. Otherwise the using
        // holds null, and the control's Font is drawn instead.
        using (var boldFont = GetHighlighter() != null && GetHighlighter()(page) ? new Font(Font, FontStyle.Bold) : null)
        {
            TextRenderer.DrawText(e.Graphics, page.Text, boldFont ?? Font, textRect, ThemeManager.GetTextColor(),
                TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter);
        }

        // The pressed look needs the pointer still over the button; after sliding off, the button
        // draws as normal.
        if (HasCloseButton(e.Index))
            DrawCloseButton(e.Graphics, closeRect, e.Index == _pressedCloseIndex && e.Index == _hotCloseIndex, e.Index == _hotCloseIndex);
    }

    private static void DrawCloseButton(Graphics graphics, Rectangle bounds, bool pressed, bool hot)
    {
        var glyphColor = ThemeManager.GetDisabledTextColor();
        // A pressed button is a solid error-colour square. A hovered one is the same colour at
        // alpha 80 with an error-coloured cross. Otherwise only a cross in the disabled text
        // colour is drawn.
        if (pressed)
        {
            using (var brush = new SolidBrush(ThemeManager.GetErrorColor()))
            {
                graphics.FillRectangle(brush, bounds);
            }

            glyphColor = ThemeManager.GetSelectionTextColor();
        }
        else if (hot)
        {
            using (var brush = new SolidBrush(Color.FromArgb(80, ThemeManager.GetErrorColor())))
            {
                graphics.FillRectangle(brush, bounds);
            }

            glyphColor = ThemeManager.GetErrorColor();
        }

        var oldMode = graphics.SmoothingMode;
        graphics.SmoothingMode = SmoothingMode.AntiAlias;
        using (var pen = new Pen(glyphColor, 1.6f))
        {
            // The cross spans the button inset by 4 pixels on each side.
            var glyph = Rectangle.Inflate(bounds, -4, -4);
            graphics.DrawLine(pen, glyph.Left, glyph.Top, glyph.Right, glyph.Bottom);
            graphics.DrawLine(pen, glyph.Right, glyph.Top, glyph.Left, glyph.Bottom);
        }

        // The smoothing mode is restored because the same Graphics is used for the rest of the tab
        // drawing.
        graphics.SmoothingMode = oldMode;
    }

    protected override void WndProc(ref Message m)
    {
        if (m.Msg == WM_LBUTTONDOWN)
        {
            var lParam = (long)m.LParam;
            // Client coordinates sit in the low and high words of LParam. The short casts keep
            // negative coordinates negative.
            var point = new Point((short)(lParam & 0xFFFF), (short)((lParam >> 16) & 0xFFFF));
            var index = CloseButtonIndexAt(point);
            if (index >= 0)
            {
                _pressedCloseIndex = index;
                _hotCloseIndex = index;
                Capture = true;
                InvalidateTab(index);
                // Skipping base.WndProc stops this press being handled as a normal tab click, so
                // no MouseDown is raised for it.
                return;
            }
        }

        base.WndProc(ref m);
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
        base.OnMouseDown(e);
        // The press check keeps close-button presses out of drag tracking.
        if (e.Button == MouseButtons.Left && _pressedCloseIndex < 0)
        {
            var index = TabIndexAt(e.Location);
            _dragPage = index >= 0 ? TabPages[index] : null;
            _dragStart = e.Location;
            _isDragging = false;
        }
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        base.OnMouseMove(e);

        var hot = CloseButtonIndexAt(e.Location);
        // While a close button is held, only that button can show as hot.
        if (_pressedCloseIndex >= 0)
            hot = hot == _pressedCloseIndex ? hot : -1;

        if (hot != _hotCloseIndex)
        {
            InvalidateTab(_hotCloseIndex);
            _hotCloseIndex = hot;
            InvalidateTab(_hotCloseIndex);
        }

        if (_dragPage == null || e.Button != MouseButtons.Left)
            return;

        if (!_isDragging)
        {
            var dragSize = SystemInformation.DragSize;
            // A drag starts only once the pointer leaves the system drag rectangle around the
            // press point.
            if (Math.Abs(e.X - _dragStart.X) < dragSize.Width && Math.Abs(e.Y - _dragStart.Y) < dragSize.Height)
                return;

            _isDragging = true;
        }

        // Probing at the first tab's row finds the tab under the pointer's X even when the pointer
        // is above or below the strip.
        var target = TabIndexAt(new Point(e.X, GetTabRect(0).Top + 2));
        if (target < 0)
        {
            // Left of the first tab targets index 0, and right of the last tab targets the last
            // index. A gap between tabs gives -1, so no move happens.
            if (e.X < GetTabRect(0).Left)
                target = 0;
            else
                target = e.X > GetTabRect(TabCount - 1).Right ? TabCount - 1 : -1;
        }

        var current = TabPages.IndexOf(_dragPage);
        if (target >= 0 && target != current)
        {
            var targetRect = GetTabRect(target);
            var middle = targetRect.Left + targetRect.Width / 2;
            // The dragged tab moves only once the pointer crosses the target's midpoint in the
            // direction of travel. For example, when moving right onto a tab spanning 100 to 180,
            // the move waits until X reaches 140.
            if (target > current && e.X >= middle || target < current && e.X <= middle)
                MoveTab(_dragPage, target);
        }
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
        var pressed = _pressedCloseIndex;
        // Press and drag state are cleared before the close request is raised, so they are already
        // reset while handlers run.
        _pressedCloseIndex = -1;
        _dragPage = null;
        _isDragging = false;

        if (pressed >= 0)
        {
            Capture = false;
            InvalidateTab(pressed);
            // The close request fires only for a left release over the same close button, and only
            // while that index still exists.
            if (e.Button == MouseButtons.Left && CloseButtonIndexAt(e.Location) == pressed && pressed < TabCount)
                _tabCloseRequested?.Invoke(this, new TabPageEventArgs(TabPages[pressed]));

            // Close-button releases skip base.OnMouseUp, so no MouseUp is raised for them.
            return;
        }

        base.OnMouseUp(e);
    }

    protected override void OnMouseLeave(EventArgs e)
    {
        base.OnMouseLeave(e);
        // Hover is kept while a button is pressed, since the capture still follows the pointer.
        if (_pressedCloseIndex < 0 && _hotCloseIndex >= 0)
        {
            InvalidateTab(_hotCloseIndex);
            _hotCloseIndex = -1;
        }
    }

    protected override void OnSelecting(TabControlCancelEventArgs e)
    {
        base.OnSelecting(e);
        if (!e.Cancel && _redrawSuspension == null && IsHandleCreated)
        {
            _redrawSuspension = WindowRedraw.SuspendRedraw(this);
            // The posted ResumeRedraw ends the suspension even if neither OnSelected nor
            // OnSelectedIndexChanged runs.
            BeginInvoke(new Action(ResumeRedraw));
        }
    }

    protected override void OnSelected(TabControlEventArgs e)
    {
        base.OnSelected(e);
        ResumeRedraw();
    }

    protected override void OnSelectedIndexChanged(EventArgs e)
    {
        base.OnSelectedIndexChanged(e);
        ResumeRedraw();
    }

    private void ResumeRedraw()
    {
        if (_redrawSuspension != null)
        {
            // Clearing the field before Dispose makes repeated calls do nothing.
            var suspension = _redrawSuspension;
            _redrawSuspension = null;
            suspension.Dispose();
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            ResumeRedraw();
            // This is the image list created in the constructor.
            ImageList.Dispose();
        }

        base.Dispose(disposing);
    }
}
