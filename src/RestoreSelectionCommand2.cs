/*
 * Records the caret position, runs the base ToggleWordSelectionAction, switches extending off,
 * then selects from the recorded position to the caret's new position.
 */
using System.Windows.Forms;

public sealed class RestoreSelectionCommand2 : ToggleWordSelectionAction
{
	public RestoreSelectionCommand2()
	{
	}

	public override void Execute(EditorContext context)
	{
		CellPosition start = context.GetCaret().GetPosition();
		base.Execute(context);
		context.SetExtending(false);
		context.GetSelection().SelectRange(start, context.GetCaret().GetPosition(), false);
	}
}
