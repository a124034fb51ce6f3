using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

/// <summary>
/// The hex view inside HexEditorControl: rows of offset, hex bytes and characters over an
/// IByteStream, with a caret, a selection, insert/overwrite typing and the clipboard.
/// </summary>
public sealed class HexEditorSurface : Control
{
    /// <summary>
    /// Clipboard format for raw bytes; CopySelection stores a MemoryStream under it, and
    /// PasteClipboard prefers it to text.
    /// </summary>
    private const string BinaryFormat = "BinaryData";

    private readonly VScrollBar scrollBar = new VScrollBar();
    private readonly BuiltInContextMenu builtInMenu;
    private IByteStream byteProvider;
    private BorderStyle borderStyle = BorderStyle.Fixed3D;
    private bool lineInfoVisible;
    private bool stringViewVisible;
    private bool columnInfoVisible;
    private bool shadowSelectionVisible;
    private bool readOnly;
    private bool groupSeparatorVisible;
    private bool changesVisible;
    private bool insertMode;
    private int bytesPerLine = 16;
    private int groupSize = 4;
    private Color infoForeColor = Color.Gray;
    private Color selectionBackColor = SystemColors.Highlight;
    private Color selectionForeColor = SystemColors.HighlightText;
    private Color changedForeColor = Color.Red;
    private Color shadowSelectionColor = Color.LightSteelBlue;
    /// <summary>
    /// anchor is the fixed end of the selection and caret the moving one; start and length are
    /// derived from both, so a selection can grow in either direction.
    /// </summary>
    private long anchor;
    private long caret;
    /// <summary>
    /// When set, the next hex digit goes into the low four bits of the caret's byte; every SetCaret
    /// call clears it.
    /// </summary>
    private bool lowNibble;
    private bool caretInStringView;
    private long topLine;
    /// <summary>
    /// Measured on first use; OnFontChanged empties it so that the next use measures again.
    /// </summary>
    private Size charSize;
    private EventHandler selectionStartChanged;
    private EventHandler selectionLengthChanged;
    private EventHandler caretChanged;

    public HexEditorSurface()
    {
        // OnPaint draws everything itself; ResizeRedraw repaints the whole surface on resize, and
        // Selectable lets the control take focus.
        SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
        scrollBar.Dock = DockStyle.Right;
        scrollBar.Visible = false;
        // The scroll bar value is the top line, so dragging it scrolls without moving the caret.
        scrollBar.ValueChanged += (sender, e) => { topLine = scrollBar.Value; Invalidate(); };
        Controls.Add(scrollBar);
        builtInMenu = new BuiltInContextMenu(this);
    }

    #region Settings
    public void SetBorderStyle(BorderStyle value) { borderStyle = value; Invalidate(); }
    public void SetScrollBarVisible(bool value) { scrollBar.Visible = value; UpdateScrollBar(); }
    public void SetLineInfoVisible(bool value) { lineInfoVisible = value; Invalidate(); }
    public void SetStringViewVisible(bool value) { stringViewVisible = value; Invalidate(); }
    public void SetColumnInfoVisible(bool value) { columnInfoVisible = value; UpdateScrollBar(); }
    public void SetShadowSelectionVisible(bool value) { shadowSelectionVisible = value; Invalidate(); }

    /// <summary>Read-only: typing, cut, paste and delete do nothing.</summary>
    public void SetReadOnly(bool value) { readOnly = value; Invalidate(); }
    public bool IsReadOnly() => readOnly;

    public void SetGroupSeparatorVisible(bool value) { groupSeparatorVisible = value; Invalidate(); }
    public bool IsGroupSeparatorVisible() => groupSeparatorVisible;

    /// <summary>Shows bytes the provider reports as changed (IOffsetValidator) in their colour.</summary>
    public void SetChangesVisible(bool value) { changesVisible = value; Invalidate(); }
    public bool AreChangesVisible() => changesVisible;

    /// <summary>
    /// Kept at 1 or more because it divides in every line and column calculation.
    /// </summary>
    public void SetBytesPerLine(int value) { bytesPerLine = Math.Max(1, value); UpdateScrollBar(); ScrollToByte(caret); }
    public int GetBytesPerLine() => bytesPerLine;

    /// <summary>
    /// Kept at 1 or more because HexX divides by it.
    /// </summary>
    public void SetGroupSize(int value) { groupSize = Math.Max(1, value); Invalidate(); }
    public int GetGroupSize() => groupSize;

    public void SetInfoForeColor(Color value) { infoForeColor = value; Invalidate(); }
    public void SetSelectionBackColor(Color value) { selectionBackColor = value; Invalidate(); }
    public void SetSelectionForeColor(Color value) { selectionForeColor = value; Invalidate(); }
    public void SetChangedForeColor(Color value) { changedForeColor = value; Invalidate(); }
    public void SetShadowSelectionColor(Color value) { shadowSelectionColor = value; Invalidate(); }

    public void AddSelectionStartChangedHandler(EventHandler value) { selectionStartChanged += value; }
    public void AddSelectionLengthChangedHandler(EventHandler value) { selectionLengthChanged += value; }
    public void AddCaretChangedHandler(EventHandler value) { caretChanged += value; }

    public BuiltInContextMenu GetBuiltInMenu() => builtInMenu;
    #endregion

    public IByteStream GetByteProvider() => byteProvider;

    public void SetByteProvider(IByteStream value)
    {
        // Unsubscribes from the old provider first, so that its length changes no longer move this
        // caret.
        if (byteProvider != null)
        {
            byteProvider.Unsubscribe(OnLengthChanged);
        }
        byteProvider = value;
        if (byteProvider != null)
        {
            byteProvider.Subscribe(OnLengthChanged);
        }
        // Goes back to the start of the new data; SetCaret clamps to the new length.
        topLine = 0;
        lowNibble = false;
        SetCaret(0, false);
        UpdateScrollBar();
    }

    private long DataLength() => byteProvider == null ? 0 : byteProvider.Length;

    public long GetSelectionStart() => Math.Min(anchor, caret);

    public long GetSelectionLength() => Math.Abs(caret - anchor);

    /// <summary>Selects length bytes from start; the caret goes to the selection's end.</summary>
    public void SetSelection(long start, long length)
    {
        // The anchor is clamped to 0..length and a negative length counts as 0; SetCaret clamps
        // the end, so a length past the data selects up to its end.
        anchor = Math.Max(0, Math.Min(start, DataLength()));
        SetCaret(anchor + Math.Max(0, length), true);
    }

    /// <summary>Scrolls so that the line holding the byte at index is visible.</summary>
    public void ScrollToByte(long index)
    {
        long line = index / bytesPerLine;
        if (line < topLine)
        {
            topLine = line;
        }
        else if (line >= topLine + VisibleLines())
        {
            topLine = line - VisibleLines() + 1;
        }
        UpdateScrollBar();
    }

    public void SelectAll()
    {
        anchor = 0;
        SetCaret(DataLength(), true);
    }

    public bool HasSelection() => byteProvider != null && GetSelectionLength() > 0;

    /// <summary>
    /// Pasting always writes bytes in with WriteBytes, so insert support is required even when a
    /// selection exists.
    /// </summary>
    public bool CanPaste() => byteProvider != null && !readOnly && byteProvider.SupportsInsertBytes() && (Clipboard.ContainsData(BinaryFormat) || Clipboard.ContainsText());

    /// <summary>Copy: the selection as bytes and as Latin-1 text.</summary>
    public void CopySelection()
    {
        if (!HasSelection())
        {
            return;
        }
        byte[] data = SelectedBytes();
        DataObject dataObject = new DataObject();
        dataObject.SetData(BinaryFormat, new MemoryStream(data));
        // Code page 28591 maps each byte 0..255 to the character of the same value, so the text
        // has exactly one character per byte.
        dataObject.SetText(Encoding.GetEncoding(28591).GetString(data));
        // true keeps the data on the clipboard after the application exits.
        Clipboard.SetDataObject(dataObject, true);
    }

    /// <summary>Cut: copy, then delete the selection.</summary>
    public void CutSelection()
    {
        // Without delete support, nothing is copied either.
        if (!HasSelection() || readOnly || !byteProvider.SupportsDeleteBytes())
        {
            return;
        }
        CopySelection();
        DeleteSelection();
    }

    /// <summary>Paste: the clipboard's bytes (or its text as Latin-1) replace the selection.</summary>
    public void PasteClipboard()
    {
        if (!CanPaste())
        {
            return;
        }
        byte[] data;
        // Binary data takes precedence over text; the as cast gives null when the format is absent
        // or holds another type.
        MemoryStream stream = Clipboard.GetData(BinaryFormat) as MemoryStream;
        if (stream != null)
        {
            data = stream.ToArray();
        }
        else
        {
            data = Encoding.GetEncoding(28591).GetBytes(Clipboard.GetText());
        }
        // If the provider cannot delete, the selection stays and the data goes in at its start.
        if (GetSelectionLength() > 0 && byteProvider.SupportsDeleteBytes())
        {
            DeleteSelection();
        }
        long start = GetSelectionStart();
        byteProvider.WriteBytes(start, data);
        // Leaves the caret just past the pasted bytes with nothing selected.
        anchor = start + data.Length;
        SetCaret(start + data.Length, false);
    }

    /// <summary>Copies the selection as hex text, bytes separated by spaces.</summary>
    public void CopySelectionAsHex()
    {
        if (!HasSelection())
        {
            return;
        }
        StringBuilder text = new StringBuilder();
        foreach (byte b in SelectedBytes())
        {
            // A space goes only between bytes, so 0x0A and 0xFF give "0A FF".
            text.Append(text.Length > 0 ? " " : string.Empty).Append(b.ToString("X2"));
        }
        Clipboard.SetText(text.ToString());
    }

    private byte[] SelectedBytes()
    {
        byte[] data = new byte[GetSelectionLength()];
        for (int i = 0; i < data.Length; i++)
        {
            data[i] = byteProvider.ReadByte(GetSelectionStart() + i);
        }
        return data;
    }

    private void DeleteSelection()
    {
        // start is read before the provider call because the selection is derived from anchor and
        // caret, which are reset right after.
        long start = GetSelectionStart();
        byteProvider.WriteInt64(start, GetSelectionLength());
        anchor = start;
        SetCaret(start, false);
    }

    /// <summary>
    /// Moves the caret; without extend the selection collapses onto it. Raises the events of the
    /// values that changed.
    /// </summary>
    private void SetCaret(long position, bool extend)
    {
        // Old values are taken first so that each event fires only for a value that actually
        // changed.
        long oldStart = GetSelectionStart();
        long oldLength = GetSelectionLength();
        long oldCaret = caret;
        // The caret may sit at DataLength(), one past the last byte, which is where typing
        // appends.
        caret = Math.Max(0, Math.Min(position, DataLength()));
        if (!extend)
        {
            anchor = caret;
        }
        // Any move, even to the same place, makes typing restart at the high nibble.
        lowNibble = false;
        ScrollToByte(caret);
        Invalidate();
        if (oldStart != GetSelectionStart())
        {
            selectionStartChanged?.Invoke(this, EventArgs.Empty);
        }
        if (oldLength != GetSelectionLength())
        {
            selectionLengthChanged?.Invoke(this, EventArgs.Empty);
        }
        if (oldCaret != caret)
        {
            caretChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    private void OnLengthChanged(object sender, EventArgs e)
    {
        // The anchor is pulled back into range first; SetCaret then clamps the caret and keeps the
        // selection.
        anchor = Math.Min(anchor, DataLength());
        SetCaret(caret, true);
        UpdateScrollBar();
    }

    #region Layout
    private Size CharSize()
    {
        if (charSize.IsEmpty)
        {
            // Every cell uses the width of "0", so columns line up only with a fixed-width font.
            charSize = TextRenderer.MeasureText("0", Font, Size.Empty, TextFormatFlags.NoPadding);
        }
        return charSize;
    }

    private int HeaderHeight() => columnInfoVisible ? CharSize().Height + 2 : 0;

    /// <summary>
    /// At least 1, even when the client area is shorter than the header plus one line.
    /// </summary>
    private int VisibleLines() => Math.Max(1, (ClientSize.Height - HeaderHeight()) / CharSize().Height);

    private int HexX(int column)
    {
        // Each byte takes 3 cells (two digits and a gap), and the offset column takes 10. With a
        // cell width of 8, the offset column shown and column 2: 4 + 80 + 48 = 132.
        int x = 4 + (lineInfoVisible ? CharSize().Width * 10 : 0) + column * 3 * CharSize().Width;
        // Adds one cell per group already passed; with groupSize 4, columns 4 to 7 each get one
        // extra cell.
        return groupSeparatorVisible ? x + column / groupSize * CharSize().Width : x;
    }

    /// <summary>
    /// The character column starts one cell after where one more hex column would begin.
    /// </summary>
    private int StringX(int column) => HexX(bytesPerLine) + CharSize().Width + column * CharSize().Width;

    private void UpdateScrollBar()
    {
        // One line more than the full lines, so the position just past the end has a line: 32
        // bytes at 16 per line gives 3.
        long lines = DataLength() / bytesPerLine + 1;
        int visible = VisibleLines();
        topLine = Math.Max(0, Math.Min(topLine, lines - 1));
        scrollBar.Minimum = 0;
        scrollBar.LargeChange = visible;
        // Maximum includes the last page, so with LargeChange = visible the highest value a user
        // can reach is lines - 1.
        scrollBar.Maximum = (int)Math.Max(0, lines - 1 + visible - 1);
        // topLine was clamped above, which keeps Value within Minimum..Maximum as the scroll bar
        // requires.
        scrollBar.Value = (int)topLine;
        Invalidate();
    }

    protected override void OnFontChanged(EventArgs e)
    {
        // Cleared before the base call, so handlers of the change measure with the new font.
        charSize = Size.Empty;
        base.OnFontChanged(e);
        UpdateScrollBar();
    }

    protected override void OnResize(EventArgs e)
    {
        base.OnResize(e);
        UpdateScrollBar();
    }
    #endregion

    #region Painting
    protected override void OnPaint(PaintEventArgs e)
    {
        Graphics g = e.Graphics;
        g.Clear(BackColor);
        Size cell = CharSize();
        const TextFormatFlags flags = TextFormatFlags.NoPadding | TextFormatFlags.NoPrefix;
        if (columnInfoVisible)
        {
            for (int column = 0; column < bytesPerLine; column++)
            {
                TextRenderer.DrawText(g, column.ToString("X2"), Font, new Point(HexX(column), 1), infoForeColor, flags);
            }
        }
        long length = DataLength();
        IOffsetValidator changes = changesVisible ? byteProvider as IOffsetValidator : null;
        long selStart = GetSelectionStart();
        long selEnd = selStart + GetSelectionLength();
        // <= also draws the partial line below the last full one.
        for (int row = 0; row <= VisibleLines(); row++)
        {
            long offset = (topLine + row) * bytesPerLine;
            // A line starting exactly at length is still drawn, so the append position has a row
            // and an offset.
            if (offset > length)
            {
                break;
            }
            int y = HeaderHeight() + row * cell.Height;
            if (lineInfoVisible)
            {
                TextRenderer.DrawText(g, offset.ToString("X8"), Font, new Point(4, y), infoForeColor, flags);
            }
            for (int column = 0; column < bytesPerLine && offset + column < length; column++)
            {
                long index = offset + column;
                byte value = byteProvider.ReadByte(index);
                // IOffsetValidator is optional; without it no byte is drawn as changed.
                Color fore = changes != null && changes.IsValidOffset(index) ? changedForeColor : ForeColor;
                Rectangle hexCell = new Rectangle(HexX(column), y, cell.Width * 2, cell.Height);
                Rectangle stringCell = new Rectangle(StringX(column), y, cell.Width, cell.Height);
                Color hexFore = fore;
                Color stringFore = fore;
                if (index >= selStart && index < selEnd)
                {
                    // The half holding the caret gets full selection colours; the other gets only
                    // the shadow fill and keeps its text colour.
                    hexFore = PaintSelection(g, hexCell, !caretInStringView, fore);
                    stringFore = PaintSelection(g, stringCell, caretInStringView, fore);
                }
                TextRenderer.DrawText(g, value.ToString("X2"), Font, hexCell.Location, hexFore, flags);
                if (stringViewVisible)
                {
                    // Only printable ASCII 0x20..0x7E is shown; other bytes appear as '.'.
                    char c = value >= 0x20 && value < 0x7F ? (char)value : '.';
                    TextRenderer.DrawText(g, c.ToString(), Font, stringCell.Location, stringFore, flags);
                }
            }
        }
        if (groupSeparatorVisible)
        {
            using (Pen pen = new Pen(infoForeColor))
            {
                // Starts at groupSize so that there is no line before the first group; with 16 per
                // line and groups of 4, lines fall at columns 4, 8 and 12.
                for (int column = groupSize; column < bytesPerLine; column += groupSize)
                {
                    // Falls in the extra cell that HexX leaves before each group.
                    int x = HexX(column) - cell.Width;
                    g.DrawLine(pen, x, HeaderHeight(), x, ClientSize.Height);
                }
            }
        }
        if (Focused)
        {
            PaintCaret(g, cell);
        }
        if (borderStyle != BorderStyle.None)
        {
            ControlPaint.DrawBorder(g, ClientRectangle, SystemColors.ControlDark, ButtonBorderStyle.Solid);
        }
    }

    private Color PaintSelection(Graphics g, Rectangle bounds, bool active, Color fore)
    {
        if (active || shadowSelectionVisible)
        {
            using (SolidBrush brush = new SolidBrush(active ? selectionBackColor : shadowSelectionColor))
            {
                g.FillRectangle(brush, bounds);
            }
        }
        return active ? selectionForeColor : fore;
    }

    /// <summary>A bar before the caret's digit in insert mode, a box around it in overwrite mode.</summary>
    private void PaintCaret(Graphics g, Size cell)
    {
        long line = caret / bytesPerLine - topLine;
        // > rather than >= because the partial line below the last full one can also hold the
        // caret.
        if (line < 0 || line > VisibleLines())
        {
            return;
        }
        int column = (int)(caret % bytesPerLine);
        // On the low nibble the caret moves one cell right, onto the second digit.
        int x = caretInStringView ? StringX(column) : HexX(column) + (lowNibble ? cell.Width : 0);
        int y = HeaderHeight() + (int)line * cell.Height;
        using (Pen pen = new Pen(ForeColor, 2))
        {
            if (insertMode)
            {
                g.DrawLine(pen, x, y, x, y + cell.Height);
            }
            else
            {
                g.DrawRectangle(pen, x, y, cell.Width, cell.Height - 1);
            }
        }
    }
    #endregion

    #region Input
    protected override void OnGotFocus(EventArgs e)
    {
        base.OnGotFocus(e);
        Invalidate();
    }

    protected override void OnLostFocus(EventArgs e)
    {
        base.OnLostFocus(e);
        Invalidate();
    }

    /// <summary>
    /// Claims these keys so that OnKeyDown receives them instead of the form using them for focus
    /// moves.
    /// </summary>
    protected override bool IsInputKey(Keys keyData)
    {
        switch (keyData & Keys.KeyCode)
        {
            case Keys.Left:
            case Keys.Right:
            case Keys.Up:
            case Keys.Down:
            case Keys.PageUp:
            case Keys.PageDown:
            case Keys.Home:
            case Keys.End:
            case Keys.Tab:
                return true;
        }
        return base.IsInputKey(keyData);
    }

    protected override void OnMouseWheel(MouseEventArgs e)
    {
        base.OnMouseWheel(e);
        // One wheel notch (Delta 120) scrolls 3 lines, and smaller deltas round to 0;
        // UpdateScrollBar clamps the result.
        topLine -= e.Delta / 120 * 3;
        UpdateScrollBar();
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
        base.OnMouseDown(e);
        Focus();
        if (e.Button == MouseButtons.Left)
        {
            // Shift-click extends the selection from the anchor.
            SetCaret(HitTest(e.Location), (ModifierKeys & Keys.Shift) != 0);
        }
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        base.OnMouseMove(e);
        if (e.Button == MouseButtons.Left)
        {
            SetCaret(HitTest(e.Location), true);
        }
    }

    /// <summary>The byte under a point; it also puts the caret in the column clicked.</summary>
    private long HitTest(Point point)
    {
        // Clicks in the header count as the top line.
        long line = topLine + Math.Max(0, point.Y - HeaderHeight()) / CharSize().Height;
        int column = 0;
        // The boundary is half a cell before the character column, inside the gap after the hex
        // bytes.
        caretInStringView = stringViewVisible && point.X >= StringX(0) - CharSize().Width / 2;
        if (caretInStringView)
        {
            column = (point.X - StringX(0)) / CharSize().Width;
        }
        else
        {
            // Moves to the next column once the point passes one cell before that column's start,
            // so the gap after a byte belongs to the next byte.
            while (column < bytesPerLine - 1 && point.X >= HexX(column + 1) - CharSize().Width)
            {
                column++;
            }
        }
        // The column is clamped to the line; the result may lie past DataLength(), which SetCaret
        // clamps.
        return line * bytesPerLine + Math.Max(0, Math.Min(column, bytesPerLine - 1));
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        base.OnKeyDown(e);
        bool shift = e.Shift;
        switch (e.KeyCode)
        {
            case Keys.Left: SetCaret(caret - 1, shift); break;
            case Keys.Right: SetCaret(caret + 1, shift); break;
            case Keys.Up: SetCaret(caret - bytesPerLine, shift); break;
            case Keys.Down: SetCaret(caret + bytesPerLine, shift); break;
            case Keys.PageUp: SetCaret(caret - bytesPerLine * VisibleLines(), shift); break;
            case Keys.PageDown: SetCaret(caret + bytesPerLine * VisibleLines(), shift); break;
            // Home goes to the line's first byte, and Ctrl+Home to the start of the data.
            case Keys.Home: SetCaret(e.Control ? 0 : caret - caret % bytesPerLine, shift); break;
            // End goes to the line's last byte, and Ctrl+End to just past the data.
            case Keys.End: SetCaret(e.Control ? DataLength() : caret - caret % bytesPerLine + bytesPerLine - 1, shift); break;
            // Switches to the character column only when it is visible; otherwise the caret
            // returns to the hex column.
            case Keys.Tab: caretInStringView = stringViewVisible && !caretInStringView; lowNibble = false; Invalidate(); break;
            case Keys.Insert: insertMode = !insertMode; Invalidate(); break;
            case Keys.Delete: DeleteKey(false); break;
            case Keys.Back: DeleteKey(true); break;
            case Keys.C when e.Control: CopySelection(); break;
            case Keys.X when e.Control: CutSelection(); break;
            case Keys.V when e.Control: PasteClipboard(); break;
            case Keys.A when e.Control: SelectAll(); break;
            // Other keys return before Handled is set.
            default: return;
        }
        e.Handled = true;
    }

    private void DeleteKey(bool back)
    {
        if (byteProvider == null || readOnly || !byteProvider.SupportsDeleteBytes())
        {
            return;
        }
        if (GetSelectionLength() > 0)
        {
            DeleteSelection();
            return;
        }
        // Backspace targets the byte before the caret and Delete the one under it; nothing happens
        // at the start or end respectively.
        long index = back ? caret - 1 : caret;
        if (index >= 0 && index < DataLength())
        {
            byteProvider.WriteInt64(index, 1);
            anchor = index;
            SetCaret(index, false);
        }
    }

    /// <summary>
    /// Hex digits in the hex column set the caret's nibble, first the high one; other printable
    /// characters in the character column set the whole byte. In insert mode, or at the end of
    /// the data, the first keystroke inserts a new byte.
    /// </summary>
    protected override void OnKeyPress(KeyPressEventArgs e)
    {
        base.OnKeyPress(e);
        if (byteProvider == null || readOnly || char.IsControl(e.KeyChar))
        {
            return;
        }
        int digit = Uri.IsHexDigit(e.KeyChar) ? Uri.FromHex(e.KeyChar) : -1;
        // The hex column takes only hex digits; the character column takes only characters up to
        // 0xFF, because each one becomes a single byte.
        if (!caretInStringView && digit < 0 || caretInStringView && e.KeyChar > 0xFF)
        {
            return;
        }
        if (GetSelectionLength() > 0)
        {
            // A selection collapses to its start without raising events, and the typed byte goes
            // there.
            anchor = caret = GetSelectionStart();
        }
        // Only a first digit or a character can insert; a second digit always edits the byte just
        // written.
        bool insert = !lowNibble && (insertMode || caret == DataLength());
        if (insert ? !byteProvider.SupportsInsertBytes() : !byteProvider.SupportsWriteByte())
        {
            return;
        }
        byte value;
        if (caretInStringView)
        {
            value = (byte)e.KeyChar;
        }
        else if (lowNibble)
        {
            // The second digit keeps the high four bits: 0xA0 followed by '5' gives 0xA5.
            value = (byte)(byteProvider.ReadByte(caret) & 0xF0 | digit);
        }
        else
        {
            // A first digit that inserts leaves the low bits at 0 ('A' gives 0xA0); one that
            // overwrites keeps them (0x37 followed by 'A' gives 0xA7).
            value = (byte)(digit << 4 | (insert ? 0 : byteProvider.ReadByte(caret) & 0x0F));
        }
        if (insert)
        {
            byteProvider.WriteBytes(caret, new byte[] { value });
        }
        else
        {
            byteProvider.WriteByte(caret, value);
        }
        e.Handled = true;
        // After a character or a second digit the caret moves on; after a first digit it stays on
        // the byte and moves to the low nibble.
        if (caretInStringView || lowNibble)
        {
            SetCaret(caret + 1, false);
        }
        else
        {
            // Set directly because SetCaret would clear it.
            lowNibble = true;
            Invalidate();
        }
    }
    #endregion

    /// <summary>
    /// The control's own context menu (cut, copy, paste, select all); its texts are set by the
    /// owner.
    /// </summary>
    public sealed class BuiltInContextMenu
    {
        private readonly ToolStripMenuItem cut;
        private readonly ToolStripMenuItem copy;
        private readonly ToolStripMenuItem paste;
        private readonly ToolStripMenuItem selectAll;

        internal BuiltInContextMenu(HexEditorSurface owner)
        {
            cut = new ToolStripMenuItem(string.Empty, null, (sender, e) => owner.CutSelection());
            copy = new ToolStripMenuItem(string.Empty, null, (sender, e) => owner.CopySelection());
            paste = new ToolStripMenuItem(string.Empty, null, (sender, e) => owner.PasteClipboard());
            selectAll = new ToolStripMenuItem(string.Empty, null, (sender, e) => owner.SelectAll());
            ContextMenuStrip menu = new ContextMenuStrip();
            menu.Items.AddRange(new ToolStripItem[] { cut, copy, paste, new ToolStripSeparator(), selectAll });
            menu.Opening += (sender, e) =>
            {
                // Recomputed each time the menu opens, so the items follow the current selection
                // and clipboard.
                cut.Enabled = owner.HasSelection() && !owner.readOnly;
                copy.Enabled = owner.HasSelection();
                paste.Enabled = owner.CanPaste();
                selectAll.Enabled = owner.DataLength() > 0;
            };
            // The menu works only while it stays the owner's ContextMenuStrip.
            owner.ContextMenuStrip = menu;
        }

        public string CutMenuItemText { get { return cut.Text; } set { cut.Text = value; } }

        public string CopyMenuItemText { get { return copy.Text; } set { copy.Text = value; } }

        public string PasteMenuItemText { get { return paste.Text; } set { paste.Text = value; } }

        public string SelectAllMenuItemText { get { return selectAll.Text; } set { selectAll.Text = value; } }
    }
}
