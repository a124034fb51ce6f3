/*
 * Shows a decoded text resource in a code editor with an overlay text box, and turns edited text
 * back into bytes. Loading records the encoding and trailing nulls and decodes the entry's
 * original data as a baseline. Saving can check XML well-formedness, then re-encodes with the same
 * encoding and padding. Each edit restarts a 300 ms timer whose tick marks changed lines with a
 * longest-common-subsequence diff. While the overlay text box is visible, find, undo and redo act
 * on it instead of the editor.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Xml;

using Resource_Cracker.Services;

public partial class TextEditorPanel : BinaryDocumentView
{
    private DocumentHost editor = new DocumentHost();
    private TextOverlay overlay;
    private Timer highlightTimer = new Timer();
    private string highlighterName;
    private bool isXml;
    private FormatOptions findOptions = new FormatOptions();
    private Encoding encoding;
    /// <summary>
    /// Number of '\0' characters stripped from the end of the decoded text; EncodeContent appends
    /// the same number back.
    /// </summary>
    private int trailingNullCount;
    /// <summary>
    /// Text last loaded into the editor; IsModified compares the buffer with it, and null means
    /// nothing is loaded yet.
    /// </summary>
    protected string originalText;
    /// <summary>
    /// Decoded original data that change markers are computed against; null when the entry has no
    /// original data.
    /// </summary>
    protected string baseText;

    public TextEditorPanel(string text, bool isXml)
    {
        this.highlighterName = text;
        this.isXml = isXml;

        this.editor.Dock = DockStyle.Fill;
        this.editor.SetShowSpaces(false);
        this.editor.SetShowTabs(false);
        this.editor.SetShowEolMarkers(false);
        this.editor.SetShowInvalidLines(false);
        this.editor.SetShowVerticalRuler(false);
        this.editor.Font = new Font(StringTable.GetString(2071064257), 9.75f);
        this.editor.GetBuffer().SetHighlighter(ExtensionRegistry.GetInstance().FindByName(text) ?? ExtensionRegistry.GetInstance().FindByName(StringTable.GetString(2071053810)));
        this.editor.GetBuffer().AddTextChangedHandler(this.OnTextChanged);
        // OnTextChanged restarts this timer, so markers are recomputed only 300 ms after the last
        // edit.
        this.highlightTimer.Interval = 300;
        this.highlightTimer.Tick += this.OnTimerTick;
        Controls.Add(this.editor);

        this.overlay = new TextOverlay(this.editor, false);
        Controls.Add(this.overlay.GetTextBox());

        this.RefreshEditor();
    }

    public override void Save(ToolStripBar x)
    {
        x.AddButton(LocalizedStrings.FindButtonText(), IconCache.GetWarningIcon(), OnFindClick, LocalizedStrings.FindButtonToolTip());
        this.CreateWordWrapButton(x);
    }

    public override void OnWordWrapChanged(bool x)
    {
        if (this.WordWrapButton != null && this.WordWrapButton.Checked != x)
        {
            this.SuppressWordWrap = true;
            this.WordWrapButton.Checked = x;
            this.SuppressWordWrap = false;
        }

        if (this.overlay != null)
            this.overlay.ShowEditor(x, true);

        this.RefreshEditor();
    }

    protected void RefreshEditor()
    {
        this.editor.SetReadOnly(false);

        if (this.overlay != null)
            this.overlay.GetTextBox().ReadOnly = false;
    }

    public override bool ProcessHostKey(Control x, IWin32Window y, bool z)
    {
        // Find goes to the overlay text box when it is visible and holds control x, otherwise to
        // the editor; false passes keys from other controls back to the caller.
        if (this.overlay != null && this.overlay.IsTextBoxVisible() && TextFinder.IsControlWithin(this.overlay.GetTextBox(), x))
        {
            TextFinder.FindInTextBox(y, this.overlay.GetTextBox(), this.findOptions, z);
            return true;
        }

        if (!TextFinder.IsControlWithin(this.editor, x))
            return false;

        TextFinder.FindInEditor(y, this.editor, this.findOptions, z);
        return true;
    }

    public override void NotifyWordWrapChanged()
    {
        this.editor.Font = AppSettings.Current.EditorFont;
        if (this.overlay != null)
            this.overlay.GetTextBox().Font = this.editor.Font;
    }

    public DocumentHost GetRichEditor()
    {
        return this.editor;
    }

    public override bool IsModified
    {
        get
        {
            if (this.originalText == null) return false;

            return this.editor.GetBuffer().GetText() != this.originalText;
        }
    }

    public override bool CanUndo
    {
        get
        {
            if (this.overlay != null && this.overlay.IsTextBoxVisible())
                return this.overlay.GetTextBox().CanUndo;

            return this.editor.GetBuffer().GetUndoStack().CanUndo();
        }
    }

    public override bool CanRedo
    {
        get
        {
            if (this.overlay != null && this.overlay.IsTextBoxVisible())
                return false;

            return this.editor.GetBuffer().GetUndoStack().CanRedo();
        }
    }

    public override void Undo()
    {
        // Only the editor path raises ContentChanged; text box undo does not.
        if (this.overlay != null && this.overlay.IsTextBoxVisible())
            this.overlay.GetTextBox().Undo();
        else
        {
            this.editor.Undo();
            this.RaiseContentChanged();
        }
    }

    public override void Redo()
    {
        if (this.overlay != null && this.overlay.IsTextBoxVisible())
            return;

        this.editor.Redo();
        this.RaiseContentChanged();
    }

    protected override void OnBytesLoaded(byte[] x)
    {
        string text = ResourceTypeResolver.Decode(x, out this.encoding);

        // Text ending in two null characters after "abc" gives 5 - 3 = 2; the nulls are hidden in
        // the editor and restored on save.
        this.trailingNullCount = text.Length - text.TrimEnd(new char[1] { '\0' }).Length;

        // Refreshes baseText before loading, so the next marker pass compares against the current
        // entry's original data.
        this.OnLoadBytes();
        this.LoadText(text.TrimEnd(new char[1] { '\0' }));
    }

    protected void LoadText(string x)
    {
        this.originalText = x != null ? x : string.Empty;

        // The caret offset survives reloads, clamped to the new length: offset 120 in a
        // 50-character text becomes 50.
        int caretOffset = this.editor.GetTextArea().GetCaret().GetOffset();

        this.editor.GetBuffer().SetText(this.originalText);
        // Undo cannot step back past a reload into the previous content.
        this.editor.GetBuffer().GetUndoStack().ClearAll();
        this.editor.GetTextArea().GetCaret().SetPosition(this.editor.GetBuffer().OffsetToPosition(Math.Min(caretOffset, this.originalText.Length)));
        this.editor.Refresh();

        this.RefreshEditor();
    }

    protected override void OnLoadBytes()
    {
        Encoding unusedEncoding;
        this.baseText = null;

        if (this.GetCurrentEntry().GetOriginalData() != null)
            this.baseText = ResourceTypeResolver.Decode(this.GetCurrentEntry().GetOriginalData(), out unusedEncoding).TrimEnd(new char[1] { '\0' });
    }

    protected override byte[] ReadOriginalBytes()
    {
        string text = this.editor.GetBuffer().GetText();

        if (this.isXml)
        {
            try
            {
                XmlDocument document = new XmlDocument();
                // With no resolver, no external DTDs or entities are fetched; the document only
                // tests well-formedness and is discarded, and an XmlException becomes a
                // FormatException with its message.
                document.XmlResolver = null;
                document.LoadXml(text);
            }
            catch (XmlException v)
            {
                throw new FormatException(string.Format(LocalizedStrings.InvalidXmlFormat(), v.Message), v);
            }
        }

        return this.EncodeContent(text);
    }

    protected virtual byte[] EncodeContent(string x)
    {
        // Uses the encoding detected at load and re-adds the stripped nulls, so text loaded with
        // two trailing nulls is saved with two.
        return ResourceTypeResolver.Encode(x + new string('\0', this.trailingNullCount), this.encoding);
    }

    protected override void OnContentUpdated()
    {
        TextBuffer buffer = this.editor.GetBuffer();

        // Removes only earlier change markers before re-adding them; the predicate is built once
        // and cached in a static field.
        buffer.GetMarkers().RemoveWhere(FilterCache.CachedPredicate ?? (FilterCache.CachedPredicate = new Predicate<HighlightSpan>(FilterCache.Instance.IsChangeMarker)));

        // With no baseline the old side is empty, so every current line is marked changed.
        bool[] changed = ComputeChangedLines(this.baseText == null ? new string[0] : this.baseText.Split(new char[1] { '\n' }), buffer.GetText().Split(new char[1] { '\n' }));

        for (int i = 0; i < changed.Length && i < buffer.GetLineCount(); i++)
        {
            if (changed[i])
            {
                TextBlock line = buffer.GetLine(i);
                // Length is at least 1 so empty lines still show a marker.
                buffer.GetMarkers().Add(new HighlightSpan(line.GetOffset(), Math.Max(1, line.GetTextLength()), HighlightStyle.Background, ColorPalette.GetChangedColor()));
            }
        }

        this.editor.Refresh();
    }

    /// <summary>
    /// Marks lines of ary2 that are not in a longest common subsequence with ary1, ignoring
    /// trailing '\r'; deleted ary1 lines leave no mark. Old [a, b] against new [a, x, b] gives
    /// [false, true, false].
    /// </summary>
    private static bool[] ComputeChangedLines(string[] ary1, string[] ary2)
    {
        int i = ary1.Length;
        int j = ary2.Length;

        // Above 4,000,000 cells, such as 3000 by 2000 lines, the table is skipped and lines are
        // compared by position: line k is changed if ary1 is shorter or differs there.
        if ((long)i * (long)j > 4000000)
        {
            bool[] result = new bool[j];
            for (int k = 0; k < j; k++)
                result[k] = k >= i || ary1[k].TrimEnd('\r') != ary2[k].TrimEnd('\r');
            return result;
        }

        // c[x, y] is the LCS length of ary1[x..] and ary2[y..], filled from the end; the extra row
        // and column stay 0 as the empty-suffix case.
        int[,] c = new int[i + 1, j + 1];

        for (int x = i - 1; x >= 0; x--)
        {
            for (int y = j - 1; y >= 0; y--)
            {
                c[x, y] = ary1[x].TrimEnd('\r') == ary2[y].TrimEnd('\r')
                    ? c[x + 1, y + 1] + 1
                    : Math.Max(c[x + 1, y], c[x, y + 1]);
            }
        }

        bool[] changed = new bool[j];
        int xi = 0, yi = 0;
        // Equal lines advance both; otherwise an ary1 line is skipped when that keeps an LCS at
        // least as long, else the ary2 line is marked. In the example above, x meets b with c[2,1]
        // = 0 < c[1,2] = 1, so x is marked.
        while (yi < j)
        {
            if (xi < i && ary1[xi].TrimEnd('\r') == ary2[yi].TrimEnd('\r'))
            {
                xi++; yi++;
            }
            else if (xi < i && c[xi + 1, yi] >= c[xi, yi + 1])
            {
                xi++;
            }
            else
            {
                changed[yi] = true;
                yi++;
            }
        }

        return changed;
    }

    protected override void Dispose(bool x)
    {
        if (x)
            this.highlightTimer.Dispose();

        base.Dispose(x);
    }

    private void OnTextChanged(object x, SelectionEventArgs y)
    {
        if (this.IsBusy())
            return;

        this.highlightTimer.Stop();
        this.highlightTimer.Start();
        this.RaiseContentChanged();
    }

    private void OnTimerTick(object x, EventArgs y)
    {
        // Stopping here makes each burst of edits produce one marker update.
        this.highlightTimer.Stop();
        this.OnContentUpdated();
    }

    private void OnFindClick(object x, EventArgs y)
    {
        if (this.overlay.IsTextBoxVisible())
            TextFinder.FindInTextBox(FindForm(), this.overlay.GetTextBox(), this.findOptions, false);
        else
            TextFinder.FindInEditor(FindForm(), this.editor, this.findOptions, false);
    }

    [Serializable]
    private sealed partial class FilterCache
    {
        public static Predicate<HighlightSpan> CachedPredicate;
        public static readonly TextEditorPanel.FilterCache Instance = new TextEditorPanel.FilterCache();

        public FilterCache()
        {
        }

        /// <summary>
        /// Matches only markers added by OnContentUpdated, so other highlight spans survive the
        /// removal.
        /// </summary>
        public bool IsChangeMarker(HighlightSpan span)
        {
            return span.GetStyle() == HighlightStyle.Background && span.GetColor() == ColorPalette.GetChangedColor();
        }
    }
}
