/*
 * Moves the caret to column 0 of the next visible line, clamped to the last line, and scrolls only
 * when the line actually changes.
 */
using System;
using TextEditorPlus.Actions;


public class CommandBase2 : EditAction
{
	public override void Execute(EditorContext editor)
	{
		int num = editor.GetCaret().GetLine();
		int num2 = Math.Min(editor.GetDocument().GetNextVisibleLine(num, editor.GetVisibleLines()), editor.GetDocument().GetLineCount() - 1);
		if (num != num2)
		{
			editor.GetCaret().SetPosition(new CellPosition(0, num2));
			editor.ScrollToCaret();
		}
	}
}
