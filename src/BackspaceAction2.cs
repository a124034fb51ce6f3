using TextEditorPlus;
using TextEditorPlus.Actions;

public sealed class BackspaceAction2 : EditAction {
   public override void Execute(EditorContext context) {
      // With a selection, deletion is handed to EditAction2.crc.
      if (context.jyp().jkh()) {
         EditAction2.crc(context);
         return;
      }

      context.jzj();
      int runStart;
      int previousEnd;
      TextBlock line = context.jyv().kvd(context.jyq().fpa());
      // If the caret is past the line start, the run found by SkipRunBackward is removed as one
      // span.
      if (context.jyq().fpa() > line.CurrentPage()) {
         runStart = SourceTextHelper.SkipRunBackward(context.jyv(), context.jyq().fpa());
         if (runStart < context.jyq().fpa() && !context.jyl()) {
            context.jyv().hva(runStart, context.jyq().fpa() - runStart);
            context.jyq().fox(context.jyv().kve(runStart));
         }
      }

      // If the caret is at the line start, it joins with the previous line by deleting from that
      // line's end (start plus length) to the caret.
      else if (context.jyq().fpa() == line.CurrentPage()) {
         int lineNumber = context.jyv().kvc(context.jyq().fpa());
         // The first line has nothing to join.
         if (lineNumber > 0) {
            TextBlock previous = context.jyv().hvb(lineNumber - 1);
            previousEnd = previous.CurrentPage() + previous.PageSize();
            int length = context.jyq().fpa() - previousEnd;
            if (!context.jyl()) {
               context.jyv().hva(previousEnd, length);
               context.jyq().fox(context.jyv().kve(previousEnd));
            }
         }
      }

      context.jza();
      context.jzk();
      // Repaints from the caret's line to the end because a join shifts every following line.
      context.jyv().hva(new EditRequest(RangeKind.PositionToEnd, new CellPosition(0, context.jyv().kvc(context.jyq().fpa()))));
      context.jyv().kuz();
   }
}
