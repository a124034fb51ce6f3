using TextEditorPlus.Actions;

/// <summary>
/// Selects the whole text and puts the caret at its end.
/// </summary>
public sealed class SelectAllAction : EditAction
{
	public override void Execute(EditorContext context)
	{
		// The selection is kept when the key's action has run.
		context.SetExtending(false);
		TextBuffer document = context.GetDocument();
		CellPosition end = document.OffsetToPosition(document.GetLength());
		context.GetCaret().SetPosition(end);
		context.GetSelection().SelectRange(new CellPosition(0, 0), end, false);
	}
}
