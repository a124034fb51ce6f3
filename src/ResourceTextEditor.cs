/*
 * Shows a text resource in a text box, guessing UTF-16 or Windows-1252 from its bytes and writing
 * edits back in the same encoding. OnBytesLoaded decodes the bytes and stores the encoding and
 * terminator flags. TextBoxTextChanged tints the box when the text differs and pushes an edit.
 * ReadOriginalBytes re-encodes the text using the stored flags.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Resource_Cracker.Services;

/// <summary>
/// 텍스트 리소스를 원래의 인코딩으로 편집하는 뷰입니다.
/// </summary>
public sealed class ResourceTextEditor : BinaryDocumentView
{
    private byte[] _value;
    /// <summary>
    /// Set by Decode when the decoded text ends with the looked-up suffix. Saving then appends one
    /// zero unit: two bytes for UTF-16, one for 1252.
    /// </summary>
    private bool _bZero;
    private bool _bUnicode;
    private TextBox _textBox = new TextBox();
    /// <summary>
    /// Text as shown right after loading; while the text is unchanged, saving returns the original
    /// bytes.
    /// </summary>
    private string _loadedText = string.Empty;
    private FormatOptions _findOptions = new FormatOptions();

    public ResourceTextEditor()
    {
        _textBox.Dock = DockStyle.Fill;
        _textBox.Multiline = true;
        _textBox.ScrollBars = ScrollBars.Both;
        _textBox.AcceptsReturn = true;
        _textBox.AcceptsTab = true;
        _textBox.Font = new Font(StringTable.LookupString(2071064257), 9.75f);
        _textBox.TextChanged += TextBoxTextChanged;
        Controls.Add(_textBox);
    }

    public override void Save(ToolStripBar bar)
    {
        bar.AddButton(LocalizedStrings.Find(), IconCache.GetWarningIcon(), FindClick, LocalizedStrings.FindToolTip());
        CreateWordWrapButton(bar);
    }

    public override void OnWordWrapChanged(bool wordWrap)
    {
        _textBox.WordWrap = wordWrap;
        _textBox.ScrollBars = wordWrap ? ScrollBars.Vertical : ScrollBars.Both;
    }

    public override bool ProcessHostKey(Control focused, IWin32Window owner, bool backward)
    {
        // Find-next is handled only when focus is inside the text box; returning true tells the
        // host the key was used.
        if (!TextFinder.IsControlWithin(_textBox, focused))
            return false;

        TextFinder.FindInTextBox(owner, _textBox, _findOptions, backward);
        return true;
    }

    public override void NotifyWordWrapChanged()
    {
        _textBox.Font = AppSettings.Current.EditorFont;
    }

    protected override void OnBytesLoaded(byte[] bytes)
    {
        _value = bytes ?? new byte[0];
        _loadedText = Decode(_value, out _bUnicode, out _bZero);
        _textBox.Text = _loadedText;
        _textBox.BackColor = ThemeManager.GetBackgroundColor();
        OnWordWrapChanged(AppSettings.Current.WordWrap);
    }

    protected override byte[] ReadOriginalBytes()
    {
        // Returning _value keeps the exact original bytes, including any trailing zeros that
        // Decode trimmed.
        if (_textBox.Text == _loadedText)
            return _value; // 원본 반환

        var text = _textBox.Text ?? string.Empty;

        if (_bUnicode)
        {
            var unicodeBytes = Encoding.Unicode.GetBytes(text);
            // A new array is zero-filled, so the extra two bytes already form the terminator.
            var zeroLength = _bZero ? 2 : 0;
            var unicodeResult = new byte[unicodeBytes.Length + zeroLength];
            Buffer.BlockCopy(unicodeBytes, 0, unicodeResult, 0, unicodeBytes.Length);
            return unicodeResult;
        }

        var resultBytes = Encoding.GetEncoding(1252).GetBytes(text);
        if (!_bZero)
            return resultBytes;

        var zeroResult = new byte[resultBytes.Length + 1];
        Buffer.BlockCopy(resultBytes, 0, zeroResult, 0, resultBytes.Length);
        return zeroResult;
    }

    private string GetCurrentText()
    {
        if (GetCurrentEntry() == null || GetCurrentEntry().GetCachedBytes() == null)
            return string.Empty;

        bool bUnicode, bZero;
        return Decode(GetCurrentEntry().GetCachedBytes(), out bUnicode, out bZero);
    }

    private static string Decode(byte[] bytes, out bool bUnicode, out bool bZero)
    {
        // A leading FF FE byte-order mark means UTF-16 without further checks.
        bUnicode = bytes.Length >= 2 && bytes[0] == 0xFF && bytes[1] == 0xFE;

        if (bUnicode == false && bytes.Length >= 4 && bytes.Length % 2 == 0)
        {
            var zeroCount = 0;
            for (var i = 1;
                 i < bytes.Length;
                 i += 2)
            {
                if (bytes[i] == 0x00)
                {
                    zeroCount++;
                }
            }

            // Without a mark, an even length of at least 4 counts as UTF-16 when at least half of
            // the odd-position bytes are zero. For 8 bytes with 2 zero odd bytes, 2*2 >= 4 holds,
            // so the text is read as UTF-16.
            bUnicode = zeroCount * 2 >= bytes.Length / 2;
        }

        var initedData = bUnicode
            ? Encoding.Unicode.GetString(bytes)
            : Encoding.GetEncoding(1252).GetString(bytes);

        bZero = initedData.EndsWith(StringTable.LookupString(2071049181));

        if (!bZero)
            return initedData;

        // TrimEnd removes every trailing '\0', not just one.
        return initedData.TrimEnd('\0');
    }

    private void TextBoxTextChanged(object sender, EventArgs e)
    {
        // While IsBusy() is true, changes are neither tinted nor pushed.
        if (IsBusy())
            return;

        // The comparison is against a fresh decode of the entry's cached bytes, not against
        // _loadedText.
        _textBox.BackColor = _textBox.Text == GetCurrentText()
            ? ThemeManager.GetBackgroundColor()
            : ColorPalette.GetChangedColor();
        PushEdit();
    }

    private void FindClick(object sender, EventArgs e)
    {
        TextFinder.FindInTextBox(FindForm(), _textBox, _findOptions, false);
    }
}
