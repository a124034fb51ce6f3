/*
 * Editor action that resets the selection of the context it runs on.
 */
using TextEditorPlus.Actions;

public sealed class ResetSelectionAction2 : EditAction {
  public ResetSelectionAction2() : base() {
  }

  public override void Execute(EditorContext context) {
    context.GetSelection().Reset();
  }
}
