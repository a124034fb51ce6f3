/*
 * Paints tab controls in dark mode through a subclass of their native window. RefreshTabHandle,
 * run on each HandleCreated and by AttachTabControlSubclass, attaches the current handle, sets the
 * window theme and invalidates. In dark mode WndProc fills the background on erase, paints
 * WM_PAINT through an off-screen buffer when it can, and otherwise lets the control paint before
 * drawing the frame and tabs over it. PaintFrame does the drawing in both cases, and a painting
 * flag stops nested paint messages from recursing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using TabControl = System.Windows.Forms.TabControl;

public static partial class ThemeManager
{
    private sealed class TabControlSubclass : NativeWindow
    {
        private readonly TabControl tabControl;

        /// <summary>
        /// Set while this instance draws so nested WM_PAINT messages are dropped.
        /// </summary>
        private bool painting;

        public TabControlSubclass(TabControl tabControl)
        {
            this.tabControl = tabControl;
            tabControl.HandleCreated += OnHandleCreated;
            tabControl.HandleDestroyed += OnHandleDestroyed;
        }

        public void RefreshTabHandle()
        {
            if (this.tabControl.IsDisposed)
            {
                return;
            }
            if (this.tabControl.IsHandleCreated && Handle != this.tabControl.Handle)
            {
                AssignHandle(this.tabControl.Handle);
            }
            if (this.tabControl.IsHandleCreated)
            {
                // Empty theme class when dark, null when light; Invalidate makes the change show
                // at once.
                ThemeManager.SetWindowTheme(this.tabControl.Handle, ThemeManager.isDark ? string.Empty : null, null);
                this.tabControl.Invalidate();
            }
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == 2 || m.Msg == 130)
            {
                base.WndProc(ref m);
                return;
            }
            // WM_ERASEBKGND (20): fills the client area with the panel color through the DC in
            // WParam and returns 1 to report the background as erased.
            if (ThemeManager.isDark && m.Msg == 20)
            {
                using Graphics graphics = Graphics.FromHdc(m.WParam);
                using Brush brush = new SolidBrush(ThemeManager.GetPanelColor());
                graphics.FillRectangle(brush, this.tabControl.ClientRectangle);
                m.Result = (IntPtr)1;
                return;
            }
            if (ThemeManager.isDark && m.Msg == 15 && painting)
            {
                return;
            }
            // Tab controls without tabs fall through to default painting and get no overlay.
            if (ThemeManager.isDark && m.Msg == 15 && this.tabControl.TabCount > 0 && TryPaintBuffered(ref m))
            {
                return;
            }
            base.WndProc(ref m);
            // Fallback overlay, used when buffered painting failed or was not tried.
            if (!ThemeManager.isDark || painting || m.Msg != 15 || this.tabControl.TabCount == 0)
            {
                return;
            }
            this.painting = true;
            try
            {
                using Graphics graphics2 = Graphics.FromHwnd(m.HWnd);
                this.PaintFrame(graphics2);
            }
            finally
            {
                this.painting = false;
            }
        }

        /// <summary>
        /// Same shape as the list view paint path: a DC in WParam is painted directly, otherwise
        /// BeginPaint, a buffered paint with a direct fallback, and EndPaint in every case.
        /// </summary>
        private bool TryPaintBuffered(ref Message m)
        {
            this.painting = true;
            try
            {
                if (m.WParam != IntPtr.Zero)
                {
                    this.PaintToDeviceContext(m.WParam);
                    return true;
                }
                PaintStruct paint = default(PaintStruct);
                paint.Reserved = new byte[32];
                IntPtr hdc = ThemeManager.BeginPaint(this.tabControl.Handle, ref paint);
                if (hdc == IntPtr.Zero)
                {
                    return false;
                }
                try
                {
                    ThemeManager.GetClientRect(this.tabControl.Handle, out var clientRect);
                    if (clientRect.Right <= 0 || clientRect.Bottom <= 0)
                    {
                        return true;
                    }
                    if (!ThemeManager.PaintBuffered(hdc, clientRect.Right, clientRect.Bottom, this.PaintToDeviceContext))
                    {
                        this.PaintToDeviceContext(hdc);
                    }
                    return true;
                }
                finally
                {
                    ThemeManager.EndPaint(this.tabControl.Handle, ref paint);
                }
            }
            finally
            {
                this.painting = false;
            }
        }

        /// <summary>
        /// Clears to the panel color, sends WM_PRINTCLIENT (791) through DefWindowProc with flags
        /// 30 (PRF_NONCLIENT, PRF_CLIENT, PRF_ERASEBKGND and PRF_CHILDREN), then draws the frame.
        /// The first Graphics is disposed before the native call so its fill reaches the DC first.
        /// </summary>
        private void PaintToDeviceContext(IntPtr hdc)
        {
            using (Graphics graphics = Graphics.FromHdc(hdc))
            {
                graphics.Clear(ThemeManager.GetPanelColor());
            }
            ThemeManager.DefWindowProc(this.tabControl.Handle, 791, hdc, (IntPtr)30);
            using Graphics graphics2 = Graphics.FromHdc(hdc);
            this.PaintFrame(graphics2);
        }

        private void PaintFrame(Graphics graphics)
        {
            // With tabs on top the frame starts below the first tab row; other alignments start at
            // 0.
            int top = 0;
            if (this.tabControl.Alignment == TabAlignment.Top && this.tabControl.TabCount > 0)
            {
                Rectangle tabRect = this.tabControl.GetTabRect(0);
                top = tabRect.Bottom;
            }
            using (Brush brush = new SolidBrush(ThemeManager.GetPanelColor()))
            {
                using Pen pen = new Pen(ThemeManager.GetDarkBorderColor());
                // 4 px panel-colored bands on the left, right and bottom edges cover the native
                // frame.
                graphics.FillRectangle(brush, 0, top, 4, Math.Max(0, this.tabControl.Height - top));
                graphics.FillRectangle(brush, Math.Max(0, this.tabControl.Width - 4), top, 4, Math.Max(0, this.tabControl.Height - top));
                graphics.FillRectangle(brush, 0, Math.Max(0, this.tabControl.Height - 4), this.tabControl.Width, 4);
                graphics.DrawRectangle(pen, 0, top, this.tabControl.Width - 1, Math.Max(0, this.tabControl.Height - top - 1));
            }
            Rectangle displayRectangle = this.tabControl.DisplayRectangle;
            // A 4 px band around the page area is also filled with the panel color.
            TabControlSubclass.FillBorder(graphics, displayRectangle, ThemeManager.GetPanelColor(), 4);
            using (Pen pen2 = new Pen(ThemeManager.GetDarkBorderColor()))
            {
                // Right and Bottom are exclusive, so this outline runs one pixel outside the page
                // area on every side.
                int left = displayRectangle.Left - 1;
                int displayTop = displayRectangle.Top - 1;
                int right = displayRectangle.Right;
                int bottom = displayRectangle.Bottom;
                graphics.DrawLine(pen2, left, displayTop, right, displayTop);
                graphics.DrawLine(pen2, left, displayTop, left, bottom);
                graphics.DrawLine(pen2, right, displayTop, right, bottom);
                graphics.DrawLine(pen2, left, bottom, right, bottom);
            }
            for (int i = 0; i < this.tabControl.TabCount; i++)
            {
                bool selected = i == this.tabControl.SelectedIndex;
                Rectangle tabRect2 = this.tabControl.GetTabRect(i);
                // Tabs are widened 2 px per side to cover the native tab edges: (10,2,80,20)
                // becomes (8,0,84,24).
                tabRect2.Inflate(2, 2);
                Color tabColor = (selected ? ThemeManager.GetBackgroundColor() : ThemeManager.GetPanelColor());
                bool isCustomTabControl = this.tabControl is ClosableTabControl;
                using (Brush brush2 = new SolidBrush(tabColor))
                {
                    // ClosableTabControl gets only a 3 px ring, leaving the content and caption it
                    // draws itself untouched.
                    if (isCustomTabControl)
                    {
                        graphics.FillRectangle(brush2, tabRect2.Left, tabRect2.Top, tabRect2.Width, 3);
                        graphics.FillRectangle(brush2, tabRect2.Left, tabRect2.Bottom - 3, tabRect2.Width, 3);
                        graphics.FillRectangle(brush2, tabRect2.Left, tabRect2.Top, 3, tabRect2.Height);
                        graphics.FillRectangle(brush2, tabRect2.Right - 3, tabRect2.Top, 3, tabRect2.Height);
                    }
                    else
                    {
                        graphics.FillRectangle(brush2, tabRect2);
                    }
                }
                ThemeManager.DrawTabBorder(graphics, tabRect2, selected);
                if (!isCustomTabControl)
                {
                    TextRenderer.DrawText(graphics, this.tabControl.TabPages[i].Text, this.tabControl.Font, tabRect2, selected ? ThemeManager.GetTextColor() : ThemeManager.GetLightTextColor(), TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
                }
            }
            if (this.tabControl.Alignment == TabAlignment.Top && this.tabControl.TabCount > 0)
            {
                // The strip right of the last tab, starting 2 px past it to match the inflated
                // tab, is filled up to the page top, and a line is drawn along the page's top
                // edge.
                int stripLeft = this.tabControl.GetTabRect(this.tabControl.TabCount - 1).Right + 2;
                int stripBottom = Math.Max(0, displayRectangle.Top - 1);
                using (Brush brush3 = new SolidBrush(ThemeManager.GetPanelColor()))
                {
                    graphics.FillRectangle(brush3, stripLeft, 0, Math.Max(0, this.tabControl.Width - stripLeft), stripBottom);
                }
                using Pen pen3 = new Pen(ThemeManager.GetDarkBorderColor());
                graphics.DrawLine(pen3, displayRectangle.Left - 1, stripBottom, displayRectangle.Right, stripBottom);
            }
        }

        /// <summary>
        /// Fills four bands of the given width just outside bounds, with top and bottom spanning
        /// the corners. Bounds (4,24,192,100) and width 4 give top (0,20,200,4), bottom
        /// (0,124,200,4), left (0,24,4,100) and right (196,24,4,100).
        /// </summary>
        private static void FillBorder(Graphics graphics, Rectangle bounds, Color color, int width)
        {
            using Brush brush = new SolidBrush(color);
            graphics.FillRectangle(brush, bounds.X - width, bounds.Y - width, bounds.Width + width * 2, width);
            graphics.FillRectangle(brush, bounds.X - width, bounds.Bottom, bounds.Width + width * 2, width);
            graphics.FillRectangle(brush, bounds.X - width, bounds.Y, width, bounds.Height);
            graphics.FillRectangle(brush, bounds.Right, bounds.Y, width, bounds.Height);
        }

        private void OnHandleCreated(object sender, EventArgs e)
        {
            this.RefreshTabHandle();
        }

        private void OnHandleDestroyed(object sender, EventArgs e)
        {
            ReleaseHandle();
        }
    }
}
