/*
 * Collects a search term, a choice between text and hex input and, optionally, a
 * case-insensitivity flag, and turns the term into byte patterns to search for. The OK button
 * handler checks the input by calling GetBytes, which passes the term to EncodeText. Hex input
 * goes to ParseHexBytes, which relies on IsPrefixedHex to skip 0x and \x prefixes. Text input
 * yields two patterns, one in code page 1252 and one in UTF-16LE, so either encoding of the same
 * text can be matched.
 */
using System;
using System.Text;
using System.Windows.Forms;

/// <summary>
/// Dialog for entering binary to search for
/// </summary>
public sealed class BytesInputDialog : DialogFormBase
{
    /// <summary>
    /// Shows the case-insensitive checkbox; only the three-argument constructor can leave it out.
    /// </summary>
    public BytesInputDialog(string searchTerm, bool searchHex) : this(searchTerm, searchHex, true)
    {
    }

    private TextBox txtBox = new TextBox();
    /// <summary>
    /// The Text given here is replaced in the constructor, and Checked = true is overwritten there
    /// from searchHex.
    /// </summary>
    private RadioButton asciiSearch = new RadioButton() { Text = LocalizedStrings.mnuTextEncoding(), AutoSize = true, Checked = true };
    private RadioButton hexSearch = new RadioButton() { Text = LocalizedStrings.mnuHex(), AutoSize = true };
    private CheckBox ignCaseBox = new CheckBox() { Text = LocalizedStrings.sfbCaseInsensitive(), AutoSize = true, Checked = true };

    public BytesInputDialog(string searchTerm, bool searchHex, bool allowCaseChange) : base(LocalizedStrings.Search())
    {
        this.OkButton.Text = LocalizedStrings.miFind();
        this.SetLabelColumnWidth(440);

        this.txtBox.Text = searchTerm;
        this.asciiSearch.Text = LocalizedStrings.sfbEncoding();
        this.hexSearch.Text = LocalizedStrings.sfbHexBytes();
        // Both radio buttons are set explicitly, so exactly one is checked whatever searchHex is.
        this.hexSearch.Checked = searchHex;
        this.asciiSearch.Checked = !searchHex;

        this.ignCaseBox.Margin = new Padding(3, 10, 3, 0);
        this.AddRow(null, new Label() { Text = LocalizedStrings.sfbSearchFor(), AutoSize = true, Margin = new Padding(0, 0, 0, 4) });
        this.AddRow(null, this.txtBox);
        this.AddRow(null, DialogFormBase.CreateGroupBox(LocalizedStrings.sfbSearchKind(), false, new Control[] { this.asciiSearch, this.hexSearch }));
        // When the row is left out, IsTerminatorChecked still reports the box's initial checked
        // state of true.
        if (allowCaseChange)
        {
            this.AddRow(null, this.ignCaseBox);
        }
        // The handler's only action is to report an error next to the text box.
        this.OkButton.Click += new EventHandler(this.okButton_Click);
    }

    protected override void OnShown(EventArgs e)
    {
        base.OnShown(e);
        // Selecting before focusing lets a prefilled term be replaced as soon as the user types.
        this.txtBox.SelectAll();
        this.txtBox.Focus();
    }

    public string GetText()
    {
        return this.txtBox.Text;
    }

    public bool IsHexMode()
    {
        return this.hexSearch.Checked;
    }

    /// <summary>
    /// Returns the state of the case-insensitive checkbox.
    /// </summary>
    public bool IsTerminatorChecked()
    {
        return this.ignCaseBox.Checked;
    }

    /// <summary>
    /// In hex mode this can throw FormatException when no hex digit is found; okButton_Click
    /// catches it.
    /// </summary>
    public System.Collections.Generic.List<byte[]> GetBytes()
    {
        return EncodeText(this.txtBox.Text, this.hexSearch.Checked);
    }

    /// <summary>
    /// Parse a string entered into the search box as a list of bytes to search for. 
    /// </summary>
    public static System.Collections.Generic.List<byte[]> EncodeText(string input, bool isHex)
    {
        // Text mode with empty input returns an empty list, which okButton_Click reports as empty.
        // Hex mode never returns an empty list, because ParseHexBytes throws instead. In text mode
        // input must not be null, since its Length is read.
        System.Collections.Generic.List<byte[]> output = new System.Collections.Generic.List<byte[]>();
        if (isHex)
        {
            output.Add(ParseHexBytes(input));
        }
        else
        {
            if (input.Length > 0)
            {
                // The same text is encoded twice, for example "AB" becomes 41 42 in code page 1252
                // and 41 00 42 00 in UTF-16LE.
                output.Add(Encoding.GetEncoding(1252).GetBytes(input));
                output.Add(Encoding.Unicode.GetBytes(input));
            }
        }
        return output;
    }

    private void okButton_Click(object sender, EventArgs e)
    {
        try
        {
            // GetBytes both parses and checks here: an empty list and a FormatException from the
            // hex parser each end in ShowError.
            if (this.GetBytes().Count == 0)
            {
                this.ShowError(this.txtBox, LocalizedStrings.sfbEmpty());
            }
        }
        catch (FormatException r)
        {
            this.ShowError(this.txtBox, r.Message);
        }
    }

    public static byte[] ParseHexBytes(string hexString)
    {
        System.Collections.Generic.List<byte> toReturn = new System.Collections.Generic.List<byte>();
        // Null is treated as empty input, which then ends in the FormatException below.
        string input = hexString ?? string.Empty;
        int i = 0;
        while (i < input.Length)
        {
            if (IsPrefixedHex(input, i))
            {
                i += 2; // 0x / 0X / \x / \X
                continue;
            }
            // Any non-hex character, such as a space or a comma, only separates groups of digits.
            if (!Uri.IsHexDigit(input[i]))
            {
                i++;
                continue;
            }

            int hexStart = i;
            // Digits are gathered into one run. For example, "120x34" yields the run "12", then
            // the prefix is skipped and "34" follows, giving 0x12 and 0x34.
            while (i < input.Length && Uri.IsHexDigit(input[i]))
            {
                // Stop before a prefix that starts a new group of digits, but never at the group's first digit.
                if (i > hexStart && IsPrefixedHex(input, i) && i + 2 < input.Length && Uri.IsHexDigit(input[i + 2]))
                {
                    break;
                }
                i++;
            }
            string digits = input.Substring(hexStart, i - hexStart);
            // An odd-length run gets a leading zero, so "abc" becomes "0abc" and parses as 0x0A,
            // 0xBC.
            if ((digits.Length & 1) == 1)
            {
                digits = "0" + digits;
            }
            for (int j = 0; j < digits.Length; j += 2)
            {
                // Each pair holds only digits already checked by Uri.IsHexDigit.
                toReturn.Add(byte.Parse(digits.Substring(j, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture));
            }
        }
        // Input with no hex digit at all, such as "" or "0x", throws instead of returning an empty
        // pattern.
        if (toReturn.Count == 0)
        {
            throw new FormatException(LocalizedStrings.sfbParseHex());
        }
        return toReturn.ToArray();
    }

    /// <summary>
    /// Whether a "0x", "0X", "\x" or "\X" prefix starts at the given index.
    /// </summary>
    private static bool IsPrefixedHex(string input, int index)
    {
        // A prefix needs two characters, so the last index never starts one.
        if (index + 1 >= input.Length)
        {
            return false;
        }
        char second = input[index + 1];
        if (second != 'x' && second != 'X')
        {
            return false;
        }
        char first = input[index];
        return first == '0' || first == '\\';
    }
}
