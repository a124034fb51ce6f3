using System;

public class CommandBase3 : TextEditorPlus.Actions.EditAction
{
    public CommandBase3()
    {
    }

    public override void Execute(EditorContext context)
    {
        var offset = context.Caret.Offset;
        // Negative boundaries are clamped to 0; the caret moves and refreshes only when the offset
        // changes.
        var target = Math.Max(context.Document.FindBoundary(offset, context.Options), 0);
        if (offset != target)
        {
            context.Caret.MoveTo(new CellPosition(0, target));
            context.Refresh();
        }
    }
}
