/*
 * Repaints themed controls in dark mode by subclassing their native windows. ControlSubclass
 * follows one control's handle, reattaching on HandleCreated and releasing on HandleDestroyed, and
 * intercepts WM_PAINT, WM_NCPAINT and header custom-draw notifications; with the dark flag off
 * every message goes to the default procedure. For list views it keeps one ListViewHeaderSubclass
 * per list view in the shared headerSubclasses map, and that class paints the header strip itself.
 * Both classes raise a painting flag around their own drawing so paint messages arriving meanwhile
 * are dropped or get no overlay. Gridlines the theme hid are redrawn from rectangles queried with
 * list-view and header messages.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

public static partial class ThemeManager
{
    /// <summary>
    /// One instance per control, created by AttachControlSubclass and stored in controlSubclasses;
    /// the constructor only subscribes to handle events, and AttachListViewHandler does the
    /// attaching.
    /// </summary>
    private sealed class ControlSubclass : NativeWindow
    {
        private readonly Control control;

        /// <summary>
        /// True while this instance draws; WM_PAINT (15) and WM_NCPAINT (133) arriving then are
        /// swallowed, and the border overlay after default processing is skipped.
        /// </summary>
        private bool painting;

        public ControlSubclass(Control control)
        {
            this.control = control;
            control.HandleCreated += OnHandleCreated;
            control.HandleDestroyed += OnHandleDestroyed;
        }

        /// <summary>
        /// Attaches to the control's current handle when it differs from the one held, so calls
        /// after handle recreation move the subclass to the new window; for list views it then
        /// creates or reuses the header subclass and points it at the current header window.
        /// </summary>
        public void AttachListViewHandler()
        {
            if (this.control.IsDisposed)
            {
                return;
            }
            if (this.control.IsHandleCreated && Handle != this.control.Handle)
            {
                AssignHandle(this.control.Handle);
            }
            ListView listView = this.control as ListView;
            if (listView == null)
            {
                return;
            }
            // The Disposed handler removes the map entry so the map does not keep disposed list
            // views.
            if (!ThemeManager.headerSubclasses.TryGetValue(listView, out var headerSubclass))
            {
                headerSubclass = new ListViewHeaderSubclass(listView);
                ThemeManager.headerSubclasses[listView] = headerSubclass;
                listView.Disposed += delegate
                {
                    ThemeManager.headerSubclasses.Remove(listView);
                };
            }
            headerSubclass.AttachHeaderHandle();
        }

        /// <summary>
        /// Order matters: the recursion guard comes first, destroy messages go straight to the
        /// default so NativeWindow can let go of the window, then each dark paint path may consume
        /// the message, and only what is left gets default processing plus an optional border
        /// overlay.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (this.painting && (m.Msg == 15 || m.Msg == 133))
            {
                return;
            }
            // WM_DESTROY (2) and WM_NCDESTROY (130).
            if (m.Msg == 2 || m.Msg == 130)
            {
                base.WndProc(ref m);
                return;
            }
            // WM_NOTIFY (78) from a list view's header; when it is handled, TryDrawHeaderItem has
            // already set the result.
            if (ThemeManager.isDark && m.Msg == 78 && this.control is ListView && TryDrawHeaderItem(ref m))
            {
                return;
            }
            if (ThemeManager.isDark && m.Msg == 15 && this.control is ListView && TryPaintListView(ref m))
            {
                return;
            }
            // The frame was fully painted here; zero is the result WM_NCPAINT returns when
            // processed.
            if (ThemeManager.isDark && m.Msg == 133 && TryPaintNonClient())
            {
                m.Result = IntPtr.Zero;
                return;
            }
            base.WndProc(ref m);
            if (!ThemeManager.isDark || this.painting || (m.Msg != 15 && m.Msg != 133))
            {
                return;
            }
            // Tree views get the overlay only after WM_NCPAINT, not after WM_PAINT.
            if (m.Msg == 15 && this.control is TreeView)
            {
                return;
            }
            this.painting = true;
            try
            {
                this.PaintBorder();
            }
            finally
            {
                this.painting = false;
            }
        }

        /// <summary>
        /// Paints header items through NM_CUSTOMDRAW by reading the NMCUSTOMDRAW structure at raw
        /// offsets. At the prepaint stage it returns CDRF_NOTIFYITEMDRAW (32) so the header sends
        /// one item-prepaint notification per column; at CDDS_ITEMPREPAINT (65537) it draws
        /// background, lines and caption and returns CDRF_SKIPDEFAULT (4). Any other notification
        /// or stage returns false and takes the default path.
        /// </summary>
        private bool TryDrawHeaderItem(ref Message message)
        {
            ListView listView = this.control as ListView;
            if (listView == null || message.LParam == IntPtr.Zero)
            {
                return false;
            }
            // NMHDR.code follows hwndFrom and idFrom, two pointer-sized fields; -12 is
            // NM_CUSTOMDRAW.
            if (Marshal.ReadInt32(message.LParam, IntPtr.Size * 2) != -12)
            {
                return false;
            }
            // hwndFrom at offset 0 must be this list view's own header, fetched with LVM_GETHEADER
            // (4127).
            IntPtr handle = Marshal.ReadIntPtr(message.LParam);
            IntPtr headerHandle = ThemeManager.SendMessage(listView.Handle, 4127, IntPtr.Zero, IntPtr.Zero);
            if (handle != headerHandle)
            {
                return false;
            }
            // On 64-bit the NMHDR part is padded to 24 bytes, so dwDrawStage sits at 24 instead of
            // 12 and every later field shifts with it.
            int drawStageOffset = ((IntPtr.Size == 8) ? 24 : 12);
            int drawStage = Marshal.ReadInt32(message.LParam, drawStageOffset);
            if (drawStage == 1)
            {
                message.Result = (IntPtr)32;
                return true;
            }
            if (drawStage != 65537)
            {
                return false;
            }
            int hdcOffset = ((IntPtr.Size == 8) ? 32 : 16);
            int rectOffset = ((IntPtr.Size == 8) ? 40 : 20);
            int itemSpecOffset = ((IntPtr.Size == 8) ? 56 : 36);
            IntPtr hDC = Marshal.ReadIntPtr(message.LParam, hdcOffset);
            Rectangle rect = Rectangle.FromLTRB(Marshal.ReadInt32(message.LParam, rectOffset), Marshal.ReadInt32(message.LParam, rectOffset + 4), Marshal.ReadInt32(message.LParam, rectOffset + 8), Marshal.ReadInt32(message.LParam, rectOffset + 12));
            int columnIndex = (int)(nint)Marshal.ReadIntPtr(message.LParam, itemSpecOffset);
            using (Graphics graphics = Graphics.FromHdc(hDC))
            {
                using (Brush brush = new SolidBrush(ThemeManager.GetRaisedColor()))
                {
                    graphics.FillRectangle(brush, rect);
                }
                using (Pen pen = new Pen(ThemeManager.GetDarkBorderColor()))
                {
                    graphics.DrawLine(pen, rect.Left, rect.Bottom - 1, rect.Right, rect.Bottom - 1);
                    // Separator only between columns: with 3 columns, indices 0 and 1 get a right
                    // edge and index 2 does not.
                    if (columnIndex >= 0 && columnIndex < listView.Columns.Count - 1)
                    {
                        graphics.DrawLine(pen, rect.Right - 1, rect.Top, rect.Right - 1, rect.Bottom);
                    }
                }
                // Items outside the column range keep their background and bottom line but get no
                // caption.
                if (columnIndex < 0 || columnIndex >= listView.Columns.Count)
                {
                    message.Result = (IntPtr)4;
                    return true;
                }
                string text = ((columnIndex >= 0 && columnIndex < listView.Columns.Count) ? listView.Columns[columnIndex].Text : string.Empty);
                // The caption box moves 6 px right and narrows by 8, leaving a 2 px right margin:
                // a column at x 100 with width 80 gives x 106 and width 72.
                Rectangle layoutRectangle = rect;
                layoutRectangle.X += 6;
                layoutRectangle.Width -= 8;
                using Brush brush2 = new SolidBrush(ThemeManager.GetTextColor());
                using StringFormat stringFormat = new StringFormat(StringFormatFlags.NoWrap);
                stringFormat.LineAlignment = StringAlignment.Center;
                stringFormat.Trimming = StringTrimming.EllipsisCharacter;
                stringFormat.FormatFlags |= StringFormatFlags.NoWrap;
                graphics.DrawString(text, listView.Font, brush2, layoutRectangle, stringFormat);
            }
            message.Result = (IntPtr)4;
            return true;
        }

        /// <summary>
        /// Paints the list view for WM_PAINT. A device context in WParam is painted into directly;
        /// otherwise BeginPaint opens the update cycle and the content goes through PaintBuffered,
        /// or straight into the paint DC if no buffer can be made. False sends the message to the
        /// default procedure.
        /// </summary>
        private bool TryPaintListView(ref Message message)
        {
            ListView listView = this.control as ListView;
            if (listView == null || !this.control.IsHandleCreated)
            {
                return false;
            }
            // Raised before BeginPaint so paint messages caused by the drawing below are dropped
            // by WndProc.
            this.painting = true;
            try
            {
                if (message.WParam != IntPtr.Zero)
                {
                    this.PaintListView(message.WParam, listView);
                    return true;
                }
                // Reserved must hold 32 bytes to match its SizeConst for marshaling.
                PaintStruct paint = default(PaintStruct);
                paint.Reserved = new byte[32];
                IntPtr hdc = ThemeManager.BeginPaint(this.control.Handle, ref paint);
                if (hdc == IntPtr.Zero)
                {
                    return false;
                }
                try
                {
                    ThemeManager.GetClientRect(this.control.Handle, out var clientRect);
                    // An empty client area counts as handled, since BeginPaint has already
                    // validated it.
                    if (clientRect.Right <= 0 || clientRect.Bottom <= 0)
                    {
                        return true;
                    }
                    if (!ThemeManager.PaintBuffered(hdc, clientRect.Right, clientRect.Bottom, target => this.PaintListView(target, listView)))
                    {
                        this.PaintListView(hdc, listView);
                    }
                    return true;
                }
                finally
                {
                    ThemeManager.EndPaint(this.control.Handle, ref paint);
                }
            }
            finally
            {
                this.painting = false;
            }
        }

        /// <summary>
        /// Sends WM_PRINTCLIENT (791) with PRF_CLIENT|PRF_ERASEBKGND (12) through DefWindowProc for
        /// the list view into the given DC, then draws the gridlines the theme turned off, in
        /// details view only. Offsets are 0 because this DC covers the client area.
        /// </summary>
        private void PaintListView(IntPtr hdc, ListView listView)
        {
            ThemeManager.DefWindowProc(this.control.Handle, 791, hdc, (IntPtr)12);
            if (ThemeManager.hiddenGridLines.Contains(listView) && listView.View == View.Details)
            {
                using Graphics graphics = Graphics.FromHdc(hdc);
                ControlSubclass.DrawGridLines(graphics, listView, 0, 0);
            }
        }

        /// <summary>
        /// WM_NCPAINT handler. Returns false, leaving the default frame, for disposed or
        /// handle-less controls, controls under 4 px either way, DataGridView and PropertyGrid, or
        /// when no window DC is available.
        /// </summary>
        private bool TryPaintNonClient()
        {
            if (this.control.IsDisposed || !this.control.IsHandleCreated || this.control.Width < 4 || this.control.Height < 4)
            {
                return false;
            }
            if (this.control is DataGridView || this.control is PropertyGrid)
            {
                return false;
            }
            this.painting = true;
            try
            {
                IntPtr windowDc = ThemeManager.GetWindowDC(this.control.Handle);
                if (windowDc == IntPtr.Zero)
                {
                    return false;
                }
                try
                {
                    return PaintNonClient(windowDc);
                }
                finally
                {
                    ThemeManager.ReleaseDC(this.control.Handle, windowDc);
                }
            }
            finally
            {
                this.painting = false;
            }
        }

        /// <summary>
        /// Builds the frame off-screen in a window-sized bitmap: copies the window's current pixels
        /// in with SRCCOPY (13369376), prints the non-client area over them with WM_PRINTCLIENT
        /// flag PRF_NONCLIENT (2), draws the dark border, then CopyFrame writes back only the
        /// frame. If the memory DC or bitmap cannot be created it returns false so the default
        /// WM_NCPAINT runs.
        /// </summary>
        private bool PaintNonClient(IntPtr windowDc)
        {
            int width = this.control.Width;
            int height = this.control.Height;
            IntPtr memoryDc = ThemeManager.CreateCompatibleDC(windowDc);
            IntPtr bitmap = ((memoryDc == IntPtr.Zero) ? IntPtr.Zero : ThemeManager.CreateCompatibleBitmap(windowDc, width, height));
            if (memoryDc == IntPtr.Zero || bitmap == IntPtr.Zero)
            {
                if (memoryDc != IntPtr.Zero)
                {
                    ThemeManager.DeleteDC(memoryDc);
                }
                return false;
            }
            IntPtr oldBitmap = ThemeManager.SelectObject(memoryDc, bitmap);
            try
            {
                ThemeManager.BitBlt(memoryDc, 0, 0, width, height, windowDc, 0, 0, 13369376);
                ThemeManager.DefWindowProc(this.control.Handle, 791, memoryDc, (IntPtr)2);
                using (Graphics graphics = Graphics.FromHdc(memoryDc))
                {
                    this.DrawBorder(graphics, width, height, drawGridLines: false);
                }
                this.CopyFrame(windowDc, memoryDc, width, height);
                return true;
            }
            finally
            {
                // The old bitmap is selected back first, since a bitmap still selected into a DC
                // cannot be deleted.
                ThemeManager.SelectObject(memoryDc, oldBitmap);
                ThemeManager.DeleteObject(bitmap);
                ThemeManager.DeleteDC(memoryDc);
            }
        }

        /// <summary>
        /// Copies back only the band outside the client area so content the control drew is not
        /// overwritten. The band comes from the client origin relative to the window rectangle; a
        /// 204x54 window with a 200x50 client at offset 2,2 yields a 204x2 top strip, a 204x2
        /// bottom strip from y 52, a 2x54 left strip and a 2x54 right strip from x 202. When
        /// positions are unavailable or the client does not fit, the whole bitmap is copied.
        /// </summary>
        private void CopyFrame(IntPtr windowDc, IntPtr memoryDc, int width, int height)
        {
            ScreenPoint origin = default(ScreenPoint);
            if (!ThemeManager.ClientToScreen(this.control.Handle, ref origin) || !ThemeManager.GetWindowRect(this.control.Handle, out var windowRect))
            {
                ThemeManager.BitBlt(windowDc, 0, 0, width, height, memoryDc, 0, 0, 13369376);
                return;
            }
            int left = origin.X - windowRect.Left;
            int top = origin.Y - windowRect.Top;
            int clientWidth = this.control.ClientSize.Width;
            int clientHeight = this.control.ClientSize.Height;
            if (left < 0 || top < 0 || left + clientWidth > width || top + clientHeight > height)
            {
                ThemeManager.BitBlt(windowDc, 0, 0, width, height, memoryDc, 0, 0, 13369376);
                return;
            }
            ThemeManager.BitBlt(windowDc, 0, 0, width, top, memoryDc, 0, 0, 13369376);
            ThemeManager.BitBlt(windowDc, 0, top + clientHeight, width, height - (top + clientHeight), memoryDc, 0, top + clientHeight, 13369376);
            ThemeManager.BitBlt(windowDc, 0, 0, left, height, memoryDc, 0, 0, 13369376);
            ThemeManager.BitBlt(windowDc, left + clientWidth, 0, width - (left + clientWidth), height, memoryDc, left + clientWidth, 0, 13369376);
            // The drop-down button lies inside the client area, so its rectangle is copied as well
            // to show the button DrawBorder drew.
            if (this.control is System.Windows.Forms.ComboBox comboBox)
            {
                Rectangle buttonRect = GetDropDownButtonRect(comboBox);
                ThemeManager.BitBlt(windowDc, buttonRect.X, buttonRect.Y, buttonRect.Width, buttonRect.Height, memoryDc, buttonRect.X, buttonRect.Y, 13369376);
            }
        }

        /// <summary>
        /// Border overlay after default processing, drawn straight onto the window DC.
        /// </summary>
        private void PaintBorder()
        {
            if (!this.control.IsHandleCreated || this.control.Width < 4 || this.control.Height < 4)
            {
                return;
            }
            IntPtr windowDc = ThemeManager.GetWindowDC(this.control.Handle);
            if (windowDc == IntPtr.Zero)
            {
                return;
            }
            try
            {
                using Graphics graphics = Graphics.FromHdc(windowDc);
                this.DrawBorder(graphics, this.control.Width, this.control.Height, drawGridLines: true);
            }
            finally
            {
                ThemeManager.ReleaseDC(this.control.Handle, windowDc);
            }
        }

        /// <summary>
        /// Draws a 2 px frame in the border color (1 px for tree views), the combo box button, and,
        /// when drawGridLines is set, hidden gridlines shifted by the border size because these
        /// graphics cover the whole window.
        /// </summary>
        private void DrawBorder(Graphics graphics, int width, int height, bool drawGridLines)
        {
            using (Pen pen = new Pen(ThemeManager.GetDarkBorderColor()))
            {
                // Sizes are reduced because the pen covers one extra pixel: for width 100 the
                // outer rectangle spans x 0..99 and the inner one 1..98.
                graphics.DrawRectangle(pen, 0, 0, width - 1, height - 1);
                if (!(this.control is TreeView))
                {
                    graphics.DrawRectangle(pen, 1, 1, width - 3, height - 3);
                }
            }
            if (this.control is System.Windows.Forms.ComboBox comboBox2)
            {
                DrawDropDownButton(graphics, comboBox2);
            }
            ListView listView = this.control as ListView;
            if (drawGridLines && listView != null && ThemeManager.hiddenGridLines.Contains(listView) && listView.View == View.Details)
            {
                // Border size is taken as half the window-minus-client difference; window 204 and
                // client 200 give 2.
                int offsetX = Math.Max(0, (width - listView.ClientSize.Width) / 2);
                int offsetY = Math.Max(0, (height - listView.ClientSize.Height) / 2);
                DrawGridLines(graphics, listView, offsetX, offsetY);
            }
        }

        /// <summary>
        /// Vertical lines come from header item rectangles and horizontal ones from row rectangles.
        /// With fewer than two columns nothing is drawn at all, not even row lines.
        /// </summary>
        private static void DrawGridLines(Graphics graphics, ListView listView, int offsetX, int offsetY)
        {
            if (listView.Columns.Count < 2)
            {
                return;
            }
            using Pen pen = new Pen(ThemeManager.GetDarkBorderColor());
            // Column edges come from the header, whose window moves with horizontal scrolling and
            // whose item rectangles follow the display order. The last displayed column gets no line.
            IntPtr headerHandle = ThemeManager.SendMessage(listView.Handle, 4127, IntPtr.Zero, IntPtr.Zero);
            ScreenPoint clientOrigin = default(ScreenPoint);
            // Without the header handle or either position, vertical lines are skipped but row
            // lines are still drawn.
            if (headerHandle != IntPtr.Zero && ThemeManager.ClientToScreen(listView.Handle, ref clientOrigin) && ThemeManager.GetWindowRect(headerHandle, out var headerRect))
            {
                for (int i = 0; i < listView.Columns.Count; i++)
                {
                    NativeRect itemRect = default(NativeRect);
                    if (listView.Columns[i].DisplayIndex == listView.Columns.Count - 1 || ThemeManager.SendMessage(headerHandle, 4615, (IntPtr)i, ref itemRect) == IntPtr.Zero)
                    {
                        continue;
                    }
                    // Converts a header x to list-view client x: header window at screen x 310,
                    // client origin at 300, item right 120 and offset 2 give a line at x 132.
                    int columnRight = offsetX + headerRect.Left - clientOrigin.X + itemRect.Right;
                    graphics.DrawLine(pen, columnRight, offsetY, columnRight, offsetY + listView.ClientSize.Height);
                }
            }
            // Rows run from LVM_GETTOPINDEX (4135) through LVM_GETCOUNTPERPAGE (4136) plus one for
            // a partly visible row, capped at Items.Count. Top 10, 20 per page and 100 items draw
            // rows 10 to 30.
            int topIndex = (int)(nint)ThemeManager.SendMessage(listView.Handle, 4135, IntPtr.Zero, IntPtr.Zero);
            int visibleCount = (int)(nint)ThemeManager.SendMessage(listView.Handle, 4136, IntPtr.Zero, IntPtr.Zero);
            int endIndex = Math.Min(listView.Items.Count, Math.Max(0, topIndex) + Math.Max(1, visibleCount) + 1);
            IntPtr rectBuffer = Marshal.AllocHGlobal(16);
            try
            {
                for (int j = Math.Max(0, topIndex); j < endIndex; j++)
                {
                    // LVM_GETITEMRECT (4110) reads which part to measure from rect.left, so it is
                    // reset to LVIR_BOUNDS (0) before each call.
                    Marshal.WriteInt32(rectBuffer, 0);
                    ThemeManager.SendMessage(listView.Handle, 4110, (IntPtr)j, rectBuffer);
                    // rect.bottom is at offset 12; the line sits one pixel above it.
                    int rowBottom = offsetY + Marshal.ReadInt32(rectBuffer, 12) - 1;
                    graphics.DrawLine(pen, offsetX, rowBottom, offsetX + listView.ClientSize.Width, rowBottom);
                }
            }
            finally
            {
                Marshal.FreeHGlobal(rectBuffer);
            }
        }

        /// <summary>
        /// Button rectangle in window coordinates: as wide as a scroll-bar arrow, as tall as the
        /// client area (at least 1), against the right border, or the left one for RightToLeft.
        /// Width 120, client 116x21 and an arrow width of 17 give x 101, y 2, size 17x21.
        /// </summary>
        private static Rectangle GetDropDownButtonRect(System.Windows.Forms.ComboBox comboBox)
        {
            int borderX = Math.Max(0, (comboBox.Width - comboBox.ClientSize.Width) / 2);
            int borderY = Math.Max(0, (comboBox.Height - comboBox.ClientSize.Height) / 2);
            int horizontalScrollBarArrowWidth = SystemInformation.HorizontalScrollBarArrowWidth;
            return new Rectangle((comboBox.RightToLeft == RightToLeft.Yes) ? borderX : (comboBox.Width - borderX - horizontalScrollBarArrowWidth), borderY, horizontalScrollBarArrowWidth, Math.Max(1, comboBox.ClientSize.Height));
        }

        /// <summary>
        /// Raised fill, a divider on the left edge, and a down triangle 8 px wide and 5 tall at the
        /// center, grayed when the combo box is disabled.
        /// </summary>
        private static void DrawDropDownButton(Graphics graphics, System.Windows.Forms.ComboBox comboBox)
        {
            Rectangle buttonRect = GetDropDownButtonRect(comboBox);
            using (Brush brush = new SolidBrush(ThemeManager.GetRaisedColor()))
            {
                graphics.FillRectangle(brush, buttonRect);
            }
            using (Pen pen = new Pen(ThemeManager.GetDarkBorderColor()))
            {
                graphics.DrawLine(pen, buttonRect.Left, buttonRect.Top, buttonRect.Left, buttonRect.Bottom);
            }
            int centerX = buttonRect.Left + buttonRect.Width / 2;
            int centerY = buttonRect.Top + buttonRect.Height / 2;
            using Brush brush2 = new SolidBrush(comboBox.Enabled ? ThemeManager.GetTextColor() : ThemeManager.GetDisabledTextColor());
            graphics.FillPolygon(brush2, new Point[3]
            {
                new Point(centerX - 4, centerY - 2),
                new Point(centerX + 4, centerY - 2),
                new Point(centerX, centerY + 3)
            });
        }

        private void OnHandleCreated(object sender, EventArgs e)
        {
            this.AttachListViewHandler();
        }

        /// <summary>
        /// Detaches before the window goes away; the next HandleCreated reattaches through
        /// AttachListViewHandler.
        /// </summary>
        private void OnHandleDestroyed(object sender, EventArgs e)
        {
            ReleaseHandle();
        }
    }

    /// <summary>
    /// Subclasses the header window of one list view, found with LVM_GETHEADER (4127). In dark mode
    /// it replaces header painting with a flat background, a bottom line, column separators and
    /// captions.
    /// </summary>
    private sealed class ListViewHeaderSubclass : NativeWindow
    {
        private readonly ListView listView;

        private bool painting;

        public ListViewHeaderSubclass(ListView listView)
        {
            this.listView = listView;
        }

        /// <summary>
        /// A zero header or the one already held leaves things as they are; otherwise the previous
        /// header window is released before the new one is assigned.
        /// </summary>
        public void AttachHeaderHandle()
        {
            if (this.listView.IsDisposed || !this.listView.IsHandleCreated)
            {
                return;
            }
            IntPtr headerHandle = ThemeManager.SendMessage(this.listView.Handle, 4127, IntPtr.Zero, IntPtr.Zero);
            if (!(headerHandle == IntPtr.Zero) && !(Handle == headerHandle))
            {
                ReleaseHandle();
                AssignHandle(headerHandle);
            }
        }

        /// <summary>
        /// Dark WM_PAINT goes to TryPaintHeader, and the empty branch means it was consumed. If
        /// that fails, the default paints first and PaintHeader draws over it through its own DC.
        /// While painting, nested paints get default handling only.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == 2 || m.Msg == 130)
            {
                base.WndProc(ref m);
            }
            else if (ThemeManager.isDark && m.Msg == 15 && !this.painting && TryPaintHeader(ref m))
            {
            }
            else
            {
                base.WndProc(ref m);
                if (ThemeManager.isDark && m.Msg == 15 && !this.painting)
                {
                    PaintHeader(IntPtr.Zero);
                }
            }
        }

        private bool TryPaintHeader(ref Message message)
        {
            this.painting = true;
            try
            {
                if (message.WParam != IntPtr.Zero)
                {
                    PaintHeader(message.WParam);
                    return true;
                }
                PaintStruct paint = default(PaintStruct);
                paint.Reserved = new byte[32];
                IntPtr hdc = ThemeManager.BeginPaint(Handle, ref paint);
                if (hdc == IntPtr.Zero)
                {
                    return false;
                }
                try
                {
                    ThemeManager.GetClientRect(Handle, out var clientRect);
                    if (clientRect.Right <= 0 || clientRect.Bottom <= 0)
                    {
                        return true;
                    }
                    if (!ThemeManager.PaintBuffered(hdc, clientRect.Right, clientRect.Bottom, PaintHeader))
                    {
                        PaintHeader(hdc);
                    }
                    return true;
                }
                finally
                {
                    ThemeManager.EndPaint(Handle, ref paint);
                }
            }
            finally
            {
                this.painting = false;
            }
        }

        /// <summary>
        /// A zero hdc means no DC was supplied, so one is taken from GetDC and released afterwards;
        /// a supplied DC is left to the caller. Nothing is drawn before a header window is
        /// attached.
        /// </summary>
        private void PaintHeader(IntPtr hdc)
        {
            if (Handle == IntPtr.Zero)
            {
                return;
            }
            bool ownsDc = hdc == IntPtr.Zero;
            if (ownsDc)
            {
                hdc = ThemeManager.GetDC(Handle);
                if (hdc == IntPtr.Zero)
                {
                    return;
                }
            }
            try
            {
                ThemeManager.GetClientRect(Handle, out var clientRect);
                using Graphics graphics = Graphics.FromHdc(hdc);
                using (Brush brush = new SolidBrush(ThemeManager.GetRaisedColor()))
                {
                    using Pen pen = new Pen(ThemeManager.GetDarkBorderColor());
                    graphics.FillRectangle(brush, 0, 0, clientRect.Right, clientRect.Bottom);
                    graphics.DrawLine(pen, 0, clientRect.Bottom - 1, clientRect.Right, clientRect.Bottom - 1);
                    for (int i = 0; i < this.listView.Columns.Count; i++)
                    {
                        NativeRect itemRect = default(NativeRect);
                        if (!(ThemeManager.SendMessage(Handle, 4615, (IntPtr)i, ref itemRect) == IntPtr.Zero))
                        {
                            // The column with the last index gets no separator.
                            if (i < this.listView.Columns.Count - 1)
                            {
                                graphics.DrawLine(pen, itemRect.Right - 1, 0, itemRect.Right - 1, clientRect.Bottom);
                            }
                            // The caption box is inset 6 px on the left and 4 px on the right, and
                            // stops above the bottom line.
                            Rectangle bounds = Rectangle.FromLTRB(itemRect.Left + 6, 0, itemRect.Right - 4, clientRect.Bottom - 1);
                            TextRenderer.DrawText(graphics, this.listView.Columns[i].Text, this.listView.Font, bounds, ThemeManager.GetTextColor(), TextFormatFlags.NoPrefix | TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter);
                        }
                    }
                }
            }
            finally
            {
                if (ownsDc)
                {
                    ThemeManager.ReleaseDC(Handle, hdc);
                }
            }
        }
    }
}
