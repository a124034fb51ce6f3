/*
 * Read-only editors only get TryJumpLeft. Otherwise, inside one undo batch, a caret already at its
 * line's end runs the base action. Elsewhere on the line, the text from the caret up to the offset
 * SkipRunForward returns is removed, unless word wrap is on. The caret is then updated and the
 * view refreshed from the caret's line to the end.
 */
using TextEditorPlus.Actions;

public sealed class MoveToEndOfLineAction : EditAction2
{
	public MoveToEndOfLineAction()
	{
	}

	public override void Execute(EditorContext textBoxEdit)
	{
		if (textBoxEdit.IsReadOnly())
		{
			EditAction2.TryJumpLeft(textBoxEdit);
			return;
		}
		// The batch groups any removal into one undo step, and EndBatch closes it on both
		// branches.
		textBoxEdit.GetDocument().GetUndoStack().BeginBatch();
		int caretOffset = textBoxEdit.GetCaret().GetOffset();
		TextBlock block = textBoxEdit.GetDocument().GetLineAtOffset(caretOffset);
		if (caretOffset == block.GetOffset() + block.GetTextLength())
		{
			base.Execute(textBoxEdit);
		}
		else
		{
			int num2 = SourceTextHelper.SkipRunForward(textBoxEdit.GetDocument(), caretOffset);
			if (num2 > caretOffset && !textBoxEdit.IsWordWrap())
			{
				textBoxEdit.GetDocument().Remove(caretOffset, num2 - caretOffset);
			}
		}
		textBoxEdit.GetDocument().GetUndoStack().EndBatch();
		textBoxEdit.UpdateCaret();
		// The line index comes from the caret offset taken before any edit.
		textBoxEdit.GetDocument().RequestUpdate(new EditRequest(RangeKind.PositionToEnd, new CellPosition(0, textBoxEdit.GetDocument().GetLineIndex(caretOffset))));
		textBoxEdit.GetDocument().CommitUpdate();
	}
}
