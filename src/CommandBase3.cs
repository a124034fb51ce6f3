using System;

public class CommandBase3 : TextEditorPlus.Actions.EditAction
{
    public CommandBase3()
    {
    }

    public override void Execute(EditorContext context)
    {
        var offset = context.GetCaret().GetLine();
        // Negative boundaries are clamped to 0; the caret moves and refreshes only when the offset
        // changes.
        var target = Math.Max(context.GetDocument().GetPreviousVisibleLine(offset, context.GetVisibleLines()), 0);
        if (offset != target)
        {
            context.GetCaret().SetPosition(new CellPosition(0, target));
            context.Refresh();
        }
    }
}
