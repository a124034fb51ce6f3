/*
 * Deletes the text from the caret to the end of its line, unless the editor is read-only, then
 * queues and flushes a single-line edit request.
 */
using TextEditorPlus.Actions;

public sealed class DeleteToLineEnd : EditAction
{
    public override void Execute(EditorContext context)
    {
        int line = context.GetCaret().GetLine();
        TextBlock block = context.GetDocument().GetLine(line);
        // The line's start plus its text length gives the line end; for example, 100 + 20 − 110
        // leaves 10 characters after a caret at 110.
        int count = block.GetOffset() + block.GetTextLength() - context.GetCaret().GetOffset();
        if (count > 0 && !context.IsReadOnly())
        {
            context.GetDocument().DeleteText(context.GetCaret().GetOffset(), count);
            context.GetDocument().AddRequest(new EditRequest(RangeKind.SingleLine, new CellPosition(0, line)));
            context.GetDocument().FlushRequests();
        }
    }
}
