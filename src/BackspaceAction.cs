/*
 * Deletes the character before the caret or, when the caret is at a line start, joins that line
 * onto the previous one. It wraps the document changes in BeginUpdate and EndUpdate and asks for a
 * repaint of only the affected region. When there is a selection, the work goes to EditAction2.crc
 * instead.
 */
using TextEditorPlus.Actions;

/// <summary>Backspace edit action.</summary>
public sealed class BackspaceAction : EditAction
{
    public override void Execute(EditorContext context)
    {
        // With a selection, nothing below runs.
        if (context.GetSelection().HasSelection())
        {
            EditAction2.crc(context);
            return;
        }
        if (context.GetCaret().GetOffset() > 0)
        {
            if (!context.IsReadOnly())
            {
                // Paired with EndUpdate at the end, so every edit and repaint request in between
                // forms one update.
                context.BeginUpdate();
                var line = context.GetDocument().GetLineIndex(context.GetCaret().GetOffset());
                var lineStart = context.GetDocument().GetLine(line).GetOffset();
                if (lineStart == context.GetCaret().GetOffset())
                {
                    // Join lines - move back to the end of the previous one.
                    var previous = context.GetDocument().GetLine(line - 1);
                    _ = context.GetDocument().GetLineCount();
                    // The join point is the end of the previous line's text, and lineStart -
                    // joinOffset is the delimiter length. For example, previous offset 10, text
                    // length 5 and lineStart 17 remove 2 characters at 15.
                    var joinOffset = previous.GetOffset()
                        + previous.GetTextLength();
                    var column = previous.GetTextLength();
                    context.GetDocument().Remove(joinOffset, lineStart - joinOffset);
                    context.GetCaret().SetCaretPosition(new CellPosition(column, line - 1));
                    // Every line below shifts up, so the repaint runs from the previous line's
                    // start to the end.
                    context.GetDocument().RequestUpdate(new EditRequest(RangeKind.PositionToEnd, new CellPosition(0, line - 1)));
                }
                else
                {
                    // Remove character before the cursor
                    var offset = context.GetCaret().GetOffset() - 1;
                    // The caret moves before the removal, so its offset already names the position
                    // where the deleted character was.
                    context.GetCaret().SetCaretPosition(context.GetDocument().OffsetToPosition(offset));
                    context.GetDocument().Remove(offset, 1);
                    context.GetDocument().RequestUpdate(
                        new EditRequest(RangeKind.PositionToLineEnd,
                        new CellPosition(context.GetCaret().GetOffset() - context.GetDocument().GetLine(line).GetOffset(), line)));
                }
                context.EndUpdate();
            }
        }
    }
}
