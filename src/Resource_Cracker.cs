/*
 * Provides an editor action that indents either the caret position or every row of a multi-row
 * selection inside one undo group, plus a small request object it hands to the text buffer.
 * Alongside it sit an Ascii85 decoder, a group-icon resource built from an icon file's entries,
 * and dialog item templates that combine a built-in list with sections read from a Snippets.rct
 * file next to the application. The largest part reads and writes a binary resource table: a
 * signed header, a string table of type names, names indexed by hash and offset, and typed values.
 * Each value is turned into text, kept as image bytes, or skipped as a whole BinaryFormatter
 * object graph. Writing reuses the original data's header block and string table, and falls back
 * to an entry's original value bytes whenever its text or image data is unchanged.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;

/// <summary>
/// Indents editor text as one undoable step: a selection spanning several rows gets an indent at
/// the start of each row, while a single-row selection or a bare caret gets one indent inserted or
/// overwritten at the caret.
/// </summary>
public sealed class IndentSelectionAction : TextEditorPlus.Actions.EditAction
{
    #region Methods

    public IndentSelectionAction()
    { }

    #region IdentationString

    /// <summary>
    /// Without a context no caret column is known, so the result is a full indentation width of
    /// spaces, or one tab when tabs are kept.
    /// </summary>
    public string GetIndentString(TextBuffer x)
    {
        return GetIndentString(x, null);
    }

    public string GetIndentString(TextBuffer x,
        EditorContext y)
    {
        StringBuilder z = new StringBuilder();

        // With ConvertTabsToSpaces the indent pads up to the next multiple of IndentationSize;
        // otherwise it is a single tab character.
        if (EditorSettings.GetCurrent().ConvertTabsToSpaces)
        {
            int w = EditorSettings.GetCurrent().IndentationSize;

            if (y != null)
            {
                // The caret's line and column go through ColumnFromVirtualColumn, and the column
                // it returns drives the padding below.
                int v = y.ColumnFromVirtualColumn(y.GetCaret().GetLine(),
                    y.GetCaret().GetColumn());

                // Example with size 4: a caret at column 6 gets 4 - 6 % 4 = 2 spaces and lands on
                // column 8, while a caret already at column 8 gets a full 4 spaces.
                z.Append(new string(' ', w - (v % w)));
            }
            else
            {
                z.Append(new string(' ', w));
            }
        }
        else
        {
            z.Append('\t');
        }

        return z.ToString();
    }

    #endregion IdentationString

    #region PerformIdention

    /// <summary>
    /// Inserts the same indent string at the start offset of each row from w down to z, so every
    /// affected row moves right by one level.
    /// </summary>
    private void PerformIdentation(TextBuffer x,
        Selection y, int z, int w)
    {
        // Built without an editor context, so every row gets the same full-width indent wherever
        // the caret is.
        string v = GetIndentString(x);

        // Rows are visited bottom-up; each insertion only moves text after it, which lies in rows
        // already handled.
        for (int u = w; u >= z; u--)
        {
            TextBlock han =
                x.GetLineByNumber(u);

            // A selection ending at column 0 of its last row holds no characters of that row, so
            // the row is left alone; selecting from row 3 to column 0 of row 5 indents rows 3 and
            // 4 only.
            if (u == w && u == y.GetEnd().Row && y.GetEnd().Column == 0)
            {
                // Do Nothing --> Because at Position 0 of Line w
            }
            else
            {
                x.InsertText(han.GetOffset(), v);
            }
        }
    }

    /// <summary>
    /// Indents at the caret: insert mode puts the whole indent string in, while overwrite mode
    /// replaces one character with the indent's first character and inserts the rest, so a
    /// three-space indent overwrites one character and adds two.
    /// </summary>
    private void PerformIndentation(EditorContext x)
    {
        switch (x.GetCaret().GetMode())
        {
            case IndentMode.Insert:
                x.InsertText(GetIndentString(x.GetBuffer(), x));
                break;

            case IndentMode.Overwrite:
                string y = GetIndentString(x.GetBuffer(), x);

                // Only the first character overwrites; a lone tab or single space needs nothing
                // further.
                x.OverwriteText(y[0]);

                if (y.Length > 1)
                {
                    x.InsertText(y.Substring(1));
                }
                break;
        }

        // Runs after either caret mode, including a mode that matches neither case and so inserts
        // nothing.
        x.ResetPhysicalColumn();
    }

    #endregion PerformIdention

    /// <summary>
    /// Does nothing on a read-only context. Every edit sits between BeginGroup and EndGroup of the
    /// buffer's undo manager, so one undo reverts the whole indent, a multi-row one included.
    /// </summary>
    public override void Execute(EditorContext x)
    {
        if (!x.IsReadOnly())
        {
            x.GetBuffer().GetUndoManager().BeginGroup();

            if (x.GetSelection().HasSelection())
            {
                int y = x.GetSelection().GetStart().Row;
                int z = x.GetSelection().GetEnd().Row;

                // Only a selection whose start and end rows differ is indented row by row; a
                // selection within one row is handled as a caret indent.
                if (y != z)
                {
                    // BeginUpdate and EndUpdate bracket the per-row insertions and the request
                    // that follows them.
                    x.BeginUpdate();

                    PerformIdentation(x.GetBuffer(), x.GetSelection(), y, z);

                    // Tells the buffer which rows changed, as a LinesBetween request carrying the
                    // first and last selected row.
                    x.GetBuffer().ProcessRequest
                        (new EditRequest(RangeKind.LinesBetween, y, z));

                    x.EndUpdate();
                }
                else
                {
                    PerformIndentation(x);
                }

                // Only the selection paths refresh the buffer and then switch the selection off;
                // the plain caret path below does neither.
                x.GetBuffer().Refresh();
                x.SetSelectionActive(false);
            }
            else
            {
                PerformIndentation(x);
            }

            x.GetBuffer().GetUndoManager().EndGroup();
        }
    }
    #endregion Methods
}

/// <summary>
/// Immutable pair of a RangeKind and a CellPosition describing which part of the buffer an edit
/// touched; IndentSelectionAction sends one with the first and last selected row.
/// </summary>
public sealed class EditRequest
{
    #region Fields

    private readonly RangeKind Kind;
    private readonly CellPosition Range;

    #endregion Fields

    #region Constructor

    /// <summary>
    /// Leaves Range at the default CellPosition value.
    /// </summary>
    public EditRequest(RangeKind x)
    {
        Kind = x;
    }

    public EditRequest(RangeKind x, CellPosition y)
    {
        Kind = x;
        Range = y;
    }

    public EditRequest(RangeKind x, int y, int z)
    {
        Kind = x;
        Range = new CellPosition(y, z);
    }

    public EditRequest(RangeKind x, int y)
    {
        Kind = x;
        // The one-number form puts 0 first and the given number second, so EditRequest(k, 7)
        // carries CellPosition(0, 7).
        Range = new CellPosition(0, y);
    }

    #endregion Constructor

    #region Methods

    public RangeKind GetAction()
    {
        return Kind;
    }

    public CellPosition GetRange()
    {
        return Range;
    }

    public override string ToString()
    {
        return string.Format("IdentationType = {0}, Range = {1}",
            GetAction(), GetRange());
    }

    #endregion Methods
}

/// <summary>
/// Decodes Ascii85 text: each group of five characters from '!' (33) to 'u' (117) gives five
/// base-85 digits, which are weighted by descending powers of 85 and written out as four big-endian
/// bytes.
/// </summary>
internal static class Ascii85Decoder
{
    /// <summary>
    /// Weights for the five digit positions, most significant first; the first is 85^4 = 52200625.
    /// </summary>
    private static readonly uint[] _powers = { 85 * 85 * 85 * 85, 85 * 85 * 85, 85 * 85, 85, 1 };

    #region Decode

    public static byte[] Decode(string base85)
    {
        // A null input throws a plain Exception, not ArgumentNullException.
        if (base85 is null)
            throw new Exception();

        int j;
        uint tuple;

        // Length times 4/5 is only the starting capacity; the stream grows when 'z' shorthand
        // expands past it.
        using (MemoryStream decoded = new MemoryStream(base85.Length * 4 / 5))
        {
            j = 0;
            tuple = 0;

            foreach (char ch in base85)
            {
                // special 'z' case only valid if not in the middle of a 5-char tuple
                if (ch == 'z' && j == 0)
                {
                    // 'z' is accepted only at a group boundary, where tuple is still 0, so it
                    // writes four zero bytes; a 'z' inside a group reaches the range check and
                    // fails because 122 is above 117.
                    decoded_write(decoded, tuple, 0);
                    continue;
                }

                // check char is in expected ASCII range
                if (ch < 33 || ch > 117)
                {
                    // Any character outside '!'..'u' throws, whitespace and line breaks included.
                    throw new Exception();
                }

                // Five digits can reach 85^5 - 1, which exceeds uint.MaxValue, so the checked
                // addition throws OverflowException for any group whose value does not fit in 32
                // bits.
                tuple = checked(tuple + (uint)(_powers[j] * (ch - 33)));
                j++;
                if (j == 5)
                {
                    decoded_write(decoded, tuple, 0);
                    j = 0;
                    tuple = 0;
                }
            }

            // A single leftover character cannot encode even one byte, so it is rejected.
            if (j == 1)
            {
                throw new Exception();
            }

            // finalize & flush
            if (j > 1)
            {
                // A partial group of j characters is padded with the highest digit 84 in the
                // missing positions and only j - 1 bytes are kept, so the dropped low bytes cannot
                // lower the kept ones. Example: three trailing characters give padding 5 - 3 = 2
                // and two output bytes.
                for (int k = j; k < 5; k++)
                {
                    // pad tuple with max char 
                    tuple = checked(tuple + 84u * _powers[k]);
                }

                decoded_write(decoded, tuple, 5 - j);
            }

            return decoded.ToArray();
        }
    }

    #endregion Decode

    #region Methods

    /// <summary>
    /// Writes the tuple's bytes from most to least significant and stops early: padding 0 writes
    /// all four, 1 writes three, 2 writes two and 3 writes only the top byte.
    /// </summary>
    private static void decoded_write(Stream stream, uint tuple, int padding)
    {
        stream.WriteByte((byte)(tuple >> 24));
        if (padding == 3) return;
        stream.WriteByte((byte)((tuple >> 16) & 0xFF));
        if (padding == 2) return;
        stream.WriteByte((byte)((tuple >> 8) & 0xFF));
        if (padding == 1) return;
        stream.WriteByte((byte)(tuple & 0xFF));
    }
    #endregion Methods
}

/// <summary>
/// Group-icon resource made of GroupIconEntry items; the parameterless and IconFile constructors
/// create it under the RT_GROUP_ICON type, and the internal one forwards its six arguments
/// unchanged to the base class.
/// </summary>
public sealed class GroupIconResource : IconGroup<GroupIconEntry>
{
    #region Constructor

    internal GroupIconResource(IntPtr x, IntPtr y, ResourceId z, ResourceId w, ushort v, int u)
        : base(x, y, z, w, v, u)
    { }

    public GroupIconResource()
        : base(Win32Resources.ResourceTypes.RT_GROUP_ICON)
    { }

    public GroupIconResource(IconFile x)
        : base(Win32Resources.ResourceTypes.RT_GROUP_ICON)
    {
        // One entry per icon-file entry, in the same order, with resource ids numbered from 1, so
        // the third entry becomes id 3; each entry takes this group's Language.
        for (int y = 0; y < x.GetEntries().Count; y++)
        {
            GroupIconEntry g = new GroupIconEntry(x.GetEntries()[y],
                new ResourceId((uint)(y + 1)), Language);

            GetEntries().Add(g);
        }
    }

    #endregion Constructor
}

/// <summary>
/// Represents a dialog control template.
/// </summary>
public sealed partial class DialogItemTemplate
{
    #region Fields

    /// <summary>
    /// Keeps the constructor's raw caption string as the lookup key for ResolveCaption, while _name
    /// holds the caption resolved once at construction.
    /// </summary>
    private readonly string Caption;

    private string _name;            // item name text
    private object _classId;         // dlg item class id
    private uint _styleValue;        // control's style value
    private int _width;              // width value
    private int _height;             // height value
    private string _text;            // item title text
    /// <summary>
    /// Set from the constructor's ro argument; when true, BuildItem gives the control id -1 instead
    /// of the id passed in.
    /// </summary>
    private bool _isDefault;

    #endregion Fields

    #region Constructor

    /// <summary>
    /// The caption key is looked up for the en-US culture and used as-is when no entry exists. The
    /// style always gains bits 0x40000000 and 0x10000000, the WS_CHILD and WS_VISIBLE pair named in
    /// LoadTemplates, so a style of 0x00010000 is stored as 0x50010000.
    /// </summary>
    public DialogItemTemplate(string a, object t, uint y, int w, int h, string text = null, bool ro = false)
    {
        Caption = a;

        SetCaption(LocalizedStrings.GetResourceManager().GetString(a, System.Globalization.CultureInfo.GetCultureInfo("en-US")) ?? a);
        SetData(t);
        SetStyle(y | 0x40000000u | 0x10000000u);
        SetWidth(w);
        SetHeight(h);
        SetTitle(text);
        SetIsDefault(ro);
    }

    #endregion Constructor

    #region Members

    #region Tools

    /// <summary>
    /// Built-in templates, always placed first in LoadTemplates' result. The first fourteen name
    /// their class with NativeStructs.DialogItemClass values and the rest with class-name strings,
    /// which BuildItem turns into numeric or named resource ids respectively. Captions are not
    /// unique in this list.
    /// </summary>
    public static readonly DialogItemTemplate[] StandardItems =
    {
         new DialogItemTemplate("Button1", NativeStructs.DialogItemClass.Button, 0x00010000, 50, 14, "OK"),
         new DialogItemTemplate("Button2", NativeStructs.DialogItemClass.Button, 0x00010001, 50, 14, "Cancel"),
         new DialogItemTemplate("Button3", NativeStructs.DialogItemClass.Button, 0x00010003, 70, 10, "Button3"),
         new DialogItemTemplate("Button4", NativeStructs.DialogItemClass.Button, 0x00010009, 70, 10, "Button4"),
         new DialogItemTemplate("Button5", NativeStructs.DialogItemClass.Button, 0x00000007, 120, 60, "Button5", true),
         new DialogItemTemplate("Edit", NativeStructs.DialogItemClass.Edit, 0x00810080, 80, 14),
         new DialogItemTemplate("Multiline Edit", NativeStructs.DialogItemClass.Edit, 0x00A11044, 120, 50),
         new DialogItemTemplate("Ö&Italic", NativeStructs.DialogItemClass.Static, 0x00000000, 60, 08, "Italic", true),
         new DialogItemTemplate("Static text", NativeStructs.DialogItemClass.Static, 0x00000003, 20, 20, text: null, ro: true),
         new DialogItemTemplate("Static text2", NativeStructs.DialogItemClass.Static, 0x00000010, 120, 01, ro: true),
         new DialogItemTemplate("List", NativeStructs.DialogItemClass.ListBox, 0x00A10101, 80, 50),
         new DialogItemTemplate("Combo", NativeStructs.DialogItemClass.ComboBox, 0x00210003, 80, 60),
         new DialogItemTemplate("Scrollbar1", NativeStructs.DialogItemClass.ScrollBar, 0x00000000, 80, 10),
         new DialogItemTemplate("Scrollbar2", NativeStructs.DialogItemClass.ScrollBar, 0x00000001, 10, 50),
         new DialogItemTemplate("Combo", "COMBOBOX", 0x00810001, 120, 60),
         new DialogItemTemplate("Scrollbar2", "SCROLLBAR", 0x00810007, 100, 60),
         new DialogItemTemplate("Hi World", "BUTTON", 0x00800000, 100, 10),
         new DialogItemTemplate("Sample Text","STATIC", 0x00010001, 100, 15),
         new DialogItemTemplate("Sample Text2", "STATIC", 0x00010000, 150, 90 ),
         new DialogItemTemplate("&Name:", "CheckBox", 0x00000036, 10, 14 ),
         new DialogItemTemplate("Large Edit Control", "TextBox", 0x00010000, 80, 14 ),
         new DialogItemTemplate("Grid: ", "ListView", 0x00810000, 80, 14 ),
         new DialogItemTemplate("Right mouse drag on thumb...", "TrackBar", 0x00010000, 100, 14 ),
         new DialogItemTemplate("Insert content here...", "RichTextBox", 0x00010000, 80, 10, "This is a sample", false),
         new DialogItemTemplate("Color palette here...", "Binding", 0x00811044, 120, 50 ),
    };

    /// <summary>
    /// Returns the caption resolved for en-US at construction, not one for the current culture.
    /// </summary>
    public string GetCaption()
    {
        return _name;
    }
    private void SetCaption(string x)
    {
        _name = x;
    }

    /// <summary>
    /// Looks the raw caption key up again without a culture argument, so the resource manager uses
    /// the current UI culture, and falls back to the en-US caption when that gives null or empty.
    /// ToString shows this text.
    /// </summary>
    public string ResolveCaption()
    {
        string x = LocalizedStrings.GetResourceManager().GetString(Caption);
        return string.IsNullOrEmpty(x) ? GetCaption() : x;
    }

    public object GetData()
    {
        return _classId;
    }

    private void SetData(object x)
    {
        _classId = x;
    }

    public uint GetStyle()
    {
        return _styleValue;
    }

    private void SetStyle(uint x)
    {
        _styleValue = x;
    }

    public int GetWidth()
    {
        return _width;
    }

    private void SetWidth(int x)
    {
        _width = x;
    }

    public int GetHeight()
    {
        return _height;
    }

    private void SetHeight(int x)
    {
        _height = x;
    }

    public string GetTitle()
    {
        return _text;
    }

    private void SetTitle(string x)
    {
        _text = x;
    }

    public bool GetIsDefault()
    {
        return _isDefault;
    }

    private void SetIsDefault(bool x)
    {
        _isDefault = x;
    }

    #endregion Tools

    #region Convert

    /// <summary>
    /// Builds the native item record from ValueConversions.CreateValue(ex): location and size are
    /// narrowed to short, the class becomes a numeric id for DialogItemClass values and a named id
    /// otherwise, and an empty title is stored as null.
    /// </summary>
    public DialogItemRecord BuildItem(bool ex, Point loc, int id)
    {
        DialogItemRecord x = ValueConversions.CreateValue(ex);

        // Casting to short keeps only the low 16 bits, so coordinates beyond 32767 wrap to
        // negative values.
        x.SetX((short)loc.X);
        x.SetY((short)loc.Y);
        x.SetShort((short)GetWidth());
        x.WriteSmallField((short)GetHeight());
        x.SetStyle(GetStyle());
        // Class data that is neither a DialogItemClass nor a string makes the string cast throw
        // InvalidCastException.
        x.SetSecondary(GetData() is NativeStructs.DialogItemClass
            ? new ResourceId((uint)(NativeStructs.DialogItemClass)GetData())
            : new ResourceId((string)GetData()));
        x.SetPrimary(string.IsNullOrEmpty(GetTitle()) ? null : new ResourceId(GetTitle()));

        // Templates flagged as default get control id -1 and the rest take the id argument, so
        // Button5 asked for id 1005 still gets -1.
        ValueConversions.SetIntValue(x, GetIsDefault() ? -1 : id);
        return x;
    }

    #endregion Convert

    public override string ToString()
    {
        return ResolveCaption();
    }

    #region .RCT Reader

    /// <summary>
    /// Returns the built-in templates followed by one template per complete section of Snippets.rct
    /// in the application's base directory. The file is line based: ';' starts a comment, a [Name]
    /// line opens a section whose name becomes the caption key, and key=value lines set width,
    /// height, style, text (the control class) and readonly. A section without a text line adds
    /// nothing. Example: "[My Edit]" followed by "text=EDIT" and "style=0x00810080" adds a 50 by 14
    /// template of class EDIT.
    /// </summary>
    public static DialogItemTemplate[] LoadTemplates()
    {
        // A new list over StandardItems, so adding file sections never changes the shared static
        // array.
        TemplateLoadState t = new TemplateLoadState { Items = new List<DialogItemTemplate>(StandardItems) };
        string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Snippets.rct");
        if (!File.Exists(path))
        {
            // Missing file: the built-in templates only.
            return t.Items.ToArray();
        }

        // Any exception while reading or parsing, such as a non-numeric width, discards every
        // section read so far and returns only the built-in templates.
        try
        {
            // The same defaults are restored at each section header below; SectionName stays null
            // until the first header, so key=value lines before it are ignored.
            t.SectionName = null;
            t.Width = 50;
            t.Height = 14;
            t.Style = 0x50000000; // WS_CHILD | WS_VISIBLE
            t.ClassName = null;
            t.IsDefault = false;
            t.IsInSection = false;
            // Invoked at each header and once after the last line; AddCurrentItem clears
            // IsInSection, so each section is added at most once.
            Action OnControlItemReady = t.AddCurrentItem;

            foreach (string line in File.ReadAllLines(path))
            {
                string text = line.Trim();

                // Skip empty lines and comments
                int commentIndex = text.IndexOf(';');
                // A ';' anywhere ends the useful part of the line, so a value cannot contain a
                // semicolon; "width=80 ; wide" reads as width 80.
                if (commentIndex == 0) // Line starts with comment
                    continue;
                if (commentIndex > 0) // Comment at end of line
                    text = text.Substring(0, commentIndex).Trim();
                if (text.Length == 0)
                    continue;

                // Parse [ControlItem] opening tag
                if (text.StartsWith("[", StringComparison.Ordinal) && text.EndsWith("]", StringComparison.Ordinal))
                {
                    // Save any previous control
                    OnControlItemReady();

                    // Start new control item
                    t.SectionName = text.Substring(1, text.Length - 2).Trim();
                    // By now the header has flushed the previous section and its bracket text has
                    // become the new section name; each section starts at 50 by 14 with style
                    // 0x50000000, no class and not default.
                    t.Width = 50;
                    t.Height = 14;
                    t.Style = 0x50000000; // WS_CHILD | WS_VISIBLE
                    t.ClassName = null;
                    t.IsDefault = false;
                    t.IsInSection = true;
                    continue;
                }

                // Parse property=value lines
                int equalIndex = text.IndexOf('=');
                // Needs a non-empty key before '=' and an open section; other lines, and keys not
                // listed below, are silently ignored.
                if (equalIndex > 0 && t.SectionName != null)
                {
                    string key = text.Substring(0, equalIndex).Trim();
                    string val = text.Substring(equalIndex + 1).Trim();

                    if (key.Equals("width", StringComparison.OrdinalIgnoreCase))
                    {
                        // int.Parse throws on text such as "wide", which the catch turns into the
                        // built-in list only.
                        t.Width = int.Parse(val, System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else if (key.Equals("height", StringComparison.OrdinalIgnoreCase))
                    {
                        t.Height = int.Parse(val, System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else if (key.Equals("style", StringComparison.OrdinalIgnoreCase))
                    {
                        t.Style = ParseStyle(val);
                    }
                    else if (key.Equals("text", StringComparison.OrdinalIgnoreCase))
                    {
                        // The text key supplies the class name, not the title; templates from the
                        // file are always built with a null title.
                        t.ClassName = val;
                    }
                    else if (key.Equals("readonly", StringComparison.OrdinalIgnoreCase))
                    {
                        // Only "true" in any letter case or "1" turn the flag on; anything else,
                        // "yes" included, turns it off.
                        t.IsDefault = val.Equals("true", StringComparison.OrdinalIgnoreCase) ||
                                       val == "1";
                    }
                }
            }

            // Save the last control item
            OnControlItemReady();
        }
        catch (Exception)
        {
            // If RCT parsing fails, return defaults
            return new List<DialogItemTemplate>(StandardItems).ToArray();
        }

        return t.Items.ToArray();
    }

    /// <summary>
    /// Returns string class data unchanged and otherwise the data's ToString text, so a
    /// DialogItemClass value gives its enum member name.
    /// </summary>
    private static string GetClassName(DialogItemTemplate z)
    {
        if (z.GetData() is string)
        {
            return (string)z.GetData();
        }
        return z.GetData().ToString();
    }

    /// <summary>
    /// Parses a hex or decimal style value string.
    /// </summary>
    private static uint ParseStyle(string x)
    {
        // "0x50000000" parses as hexadecimal to 1342177280, and a "0X" prefix counts too; text
        // without the prefix is decimal. Negative or out-of-range values throw, which
        // LoadTemplates catches.
        x = x.Trim();
        if (x.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
        {
            return uint.Parse(x.Substring(2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture);
        }
        return uint.Parse(x, System.Globalization.CultureInfo.InvariantCulture);
    }

    private sealed partial class TemplateLoadState
    {
        /// <summary>
        /// State shared across the lines of one file: the growing result list plus the settings of
        /// the section currently open.
        /// </summary>
        public List<DialogItemTemplate> Items;
        public bool IsInSection;
        public string SectionName;
        public uint Style;
        public int Width;
        public int Height;
        /// <summary>
        /// Holds the text= value, which becomes the template's class name.
        /// </summary>
        public string ClassName;
        public bool IsDefault;

        /// <summary>
        /// Adds the section read so far as a template and closes it; a section that named no
        /// class gives no template.
        /// </summary>
        public void AddCurrentItem()
        {
            if (IsInSection && ClassName != null)
            {
                Items.Add(new DialogItemTemplate(SectionName, ClassName, Style, Width, Height, null, IsDefault));
            }
            // Cleared whether or not an item was added, so the call at the first header and the
            // one after the last line add nothing twice.
            IsInSection = false;
        }
    }
    #endregion .RCT Reader
    #endregion Members
}

public static partial class BinaryResourceFormat
{
    #region Encoding

    /// <summary>
    /// Check signature to see whether the following byte sequence is binary coded.
    /// </summary>
    /// <param name="data">Byte data to check.</param>
    /// <returns>True if this is binary coded data.</returns>
    public static bool IsValidHeader(byte[] data)
    {
        // Needs at least 16 bytes, and the first four read as an int must equal the signature
        // value Serialize writes first.
        return data != null && data.Length >= 16 && BitConverter.ToInt32(data, 0) == unchecked((int)0xBEEFCACE);
    }

    /// <summary>
    /// Reads a list of resource descriptors from binary coded data.
    /// </summary>
    /// <param name="data">Binary coded data.</param>
    /// <param name="annotations">The outgoing list of descriptors (if successful).</param>
    /// <returns>True if successful.</returns>
    public static bool TryDeserialize(byte[] data, out List<ResourceDescriptor> annotations)
    {
        // Any exception while reading, such as a bad length or an unsupported type code, yields
        // false with annotations null instead of propagating.
        annotations = null;
        if (!IsValidHeader(data))
        {
            return false;
        }

        try { annotations = ReadBinaryAnnotations(data); return true; }
        catch (Exception) { annotations = null; return false; }
    }

    /// <summary>
    /// Writes a list of resource descriptors in binary form.
    /// Uses the original header block and string table from the source data.
    /// </summary>
    /// <param name="originalData">The original binary data (for header/string table).</param>
    /// <param name="annotations">List of descriptors to write.</param>
    /// <returns>Binary coded data.</returns>
    public static byte[] Serialize(byte[] originalData, IList<ResourceDescriptor> annotations)
    {
        // Writes signature, version 1, the header block, record type 2, resource count, string
        // table, padding to an 8-byte boundary, name hashes, name offsets, the items section's
        // start, the names and finally the typed values. originalData must be readable by this
        // class, since its header block and string table are copied rather than rebuilt.
        if (annotations == null)
        {
            throw new ArgumentNullException(nameof(annotations));
        }

        byte[] headerBlock = GetHeaderBlock(originalData);
        string[] strings = GetStringTable(originalData);

        // Sorts a copy, so the caller's list keeps its order; entries go by SimpleHash of the
        // name, ties broken by ordinal name comparison.
        List<ResourceDescriptor> items = new List<ResourceDescriptor>(annotations);

        // Sort by name hash
        items.Sort(CompareAnnotations);

        // Build output with header + data
        using (MemoryStream output = new MemoryStream())
        using (BinaryWriter writer = new BinaryWriter(output))
        {
            writer.Write(unchecked((int)0xBEEFCACE));
            writer.Write(1); // Version 1
            writer.Write(headerBlock.Length);
            writer.Write(headerBlock);

            // ReadBinaryAnnotations checks for record type 2 and then reads the resource count and
            // the string count in this order.
            writer.Write(2); // ResourceDictionary record type
            writer.Write(items.Count); // Number of resources
            writer.Write(strings.Length); // String table size

            foreach (string str in strings)
            {
                // Null entries in the string table are written as empty strings.
                writer.Write(str ?? string.Empty);
            }

            // Pads with bytes taken from a fixed string by position modulo 3 until the position is
            // a multiple of 8; the reader skips the same bytes before the hashes. A stream at
            // position 45 gets three padding bytes.
            while ((output.Position & 7L) != 0)
            {
                writer.Write((byte)"SYWRIGHTS"[(int)(output.Position % 3)]);
            }

            // Calculate offset tables
            int[] nameOffsets = new int[items.Count];
            int[] itemOffsets = new int[items.Count];
            int nameOffsetsLength = 0;
            int itemLength = 0;
            byte[][] values = new byte[items.Count][];
            // Precomputes where each name and value will land. A name's offset is the sum of
            // earlier names' sizes, each being its 7-bit length prefix, UTF-16 bytes and 4-byte
            // item offset; name "A" takes 1 + 2 + 4 = 7 bytes, so the next name starts at 7. Item
            // offsets add each kind's prefix size plus its value length.
            for (int i = 0; i < items.Count; ++i)
            {
                nameOffsets[i] = nameOffsetsLength;
                nameOffsetsLength += GetStringSize(items[i].GetName());
                itemOffsets[i] = itemLength;
                // Each value is encoded once here and kept, so the write loop below emits exactly
                // the bytes the offsets were computed from.
                values[i] = ResourceValueToBytes(items[i]);
                itemLength += GetCountSize(items[i].GetKind()) + values[i].Length;
            }

            // Write name hashes
            foreach (ResourceDescriptor annotation in items)
            {
                // Null names hash as empty strings, matching how CompareAnnotations orders them.
                writer.Write(SimpleHash(annotation.GetName() ?? string.Empty));
            }

            // Write name offsets
            foreach (int offset in nameOffsets)
            {
                writer.Write(offset);
            }

            // Write item offset
            long offsetPosition = output.Position;
            // Placeholder for the items section's absolute position, patched once the names are
            // written; the name offsets above count from just after this int.
            writer.Write(0);

            // write names
            for (int i = 0; i < items.Count; ++i)
            {
                byte[] data = Encoding.Unicode.GetBytes(items[i].GetName() ?? string.Empty);
                WriteCount(writer, data.Length);
                writer.Write(data);
                writer.Write(itemOffsets[i]);
            }

            long itemStart = output.Position;
            // Seeks back to the placeholder, stores the absolute start of the items section, then
            // returns to the end so the values follow the names; the reader adds item offsets to
            // this value.
            writer.Seek((int)offsetPosition, SeekOrigin.Begin);
            writer.Write((int)itemStart);
            writer.Seek(0, SeekOrigin.End);

            // write items
            for (int i = 0; i < items.Count; ++i)
            {
                // Each value starts with its type code as a 7-bit count, the form GetCount reads.
                WriteCount(writer, items[i].GetKind());
                writer.Write(values[i]);
            }

            writer.Flush();
            return output.ToArray();
        }
    }

    #endregion Encoding

    #region Decoding

    /// <summary>
    /// Reads the layout Serialize writes: after signature, version and the skipped header block
    /// come the resource count, the string table of custom type names, alignment padding, hashes
    /// (skipped), name offsets relative to the names section, and the absolute start of the items
    /// section. Each resource is then found by seeking to its name and from there to its value.
    /// </summary>
    private static List<ResourceDescriptor> ReadBinaryAnnotations(byte[] data)
    {
        using (MemoryStream input = new MemoryStream(data, false))
        using (BinaryReader reader = new BinaryReader(input))
        {
            // Check signature
            if (reader.ReadInt32() != unchecked((int)0xBEEFCACE))
                throw new FormatException("Invalid binary signature");

            // Read version number
            if (reader.ReadInt32() != 1)
                throw new FormatException("Invalid binary TOC");

            // Skip header block
            int guidSize = reader.ReadInt32();
            // A negative header size, or one running past the data, is rejected before seeking
            // past it.
            if (guidSize < 0 || input.Position + guidSize > input.Length)
                throw new FormatException("Invalid binary header");
            input.Position += guidSize;

            // Check record type
            if (reader.ReadInt32() != 2)
                throw new FormatException("Invalid binary TOC");

            // Read record header
            int size = reader.ReadInt32();
            int stringCount = reader.ReadInt32();

            // More than 1,000,000 resources or 100,000 type names, or negative counts, are
            // rejected before any array is sized from them.
            if (size < 0 || size > 1000000 || stringCount < 0 || stringCount > 100000)
                throw new FormatException("Invalid binary record header");

            // Read string table
            string[] strings = new string[stringCount];
            for (int i = 0; i < stringCount; ++i)
            {
                strings[i] = reader.ReadString();
            }

            // Align
            while ((input.Position & 7L) != 0)
                reader.ReadByte();

            // Skip name hashes
            input.Position += size * 4;

            // Read name offsets
            int[] offsets = new int[size];
            for (int i = 0; i < size; ++i)
            {
                offsets[i] = reader.ReadInt32();
            }

            // Read item base
            int itemBase = reader.ReadInt32();
            // The names section starts right after the item-base int, so name offsets are added to
            // this position.
            long start = input.Position;

            List<ResourceDescriptor> annotations = new List<ResourceDescriptor>(size);
            for (int i = 0; i < size; ++i)
            {
                input.Position = start + offsets[i];
                int length = GetCount(reader);
                // A negative name length or one running past the data throws.
                if (length < 0 || input.Position + length > input.Length)
                    throw new FormatException("Invalid binary key name");

                string typeName = Encoding.Unicode.GetString(reader.ReadBytes(length));

                // Need to know where the item data is, so read offset
                int offset = reader.ReadInt32();
                // Item offsets count from the absolute item base, not from the names section.
                input.Position = itemBase + offset;

                // The type code is a 7-bit count, as WriteCount writes it.
                int typeCode = GetCount(reader);

                // All bytes of the value after its type code are copied into Header, so an
                // unchanged value can be written back byte for byte; for byte payloads this
                // includes the 4-byte length prefix.
                long dataStart = input.Position;
                ReadBinaryValue(reader, typeCode, out string typeStr, out byte[] valueBytesStr);
                byte[] value = new byte[input.Position - dataStart];
                Buffer.BlockCopy(data, (int)dataStart, value, 0, value.Length);

                ResourceDescriptor element = new ResourceDescriptor();
                element.SetName(typeName);
                element.SetKind(typeCode);
                // Tag receives a readable type name; codes 64 and up are looked up in the string
                // table.
                element.SetTag(TypeByte(typeCode, strings));
                element.SetText(typeStr);
                // Note keeps the text as read, so ResourceValueToBytes can tell whether Text was
                // edited afterwards.
                element.SetNote(typeStr);
                element.SetHeader(value);

                // Kinds 32 and 33 whose bytes IconCodec recognizes as an image are flagged and
                // exposed as Data; Extra is a separate copy, so edits made in place to the Data
                // array still count as changes. Other byte payloads get null text.
                if (typeCode == 32 || typeCode == 33)
                {
                    if (valueBytesStr != null && IconCodec.IsImageData(valueBytesStr))
                    {
                        element.SetIsCompressed(true);
                        element.SetData(valueBytesStr);
                        element.SetExtra((byte[])valueBytesStr.Clone());
                    }
                }

                annotations.Add(element);
            }

            return annotations;
        }
    }

    /// <summary>
    /// Reads one value of the given type code and leaves the reader just after it: primitive codes
    /// give invariant-culture text, codes 32 and 33 give raw bytes, and codes 64 and up are skipped
    /// as a serialized object graph with both outputs null.
    /// </summary>
    private static void ReadBinaryValue(BinaryReader reader, int keyData, out string textValue, out byte[] byteArray)
    {
        textValue = null;
        byteArray = null;

        switch (keyData)
        {
            case 0:  // Empty
                break;
            case 1:  // String
                textValue = reader.ReadString();
                break;
            case 2:  // Boolean
                textValue = reader.ReadBoolean() ? "True" : "False";
                break;
            case 3:  // Char
                textValue = reader.ReadChar().ToString();
                break;
            case 4:  // UInt8
                textValue = reader.ReadByte().ToString(CultureInfo.InvariantCulture);
                break;
            case 5:  // SInt8
                textValue = reader.ReadSByte().ToString(CultureInfo.InvariantCulture);
                break;
            case 6:  // SInt16
                textValue = reader.ReadInt16().ToString(CultureInfo.InvariantCulture);
                break;
            case 7:  // UInt16
                textValue = reader.ReadUInt16().ToString(CultureInfo.InvariantCulture);
                break;
            case 8:  // SInt32
                textValue = reader.ReadInt32().ToString(CultureInfo.InvariantCulture);
                break;
            case 9:  // UInt32
                textValue = reader.ReadUInt32().ToString(CultureInfo.InvariantCulture);
                break;
            case 10: // SInt64
                textValue = reader.ReadInt64().ToString(CultureInfo.InvariantCulture);
                break;
            case 11: // UInt64
                textValue = reader.ReadUInt64().ToString(CultureInfo.InvariantCulture);
                break;
            case 12: // Float
                // "R" formatting gives text that parses back to the same float, and likewise for
                // the double below, so unedited text re-encodes to the original value.
                textValue = reader.ReadSingle().ToString("R", CultureInfo.InvariantCulture);
                break;
            case 13: // Double
                textValue = reader.ReadDouble().ToString("R", CultureInfo.InvariantCulture);
                break;
            case 14: // Decimal
                textValue = reader.ReadDecimal().ToString(CultureInfo.InvariantCulture);
                break;
            case 15: // DateTime
                // Round-trip "o" text keeps the DateTimeKind, which DateTime.Parse with
                // RoundtripKind restores when the text is written back.
                textValue = DateTime.FromBinary(reader.ReadInt64()).ToString("o", CultureInfo.InvariantCulture);
                break;
            case 16: // TimeSpan
                textValue = new TimeSpan(reader.ReadInt64()).ToString("c", CultureInfo.InvariantCulture);
                break;
            case 32: // Type
            case 33: // Byte array
                // Length-prefixed payload; a negative length or one running past the stream throws
                // before ReadBytes.
                int byteLen = reader.ReadInt32();
                if (byteLen < 0 || reader.BaseStream.Position + byteLen > reader.BaseStream.Length)
                    throw new FormatException("Invalid item length");
                byteArray = reader.ReadBytes(byteLen);
                break;
            default:
                // Unhandled codes below 64, that is 17 to 31 and 34 to 63, are rejected; codes
                // from 64 up denote custom types whose value is a serialized object graph, skipped
                // without being read.
                if (keyData < 64)
                    throw new FormatException("Unsupported type code " + keyData + " not 1 to 16 or 32 to 33.");
                Padding2.Skip(reader.BaseStream);
                break;
        }
    }

    /// <summary>
    /// Chooses the bytes written for one value: the original Header bytes when nothing changed, a
    /// length-prefixed copy of new image data, or the Text re-encoded according to Kind.
    /// </summary>
    private static byte[] ResourceValueToBytes(ResourceDescriptor p)
    {
        if (p.GetIsCompressed())
        {
            // Image data whose content still equals the copy taken when reading writes the
            // original bytes, which already include the length prefix.
            if (ByteArraysMatch(p.GetData(), p.GetExtra()))
            {
                // Use original bytes
                return p.GetHeader() ?? new byte[0];
            }

            // Create proper byte array format
            byte[] imageBytes = p.GetData() ?? new byte[0];
            // New image data is written as a 4-byte length followed by the bytes, the form
            // ReadBinaryValue reads for kinds 32 and 33; a 1000-byte image gives 1004 bytes.
            byte[] wrapped = new byte[4 + imageBytes.Length];
            Buffer.BlockCopy(BitConverter.GetBytes(imageBytes.Length), 0, wrapped, 0, 4);
            Buffer.BlockCopy(imageBytes, 0, wrapped, 4, imageBytes.Length);
            return wrapped;
        }

        // Text value - convert back to bytes
        if (p.GetText() == null || p.GetText() == p.GetNote())
        {
            // Null Text, as for empty, byte and skipped custom values, or Text equal to what was
            // read, reuses the original bytes.
            return p.GetHeader() ?? new byte[0];
        }

        using (MemoryStream stream = new MemoryStream())
        using (BinaryWriter writer = new BinaryWriter(stream))
        {
            string txt = p.GetText();

            // Parse failures throw FormatException or OverflowException, which Serialize does not
            // catch; kinds without a text form, such as 0, 32, 33 and 64 and up, reach the default
            // case when their Text has been set.
            switch (p.GetKind())
            {
                case 1:  // String
                    writer.Write(txt);
                    break;
                case 2:  // Boolean
                    if (!bool.TryParse(txt, out bool boolValue))
                        throw new FormatException($"Invalid text data for {p.GetName()} item.");
                    writer.Write(boolValue);
                    break;
                case 3:  // Char
                    if (txt.Length != 1)
                        throw new FormatException($"Invalid text data for {p.GetName()} item.");
                    writer.Write(txt[0]);
                    break;
                case 4:  // UInt8
                    writer.Write(byte.Parse(txt, CultureInfo.InvariantCulture));
                    break;
                case 5:  // SInt8
                    writer.Write(sbyte.Parse(txt, CultureInfo.InvariantCulture));
                    break;
                case 6:  // SInt16
                    writer.Write(short.Parse(txt, CultureInfo.InvariantCulture));
                    break;
                case 7:  // UInt16
                    writer.Write(ushort.Parse(txt, CultureInfo.InvariantCulture));
                    break;
                case 8:  // SInt32
                    // Example: Text changed to "42" writes 2A 00 00 00, since BinaryWriter writes
                    // little-endian.
                    writer.Write(int.Parse(txt, CultureInfo.InvariantCulture));
                    break;
                case 9:  // UInt32
                    writer.Write(uint.Parse(txt, CultureInfo.InvariantCulture));
                    break;
                case 10: // SInt64
                    writer.Write(long.Parse(txt, CultureInfo.InvariantCulture));
                    break;
                case 11: // UInt64
                    writer.Write(ulong.Parse(txt, CultureInfo.InvariantCulture));
                    break;
                case 12: // Float
                    writer.Write(float.Parse(txt, CultureInfo.InvariantCulture));
                    break;
                case 13: // Double
                    writer.Write(double.Parse(txt, CultureInfo.InvariantCulture));
                    break;
                case 14: // Decimal
                    writer.Write(decimal.Parse(txt, CultureInfo.InvariantCulture));
                    break;
                case 15: // DateTime
                    writer.Write(DateTime.Parse(txt, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind).ToBinary());
                    break;
                case 16: // TimeSpan
                    writer.Write(TimeSpan.Parse(txt, CultureInfo.InvariantCulture).Ticks);
                    break;
                default:
                    throw new FormatException($"Invalid text data for {p.GetName()}, don't know how to encode it.");
            }

            writer.Flush();
            return stream.ToArray();
        }
    }

    #endregion Decoding

    #region Utilities

    /// <summary>
    /// Copies the header block: its length is the int at offset 8, after signature and version, and
    /// the block starts at offset 12.
    /// </summary>
    private static byte[] GetHeaderBlock(byte[] originalData)
    {
        int guidSize = BitConverter.ToInt32(originalData, 8);
        byte[] result = new byte[guidSize];
        Buffer.BlockCopy(originalData, 12, result, 0, guidSize);
        return result;
    }

    private static string[] GetStringTable(byte[] originalData)
    {
        using (MemoryStream input = new MemoryStream(originalData, false))
        using (BinaryReader reader = new BinaryReader(input))
        {
            // Jumps past signature, version, header length and header block to the record type.
            input.Position = 12 + BitConverter.ToInt32(originalData, 8);

            // Skip record type, resource count
            reader.ReadInt32();
            reader.ReadInt32();

            int stringCount = reader.ReadInt32();
            string[] strings = new string[stringCount];
            for (int i = 0; i < stringCount; ++i)
            {
                strings[i] = reader.ReadString();
            }
            return strings;
        }
    }

    /// <summary>
    /// Gives a display name for a type code: fixed names for built-in codes and, for codes 64 and
    /// up, the string-table entry at code minus 64 cut at its first comma, so "Ns.MyType, MyLib"
    /// becomes "Ns.MyType". Out-of-range or empty entries give "unknown type" with the code.
    /// </summary>
    private static string TypeByte(int typeId, string[] typeNames)
    {
        switch (typeId)
        {
            case 0: return "<null>";
            case 1: return "String";
            case 2: return "Boolean";
            case 3: return "Char";
            case 4: return "Byte";
            case 5: return "SByte";
            case 6: return "Int16";
            case 7: return "UInt16";
            case 8: return "Int32";
            case 9: return "UInt32";
            case 10: return "Int64";
            case 11: return "UInt64";
            case 12: return "Single";
            case 13: return "Double";
            case 14: return "Decimal";
            case 15: return "DateTime";
            case 16: return "TimeSpan";
            case 32: return "Type";
            case 33: return "Array of bytes";
            default:
                int index = typeId - 64;
                if (index >= 0 && index < typeNames.Length && !string.IsNullOrEmpty(typeNames[index]))
                {
                    string type = typeNames[index];
                    int comma = type.IndexOf(',');
                    if (comma > 0) return type.Substring(0, comma);
                    return type;
                }
                return "unknown type " + typeId;
        }
    }

    /// <summary>
    /// Orders by name hash first, then by ordinal name; CompareOrdinal puts a null name before any
    /// other when hashes tie.
    /// </summary>
    private static int CompareAnnotations(ResourceDescriptor a, ResourceDescriptor b)
    {
        int hashA = SimpleHash(a.GetName() ?? string.Empty);
        int hashB = SimpleHash(b.GetName() ?? string.Empty);
        int result = hashA.CompareTo(hashB);
        if (result == 0)
        {
            return string.CompareOrdinal(a.GetName(), b.GetName());
        }
        return result;
    }

    /// <summary>
    /// Starts at 5381 and for each UTF-16 code unit multiplies by 33 (shift by 5 plus itself) and
    /// XORs in the character. "A" gives 5381 * 33 = 177573, then 177573 XOR 65 = 177636.
    /// </summary>
    private static int SimpleHash(string str)
    {
        uint hash = 5381;
        for (int i = 0; i < str.Length; ++i)
        {
            hash = ((hash << 5) + hash) ^ str[i];
        }
        return unchecked((int)hash);
    }

    /// <summary>
    /// Bytes a name takes in the names section: its 7-bit length prefix, UTF-16 bytes and the
    /// 4-byte item offset.
    /// </summary>
    private static int GetStringSize(string str)
    {
        int byteCount = Encoding.Unicode.GetByteCount(str ?? string.Empty);
        return GetCountSize(byteCount) + byteCount + 4;
    }

    /// <summary>
    /// Number of bytes WriteCount uses, one per 7 bits: 127 takes 1, 300 takes 2, and a negative
    /// value, read as unsigned, takes 5.
    /// </summary>
    private static int GetCountSize(int value)
    {
        int count = 1;
        uint val = unchecked((uint)value);
        while (val >= 0x80)
        {
            val >>= 7;
            count++;
        }
        return count;
    }

    /// <summary>
    /// Reads a 7-bit count, low groups first; the high bit of each byte means another byte follows,
    /// and at most five bytes are read. Bytes AC 02 give 0x2C + (2 &lt;&lt; 7) = 300.
    /// </summary>
    private static int GetCount(BinaryReader reader)
    {
        int result = 0;
        int shift = 0;
        byte b;

        do
        {
            b = reader.ReadByte();
            result |= (b & 0x7F) << shift;
            shift += 7;
        } while ((b & 0x80) != 0 && shift < 35);

        return result;
    }

    /// <summary>
    /// Inverse of GetCount: 300 is written as AC 02, and values below 128 as a single byte.
    /// </summary>
    private static void WriteCount(BinaryWriter writer, int value)
    {
        uint val = unchecked((uint)value);
        while (val >= 0x80)
        {
            writer.Write((byte)(val | 0x80));
            val >>= 7;
        }
        writer.Write((byte)val);
    }

    /// <summary>
    /// True for the same reference, both null included; a single null or a length mismatch is
    /// false; otherwise compares byte by byte.
    /// </summary>
    private static bool ByteArraysMatch(byte[] a, byte[] b)
    {
        if (a == b) return true;
        if (a == null || b == null || a.Length != b.Length) return false;

        for (int i = 0; i < a.Length; ++i)
        {
            if (a[i] != b[i]) return false;
        }
        return true;
    }

    #region Padding

    private static partial class Padding2
    {
        /// <summary>
        /// The type of one member or array element: the binary type and, for primitives, the
        /// primitive type.
        /// </summary>
        internal sealed class PaddingEntry
        {
            /// <summary>
            /// Major holds the binary type code; Minor holds the primitive type code and is set
            /// only for primitive and primitive-array members.
            /// </summary>
            public byte Major;
            public byte Minor;
        }

        /// <summary>
        /// Moves the stream past one serialized object graph (the records of a BinaryFormatter
        /// stream, up to and including its end record).
        /// </summary>
        internal static void Skip(Stream stream)
        {
            // Built with UTF-8 so Char values and length-prefixed strings are read in that
            // encoding; the reader is not disposed, so the caller's stream stays open.
            BinaryReader reader = new BinaryReader(stream, Encoding.UTF8);
            // Member type lists by object id, filled by class records with members so that later
            // class-with-id records can reuse them.
            Dictionary<int, PaddingEntry[]> classes = new Dictionary<int, PaddingEntry[]>();
            byte kind;
            // Record type 11 ends the graph; the loop consumes it and stops just after.
            while ((kind = reader.ReadByte()) != 11)
            {
                SkipRecord(reader, classes, kind);
            }
        }

        /// <summary>
        /// Skips the record whose type byte was just read and returns how many values it stands
        /// for (more than one only for the null-run records).
        /// </summary>
        private static int SkipRecord(BinaryReader reader, Dictionary<int, PaddingEntry[]> classes, byte kind)
        {
            switch (kind)
            {
                case 0: // Stream header: root id, header id, major and minor version
                    reader.ReadBytes(16);
                    return 1;
                case 1: // Class with id: reuses the members of an earlier class record
                    {
                        // Object id first, then the id of the earlier class record whose member
                        // layout this object shares; an id not yet seen throws.
                        reader.ReadInt32();
                        PaddingEntry[] members;
                        if (!classes.TryGetValue(reader.ReadInt32(), out members))
                            throw new FormatException();
                        SkipMembers(reader, classes, members);
                        return 1;
                    }
                case 2: // System class with members, untyped
                case 3: // Class with members, untyped
                case 4: // System class with members and types
                case 5: // Class with members and types
                    {
                        int id = reader.ReadInt32();
                        reader.ReadString();
                        int count = reader.ReadInt32();
                        if (count < 0)
                            throw new FormatException();
                        for (int i = 0; i < count; i++)
                            reader.ReadString();
                        PaddingEntry[] members;
                        // Typed records carry a type list; in untyped ones every member is treated
                        // as binary type 2, so each member is read as a full record.
                        if (kind >= 4)
                        {
                            members = ReadTypes(reader, count);
                        }
                        else
                        {
                            members = new PaddingEntry[count];
                            for (int i = 0; i < count; i++)
                                members[i] = new PaddingEntry { Major = 2 };
                        }
                        if (kind == 3 || kind == 5)
                            reader.ReadInt32(); // library id
                        // Stored before the members are skipped, so nested records can refer back
                        // to this class.
                        classes[id] = members;
                        SkipMembers(reader, classes, members);
                        return 1;
                    }
                case 6: // String object
                    reader.ReadInt32();
                    reader.ReadString();
                    return 1;
                case 7: // General array
                    {
                        reader.ReadInt32();
                        byte arrayKind = reader.ReadByte();
                        int rank = reader.ReadInt32();
                        // The element count is the product of all dimension lengths: lengths 3 and
                        // 4 at rank 2 give 12 elements.
                        long count = 1;
                        for (int i = 0; i < rank; i++)
                            count *= reader.ReadInt32();
                        // The offset array kinds carry lower bounds after the lengths.
                        if (arrayKind >= 3 && arrayKind <= 5)
                            reader.ReadBytes(rank * 4);
                        SkipElements(reader, classes, count, ReadTypes(reader, 1)[0]);
                        return 1;
                    }
                case 8: // Primitive value with its type
                    SkipPrimitive(reader, reader.ReadByte());
                    return 1;
                case 9: // Reference to another object
                    reader.ReadInt32();
                    return 1;
                case 10: // Null
                    return 1;
                case 12: // Library
                    reader.ReadInt32();
                    reader.ReadString();
                    return 1;
                case 13: // Run of nulls, 8-bit count
                    // Null runs return their length, so an array walk counts every null they stand
                    // for.
                    return reader.ReadByte();
                case 14: // Run of nulls, 32-bit count
                    return reader.ReadInt32();
                case 15: // Array of one primitive type
                    {
                        reader.ReadInt32();
                        int length = reader.ReadInt32();
                        // Major 0 marks the elements as inline primitives of the type byte read
                        // from the record.
                        PaddingEntry element = new PaddingEntry { Major = 0, Minor = reader.ReadByte() };
                        SkipElements(reader, classes, length, element);
                        return 1;
                    }
                case 16: // Array of objects
                case 17: // Array of strings
                    {
                        reader.ReadInt32();
                        int length = reader.ReadInt32();
                        SkipElements(reader, classes, length, new PaddingEntry { Major = 2 });
                        return 1;
                    }
                default:
                    throw new FormatException();
            }
        }

        /// <summary>
        /// Reads the binary types of count members, then the extra information of each in turn.
        /// </summary>
        private static PaddingEntry[] ReadTypes(BinaryReader reader, int count)
        {
            // All type bytes come first, then the extra information of each in the same order: a
            // primitive type byte for codes 0 and 7, a class name for 3, a class name and library
            // id for 4, and nothing for the rest.
            PaddingEntry[] types = new PaddingEntry[count];
            for (int i = 0; i < count; i++)
                types[i] = new PaddingEntry { Major = reader.ReadByte() };
            foreach (PaddingEntry type in types)
            {
                switch (type.Major)
                {
                    case 0: // Primitive
                    case 7: // Primitive array
                        type.Minor = reader.ReadByte();
                        break;
                    case 3: // System class: its name
                        reader.ReadString();
                        break;
                    case 4: // Class: its name and library id
                        reader.ReadString();
                        reader.ReadInt32();
                        break;
                }
            }
            return types;
        }

        /// <summary>
        /// Primitive members (Major 0) are inline values with no record of their own; every other
        /// member, primitive arrays included, is a full record read through SkipValue.
        /// </summary>
        private static void SkipMembers(BinaryReader reader, Dictionary<int, PaddingEntry[]> classes, PaddingEntry[] members)
        {
            foreach (PaddingEntry member in members)
            {
                if (member.Major == 0)
                    SkipPrimitive(reader, member.Minor);
                else
                    SkipValue(reader, classes);
            }
        }

        /// <summary>
        /// Steps by the number of values each record covers, so a type 13 record with count 5
        /// accounts for five elements at once.
        /// </summary>
        private static void SkipElements(BinaryReader reader, Dictionary<int, PaddingEntry[]> classes, long count, PaddingEntry element)
        {
            for (long i = 0; i < count; )
            {
                if (element.Major == 0)
                {
                    SkipPrimitive(reader, element.Minor);
                    i++;
                }
                else
                {
                    i += SkipValue(reader, classes);
                }
            }
        }

        /// <summary>
        /// Skips one value record; library records may come before it.
        /// </summary>
        private static int SkipValue(BinaryReader reader, Dictionary<int, PaddingEntry[]> classes)
        {
            // Library records come before the value they belong to and count for no element.
            byte kind = reader.ReadByte();
            while (kind == 12)
            {
                SkipRecord(reader, classes, kind);
                kind = reader.ReadByte();
            }
            return SkipRecord(reader, classes, kind);
        }

        /// <summary>
        /// Skips one primitive's bytes: 1 for Boolean, Byte and SByte; 2 for Int16 and UInt16; 4
        /// for Int32, Single and UInt32; 8 for Double, Int64, TimeSpan, DateTime and UInt64; a
        /// length-prefixed string for Decimal and String; nothing for Null.
        /// </summary>
        private static void SkipPrimitive(BinaryReader reader, byte type)
        {
            switch (type)
            {
                case 1: // Boolean
                case 2: // Byte
                case 10: // SByte
                    reader.ReadByte();
                    break;
                case 3: // Char, as UTF-8
                    // Char is one UTF-8 encoded character, so its length varies, which is why the
                    // reader was built with UTF-8.
                    reader.ReadChar();
                    break;
                case 5: // Decimal, as text
                case 18: // String
                    reader.ReadString();
                    break;
                case 7: // Int16
                case 14: // UInt16
                    reader.ReadInt16();
                    break;
                case 8: // Int32
                case 11: // Single
                case 15: // UInt32
                    reader.ReadInt32();
                    break;
                case 6: // Double
                case 9: // Int64
                case 12: // TimeSpan
                case 13: // DateTime
                case 16: // UInt64
                    reader.ReadInt64();
                    break;
                case 17: // Null
                    break;
                default:
                    // Type codes not listed, such as 0 or 4, throw FormatException.
                    throw new FormatException();
            }
        }
    }

    #endregion Padding
    #endregion Utilities
}
