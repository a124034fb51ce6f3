/*
 * Handles a backspace. With a selection it hands off to EditAction2.crc and stops. Inside a line
 * it removes text from the offset SkipRunBackward returns up to the caret. At a line start it
 * joins the line to the one before. A read-only editor changes nothing, but the caret column is
 * still stored and the view is redrawn from the caret line down.
 */
using TextEditorPlus;
using TextEditorPlus.Actions;

public sealed class BackspaceAction2 : EditAction {
   public override void Execute(EditorContext context) {
      if (context.GetSelection().HasSelection()) {
         EditAction2.crc(context);
         return;
      }

      context.BeginUpdate();
      int runStart;
      int previousEnd;
      TextBlock line = context.GetDocument().GetLineAtOffset(context.GetCaret().GetOffset());
      // Caret is past the line start, so the run before it can be removed; if SkipRunBackward
      // returns the caret offset itself, nothing is deleted.
      if (context.GetCaret().GetOffset() > line.GetOffset()) {
         runStart = SourceTextHelper.SkipRunBackward(context.GetDocument(), context.GetCaret().GetOffset());
         if (runStart < context.GetCaret().GetOffset() && !context.IsReadOnly()) {
            context.GetDocument().Remove(runStart, context.GetCaret().GetOffset() - runStart);
            context.GetCaret().SetCaretPosition(context.GetDocument().OffsetToPosition(runStart));
         }
      }

      else if (context.GetCaret().GetOffset() == line.GetOffset()) {
         int lineNumber = context.GetDocument().GetLineIndex(context.GetCaret().GetOffset());
         if (lineNumber > 0) {
            TextBlock previous = context.GetDocument().GetLine(lineNumber - 1);
            // previousEnd is where the previous line's text ends, so length covers only the line
            // break. Example: previous line at offset 10 holding 5 characters, caret at 17,
            // removes 2 characters from 15.
            previousEnd = previous.GetOffset() + previous.GetTextLength();
            int length = context.GetCaret().GetOffset() - previousEnd;
            if (!context.IsReadOnly()) {
               context.GetDocument().Remove(previousEnd, length);
               context.GetCaret().SetCaretPosition(context.GetDocument().OffsetToPosition(previousEnd));
            }
         }
      }

      // Runs after either branch so vertical moves keep the caret's new column.
      context.SetDesiredColumn();
      context.EndUpdate();
      context.GetDocument().RequestUpdate(new EditRequest(RangeKind.PositionToEnd, new CellPosition(0, context.GetDocument().GetLineIndex(context.GetCaret().GetOffset()))));
      context.GetDocument().CommitUpdate();
   }
}
