using TextEditorPlus;
using TextEditorPlus.Actions;

public abstract class LineTransform : EditAction {
   protected EditorContext editor;

   public override void Execute(EditorContext context) {
      if (context.jyl()) {
         return;
      }

      editor = context;
      context.jzj();
      context.jyv().kuo().kro();
      // With a selection, only its start row through its end row are transformed. Otherwise every
      // line is transformed.
      if (context.jyp().jkh()) {
         TransformLines(context.jyv(), context.jyp().jjy().Row, context.jyp().ang().Row);
      } else {
         TransformLines(context.jyv(), 0, context.jyv().hvb() - 1);
      }

      context.jyv().kuo().krq();
      context.jyq().kfy();
      context.jzk();
      context.Refresh();
   }

   /// <summary>
   /// firstLine and lastLine are both inclusive.
   /// </summary>
   protected abstract void TransformLines(TextBuffer buffer, int firstLine, int lastLine);
}
