using TextEditorPlus.Actions;

/// <summary>
/// Undoes the last edit of the editor's document (the key the main menu leaves to the editor).
/// </summary>
public sealed class UndoAction : EditAction
{
	public override void Execute(EditorContext context)
	{
		context.GetHost().Undo();
	}
}
