/*
 * Moves the caret one step right. It jumps over a collapsed fold that starts at the caret, and
 * wraps to the next line at the end of a line.
 */
using System.Collections.Generic;
using TextEditorPlus;
using TextEditorPlus.Actions;

public class CommandBase : EditAction {
   public override void Execute(EditorContext context) {
      TextBlock line;
      CellPosition position;
      TextRange match;
      line = context.GetDocument().GetLine(context.GetCaret().GetLine());
      position = context.GetCaret().GetCaretPosition();
      List<TextRange> ranges = context.GetDocument().GetFoldingManager().GetFoldedFoldingsStartingAt(position.Row);
      match = null;
      // Only a folded region whose start column equals the caret column counts; the first such
      // region wins.
      foreach (TextRange range in ranges) {
         if (range.GetStartColumn() == position.Column) {
            match = range;
            break;
         }
      }
      if (match != null) {
         position.Row = match.GetEndLine();
         position.Column = match.GetEndColumn();
      } else if (position.Column < line.GetTextLength() || EditorSettings.GetProperties().AllowCaretBeyondEOL) {
         position.Column = position.Column + 1;
      } else if (position.Row + 1 < context.GetDocument().GetLineCount()) {
         position.Row = position.Row + 1;
         position.Column = 0;
      }
      context.GetCaret().SetCaretPosition(position);
      context.SetDesiredColumn();
   }
}
