using TextEditorPlus.Actions;

/// <summary>
/// Deletes the selection, or else the character after the caret; at a line end the following line
/// is joined on.
/// </summary>
public class EditAction2 : EditAction
{
	/// <summary>
	/// Removes the selected text and leaves the caret at its start.
	/// </summary>
	public static void crc(EditorContext context)
	{
		context.BeginUpdate();
		context.DeleteSelection();
		context.ScrollToCaret();
		context.EndUpdate();
	}

	/// <summary>
	/// Puts the caret at the left end of the selection and drops the selection, without editing.
	/// </summary>
	public static void TryJumpLeft(EditorContext context)
	{
		Selection selection = context.GetSelection();
		if (selection.HasSelection())
		{
			context.GetCaret().SetPosition(selection.GetStart() < selection.GetEnd() ? selection.GetStart() : selection.GetEnd());
			context.ResetSelection(true);
		}
	}

	public override void Execute(EditorContext context)
	{
		if (context.GetSelection().HasSelection())
		{
			crc(context);
			return;
		}
		TextBuffer document = context.GetDocument();
		int offset = context.GetCaret().GetOffset();
		if (context.IsReadOnly() || offset >= document.GetLength())
		{
			return;
		}
		context.BeginUpdate();
		int row = context.GetCaret().GetLine();
		TextBlock line = document.GetLine(row);
		if (context.GetCaret().GetColumn() >= line.GetTextLength())
		{
			if (row + 1 < document.GetLineCount())
			{
				TextBlock next = document.GetLine(row + 1);
				document.Remove(offset, next.GetOffset() - offset);
				document.RequestUpdate(new EditRequest(RangeKind.PositionToEnd, new CellPosition(0, row)));
			}
		}
		else
		{
			document.Remove(offset, 1);
			document.RequestUpdate(new EditRequest(RangeKind.PositionToLineEnd, new CellPosition(context.GetCaret().GetColumn(), row)));
		}
		context.EndUpdate();
	}
}
