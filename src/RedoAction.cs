using TextEditorPlus.Actions;

/// <summary>
/// Redoes the last undone edit of the editor's document.
/// </summary>
public sealed class RedoAction : EditAction
{
	public override void Execute(EditorContext context)
	{
		context.GetHost().Redo();
	}
}
