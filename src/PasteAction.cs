using System.Windows.Forms;
using TextEditorPlus;
using TextEditorPlus.Actions;

public sealed class PasteAction : EditAction
{
    public override void Execute(EditorContext textEditor)
    {
        if (!textEditor.IsReadOnly && textEditor.CanPaste)
        {
            // Grouping the remove and insert in one undo update lets a single undo reverse the
            // whole paste.
            textEditor.TextArea.UndoStack.BeginUpdate();
            string text = Clipboard.GetText();

            if (textEditor.Selection.HasSelection)
            {
                // A selection is replaced: its sorted range is removed first so the pasted text
                // lands at the start of it.
                textEditor.Document.Remove(textEditor.Selection.GetSortedRange());
                textEditor.Selection.Clear(); // Make sure we clear the selection state.
                textEditor.InsertText(text);
            }
            else
            {
                textEditor.InsertText(text);
            }

            textEditor.TextArea.UndoStack.EndUpdate();
        }
    }
}
