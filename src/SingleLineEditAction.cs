using TextEditorPlus.Actions;

/// <summary>
/// An edit action that issues a single-line edit request on the editor.
/// </summary>
public sealed class SingleLineEditAction : EditAction
{
    public SingleLineEditAction()
    {
    }
    public override void Execute(EditorContext textEditor)
    {
        textEditor.jyv().kuw().ToggleItem(textEditor.jyq().kfx());
        textEditor.jyv().hva(new EditRequest(RangeKind.SingleLine, textEditor.jyq().foy()));
        textEditor.jyv().kuz();
    }
}
