/*
 * An edit action whose Execute only calls Flush on the editor's selection.
 */
using TextEditorPlus.Actions;

public sealed class FlushEditAction : EditAction
{
	#region EditAction overrides
	public override void Execute(EditorContext editor)
	{
		editor.GetSelection().Flush();
	}
	#endregion
}
