using TextEditorPlus.Actions;

/// <summary>
/// Edit action whose Execute has no effect on the document.
/// </summary>
public sealed class NoOpEditAction2 : EditAction {

	/// <summary>Executes the specified active document.</summary>
	/// <param name="activeDocument">The active document.</param>
	public override void Execute(EditorContext activeDocument) {
	}
}
