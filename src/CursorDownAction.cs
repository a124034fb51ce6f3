/*
 * Moves the caret one visible line down by projecting its current column to a pixel point on the
 * next line and mapping that point back to a document location.
 */
using TextEditorPlus.Common;

using System.Windows.Forms;
using TextEditorPlus.Actions;
using System.Drawing;

public class CursorDownAction : EditAction
{
 public CursorDownAction()
 {
 }
 public override void Execute(EditorContext context)
 {
 CellPosition position = context.GetCaret().GetCaretPosition();
 int offset = position.Row;
 int lineIndex = context.GetDocument().GetVisibleLine(offset);
 if (lineIndex < context.GetDocument().GetVisibleLine(context.GetDocument().GetLineCount()))
 {
 Point location = new Point(context.GetColumnX(offset, position.Column), context.GetTextArea().Y + (lineIndex + 1) * context.GetLineHeight() - context.GetScrollPosition().Y);
 context.GetCaret().SetCaretPosition(context.GetLocationAtClientPoint(location));
 context.SetCaretToDesiredColumn();
 }
 }
}
