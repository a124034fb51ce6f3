using System.Windows.Forms;
using TextEditorPlus;
using TextEditorPlus.Actions;

public sealed class PasteAction : EditAction
{
    public override void Execute(EditorContext textEditor)
    {
        if (!textEditor.IsReadOnly() && Clipboard.ContainsText())
        {
            // Grouping the remove and insert in one undo update lets a single undo reverse the
            // whole paste.
            textEditor.GetDocument().GetUndoStack().BeginBatch();
            string text = Clipboard.GetText();

            if (textEditor.GetSelection().HasSelection())
            {
                // A selection is replaced: it is removed first so the pasted text lands at the start
                // of it.
                textEditor.DeleteSelection();
                textEditor.InsertText(text);
            }
            else
            {
                textEditor.InsertText(text);
            }

            textEditor.GetDocument().GetUndoStack().EndBatch();
        }
    }
}
