using System;
using TextEditorPlus.Actions;

/// <summary>
/// Insert line edit action.
/// </summary>
public sealed class InsertLineAction : EditAction
{
	public InsertLineAction()
	{
	}

	public override void Execute(EditorContext editor)
	{
		if (!editor.IsReadOnly())
		{
			// Update and undo group are opened together and closed in the finally block, so the
			// newline and smart indent undo as one step even if indenting throws.
			editor.BeginUpdate();
			editor.GetBuffer().GetUndoManager().BeginGroup();
			try
			{
				// insert new line at caret
				editor.InsertText(Environment.NewLine);
				// Caret line after the newline is inserted: the new line.
				int startPos = editor.GetCaret().GetLine();

				// check for smart indent
				editor.GetBuffer().GetIndenter().Replace(editor, startPos, editor.GetCaret().GetColumn(), '\n');

				editor.ScrollToCaret();
				// Line measurements are stale after a line is inserted.
				editor.GetBuffer().GetMeasureCache().Clear();

				// notify start of caret line is to be re-measured
				editor.GetBuffer().PostRequest(new EditRequest(RangeKind.PositionToEnd, new CellPosition(0, startPos - 1)));
			}
			finally
			{
				editor.GetBuffer().GetUndoManager().EndGroup();
				editor.EndUpdate();
			}
		}
	}
}
