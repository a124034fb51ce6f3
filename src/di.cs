using TextEditorPlus.Actions;

/// <summary>
/// Moves the caret to the end of its line, past a folded region that starts there.
/// </summary>
public class di : EditAction
{
	public override void Execute(EditorContext context)
	{
		int line = context.GetCaret().GetLine();
		foreach (TextRange range in context.GetDocument().GetFoldingManager().GetFoldingsStartingAt(line))
		{
			if (range.IsPinned())
			{
				line = range.GetEndLine();
				break;
			}
		}
		CellPosition position = new CellPosition(context.GetDocument().GetLine(line).GetTextLength(), line);
		if (position != context.GetCaret().GetPosition())
		{
			context.GetCaret().SetPosition(position);
			context.SetDesiredColumn();
		}
	}
}
