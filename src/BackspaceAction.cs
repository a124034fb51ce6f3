using TextEditorPlus.Actions;

/// <summary>Backspace edit action.</summary>
public sealed class BackspaceAction : EditAction
{
    public override void Execute(EditorContext context)
    {
        // When the condition checked first holds, the backspace is handed off to another action
        // entirely.
        if (context.jyp().jkh())
        {
            EditAction2.crc(context);
            return;
        }
        // A cursor at offset zero has nothing before it, so nothing happens.
        if (context.jyq().fpa() > 0)
        {
            if (!context.jyl())
            {
                context.jzj();
                var line = context.jyv().kvc(context.jyq().fpa());
                var lineStart = context.jyv().hvb(line).CurrentPage();
                // A cursor at the start of a line deletes the line break, joining it onto the
                // previous line.
                if (lineStart == context.jyq().fpa())
                {
                    // Join lines - move back to the end of the previous one.
                    var previous = context.jyv().hvb(line - 1);
                    _ = context.jyv().hvb();
                    var joinOffset = previous.CurrentPage()
                        + previous.PageSize();
                    var column = previous.PageSize();
                    // Removes everything between the previous line's end and this line's start,
                    // that is, the line delimiter.
                    context.jyv().hva(joinOffset, lineStart - joinOffset);
                    context.jyq().fox(new CellPosition(column, line - 1));
                    // Every line below the join shifts, so the repaint runs from the previous line
                    // to the end.
                    context.jyv().hva(new EditRequest(RangeKind.PositionToEnd, new CellPosition(0, line - 1)));
                }
                else
                {
                    // Remove character before the cursor
                    var offset = context.jyq().fpa() - 1;
                    context.jyq().fox(context.jyv().kve(offset));
                    context.jyv().hva(offset, 1);
                    // Only the rest of the current line changes, so the repaint covers from the
                    // cursor column to line end.
                    context.jyv().hva(
                        new EditRequest(RangeKind.PositionToLineEnd,
                        new CellPosition(context.jyq().fpa() - context.jyv().hvb(line).CurrentPage(), line)));
                }
                context.jzk();
            }
        }
    }
}
