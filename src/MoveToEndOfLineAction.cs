using TextEditorPlus.Actions;

/// <summary>
/// Read-only editors only move the caret; otherwise trailing text after the caret run is removed
/// inside one undo group.
/// </summary>
public sealed class MoveToEndOfLineAction : EditAction2
{
	public MoveToEndOfLineAction()
	{
	}

	public override void Execute(EditorContext textBoxEdit)
	{
		if (textBoxEdit.GetState().IsReadOnly())
		{
			EditAction2.TryJumpLeft(textBoxEdit);
			return;
		}
		// Everything up to EndCombineUndoOperations undoes as a single step.
		textBoxEdit.BeginCombineUndoOperations();
		TextBlock block = textBoxEdit.GetBlocks().GetBlockAtLineNumber(textBoxEdit.GetSelection().GetStart());
		// At the block's end the base action runs instead of deleting.
		if (textBoxEdit.GetSelection().GetStart() == block.CurrentPage() + block.PageSize())
		{
			base.Execute(textBoxEdit);
		}
		else
		{
			int num2 = SourceTextHelper.SkipRunForward(textBoxEdit.GetBlocks(), textBoxEdit.GetSelection().GetStart());
			// Nothing is deleted when word wrap is on or the run is empty.
			if (num2 > textBoxEdit.GetSelection().GetStart() && !textBoxEdit.IsWordWrap())
			{
				textBoxEdit.GetBlocks().DeleteText(textBoxEdit.GetSelection().GetStart(), num2 - textBoxEdit.GetSelection().GetStart());
			}
		}
		textBoxEdit.EndCombineUndoOperations();
		textBoxEdit.RefreshCaret();
		textBoxEdit.GetBlocks().DeleteText(new EditRequest(RangeKind.PositionToEnd, new CellPosition(0, textBoxEdit.GetBlocks().GetLineLength(textBoxEdit.GetSelection().GetStart()))));
		textBoxEdit.GetBlocks().UpdateLines();
	}
}
