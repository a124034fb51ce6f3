using System.Collections.Generic;
using TextEditorPlus.Actions;

/// <summary>
/// Moves the caret one step left: over a folded region ending at the caret to its start, from a
/// line start to the end of the previous visible line.
/// </summary>
public class MoveCaretAction : EditAction
{
	public override void Execute(EditorContext context)
	{
		CellPosition position = context.GetCaret().GetPosition();
		TextRange folded = null;
		foreach (TextRange range in context.GetDocument().GetFoldingManager().GetFoldingsEndingAt(position.Row))
		{
			if (range.IsPinned() && range.GetEndColumn() == position.Column)
			{
				folded = range;
				break;
			}
		}
		if (folded != null)
		{
			position = new CellPosition(folded.GetStartColumn(), folded.GetStartLine());
		}
		else if (position.Column > 0)
		{
			position = new CellPosition(position.Column - 1, position.Row);
		}
		else if (position.Row > 0)
		{
			int line = context.GetDocument().GetLogicalLine(context.GetDocument().GetVisibleLine(position.Row) - 1);
			position = new CellPosition(context.GetDocument().GetLine(line).GetTextLength(), line);
		}
		context.GetCaret().SetPosition(position);
		context.SetDesiredColumn();
	}
}
