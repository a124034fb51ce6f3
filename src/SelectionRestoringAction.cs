/// <summary>
/// Runs the base action and selects the text between the old and the new caret position.
/// </summary>
public sealed class SelectionRestoringAction : EditActionBase
{
	public SelectionRestoringAction()
	{
	}

	public override void Execute(EditorContext editor)
	{
		// Captured before the base action runs, so the selection spans from where the caret
		// started to where it ends up.
		CellPosition start = editor.GetCaret().GetPosition();
		base.Execute(editor);
		editor.SetExtending(false);
		editor.GetSelection().SetRange(start, editor.GetCaret().GetPosition(), false);
	}
}
