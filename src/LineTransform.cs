/*
 * Base for actions that rewrite a range of lines as one undoable step. It covers the selected
 * rows, or the whole document without a selection. Subclasses implement TransformLines, and they
 * can reach the editor through the stored field.
 */
using TextEditorPlus;
using TextEditorPlus.Actions;

public abstract class LineTransform : EditAction {
   protected EditorContext editor;

   public override void Execute(EditorContext context) {
      // Returns before any update or undo batch is opened, so nothing needs closing.
      if (context.IsReadOnly()) {
         return;
      }

      editor = context;
      context.BeginUpdate();
      // Groups every line change into one undo entry.
      context.GetDocument().GetUndoStack().BeginBatch();
      if (context.GetSelection().HasSelection()) {
         TransformLines(context.GetDocument(), context.GetSelection().GetStart().Row, context.GetSelection().GetEnd().Row);
      } else {
         TransformLines(context.GetDocument(), 0, context.GetDocument().GetLineCount() - 1);
      }

      context.GetDocument().GetUndoStack().EndBatch();
      // Lines may have shortened, so the caret is checked after the batch closes.
      context.GetCaret().ValidateCaret();
      context.EndUpdate();
      context.Refresh();
   }

   protected abstract void TransformLines(TextBuffer buffer, int firstLine, int lastLine);
}
