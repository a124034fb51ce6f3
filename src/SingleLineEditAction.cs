/*
 * Toggles a bookmark at the caret position, then requests an update of the caret's single line and
 * commits it.
 */
using TextEditorPlus.Actions;

public sealed class SingleLineEditAction : EditAction
{
    public SingleLineEditAction()
    {
    }
    public override void Execute(EditorContext textEditor)
    {
        textEditor.GetDocument().GetBookmarks().ToggleItem(textEditor.GetCaret().GetCaretPosition());
        textEditor.GetDocument().RequestUpdate(new EditRequest(RangeKind.SingleLine, textEditor.GetCaret().GetLine()));
        textEditor.GetDocument().CommitUpdate();
    }
}
