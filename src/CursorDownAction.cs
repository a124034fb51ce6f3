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
 // Moves the caret one line down, keeping its column through pixel conversion; on the last line
 // nothing happens.
 CellPosition position = context.jyq().kfx();
 int offset = position.Row;
 int lineIndex = context.jyv().hvd(offset);
 if (lineIndex < context.jyv().hvd(context.jyv().hvb()))
 {
 // The target Y is the top of the next line: text origin plus (lineIndex + 1) line heights minus
 // the scroll offset.
 Point location = new Point(context.jzu(offset, position.Column), context.eks().Y + (lineIndex + 1) * context.ekw() - context.jyx().Y);
 context.jyq().fox(context.jzn(location));
 context.jzc();
 }
 }
}
