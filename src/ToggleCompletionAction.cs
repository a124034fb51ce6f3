/*
 * Editor action that flips the pinned state of folding ranges at the caret line and then tells the
 * folding manager that its ranges changed.
 */
using System;
using System.Collections.Generic;

public sealed class ToggleCompletionAction : TextEditorPlus.Actions.EditAction
{
    public ToggleCompletionAction()
    {
    }

    public override void Execute(EditorContext context)
    {
        List<TextRange> ranges = context.GetDocument().GetFoldingManager().GetFoldingsStartingAt(context.GetCaret().GetLine());
        // Every folding that starts on the caret line is flipped; a containing folding is used
        // only when none starts there.
        if (ranges.Count != 0)
        {
            foreach (var range in ranges)
                range.SetPinned(!range.IsPinned());
        }
        else
        {
            ranges = context.GetDocument().GetFoldingManager().GetFoldingsContaining(context.GetCaret().GetLine());
            if (ranges.Count > 0)
            {
                // Of the containing foldings, only the one whose start CellPosition compares
                // greatest is flipped.
                var largest = ranges[0];
                for (var i = 1; i < ranges.Count; i++)
                    if (new CellPosition(ranges[i].GetStartColumn(), ranges[i].GetStartLine()) > new CellPosition(largest.GetStartColumn(), largest.GetStartLine()))
                        largest = ranges[i];
                largest.SetPinned(!largest.IsPinned());
            }
        }
        // The notification fires even when no range was flipped.
        context.GetDocument().GetFoldingManager().NotifyRangesChanged(EventArgs.Empty);
    }
}
