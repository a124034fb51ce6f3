using TextEditorPlus.Actions;

/// <summary>
/// Moves the caret to the end of the run of word or non-word characters after it; at a line end,
/// to the start of the next line.
/// </summary>
public class SelectNextCommand : EditAction
{
	public override void Execute(EditorContext context)
	{
		TextBuffer document = context.GetDocument();
		int offset = context.GetCaret().GetOffset();
		TextBlock line = document.GetLineAtOffset(offset);
		CellPosition position;
		if (offset >= line.GetOffset() + line.GetTextLength())
		{
			int row = context.GetCaret().GetLine();
			if (row + 1 >= document.GetLineCount())
			{
				return;
			}
			position = new CellPosition(0, row + 1);
		}
		else
		{
			position = document.OffsetToPosition(SourceTextHelper.SkipRunForward(document, offset));
		}
		context.GetCaret().SetPosition(position);
		context.SetDesiredColumn();
	}
}
