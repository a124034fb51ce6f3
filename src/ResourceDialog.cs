/*
 * Holds several editor and resource-tool pieces. ResourceDialog collects a resource type, name and
 * language from three input rows, parses each on OK, and shows the first parse or validation error
 * against its control. ToggleCaretStyleAction swaps a caret between insert and overwrite style,
 * BatchHistoryItem bundles popped undo entries into one step, and TypeMatcher compares reflection
 * types while ignoring generic arguments. FlagsListControl edits a 32-bit flag word: masked flag
 * groups become drop-down lists and unmasked flags become check boxes, and each change updates the
 * word that GetFlags returns.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using TextEditorPlus.Actions;

/// <summary>
/// Dialog for choosing a resource type, name and language. A validator
/// delegate returns an error string when the selected values are
/// incompatible.
/// </summary>
public sealed class ResourceDialog : DialogFormBase
{
    private readonly Func<ResourceId, ResourceId, ushort, string> validator;
    private ResourceId resourceType;
    private ResourceId resourceName;
    private ushort language;
    private readonly ComboBox typeCombo = new ComboBox();
    private readonly TextBox nameBox = new TextBox();
    private readonly ComboBox indexCombo = new ComboBox();

    public ResourceDialog(string title, string body, ResourceId initialType,
        bool typeEditable, ResourceId initialName, ushort initialIndex,
        Func<ResourceId, ResourceId, ushort, string> validate) : base(title)
    {
        validator = validate;

        if (!string.IsNullOrEmpty(body))
        {
            AddRow(null, new Label { Text = body, AutoSize = true, MaximumSize = new Size(420, 0), Margin = new Padding(0, 0, 0, 8) });
        }

        typeCombo.DropDownStyle = typeEditable ? ComboBoxStyle.DropDown : ComboBoxStyle.DropDownList;
        foreach (var kv in ResourceNames.GetTypeNames())
        {
            typeCombo.Items.Add(ToText(new ResourceId(kv.Key)));
        }
        // A missing initial type falls back to RT_RCDATA, and a type text that is not among the
        // known labels is added so the combo can show it.
        string initialTypeText = initialType is null ? ToText(new ResourceId(Win32Resources.ResourceTypes.RT_RCDATA)) : ToText(initialType);
        if (!typeCombo.Items.Contains(initialTypeText))
        {
            typeCombo.Items.Add(initialTypeText);
        }
        typeCombo.Text = initialTypeText;
        typeCombo.SelectedItem = initialTypeText;
        // A non-editable type is both a fixed drop-down list and disabled, so the user cannot
        // change it.
        typeCombo.Enabled = typeEditable;

        // An ordinal name shows as its decimal number, a string name as itself, and no name as
        // empty text.
        nameBox.Text = initialName is null ? string.Empty : (!initialName.IsOrdinal() ? initialName.GetStringName() : initialName.GetOrdinal().ToString());

        indexCombo.DropDownStyle = ComboBoxStyle.DropDown;
        foreach (var lang in new ushort[] { 0, 0x0409 /* en-US */, 0x0407 /* de-DE */, 0x040C /* fr-FR */, 0x0410 /* it-IT */, 0x040A /* es-ES */, 0x0415 /* pl-PL */, 0x0419 /* ru-RU */, 0x0411 /* ja-JP */, 0x0804 /* zh-CN */, 0x0404 /* zh-TW */, 0x0412 /* ko-KR */, 0x0416 /* pt-BR */, 0x0809 /* en-GB */ })
        {
            indexCombo.Items.Add(ResourceNames.GetLanguageName(lang));
        }
        // Set as free text, so an initial language outside the listed ones still shows its name.
        indexCombo.Text = ResourceNames.GetLanguageName(initialIndex);

        AddRow(StringTable.LookupString(2071035248), typeCombo);
        AddRow(StringTable.LookupString(2071035237), nameBox);
        AddRow(StringTable.LookupString(2071035536), indexCombo);
        AddRow(null, new Label { Text = LocalizedStrings.WarningSymbol(), AutoSize = true, MaximumSize = new Size(420, 0), ForeColor = ThemeManager.GetDisabledTextColor(), Margin = new Padding(0, 6, 0, 0) });
        OkButton.Click += OnOk;
    }

    /// <summary>
    /// These fields are only assigned by OnOk, so the getters return unset values until OK has been
    /// pressed.
    /// </summary>
    public ResourceId GetValue() => resourceType;
    private void SetValue(ResourceId value) => resourceType = value;
    public ResourceId GetName() => resourceName;
    private void SetName(ResourceId value) => resourceName = value;
    public ushort GetLanguage() => language;
    private void SetLanguage(ushort value) => language = value;

    private static string ToText(ResourceId t) => ResourceNames.GetResourceLabel(t);
    /// <summary>
    /// Turns the type box's text back into an id. When the text has a '(' and ends with the
    /// looked-up suffix, only the text after the last '(' is kept, minus the final character; with
    /// '(' at index 4 in a 10-character string, indices 5 to 8 remain. A result that starts with
    /// the looked-up prefix and names a Win32 resource type once upper-cased becomes that type;
    /// anything else goes to ParseResourceId.
    /// </summary>
    private static ResourceId TextToType(string s)
    {
        s = (s ?? string.Empty).Trim();
        int paren = s.LastIndexOf('(');
        if (paren >= 0 && s.EndsWith(StringTable.LookupString(2071045254)))
        {
            s = s.Substring(paren + 1, s.Length - paren - 2);
        }
        if (s.StartsWith(StringTable.LookupString(2071006388), StringComparison.OrdinalIgnoreCase) && Enum.TryParse<Win32Resources.ResourceTypes>(s.ToUpperInvariant(), out var hkey))
        {
            return new ResourceId(hkey);
        }
        return ResourceNames.ParseResourceId(s);
    }

    /// <summary>
    /// Parses type, name and language in that order; the first FormatException is shown next to its
    /// control and the later fields are left unparsed. Other exception types are not caught here.
    /// </summary>
    private void OnOk(object? sender, EventArgs e)
    {
        try { SetValue(TextToType(typeCombo.Text)); }
        catch (FormatException ex) { ShowError(typeCombo, ex.Message); return; }
        try { SetName(ResourceNames.ParseResourceId(nameBox.Text)); }
        catch (FormatException ex) { ShowError(nameBox, ex.Message); return; }
        try { SetLanguage(ResourceNames.ParseLanguageId(indexCombo.Text)); }
        catch (FormatException ex) { ShowError(indexCombo, ex.Message); return; }
        // The validator runs only once all three fields have parsed, and a non-null result is
        // reported against the name box.
        string? verdict = validator != null ? validator(GetValue(), GetName(), GetLanguage()) : null;
        if (verdict != null)
        {
            ShowError(nameBox, verdict);
        }
    }
}

public sealed class ToggleCaretStyleAction : EditAction
{
    public override void Execute(EditorContext editor)
    {
        // Read-only editors keep their style, and styles other than Insert and Overwrite are left
        // as they are.
        if (editor.IsReadOnly()) return;
        switch (editor.GetCaret().GetCaretStyle())
        {
            // SetCaretStyle raises the caret reset, so the caret is rebuilt at the new width.
            case IndentMode.Insert: editor.GetCaret().SetCaretStyle(IndentMode.Overwrite); break;
            case IndentMode.Overwrite: editor.GetCaret().SetCaretStyle(IndentMode.Insert); break;
        }
    }
}

internal sealed class BatchHistoryItem : IHistory
{
    private List<IHistory> undolist = new List<IHistory>();

    /// <summary>
    /// Takes the top entries of the stack: up to numberOfCommands are popped, capped at the stack's
    /// size, so a larger count takes all of them and zero or less takes none.
    /// </summary>
    public BatchHistoryItem(Stack<IHistory> commands, int numberOfCommands)
    {
        if (commands == null)
        {
            throw new ArgumentNullException(StringTable.LookupString(2070975719));
        }
        if (numberOfCommands > commands.Count)
        {
            numberOfCommands = commands.Count;
        }
        for (int i = 0; i < numberOfCommands; i++)
        {
            // Pop order puts the most recent entry first: after pushing A, B, C and taking 2, the
            // list is C, B.
            undolist.Add(commands.Pop());
        }
    }

    /// <summary>
    /// Undoes newest first, C then B in that example.
    /// </summary>
    public void Undo()
    {
        for (int i = 0; i < undolist.Count; i++)
        {
            undolist[i].Undo();
        }
    }

    /// <summary>
    /// Redoes in the reverse order, oldest first: B then C.
    /// </summary>
    public void Redo()
    {
        for (int num = undolist.Count - 1; num >= 0; num--)
        {
            undolist[num].Redo();
        }
    }
}

internal static class TypeMatcher
{
    /// <summary>
    /// The same type, including two nulls, matches at once. Otherwise the by-ref, pointer and array
    /// shapes must agree on both sides, with arrays also agreeing on rank, and their element types
    /// are compared recursively. Constructed generic types are reduced to their definitions, so
    /// List&lt;int&gt; and List&lt;string&gt; match.
    /// </summary>
    public static bool AreEquivalent(Type left, Type right)
    {
        //handle reference level recursively
        if (left == right)
            return true;
        else if (left == null || right == null)
            return false;
        else if (left.IsByRef)
        {
            if (!right.IsByRef)
                return false;
            return AreEquivalent(left.GetElementType(), right.GetElementType());
        }
        else if (right.IsByRef)
            return false;
        else if (left.IsPointer)
        {
            if (!right.IsPointer)
                return false;
            return AreEquivalent(left.GetElementType(), right.GetElementType());
        }
        else if (right.IsPointer)
            return false;
        else if (left.IsArray)
        {
            if (!right.IsArray)
                return false;
            if (left.GetArrayRank() != right.GetArrayRank())
                return false;
            return AreEquivalent(left.GetElementType(), right.GetElementType());
        }
        else if (right.IsArray)
            return false;
        else if (left.IsGenericType && !left.IsGenericTypeDefinition)
            left = left.GetGenericTypeDefinition();
        if (right.IsGenericType && !right.IsGenericTypeDefinition)
            right = right.GetGenericTypeDefinition();
        if (left == right)
            return true;
        return false;
    }
}

public sealed class FlagsListControl : UserControl
{
    private UInt32 field;
    private CheckedListBox knownIdBox = new CheckedListBox();
    private List<ComboBox> values = new List<ComboBox>();
    /// <summary>
    /// Builds one drop-down per distinct non-zero mask, holding a leading placeholder entry and
    /// every flag with that mask, and one check box per zero-mask flag, all set from id.
    /// </summary>
    public FlagsListControl(uint id, FlagMask[] knownIds)
    {
        this.field = id;
        this.Size = new System.Drawing.Size(280, 300);
        this.Font = SystemFonts.MessageBoxFont;

        var grid = new FlowLayoutPanel
        {
            Dock = DockStyle.Top,
            AutoSize = true,
            FlowDirection = FlowDirection.TopDown,
            WrapContents = false,
            Padding = new Padding(2)
        };
        foreach (var group in knownIds.Where(it => it.GetMask() > 0).GroupBy(it => it.GetMask()))
        {
            var comboBox = new ComboBox
            {
                DropDownStyle = ComboBoxStyle.DropDownList,
                Width = 270,
                Tag = group.Key
            };
            comboBox.Items.Add(StringTable.LookupString(2071054717));
            comboBox.Items.AddRange(group.ToArray());
            // The first flag of the group that matches the current word is selected; if none
            // matches, the placeholder is.
            var selectedItem = group.FirstOrDefault(knownId => KnownIdContains(knownId));
            comboBox.SelectedItem = (object)selectedItem ?? StringTable.LookupString(2071054717);
            comboBox.SelectedIndexChanged += (sender, e) => HandleComboBoxSelectedIndexChanged(comboBox);
            values.Add(comboBox);
            grid.Controls.Add(comboBox);
        }

        knownIdBox.Dock = DockStyle.Fill;
        knownIdBox.CheckOnClick = true;
        knownIdBox.IntegralHeight = false;
        foreach (var knownId in knownIds.Where(it => it.GetMask() == 0))
        {
            knownIdBox.Items.Add(knownId, knownId.Matches(this.field));
        }
        knownIdBox.ItemCheck += HandleCheckedListBoxItemCheck;

        this.Controls.Add(knownIdBox);
        this.Controls.Add(grid);
    }
    public UInt32 GetFlags() => field;
    private void HandleComboBoxSelectedIndexChanged(ComboBox combo)
    {
        // The tag holds the group's mask, and choosing the placeholder yields no FlagMask, which
        // clears the group. Example: word 0x0005, mask 0x000F and a choice with value 0x0002 give
        // (0x0005 & ~0x000F) | 0x0002 = 0x0002.
        var group = (uint)combo.Tag;
        FlagMask selected = combo.SelectedItem as FlagMask;
        field = (field & ~group) | (selected == null ? 0 : selected.GetValue());
    }
    private void HandleCheckedListBoxItemCheck(object sender, ItemCheckEventArgs e)
    {
        var item = (FlagMask)knownIdBox.Items[e.Index];
        // Checking ORs the flag's bits into the word, and unchecking clears exactly those bits.
        field = e.NewValue == CheckState.Checked ? (field | item.GetValue()) : (field & ~item.GetValue());
    }
    private bool KnownIdContains(FlagMask knownId) => knownId.Matches(field);
}
