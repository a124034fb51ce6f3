/*
 * Moves the caret Home-style. On a text line it toggles between column 0 and the first
 * non-whitespace column. On a blank line it toggles between column 0 and the line end. If the
 * target lies in a pinned folding, the caret jumps to that folding's start and the toggle repeats
 * there.
 */
using System.Collections.Generic;
using TextEditorPlus.Actions;

public class ToggleWordSelectionAction : EditAction
{
	public ToggleWordSelectionAction()
	{
	}

	public override void Execute(EditorContext context)
	{
		CellPosition position = context.GetCaret().GetPosition();
		bool moved;
		do
		{
			TextBlock line = context.GetDocument().GetLineSegment(position.Row);
			if (SourceTextHelper.IsLineBlank(context.GetDocument(), position.Row))
			{
				if (position.Column != 0)
				{
					position.Column = 0;
				}
				else
				{
					position.Column = line.GetTextLength();
				}
			}
			else
			{
				// SkipWhitespace returns a document offset, so subtracting the line offset gives a
				// column: a line at offset 100 whose text starts after four spaces yields 104 -
				// 100 = 4.
				int firstTextColumn = SourceTextHelper.SkipWhitespace(context.GetDocument(), line.GetOffset()) - line.GetOffset();
				if (position.Column == firstTextColumn)
				{
					position.Column = 0;
				}
				else
				{
					position.Column = firstTextColumn;
				}
			}
			List<TextRange> foldings = context.GetDocument().GetFoldingManager().GetFoldingsAt(position.Row, position.Column);
			moved = false;
            foreach (TextRange textRange in foldings)
            {
                if (textRange.IsPinned())
                {
                    position = new CellPosition(textRange.GetStartColumn(), textRange.GetStartLine());
                    moved = true;
                    break;
                }
            }
		}
		while (moved);

		// The caret is only set and refreshed when the position actually changed.
		if (position != context.GetCaret().GetPosition())
		{
			context.GetCaret().SetPosition(position);
			context.UpdateCaret();
		}
	}
}
