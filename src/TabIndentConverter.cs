/*
 * Replaces every run of TabIndent spaces in the selection with a string from the table. With
 * TabIndent 4, a run of six spaces keeps two.
 */
using System;

public sealed class TabIndentConverter : SelectionEditAction
{
    protected override void ApplyToRange(TextBuffer basicBox, int start, int end)
    {
        string text = basicBox.GetText(start, end);
        string tab = new string(' ', EditorSettings.GetCurrent().TabIndent);
        basicBox.ReplaceText(start, end, text.Replace(tab, StringTable.Get(2071043793)));
    }
}
