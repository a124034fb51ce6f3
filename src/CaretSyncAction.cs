using TextEditorPlus.Actions;

/// <summary>
/// Edit action that moves the caret to the end of the buffer.
/// </summary>
public class CaretSyncAction : EditAction
{
	#region Constructors

	/// <summary>
	/// Initializes a new instance of the <see cref="CaretSyncAction"/> class.
	/// </summary>
	public CaretSyncAction()
	{
	}

	#endregion

	#region Methods

	/// <summary>
	/// Executes the specified editor instance.
	/// </summary>
	/// <param name="editor">The editor.</param>
	public override void Execute(EditorContext editor)
	{
		// The end of the buffer is converted to a cell position so it can be compared with the
		// caret and passed to MoveTo.
		CellPosition end = editor.GetBuffer().OffsetToPosition(editor.GetBuffer().GetLength());

		// Skips the move and scroll when the caret already sits at the end.
		if (editor.GetCaret().GetPosition() != end)
		{
			// commit new position
			editor.GetCaret().MoveTo(end);
			editor.ScrollToCaret();
		}
	}

	#endregion
}
